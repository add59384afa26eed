namespace PluginInterface
{
	/// <summary>
	/// Base class of the plugin factories: creates one instance of T through its
	/// (IPluginContext) constructor and keeps it.
	/// </summary>
	public abstract class PluginFactory<T> : IPluginFactory where T : IPlugin
	{
		T _instance;

		protected PluginFactory(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public IPlugin CreateInstance(IPluginContext ctx)
		{
			_instance = (T)System.Activator.CreateInstance(typeof(T), ctx);
			return _instance;
		}

		public IPlugin GetInstance()
		{
			return _instance;
		}

		public void DestroyInstance()
		{
			_instance = default(T);
		}
	}
}
