/*
 * Common menu item members: enabled flag, displayed text and name.
 */
namespace PluginInterface
{
	public interface IMenuBaseItem
	{
		bool Enabled { get; set; }
		string Text { get; set; }

		string Name { get; set; }
    }
}
