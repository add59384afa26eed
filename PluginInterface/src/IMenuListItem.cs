/*
 * List entry pairing an arbitrary object with a checked flag.
 */
namespace PluginInterface
{
	public interface IMenuListItem
	{
		 object Object { get; set; }
		 bool Checked { get; set; }
	}
}
