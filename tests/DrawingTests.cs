using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows.Forms;
using PluginDrawing;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Host double for the Drawing plug-in: answers properties and methods from Values (a Func is called with the arguments; set_X stores X),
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
				ret = Values[name] is Func<object[], object> f ? f(call.Args) : Values[name];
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
		const string Camera = "Simulated Camera (SIM0001)";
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
			_host.Values["LiveViewZoomfactor"] = 1f;
			_host.Values["GetExternalValue"] = 96f;
		}

		public void Dispose()
		{
			if (_plugin != null) _plugin.OnClose();
		}

		void Load(params string[] scripts)
		{
			for (int i = 0; i < scripts.Length; i++)
				File.WriteAllText(Path.Combine(ScriptPath, "s" + i + ".lua"), scripts[i]);
			if (scripts.Length > 0)
				File.WriteAllText(Path.Combine(ScriptPath, "scripts.xml"),
					"<ArrayOfScriptItem>" + string.Concat(scripts.Select((s, i) => "<ScriptItem><FileName>s" + i + ".lua</FileName><Enabled>true</Enabled></ScriptItem>")) + "</ArrayOfScriptItem>");
			_plugin = new PluginDrawing.PluginDrawing(_host.Get<PluginInterface.IPluginContext>());
			_plugin.OnLoad();
		}

		/// <summary>The image the program saves: the plug-in's overlay rendered into it.</summary>
		Bitmap Render()
		{
			var bmp = new Bitmap(64, 48);
			_plugin.RenderOverlay(bmp);
			return bmp;
		}

		/// <summary>One live view frame: the overlay event the live view raises, then pending UI work.</summary>
		Bitmap Frame()
		{
			var bmp = new Bitmap(64, 48);
			using (var r = PluginInterface.GDIRenderer.FromImage(bmp))
				_host.Raise("LiveViewRenderOverlay", null, new PluginInterface.RenderOverlayEventArgs(r));
			Application.DoEvents();
			return bmp;
		}

		static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static Form OpenForm(string text)
		{
			return Application.OpenForms.Cast<Form>().Last(f => f.Text == text);
		}

		static IEnumerable<Control> All(Control c)
		{
			return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
		}

		static void Click(Form f, string text)
		{
			All(f).OfType<Button>().First(b => b.Text == text).PerformClick();
		}

		static int Argb(Bitmap bmp, int x, int y)
		{
			return bmp.GetPixel(x, y).ToArgb();
		}

		const string Red = "function OnRender() SetColor(255, 0, 0) DrawFilledRectangle(0, 0, 10, 10) end";
		const string Blue = "function OnRender() SetColor(0, 0, 255) DrawFilledRectangle(0, 0, 10, 10) end";

		[Fact]
		public void EditorCreatesSavesAppliesMovesAndDeletesScriptsAndShowsErrors()
		{
			Load();
			_host.Child("Edit Scripts").Raise("Click", null, EventArgs.Empty);
			var editor = OpenForm("Script Editor");
			var source = Field<TextBox>(editor, "_txtSource");
			var error = Field<TextBox>(editor, "_txtError");
			Field<TextBox>(editor, "_txtName").Text = "red";
			Click(editor, "New");
			Assert.True(File.Exists(Path.Combine(ScriptPath, "red.lua")));
			source.Text = Red;
			Click(editor, "Save");
			Assert.Equal(Red, File.ReadAllText(Path.Combine(ScriptPath, "red.lua")));
			Click(editor, "Apply");
			using (var bmp = Frame())
				Assert.Equal(Color.Red.ToArgb(), Argb(bmp, 5, 5));

			source.Text = "function OnRender( DrawLine(0 end";
			Click(editor, "Apply");
			Assert.Contains("red.lua", error.Text);
			// an error only the live view meets reaches the editor from the render loop
			source.Text = "function OnRender() if GraphicsWidth() == 64 then NoSuchFunction() end end";
			Click(editor, "Apply");
			Frame().Dispose();
			Assert.Contains("NoSuchFunction", error.Text);

			Field<TextBox>(editor, "_txtName").Text = "blue";
			Click(editor, "New");
			Click(editor, "Up");
			Assert.Equal(new[] { "blue.lua", "red.lua" }, LuaScriptManager.Items.Select(i => i.FileName));
			Click(editor, "Down");
			Assert.Equal(new[] { "red.lua", "blue.lua" }, LuaScriptManager.Items.Select(i => i.FileName));
			Click(editor, "Delete");
			Assert.Equal(new[] { "red.lua" }, LuaScriptManager.Items.Select(i => i.FileName));
			editor.Close();
		}

		[Fact]
		public void ScriptDrawsWithGraphicsApi()
		{
			Load(@"function OnRender()
				SetColor(255, 0, 0) DrawFilledRectangle(0, 0, 20, 20)
				SetColor(0, 0, 255) SetLineWidth(3) DrawLine(0, 40, 63, 40)
				SetColor(0, 255, 0) DrawFilledRectangle(30, 0, GraphicsWidth() - 30, 10)
				SetColor(255, 255, 255) DrawText('x', 40, 20)
				if MouseDown(1) then SetColor(255, 255, 0) DrawFilledCircle(MouseX() - 2, MouseY() - 2, 4, 4) end
			end");
			_plugin.OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, 10, 30, 0));
			_plugin.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 10, 30, 0));
			using (var bmp = Frame())
			{
				Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), Argb(bmp, 10, 10));
				Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), Argb(bmp, 30, 40));
				Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), Argb(bmp, 60, 5));
				Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), Argb(bmp, 10, 30));
				Assert.Equal(0, bmp.GetPixel(20, 30).A);
			}
		}

		[Fact]
		public void ScriptsListEnablesScriptsAndOrderSurvivesRestart()
		{
			Load(Red, Blue);
			using (var bmp = Frame())
				Assert.Equal(Color.Blue.ToArgb(), Argb(bmp, 5, 5));
			var item = new FakeHost(typeof(PluginInterface.IMenuListItem));
			item.Values["ToString"] = "s1.lua";
			item.Values["Checked"] = false;
			_host.Child("Edit/Scripts").Raise("ItemClick", item.Get<PluginInterface.IMenuListItem>(), EventArgs.Empty);
			using (var bmp = Frame())
				Assert.Equal(Color.Red.ToArgb(), Argb(bmp, 5, 5));

			LuaScriptManager.MoveDown(LuaScriptManager.Items[0]);
			_plugin.OnClose();
			Load();
			Assert.Equal(new[] { "s1.lua", "s0.lua" }, LuaScriptManager.Items.Select(i => i.FileName));
			Assert.Equal(new[] { false, true }, LuaScriptManager.Items.Select(i => i.Enabled));
			using (var bmp = Frame())
				Assert.Equal(Color.Red.ToArgb(), Argb(bmp, 5, 5));
		}

		[Fact]
		public void GuiWindowEventsReachTheScript()
		{
			Load(@"clicks = 0
			function OnLoad()
				w = CreateWindow('Script Window', 10, 10, 300, 220, 0, 0)
				b = CreateButton('Go', 10, 10, 80, 24, w, 0)
				CreateLabel('Label', 10, 40, 80, 20, w)
				t = CreateTextField('typed', 10, 70, 80, 20, w)
				s = CreateSlider(10, 100, 150, 40, w)
				n = CreateNumericUpDown(10, 150, 80, 20, w)
				AddClickEvent(b, function() clicks = clicks + 1 end)
				AddValueChanged(s, function() slider = SliderValue(s) end)
				AddValueChanged(n, function() number = NumericUpDownValue(n) end)
			end
			function OnRender()
				SetColor(clicks * 50, (slider or 0) * 10, (number or 0) * 10) DrawFilledRectangle(0, 0, 10, 10)
				if GadgetText(t) == 'typed' then DrawFilledRectangle(20, 0, 10, 10) end
			end");
			Application.DoEvents();
			var window = OpenForm("Script Window");
			Assert.Contains(All(window).OfType<Label>(), l => l.Text == "Label");
			Click(window, "Go");
			All(window).OfType<TrackBar>().Single().Value = 4;
			All(window).OfType<NumericUpDown>().Single().Value = 7;
			using (var bmp = Frame())
			{
				Assert.Equal(Color.FromArgb(50, 40, 70).ToArgb(), Argb(bmp, 5, 5));
				Assert.Equal(Color.FromArgb(50, 40, 70).ToArgb(), Argb(bmp, 25, 5));
			}
		}

		[Fact]
		public void DeviceApiSavesImageAndReadsDeviceAndLiveView()
		{
			using (var dev = new ImageSource.VideoCaptureDevice(Camera))
			using (var main = new Form())
			{
				var handle = main.Handle;
				Size saved = Size.Empty;
				_host.Values["Device"] = dev;
				_host.Values["MainForm"] = main;
				_host.Values["ShowSaveImageDialog"] = DialogResult.OK;
				_host.Values["SaveImage"] = new Func<object[], object>(a => { saved = ((Bitmap)a[0]).Size; return null; });
				_host.Values["LiveViewAngle"] = 90f;
				_host.Values["LiveViewZoomfactor"] = 2f;
				_host.Values["LiveViewOrigin"] = new PointF(3, 4);
				_host.Values["LiveViewHFlip"] = true;
				Load(@"function OnRender()
					info = DeviceName() .. '|' .. DeviceVideoFormat() .. '|' .. DeviceWidth() .. 'x' .. DeviceHeight()
					view = LiveViewAngle() .. '|' .. LiveViewZoomFactor() .. '|' .. LiveViewOriginX() .. '|' .. LiveViewOriginY() .. '|' .. tostring(LiveViewHFlip()) .. '|' .. tostring(LiveViewVFlip()) .. '|' .. LiveViewWidth() .. 'x' .. LiveViewHeight()
					top = ReadPixel(5, 3, 0) below = ReadPixel(5, 30, 0)
					SaveState()
					if not saved then DeviceSaveImageRoi(0, 0, 32, 16) saved = true end
				end");
				dev.Start();
				_host.Raise("DeviceChanged", null, EventArgs.Empty);
				Thread.Sleep(500);
				Frame().Dispose();
				for (int i = 0; i < 500 && saved.IsEmpty; i++) { Application.DoEvents(); Thread.Sleep(10); }
				dev.Stop();
				Assert.Equal(new Size(32, 16), saved);
				var state = File.ReadAllText(Path.Combine(ScriptPath, "s0.lua_state.txt"));
				Assert.Contains("info:string=" + dev.Name + "|" + dev.VideoFormat + "|640x480", state);
				Assert.Contains("view:string=90.0|2.0|3.0|4.0|true|false|64x48", state);
				// the red band along the top has no blue; the grey below has
				Assert.Contains("top:number=0,", state);
				Assert.DoesNotContain("below:number=0,", state);
			}
		}
	
		static string RedSquareFile()
		{
			string file = Path.Combine(ProgramPath, "square.png");
			using (var bmp = new Bitmap(10, 10))
			{
				using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
				bmp.Save(file);
			}
			return file;
		}

		[Fact]
		public void ImportedImageIsSelectedDraggedChangedAndDeleted()
		{
			using (var dev = new ImageSource.VideoCaptureDevice(Camera))
			{
				_host.Values["Device"] = dev;
				Load();
				_host.Raise("DeviceChanged", null, EventArgs.Empty);
				// what Import Image does with the file its dialog returns
				var obj = DrawingManager.CreateImageDrawingObj(RedSquareFile());
				_plugin.OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0));
				Frame().Dispose();
				_plugin.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				Frame().Dispose();
				Assert.Same(obj, DrawingManager.SelectedObject);
				_plugin.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 25, 15, 0));
				Frame().Dispose();
				_plugin.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 25, 15, 0));
				Assert.Equal(new PointF(20, 10), obj.Location);

				_host.Child("Properties").Raise("Click", null, EventArgs.Empty);
				var dialog = OpenForm("Properties");
				Field<NumericUpDown>(dialog, "_numX").Value = 30;
				Field<NumericUpDown>(dialog, "_numAlpha").Value = 0.5m;
				Assert.Equal(new PointF(30, 10), obj.Location);
				Assert.Equal(0.5f, obj.Alpha);
				dialog.Close();

				_host.Raise("LiveViewKeyDown", null, new KeyEventArgs(Keys.Delete));
				Assert.Null(DrawingManager.Pick(new Point(35, 15)));
			}
		}

		[Fact]
		public void SavedImageCarriesOverlaysAndScriptDrawings()
		{
			Load("function OnRender() SetColor(0, 0, 255) DrawFilledRectangle(40, 20, 10, 10) end");
			var obj = DrawingManager.CreateImageDrawingObj(RedSquareFile());
			obj.Location = new PointF(5, 5);
			using (var bmp = Render())
			{
				Assert.Equal(Color.Red.ToArgb(), Argb(bmp, 10, 10));
				Assert.Equal(Color.Blue.ToArgb(), Argb(bmp, 45, 25));
				Assert.Equal(0, bmp.GetPixel(2, 2).A);
			}
			DrawingManager.DeleteObject(obj);
		}
	}
}
