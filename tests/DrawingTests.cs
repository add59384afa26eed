using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using PluginDrawing;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Host double for the Drawing plug-in: answers properties from Values (set_X stores X),
	/// keeps event handlers, maps points 1:1 and hands out a double for every interface result
	/// (starting with a copy of its Values).
	/// </summary>
	class FakeHost : RealProxy
	{
		public Dictionary<string, object> Values = new Dictionary<string, object>();
		public Dictionary<string, Delegate> Handlers = new Dictionary<string, Delegate>();
		public List<KeyValuePair<string, FakeHost>> Children = new List<KeyValuePair<string, FakeHost>>();
		public List<IMethodCallMessage> Calls = new List<IMethodCallMessage>();

		public FakeHost(Type t) : base(t) { }

		public T Get<T>() { return (T)GetTransparentProxy(); }

		public FakeHost Child(string arg) { return Children.First(c => c.Key.Contains(arg)).Value; }

		public void Raise(string evt, object sender, EventArgs e) { Handlers[evt].DynamicInvoke(sender, e); }

		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			var m = (MethodInfo)call.MethodBase;
			lock (Calls) Calls.Add(call);
			string name = m.Name.Substring(m.Name.IndexOf('_') + 1);
			object ret = null;
			if (m.Name.StartsWith("add_"))
				Handlers[name] = Delegate.Combine(Handlers.ContainsKey(name) ? Handlers[name] : null, (Delegate)call.Args[0]);
			else if (m.Name.StartsWith("set_"))
				Values[name] = call.Args[0];
			else if (Values.ContainsKey(name))
				ret = Values[name];
			else if (m.Name.Contains("PointFrom"))
				ret = call.Args[0];
			else if (m.ReturnType.IsInterface)
			{
				var child = new FakeHost(m.ReturnType) { Values = new Dictionary<string, object>(Values) };
				Children.Add(new KeyValuePair<string, FakeHost>(string.Join("/", call.Args), child));
				ret = child.GetTransparentProxy();
			}
			else if (m.ReturnType.IsValueType && m.ReturnType != typeof(void))
				ret = Activator.CreateInstance(m.ReturnType);
			return new ReturnMessage(ret, call.Args, call.ArgCount, call.LogicalCallContext, call);
		}
	}

	/// <summary>
	/// The plug-in keeps its script list and path in statics, so one plug-in serves the class.
	/// </summary>
	public class DrawingTests : IDisposable
	{
		static readonly string ProgramPath = Path.Combine(Path.GetTempPath(), "drawing-tests");
		static readonly string ScriptPath = Path.Combine(ProgramPath, "Drawing");
		FakeHost _host = new FakeHost(typeof(PluginInterface.IPluginContext));
		PluginDrawing.PluginDrawing _plugin;

		public DrawingTests()
		{
			if (Directory.Exists(ProgramPath)) Directory.Delete(ProgramPath, true);
			Directory.CreateDirectory(ScriptPath);
			_host.Values["ProgramPath"] = ProgramPath;
			_host.Values["LiveViewSize"] = new Size(64, 48);
		}

		public void Dispose()
		{
			if (_plugin != null) _plugin.OnClose();
		}

		void Load(params string[] scripts)
		{
			for (int i = 0; i < scripts.Length; i++)
				File.WriteAllText(Path.Combine(ScriptPath, "s" + i + ".lua"), scripts[i]);
			File.WriteAllText(Path.Combine(ScriptPath, "scripts.xml"),
				"<ArrayOfScriptItem>" + string.Concat(scripts.Select((s, i) => "<ScriptItem><FileName>s" + i + ".lua</FileName><Enabled>true</Enabled></ScriptItem>")) + "</ArrayOfScriptItem>");
			_plugin = new PluginDrawing.PluginDrawing(_host.Get<PluginInterface.IPluginContext>());
			_plugin.OnLoad();
		}

		Bitmap Render()
		{
			var bmp = new Bitmap(64, 48);
			_plugin.RenderOverlay(bmp);
			return bmp;
		}

		[Fact]
		public void ScriptDrawsWithGraphicsApi()
		{
			Load(@"function OnRender()
				SetColor(255, 0, 0) DrawFilledRectangle(0, 0, 20, 20)
				SetColor(0, 0, 255) SetLineWidth(3) DrawLine(0, 40, 63, 40)
				SetColor(0, 255, 0) DrawFilledRectangle(30, 0, GraphicsWidth() - 30, 10)
			end");
			using (var bmp = Render())
			{
				Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bmp.GetPixel(10, 10).ToArgb());
				Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), bmp.GetPixel(30, 40).ToArgb());
				Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), bmp.GetPixel(60, 5).ToArgb());
				Assert.Equal(0, bmp.GetPixel(10, 30).A);
			}
		}
	}
}
