using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using PluginMeasurement;
using Xunit;

namespace Tests
{
	/// <summary>FakeHost that also notes the plain calls (SetMenuEnabled ...) it gets.</summary>
	class MeasureHost : FakeHost
	{
		public List<string> Calls = new List<string>();
		public MeasureHost() : base(typeof(PluginInterface.IPluginContext)) { }
		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			Calls.Add(call.MethodName + "(" + string.Join(",", call.Args) + ")");
			if (call.MethodName != "AddMenuComboBox") return base.Invoke(msg);
			var combo = new FakeHost(typeof(PluginInterface.IMenuComboBox));
			combo.Values["Items"] = new ComboBox().Items;
			Children.Add(new KeyValuePair<string, FakeHost>(string.Join("/", call.Args), combo));
			return new ReturnMessage(combo.GetTransparentProxy(), call.Args, call.ArgCount, call.LogicalCallContext, call);
		}
	}

	/// <summary>Measurement keeps objects and configurations in statics: one plug-in at a time.</summary>
	public class MeasurementTests : IDisposable
	{
		static readonly string ProgramPath = Path.Combine(Path.GetTempPath(), "measurement-tests");
		MeasureHost _host = new MeasureHost();
		PluginMeasurement.PluginMeasurement _plugin;

		public MeasurementTests()
		{
			if (Directory.Exists(ProgramPath)) Directory.Delete(ProgramPath, true);
			Directory.CreateDirectory(ProgramPath);
			_host.Values["ProgramPath"] = ProgramPath;
			_host.Values["LiveView"] = new Control { Width = 640, Height = 480 };
			_host.Values["LiveViewSize"] = new Size(640, 480);
			_plugin = new PluginMeasurement.PluginMeasurement(_host.Get<PluginInterface.IPluginContext>());
			_plugin.OnLoad();
		}

		public void Dispose()
		{
			_plugin.OnClose();
		}

		[Fact]
		public void TabWithGroupsStartsDisabled()
		{
			var groups = _host.Children.Select(c => c.Key.Split('/')[1]).Distinct().ToList();
			Assert.Equal(new[] { "工具", "视图", "配置", "编辑" }.OrderBy(s => s), groups.OrderBy(s => s));
			Assert.Contains("SetMenuEnabled(测量,False)", _host.Calls);
		}
	}
}
