/*
 * Runs the program's MainForm on the simulated camera with Lua scripts written into its Drawing
 * folder, drives controls by invoking their protected On methods, and checks results through Save
 * Image files, the script editor's private fields and a state file a script writes. Each test gets
 * a process-specific data folder through XDG_DATA_HOME, deleted again in Dispose. File dialogs and
 * message boxes are answered by WinForms timers polling Application.OpenForms, so each answer is
 * set up before the click that opens the dialog. FakeHost is a RealProxy double that records
 * setters and event handlers and hands out child doubles.
 */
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
using Xunit;

namespace Tests
{
	/// <summary>
	/// Host double for the Drawing plug-in: answers properties and methods from Values (a Func is called with the arguments; set_X stores X),
	/// keeps event handlers, maps points 1:1 and hands out a double for every interface result.
	/// </summary>
	class FakeHost : RealProxy
	{
		/// <summary>
		/// Values answers getters and methods by name, Handlers keeps combined event delegates per
		/// event, and Children keeps each created child double under its call's arguments.
		/// </summary>
		public Dictionary<string, object> Values = new Dictionary<string, object>();
		public Dictionary<string, Delegate> Handlers = new Dictionary<string, Delegate>();
		public List<KeyValuePair<string, FakeHost>> Children = new List<KeyValuePair<string, FakeHost>>();

		public FakeHost(Type t) : base(t) { }

		public T Get<T>() { return (T)GetTransparentProxy(); }

		/// <summary>
		/// Returns the first child whose argument key contains arg; First throws if none does.
		/// </summary>
		public FakeHost Child(string arg) { return Children.First(c => c.Key.Contains(arg)).Value; }

		public void Raise(string evt, object sender, EventArgs e) { Handlers[evt].DynamicInvoke(sender, e); }

		/// <summary>
		/// The member name is the text after the first underscore, so get_Zoom, set_Zoom and
		/// add_Zoom all map to Zoom; with no underscore IndexOf gives -1 and the whole name is
		/// kept. Checks run in order: event add, setter, stored value, PointFrom methods, interface
		/// results, value types, and otherwise null.
		/// </summary>
		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			var m = (MethodInfo)call.MethodBase;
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
				var child = new FakeHost(m.ReturnType);
				// The key joins the call's arguments with "/", so arguments ("a", 3) give "a/3".
				Children.Add(new KeyValuePair<string, FakeHost>(string.Join("/", call.Args), child));
				ret = child.GetTransparentProxy();
			}
			else if (m.ReturnType.IsValueType && m.ReturnType != typeof(void))
				ret = Activator.CreateInstance(m.ReturnType);
			// Echoes the arguments back with the result, as ReturnMessage needs for a completed
			// call.
			return new ReturnMessage(ret, call.Args, call.ArgCount, call.LogicalCallContext, call);
		}
	}

	/// <summary>
	/// Runs the program with the simulated camera, its plug-ins loaded from Plugins/, and works it
	/// through its controls as a user would. The program keeps its files in
	/// LocalApplicationData/Viewer, here under a fresh folder for each test.
	/// </summary>
	public class DrawingTests : IDisposable
	{
		const string Camera = "Simulated Camera (SIM0001)";
		/// <summary>
		/// The process id in the name keeps separate test processes out of each other's folders.
		/// </summary>
		static readonly string DataHome = Path.Combine(Path.GetTempPath(), "drawing-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
		static readonly string ScriptPath = Path.Combine(DataHome, "Viewer", "Drawing");
		/// <summary>
		/// Static, so saved images are numbered saved0.png, saved1.png and on across every test in
		/// the process.
		/// </summary>
		static int _saved;
		readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
		Viewer.MainForm _form;

		public DrawingTests()
		{
			if (Directory.Exists(DataHome)) Directory.Delete(DataHome, true);
			Directory.CreateDirectory(ScriptPath);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
		}

		/// <summary>Leaves no scripts for the next window the test process opens.</summary>
		public void Dispose()
		{
			// The window is closed before its data folder is deleted and XDG_DATA_HOME restored.
			Close();
			Directory.Delete(DataHome, true);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
			// the log stays in this folder (a static): the next window starts its own
			typeof(Util.Log).GetField("_initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		}

		/// <summary>Starts the program; the scripts are enabled, in this order.</summary>
		void Start(params string[] scripts)
		{
			// Scripts are named s0.lua, s1.lua and on; scripts.xml lists them in that order, all
			// enabled, and is written only when there is at least one script.
			for (int i = 0; i < scripts.Length; i++)
				File.WriteAllText(Path.Combine(ScriptPath, "s" + i + ".lua"), scripts[i]);
			if (scripts.Length > 0)
				File.WriteAllText(Path.Combine(ScriptPath, "scripts.xml"),
					"<ArrayOfScriptItem>" + string.Concat(scripts.Select((s, i) => "<ScriptItem><FileName>s" + i + ".lua</FileName><Enabled>true</Enabled></ScriptItem>")) + "</ArrayOfScriptItem>");
			_form = new Viewer.MainForm(Camera);
			_form.Show();
			// The 1.5 seconds of pumping let the window load its plug-ins and render frames before
			// the test acts.
			Wait(1500);
		}

		void Close()
		{
			if (_form == null) return;
			_form.Close();
			_form.Dispose();
			_form = null;
		}

		static void Wait(int ms)
		{
			// Pumps messages every 10 ms until the deadline; timers, rendering and dialog answers
			// advance only while this runs.
			for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10))
				Application.DoEvents();
		}

		Control Item(string name)
		{
			return _form.Controls.Find(name, true).First();
		}

		/// <summary>Raises a control's event as the user's click, key or mouse does.</summary>
		static void On(Control c, string evt, EventArgs e)
		{
			// Finds the protected On method whose single parameter is exactly e's type, so
			// "MouseDown" with MouseEventArgs calls OnMouseDown(MouseEventArgs), then pumps for
			// 300 ms.
			typeof(Control).GetMethod("On" + evt, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
			Wait(300);
		}

		void Mouse(string evt, MouseButtons button, float x, float y)
		{
			// Takes data coordinates and converts them to live-view window coordinates through the
			// form, rounding to whole pixels.
			var p = Point.Round(_form.WindowPointFromDataPoint(new PointF(x, y)));
			On(_form.LiveView, "Mouse" + evt, new MouseEventArgs(button, 1, p.X, p.Y, 0));
		}

		/// <summary>Answers the next file dialog with the file, as a user types its name and presses the button.</summary>
		internal static void AnswerFileDialog(string file)
		{
			// The timer disposes itself on the first DialogForm it finds, so it answers one dialog
			// only.
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm");
				if (dialog == null) return;
				timer.Dispose();
				// The file name goes into the one control whose type is exactly ComboBox and whose
				// style is DropDown, and the Save or Open button then confirms it.
				All(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
				All(dialog).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
			};
			timer.Start();
		}

		/// <summary>Save Image: the shown frame with the plug-ins' overlays.</summary>
		Bitmap SavedImage()
		{
			// A fresh name each call; the saved file is copied into a new Bitmap so the returned
			// image does not keep the file open.
			string file = Path.Combine(DataHome, "saved" + _saved++ + ".png");
			AnswerFileDialog(file);
			On(Item("Save Image"), "Click", EventArgs.Empty);
			using (var saved = new Bitmap(file))
				return new Bitmap(saved);
		}

		static T Field<T>(object o, string name)
		{
			// Reads a private instance field by name; a wrong name makes GetField return null and
			// the call throw.
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static Form OpenForm(string text)
		{
			// Last picks the most recently opened form with that title.
			return Application.OpenForms.Cast<Form>().Last(f => f.Text == text);
		}

		static IEnumerable<Control> All(Control c)
		{
			// Depth-first: each control comes before its own children, all levels down.
			return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
		}

		static void Click(Form f, string text)
		{
			All(f).OfType<Button>().First(b => b.Text == text).PerformClick();
			Wait(300);
		}

		static int Argb(Bitmap bmp, int x, int y)
		{
			return bmp.GetPixel(x, y).ToArgb();
		}

		static string[] Listed(Form editor)
		{
			return Field<CheckedListBox>(editor, "_lstScripts").Items.Cast<object>().Select(o => o.ToString()).ToArray();
		}

		/// <summary>
		/// Both draw a 10x10 square at (0, 100), so pixel (5, 105) shows whichever enabled script
		/// draws last.
		/// </summary>
		const string Red = "function OnRender() SetColor(255, 0, 0) DrawFilledRectangle(0, 100, 10, 10) end";
		const string Blue = "function OnRender() SetColor(0, 0, 255) DrawFilledRectangle(0, 100, 10, 10) end";

		[Fact]
		public void EditorCreatesSavesAppliesMovesAndDeletesScriptsAndShowsErrors()
		{
			Start();
			On(Item("Edit Scripts"), "Click", EventArgs.Empty);
			var editor = OpenForm("Script Editor");
			// the shown editor is the one placed over the program
			Assert.Equal(FormStartPosition.CenterParent, editor.StartPosition);
			var source = Field<TextBox>(editor, "_txtSource");
			var error = Field<TextBox>(editor, "_txtError");
			Field<TextBox>(editor, "_txtName").Text = "red";
			Click(editor, "New");
			Assert.True(File.Exists(Path.Combine(ScriptPath, "red.lua")));
			source.Text = Red;
			Click(editor, "Save");
			Assert.Equal(Red, File.ReadAllText(Path.Combine(ScriptPath, "red.lua")));
			Click(editor, "Apply");
			using (var bmp = SavedImage())
				Assert.Equal(Color.Red.ToArgb(), Argb(bmp, 5, 105));

			// A script that does not parse reports an error naming its file.
			source.Text = "function OnRender( DrawLine(0 end";
			Click(editor, "Apply");
			Assert.Contains("red.lua", error.Text);
			// an error that only the live view meets reaches the editor from its render loop
			source.Text = "function OnRender() if DeviceWidth() > 0 then NoSuchFunction() end end";
			Click(editor, "Apply");
			Wait(500);
			Assert.Contains("NoSuchFunction", error.Text);

			Field<TextBox>(editor, "_txtName").Text = "blue";
			Click(editor, "New");
			Click(editor, "Up");
			// Up moves blue above red, Down moves it back, and Delete then removes blue.
			Assert.Equal(new[] { "blue.lua", "red.lua" }, Listed(editor));
			Click(editor, "Down");
			Assert.Equal(new[] { "red.lua", "blue.lua" }, Listed(editor));
			Click(editor, "Delete");
			Assert.Equal(new[] { "red.lua" }, Listed(editor));
		}

		[Fact]
		public void ScriptDrawsWithGraphicsApi()
		{
			// Points checked below: (10, 110) inside the red 20x20 square, (30, 140) on the 3-wide
			// blue line, (600, 105) in the green bar, and the yellow dot drawn around the mouse
			// while button 1 is down.
			Start(@"function OnRender()
				SetColor(255, 255, 255) DrawText('text', 300, 300)
				SetColor(255, 0, 0) DrawFilledRectangle(0, 100, 20, 20)
				SetColor(0, 0, 255) SetLineWidth(3) DrawLine(0, 140, 63, 140)
				SetColor(0, 255, 0) DrawFilledRectangle(30, 100, GraphicsWidth() - 30, 10)
				SetColor(0, 0, 255) DrawCircle(300, 250, 100, 20)
				if MouseDown(1) then SetColor(255, 255, 0) DrawFilledCircle(MouseX() - 2, MouseY() - 2, 4, 4) end
				if MouseDown(3) and not MouseDown(1) then SetColor(255, 0, 255) DrawFilledRectangle(0, 200, 10, 10) end
			end");
			var p = Point.Round(_form.WindowPointFromDataPoint(new PointF(200, 200)));
			On(_form.LiveView, "MouseMove", new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
			On(_form.LiveView, "MouseDown", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
			using (var bmp = SavedImage())
			{
				Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), Argb(bmp, 10, 110));
				Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), Argb(bmp, 30, 140));
				Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), Argb(bmp, 600, 105));
				// the oval fits its box (window points, as on screen): its left and bottom ends are drawn, nothing above the box
				Func<float, float, bool> blue = (x, y) => { var q = Point.Round(_form.DataPointFromWindowPoint(new PointF(x, y))); var c = bmp.GetPixel(q.X, q.Y); return c.B > 160 && c.R < 64 && c.G < 64; };
				// The box starts at (300, 250) and is 100 by 20, so (300, 260) is its left end,
				// (350, 270) its bottom and (350, 209) lies above it.
				Assert.True(blue(300, 260));
				Assert.True(blue(350, 270));
				Assert.False(blue(350, 209));
				Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), Argb(bmp, p.X, p.Y));
				// No magenta while button 1 is still held, because the script draws it only when
				// button 1 is up.
				Assert.NotEqual(Color.Magenta.ToArgb(), Argb(bmp, 5, 205));
			}
			// Releasing the left button and pressing the middle one makes MouseDown(3) true alone,
			// so the magenta square appears.
			On(_form.LiveView, "MouseUp", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
			On(_form.LiveView, "MouseDown", new MouseEventArgs(MouseButtons.Middle, 1, p.X, p.Y, 0));
			using (var bmp = SavedImage())
				Assert.Equal(Color.Magenta.ToArgb(), Argb(bmp, 5, 205));
		}

		[Fact]
		public void ScriptsListEnablesScriptsAndOrderSurvivesRestart()
		{
			Start(Red, Blue);
			// Blue is enabled second and draws last, so it covers red.
			using (var bmp = SavedImage())
				Assert.Equal(Color.Blue.ToArgb(), Argb(bmp, 5, 105));
			((Viewer.MenuListButton)Item("Scripts")).ClickItem(1, new Viewer.MenuListItem { Object = "s1.lua", Checked = true });
			using (var bmp = SavedImage())
				Assert.Equal(Color.Red.ToArgb(), Argb(bmp, 5, 105));
			On(Item("Edit Scripts"), "Click", EventArgs.Empty);
			// Down reorders the list to s1.lua, s0.lua, which the restart below must keep along
			// with which entry is checked.
			Click(OpenForm("Script Editor"), "Down");

			Close();
			Start();
			On(Item("Edit Scripts"), "Click", EventArgs.Empty);
			var editor = OpenForm("Script Editor");
			Assert.Equal(new[] { "s1.lua", "s0.lua" }, Listed(editor));
			Assert.Equal(new[] { 1 }, Field<CheckedListBox>(editor, "_lstScripts").CheckedIndices.Cast<int>());
			using (var bmp = SavedImage())
				Assert.Equal(Color.Red.ToArgb(), Argb(bmp, 5, 105));
		}

		[Fact]
		public void GuiWindowEventsReachTheScript()
		{
			// Expected square colour after the clicks: one click gives red 50, slider 4 gives
			// green 40 and number 7 gives blue 70; the untouched handler-free spinner set to 5
			// gives the third square blue 50.
			Start(@"clicks = 0
			function OnLoad()
				w = CreateWindow('Script Window', 10, 10, 300, 220, 0, 0)
				b = CreateButton('Go', 10, 10, 80, 24, w, 0)
				CreateLabel('Label', 10, 40, 80, 20, w)
				t = CreateTextField('typed', 10, 70, 80, 20, w)
				s = CreateSlider(10, 100, 150, 40, w)
				n = CreateNumericUpDown(10, 150, 80, 20, w)
				m = CreateNumericUpDown(100, 150, 80, 20, w)
				AddClickEvent(b, function() clicks = clicks + 1 end)
				AddValueChanged(s, function() slider = SliderValue(s) end)
				AddValueChanged(n, function() number = NumericUpDownValue(n) end)
				CreateWindow('Inner', 200, 10, 80, 60, w, 0)
			end
			function OnRender()
				SetColor(clicks * 50, (slider or 0) * 10, (number or 0) * 10) DrawFilledRectangle(0, 100, 10, 10)
				if GadgetText(t) == 'typed' then DrawFilledRectangle(20, 100, 10, 10) end
				SetColor(0, 0, NumericUpDownValue(m) * 10) DrawFilledRectangle(40, 100, 10, 10)
			end");
			var window = OpenForm("Script Window");
			Assert.Contains(All(window).OfType<Label>(), l => l.Text == "Label");
			// a window made with a group shows inside it
			Assert.True(All(window).OfType<Form>().Single(f => f.Text == "Inner").Visible);
			Click(window, "Go");
			All(window).OfType<TrackBar>().Single().Value = 4;
			All(window).OfType<NumericUpDown>().First().Value = 7;
			// one the script has no handler on still gives its value
			All(window).OfType<NumericUpDown>().Last().Value = 5;
			Wait(300);
			using (var bmp = SavedImage())
			{
				Assert.Equal(Color.FromArgb(50, 40, 70).ToArgb(), Argb(bmp, 5, 105));
				Assert.Equal(Color.FromArgb(50, 40, 70).ToArgb(), Argb(bmp, 25, 105));
				Assert.Equal(Color.FromArgb(0, 0, 50).ToArgb(), Argb(bmp, 45, 105));
			}
		}

		[Fact]
		public void DeviceApiSavesImageAndReadsDeviceAndLiveView()
		{
			string roi = Path.Combine(DataHome, "roi.png");
			// the first save fails (an empty region): its error is shown and the next save is served
			AnswerFileDialog(Path.Combine(DataHome, "empty.png"));
			var error = new System.Windows.Forms.Timer { Interval = 100 };
			error.Tick += (s, e) =>
			{
				var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
				if (box == null) return;
				error.Stop();
				box.DialogResult = DialogResult.OK;
				AnswerFileDialog(roi);
			};
			error.Start();
			Start(@"function OnRender()
				info = DeviceName() .. '|' .. DeviceVideoFormat() .. '|' .. DeviceWidth() .. 'x' .. DeviceHeight()
				angle = LiveViewAngle()
				view = angle .. '|' .. tostring(LiveViewHFlip()) .. '|' .. tostring(LiveViewVFlip()) .. '|' .. LiveViewWidth() .. 'x' .. LiveViewHeight()
				zoom = LiveViewZoomFactor() .. '|' .. LiveViewOriginX() .. '|' .. LiveViewOriginY()
				top = ReadPixel(5, 3, 0) below = ReadPixel(5, 30, 0)
				if angle == 90 and LiveViewZoomFactor() == lastZoom and not stored then SaveState() stored = true end
				lastZoom = LiveViewZoomFactor()
				-- the first frames come before the device opens; a save asked for then would block its close
				if not saved and DeviceWidth() > 0 then DeviceSaveImageRoi(0, 0, 0, 0) DeviceSaveImageRoi(0, 0, 32, 16) saved = true end
			end");
			On(Item("Flip H"), "Click", EventArgs.Empty);
			On(Item("Rotate Right"), "Click", EventArgs.Empty);
			// closing the window while the save is under way would block (the save thread is joined)
			for (int i = 0; i < 100 && !File.Exists(roi); i++) Wait(100);
			error.Dispose();
			using (var bmp = new Bitmap(roi))
				Assert.Equal(new Size(32, 16), bmp.Size);
			// The state file is comma-separated name:type=value pairs; each key is the text before
			// the first '=' and its value the rest.
			var state = File.ReadAllText(Path.Combine(ScriptPath, "s0.lua_state.txt")).Split(',')
				.ToDictionary(v => v.Substring(0, v.IndexOf('=')), v => v.Substring(v.IndexOf('=') + 1));
			Assert.Equal(_form.Device.Name + "|" + _form.Device.VideoFormat + "|640x480", state["info:string"]);
			// Flip H and Rotate Right give angle 90.0, horizontal flip true and vertical flip
			// false.
			Assert.Equal("90.0|true|false|" + _form.LiveViewSize.Width + "x" + _form.LiveViewSize.Height, state["view:string"]);
			var zoom = state["zoom:string"].Split('|').Select(float.Parse).ToArray();
			Assert.Equal(new[] { _form.LiveViewZoomfactor, _form.LiveViewOrigin.X, _form.LiveViewOrigin.Y }, zoom);
			// the red band along the top has no blue; the grey below has
			Assert.Equal("0", state["top:number"]);
			Assert.NotEqual("0", state["below:number"]);
		}

		static string RedSquareFile()
		{
			string file = Path.Combine(DataHome, "square.png");
			using (var bmp = new Bitmap(10, 10))
			{
				using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
				bmp.Save(file);
			}
			return file;
		}

		/// <summary>Selects the overlay by clicking it and deletes it with the Delete key.</summary>
		void DeleteOverlayAt(float x, float y)
		{
			Mouse("Move", MouseButtons.None, x, y);
			Mouse("Down", MouseButtons.Left, x, y);
			Mouse("Up", MouseButtons.Left, x, y);
			On(_form.LiveView, "KeyDown", new KeyEventArgs(Keys.Delete));
		}

		[Fact]
		public void ImportedImageIsSelectedDraggedChangedAndDeleted()
		{
			Start();
			AnswerFileDialog(RedSquareFile());
			On(Item("Import Image"), "Click", EventArgs.Empty);
			// Dragging from (5, 5) to (25, 105) moves the image from the origin by (20, 100),
			// which the Properties dialog then shows as its position.
			Mouse("Move", MouseButtons.None, 5, 5);
			Mouse("Down", MouseButtons.Left, 5, 5);
			Mouse("Move", MouseButtons.Left, 25, 105);
			Mouse("Up", MouseButtons.Left, 25, 105);

			On(Item("Properties"), "Click", EventArgs.Empty);
			var dialog = OpenForm("Properties");
			Assert.Equal(new[] { 20m, 100m }, new[] { "_numX", "_numY" }.Select(f => Math.Round(Field<NumericUpDown>(dialog, f).Value)));
			// Setting X to 300 moves the image right away, so its red covers (305, 105).
			Field<NumericUpDown>(dialog, "_numX").Value = 300;
			using (var bmp = SavedImage())
				Assert.Equal(Color.Red.ToArgb(), Argb(bmp, 305, 105));

			DeleteOverlayAt(305, 105);
			using (var bmp = SavedImage())
				Assert.NotEqual(Color.Red.ToArgb(), Argb(bmp, 305, 105));
		}

		[Fact]
		public void ImportedJpegShowsInTheLiveView()
		{
			Start();
			string file = Path.Combine(DataHome, "green.jpg");
			using (var bmp = new Bitmap(20, 20))
			{
				using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Lime);
				bmp.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			AnswerFileDialog(file);
			On(Item("Import Image"), "Click", EventArgs.Empty);
			Wait(500);
			// The pixel is read from the screen, since the shown live view, not Save Image, is
			// checked here.
			var p = Point.Round(_form.LiveView.PointToScreen(Point.Round(_form.WindowPointFromDataPoint(new PointF(10, 10)))));
			using (var shown = new Bitmap(1, 1))
			{
				using (var g = Graphics.FromImage(shown)) g.CopyFromScreen(p, Point.Empty, shown.Size);
				var c = shown.GetPixel(0, 0);
				// Wide limits allow for the JPEG's colour shift.
				Assert.True(c.R < 30 && c.G > 225 && c.B < 30, c.ToString());
			}
			DeleteOverlayAt(10, 10);
		}

		[Fact]
		public void SavedImageCarriesOverlaysAndScriptDrawings()
		{
			// Blue at half alpha at x 60, then opaque blue at x 40 after SetAlpha(1).
			Start("function OnRender() SetColor(0, 0, 255) SetAlpha(0.5) DrawFilledRectangle(60, 100, 10, 10) SetAlpha(1) DrawText('text', 100, 200) DrawFilledRectangle(40, 100, 10, 10) end");
			string green = Path.Combine(DataHome, "green.png");
			using (var bmp = new Bitmap(20, 20))
			{
				using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Lime);
				bmp.Save(green);
			}
			// both selected files are imported
			AnswerFileDialog("\"" + green + "\" \"" + RedSquareFile() + "\"");
			On(Item("Import Image"), "Click", EventArgs.Empty);
			using (var bmp = SavedImage())
			{
				Assert.Equal(Color.Red.ToArgb(), Argb(bmp, 5, 5));
				Assert.Equal(Color.Lime.ToArgb(), Argb(bmp, 15, 15));
				Assert.Equal(Color.Blue.ToArgb(), Argb(bmp, 45, 105));
				// the picture stays under the overlay, and the half-transparent drawing blends over it
				Assert.Equal(255, bmp.GetPixel(300, 300).A);
				Assert.Equal(255, bmp.GetPixel(65, 105).A);
			}
			// Removes both imported overlays before the window closes.
			DeleteOverlayAt(5, 5);
			DeleteOverlayAt(15, 15);
		}
	}
}
