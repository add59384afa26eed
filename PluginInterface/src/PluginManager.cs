/*
 * Static registry that loads plugin factories from .icp assemblies in the Plugins folder beside
 * the executable and drives plugin lifecycles. Discovery runs on the first read of PluginFactories
 * and is cached for the rest of the process. OnLoad creates EnabledPlugins, so it must run before
 * DestroyInstances. It creates all instances in priority order, then sets the language and calls
 * OnLoad on each, keeping only those that succeed.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

using Util;
using System.Windows.Forms;

namespace PluginInterface
{
	public static class PluginManager
	{
		#region Fields
		static Dictionary<string, IPluginFactory> _factoryDict;
		static List<string> _plugins; 
		static string _lang;

		public static IPluginContext Context { get; private set; }

		public static List<IPlugin> EnabledPlugins { get; private set; } 
		public static bool Initialized { get; private set; }
		#endregion // Fields

		#region Methods
		public static void Init(string lang)
		{
			_lang = lang;
			Initialized = true;
		}

		private static IEnumerable<IPluginFactory> PluginFactories
		{
			get
			{
				// Scans only when the dictionary is still null, so files added later are not
				// picked up.
				InitPlugins();
				return _factoryDict.Values;
			}
		}

		/// <summary>
		/// Call when destroying UI.
		/// </summary>
		public static void DestroyInstances()
		{
			// Calls OnClose on every enabled instance; one whose OnLoad failed was closed there.
			PluginFactories.ToList().ForEach(p => { if (EnabledPlugins.Contains(p.GetInstance())) p.GetInstance().OnClose(); p.DestroyInstance(); });
		}

		public static void SetLanguage(string lang)
		{
			_lang = lang;
		}

		public static void UpdatePlugins(IPluginContext pluginContext)
		{
			Context = pluginContext;
			PluginFactories.ToList().ForEach(p => p.GetInstance().UpdateContext(pluginContext));
		}

		public static void OnLoad(IPluginContext context)
		{
			Context = context;
			EnabledPlugins = new List<IPlugin>();
			// Each factory class must carry PluginExportAttribute because its first instance is
			// read directly. With PriorityIndex 0, PluginType.Drawing (1) and Video (2), factories
			// run in that order.
			var factories = (from factory in PluginFactories
							orderby (factory.GetType().GetCustomAttributes(typeof(PluginExportAttribute), false)[0] as PluginExportAttribute).PriorityIndex
							select factory).OfType<IPluginFactory>().ToList();

			// ToList creates every instance before any OnLoad runs, so a throwing CreateInstance
			// aborts the whole call with no plugin loaded.
			foreach (var plugin in (from pf in factories select pf.CreateInstance(context)).ToList())
			{
				try
				{
					plugin.SetLanguage(_lang);
					plugin.OnLoad();
					EnabledPlugins.Add(plugin);
				}
				catch (Exception)
				{
					// A plugin whose SetLanguage or OnLoad throws is closed and left out of
					// EnabledPlugins.
					plugin.OnClose();
				}
			}
		}
		#endregion // Methods

		#region Helpers
		private static void InitPlugins()
		{
			if (_factoryDict == null)
			{
				Log.WriteLine("InitPlugins");
				Log.WriteLine(Application.StartupPath + "\\Plugins");

				_plugins = new List<string>();
				_factoryDict = new Dictionary<string, IPluginFactory>();
				// A missing folder throws here, outside the per-file try. Because _factoryDict is
				// already assigned, no later call rescans.
				string[] files = Directory.GetFiles(Application.StartupPath + "//Plugins", "*.icp");
				foreach (string file in files)
				{
					string fileName = Path.GetFileName(file);
					Log.WriteLine("Try to load: " + fileName);
					try
					{
						string id = Path.GetFileName(file);
						// The id is the file name up to its first dot, so Ruler.Plugin.icp gives
						// Ruler. A second file with the same id makes Add throw, and the catch
						// logs it and keeps the first.
						id = id.Substring(0, id.IndexOf("."));
						IPluginFactory pf = CreateFactory(file);
						if (pf != null)
						{
							_plugins.Add(id);
							_factoryDict.Add(id, pf);
						}
						Log.WriteLine(fileName + "loaded successfully.");
					}
					catch (Exception e)
					{
						Log.WriteLine("Error while loading plugin.\n" + e.ToString());
					}
				}
				Log.WriteLine("--------------------");
			}
		}

		private static IPluginFactory CreateFactory(string file)
		{
			IPluginFactory result = null;

			Assembly assembly = Assembly.LoadFrom(file);
			if (assembly != null)
			{
				List<string> types = FindDerivedTypesFromAssembly(assembly, typeof(IPluginFactory), true);
				if (types != null)
				{
					foreach (string type in types)
					{
						String fileName = new FileInfo(file).Name;
						string id = fileName.Substring(0, fileName.IndexOf("."));
						// The type is resolved as id plus dot plus class name, so the factory
						// class must sit in a namespace equal to the file id. If several classes
						// qualify, the last one wins.
						Type itemToInstantiate = assembly.GetType(id + "." + type);
						if (itemToInstantiate != null)
						{
							result = (IPluginFactory)Activator.CreateInstance(itemToInstantiate);
						}
					}
				}
			}
			return result;
		}

		private static List<string> FindDerivedTypesFromAssembly(Assembly assembly, Type baseType, bool classOnly)
		{
			List<string> result = new List<string>();

			Type[] assemblyTypes = assembly.GetTypes();

			foreach (var item in assemblyTypes)
			{
				if (!classOnly || item.IsClass == true)
				{
					if (baseType.IsInterface == true)
					{
						// Lookup is by full interface name, so any class implementing
						// IPluginFactory passes, abstract ones included.
						Type interfaceType = item.GetInterface(baseType.FullName);
						if (interfaceType != null)
						{
							result.Add(item.Name);
						}
					}
					else if (item.IsSubclassOf(baseType))
					{
						result.Add(item.Name);
					}
				}
			}

			return result;
		}

		private static string CheckPlugin(string file)
		{
			if (File.Exists(file) == false) return null;
			return new FileInfo(file).Name;
		}
		#endregion // Helpers
	}

}
