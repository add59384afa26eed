namespace PluginInterface
{
	/// <summary>
	/// A text label in a menu group.
	/// </summary>
	public interface IMenuLabel : IMenuBaseItem
	{
	}
}
