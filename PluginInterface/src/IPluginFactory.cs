namespace PluginInterface
{
	/// <summary>
	/// All plugins must implement this interface and mark it with PluginExportAttribute.
	/// </summary>
	public interface IPluginFactory
	{
		/// <summary>
		/// Short name of the plugin, this property is the name of the tab
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Destroy plugin instance as result of CreateInstance() call
		/// </summary>
		void DestroyInstance();

		/// <summary>
		/// Create plugin instance
		/// </summary>
		/// <param name="ctx">current context</param>
		IPlugin CreateInstance(IPluginContext ctx);

		/// <summary>
		/// Returns the plugin instance created by CreateInstance()
		/// </summary>
		IPlugin GetInstance();
	}
}
