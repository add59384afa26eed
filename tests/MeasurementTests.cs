/*
 * Drives the measurement plug-in through a fake program context and checks the plug-in's static
 * Measurement state. MeasureHost records each call the plug-in makes on the context and hands out
 * scriptable combo boxes. Tests press menu buttons by raising Click on child hosts, pass mouse
 * events straight to the plug-in, and raise the context's events for devices, keys, transforms and
 * overlay rendering. Each instance recreates a program directory, seeds the context's values,
 * resets two static file names and loads the plug-in. Dispose closes the plug-in and any opened
 * device. The tests cover menus, drawing tools, selection with undo, calibration and
 * configuration, the value table, files and overlay rendering.
 */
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
		/// <summary>
		/// Each entry is the method name followed by its arguments joined with commas, so a bool
		/// argument reads as True or False, as in "SetMenuEnabled(测量,False)".
		/// </summary>
		public List<string> Calls = new List<string>();
		public MeasureHost() : base(typeof(PluginInterface.IPluginContext)) { }
		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			Calls.Add(call.MethodName + "(" + string.Join(",", call.Args) + ")");
			// Every call is recorded first; only AddMenuComboBox is answered here, and all other
			// calls go to the base host.
			if (call.MethodName != "AddMenuComboBox") return base.Invoke(msg);
			var combo = new FakeHost(typeof(PluginInterface.IMenuComboBox));
			// The fake combo's Items is a real ComboBox collection, so the plug-in can add and
			// read items.
			combo.Values["Items"] = new ComboBox().Items;
			// The combo is keyed by its arguments joined with "/"; TabWithGroupsStartsDisabled
			// reads the second part of each key as the menu group.
			Children.Add(new KeyValuePair<string, FakeHost>(string.Join("/", call.Args), combo));
			// The combo's proxy becomes the call's return value; the arguments are passed back
			// unchanged.
			return new ReturnMessage(combo.GetTransparentProxy(), call.Args, call.ArgCount, call.LogicalCallContext, call);
		}
	}

	/// <summary>Measurement keeps objects and configurations in statics: one plug-in at a time.</summary>
	public class MeasurementTests : IDisposable
	{
		/// <summary>
		/// One fixed folder serves all tests; each constructor empties it.
		/// </summary>
		static readonly string ProgramPath = Path.Combine(Path.GetTempPath(), "measurement-tests");
		MeasureHost _host = new MeasureHost();
		PluginMeasurement.PluginMeasurement _plugin;

		public MeasurementTests()
		{
			// Deleting and recreating the folder keeps configuration and appearance files written
			// by earlier tests from being read.
			if (Directory.Exists(ProgramPath)) Directory.Delete(ProgramPath, true);
			Directory.CreateDirectory(ProgramPath);
			_host.Values["ProgramPath"] = ProgramPath;
			// A 640x480 live view at zoom 1, so tests click in the same coordinates the objects'
			// vertices are stored in.
			_host.Values["LiveView"] = new Control { Width = 640, Height = 480 };
			_host.Values["LiveViewSize"] = new Size(640, 480);
			_host.Values["LiveViewZoomfactor"] = 1f;
			// Both private static fields are reset through reflection before the plug-in is
			// constructed; if either name no longer exists, GetField returns null and the
			// constructor throws.
			foreach (var f in new[] { "CONFIG_FILE", "APPEARANCE_FILE" })            // kept per process
				typeof(PluginMeasurement.PluginMeasurement).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, string.Empty);
			_plugin = new PluginMeasurement.PluginMeasurement(_host.Get<PluginInterface.IPluginContext>());
			// OnLoad is where the plug-in adds its menu items, which the Calls list and Children
			// then hold.
			_plugin.OnLoad();
		}

		public void Dispose()
		{
			// Only OpenCamera and ShiftSnapsToAStraightEdgeOfThePicture set Device, so it may be
			// absent.
			_plugin.OnClose();
			(_host.Values.ContainsKey("Device") ? _host.Values["Device"] as IDisposable : null)?.Dispose();
		}

		/// <summary>The simulated camera (640x480) is opened: the program's DeviceChanged.</summary>
		void OpenCamera()
		{
			// Device is set before DeviceChanged is raised so the value is already in place when
			// the event is handled.
			_host.Values["Device"] = new ImageSource.VideoCaptureDevice("Simulated Camera (SIM0001)");
			_host.Raise("DeviceChanged", null, EventArgs.Empty);
		}

		/// <summary>
		/// Menu buttons are looked up by "/" followed by the button's name.
		/// </summary>
		void Press(string name) { _host.Child("/" + name).Raise("Click", null, EventArgs.Empty); }

		static MouseEventArgs At(Point p, MouseButtons b = MouseButtons.Left) { return new MouseEventArgs(b, 1, p.X, p.Y, 0); }

		/// <summary>A click at each point, as the live view passes them on.</summary>
		void Click(params Point[] points)
		{
			foreach (var p in points)
			{
				// Hovering first lets tools that follow the pointer see the position before the
				// press; Click is raised last, as a control raises it.
				_plugin.OnMouseMove(At(p, MouseButtons.None));
				_plugin.OnMouseDown(At(p));
				_plugin.OnMouseUp(At(p));
				_plugin.OnMouseClick(At(p));
			}
		}

		void Drag(Point from, Point to)
		{
			// A single move with the button held, then release; no Click is raised, so tools that
			// act on a click do not fire.
			_plugin.OnMouseMove(At(from, MouseButtons.None));
			_plugin.OnMouseDown(At(from));
			_plugin.OnMouseMove(At(to));
			_plugin.OnMouseUp(At(to));
		}

		[Fact]
		public void TabWithGroupsStartsDisabled()
		{
			var groups = _host.Children.Select(c => c.Key.Split('/')[1]).Distinct().ToList();
			Assert.Equal(new[] { "工具", "视图", "配置", "编辑" }.OrderBy(s => s), groups.OrderBy(s => s));
			// The tab is disabled at load; after a device opens, the last SetMenuEnabled call must
			// enable it, whatever came before.
			Assert.Contains("SetMenuEnabled(测量,False)", _host.Calls);
			OpenCamera();
			Assert.Equal("SetMenuEnabled(测量,True)", _host.Calls.Last(c => c.StartsWith("SetMenuEnabled")));
		}

		[Fact]
		public void ToolsDrawObjectsWithValueLabels()
		{
			OpenCamera();
			Press("Line"); Click(new Point(100, 100), new Point(400, 100));
			Press("Circle"); Click(new Point(300, 300), new Point(350, 300));
			Press("Angle"); Click(new Point(100, 200), new Point(200, 200), new Point(200, 100));
			Press("Arrow"); Click(new Point(10, 10), new Point(50, 50));
			Press("Annotation"); Click(new Point(500, 50));
			// The fourth click lands 2 px from the first vertex and closes the polygon, which then
			// has 3 vertices.
			Press("Polygon"); Click(new Point(100, 300), new Point(200, 300), new Point(200, 400), new Point(102, 302));
			Press("Multiline"); Click(new Point(400, 400), new Point(500, 400), new Point(500, 450));
			// A right-click ends the multiline with its three clicked vertices.
			_plugin.OnMouseDown(At(new Point(500, 450), MouseButtons.Right));
			_plugin.OnMouseUp(At(new Point(500, 450), MouseButtons.Right));

			var objs = Measurement.Objects;
			Assert.Equal(new[] { "LineObject", "CircleObject", "AngularObject", "ArrowObject", "AnnotationObject", "PolygonObject", "MultilineObject" },
				objs.Select(o => o.GetType().Name));
			// Microscope 1: 221.71 px per micrometre, no decimal places
			Assert.Equal("1 微米", objs[0].ToString());
			Assert.Contains("微米", objs[1].ToString());
			// The legs from (200,200) to (100,200) and to (200,100) meet at 90 degrees.
			Assert.Contains("90", objs[2].ToString());
			Assert.Equal(3, ((VertexListObject)objs[5]).Vertices.Count());
			Assert.Equal(3, ((VertexListObject)objs[6]).Vertices.Count());
		}

		/// <summary>
		/// The key-up carries only the modifier bits, as after the main key is released.
		/// </summary>
		void Key(Keys k) { _host.Raise("LiveViewKeyDown", null, new KeyEventArgs(k)); _host.Raise("LiveViewKeyUp", null, new KeyEventArgs(k & Keys.Modifiers)); }

		static PointF[] Vertices(int i) { return ((VertexListObject)Measurement.Objects[i]).Vertices.ToArray(); }

		[Fact]
		public void SelectMoveEraseDeleteUndoRedo()
		{
			OpenCamera();
			Press("Line"); Click(new Point(100, 100), new Point(300, 100));
			Press("Line"); Click(new Point(100, 200), new Point(300, 200));
			Press("Line"); Click(new Point(100, 300), new Point(300, 300));
			Press("Select");
			// Dragging from an end point moves only that vertex.
			Drag(new Point(100, 100), new Point(120, 130));              // a vertex
			Assert.Equal(new PointF(120, 130), Vertices(0)[0]);
			// Dragging from the midpoint moves the whole line by (10,20).
			Drag(new Point(200, 200), new Point(210, 220));              // the whole line
			Assert.Equal(new[] { new PointF(110, 220), new PointF(310, 220) }, Vertices(1));
			Click(new Point(250, 300));
			_host.Raise("LiveViewKeyDown", null, new KeyEventArgs(Keys.Control | Keys.ControlKey));
			Click(new Point(200, 120));                                  // Ctrl-click adds
			_host.Raise("LiveViewKeyUp", null, new KeyEventArgs(Keys.None));
			Assert.Equal(new[] { 0, 2 }, Measurement.SelectedObjects.Select(o => Measurement.Objects.IndexOf(o)).OrderBy(i => i));
			Drag(new Point(50, 180), new Point(350, 240));               // rubber band
			Assert.Equal(new[] { Measurement.Objects[1] }, Measurement.SelectedObjects);
			Key(Keys.Delete);
			Assert.Equal(2, Measurement.Objects.Count);
			Press("Eraser");
			_plugin.OnMouseMove(At(new Point(200, 300), MouseButtons.None));
			Click(new Point(200, 300));
			Assert.Single(Measurement.Objects);

			Press("Undo");
			Assert.Equal(2, Measurement.Objects.Count);
			Key(Keys.Control | Keys.Z);
			Assert.Equal(3, Measurement.Objects.Count);
			Assert.Equal(new Point(110, 220), Vertices(1)[0].Round());
			Key(Keys.Control | Keys.Z);
			Assert.Equal(new Point(100, 200), Vertices(1)[0].Round());
			// One Redo and two Ctrl+Y redo the move, the delete and the erase, leaving one line.
			Press("Redo");
			Key(Keys.Control | Keys.Y);
			Key(Keys.Control | Keys.Y);
			Assert.Single(Measurement.Objects);
		}

		/// <summary>
		/// Reads a private instance field of a dialog by its name, so the tests can set controls
		/// directly.
		/// </summary>
		static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
		}

		/// <summary>Presses a button that opens a modal dialog; act works the dialog once it shows.</summary>
		void Modal<TForm>(FakeHost button, Action<TForm> act) where TForm : Form
		{
			// A WinForms timer ticks through the message loop that runs the modal dialog, so it
			// can find and work the dialog while Raise is blocked; it stops before act so act runs
			// once. act must close the dialog or Raise does not return.
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				var dlg = Application.OpenForms.OfType<TForm>().FirstOrDefault();
				if (dlg == null) return;
				timer.Stop();
				act(dlg);
			};
			timer.Start();
			button.Raise("Click", null, EventArgs.Empty);
			timer.Dispose();
		}

		[Fact]
		public void CalibrationConfigurationAndAppearance()
		{
			OpenCamera();
			Press("Calibration");                                        // line from 64 to 576 px
			// Calibration opens without blocking, so its dialog is already in OpenForms.
			var calib = Application.OpenForms.OfType<CalibrationDialog>().Single();
			Field<MaskedTextBox>(calib, "txtLength").Text = "2";
			Field<ComboBox>(calib, "cboUnit").SelectedItem = UnitsNet.Units.LengthUnit.Millimeter;
			Field<Button>(calib, "cmdOK").PerformClick();
			// 512 px set to 2 mm gives 256 px per mm, and calibrating clears the drawn objects.
			Assert.Equal(256f, Measurement.Config.SelectedConfiguration.DotsPerUnit);
			Assert.Empty(Measurement.Objects);
			Press("Line"); Click(new Point(100, 100), new Point(356, 100));
			Assert.Equal("1 毫米", Measurement.Objects[0].ToString());

			var unit = _host.Child("Unit of Measurement");                // the unit combo rescales
			unit.Values["SelectedItem"] = UnitsNet.Units.LengthUnit.Micrometer;
			unit.Raise("SelectedIndexChanged", null, EventArgs.Empty);
			Assert.Equal("1000 微米", Measurement.Objects[0].ToString());
			// other plug-ins read the values through the program's shared values
			Assert.Contains("SetExternalValue(PluginMeasurement.CurrentDPI,Single CurrentDPI,PluginMeasurement.PluginMeasurement)", _host.Calls);
			// CurrentDPI is 25.4 mm per inch times 256 px per mm, which is 6502.4.
			Assert.Equal(25.4f * 256, _plugin.CurrentDPI, 1);

			var configButton = _host.Children.Last(c => c.Key.EndsWith("/Configuration")).Value;
			Modal<ConfigurationDialog>(configButton, dlg =>
			{
				Field<Button>(dlg, "cmdNew").PerformClick();
				Field<TextBox>(dlg, "txtName").Text = "Mine";
				Field<MaskedTextBox>(dlg, "txtPixelPerUnit").Text = "50";
				Field<NumericUpDown>(dlg, "spDecimal").Value = 2;
				Field<Button>(dlg, "cmdClose").PerformClick();
			});
			var mine = Measurement.Config.SelectedConfiguration;
			Assert.Equal(new[] { "Microscope 1", "Mine" }, Measurement.Config.Configurations.Select(c => c.Name));
			Assert.Same(mine, Measurement.Config.Configurations[1]);        // the new one is made active
			Assert.Equal(2, Measurement.Config.Configurations.Count);
			// The 256 px line at 50 px per unit, with 2 decimals, reads 5.12.
			Assert.Equal("5.12 " + mine.Unit.ToFriendlyString(), Measurement.Objects[0].ToString());
			var first = Measurement.Config.SelectedConfiguration = Measurement.Config.Configurations[0];
			Modal<ConfigurationDialog>(configButton, dlg => Field<Button>(dlg, "cmdClose").PerformClick());
			Assert.Same(first, Measurement.Config.SelectedConfiguration);        // opening the dialog keeps the active one
			using (var bmp = new Bitmap(640, 480))
				_plugin.RenderOverlay(bmp);                               // the scale bar names the unit

			Modal<AppearanceDialog>(_host.Child("/Appearance"), dlg =>
			{
				// Appearance changes apply to existing objects, label colours included.
				Field<FontDialog.ColorComboBox>(dlg, "cboLineColor").SelectedColor = Color.Blue;
				Field<FontDialog.LineWidthComboBox>(dlg, "cboLineWidth").LineWidth = 4;
				Field<FontDialog.ColorComboBox>(dlg, "cboTextColor").SelectedColor = Color.Yellow;
				Field<Button>(dlg, "cmdOK").PerformClick();
			});
			var line = Measurement.Objects[0];
			Assert.Equal(Color.Blue.ToArgb(), line.LineColor.ToArgb());
			Assert.Equal(4f, line.LineWidth);
			Assert.Equal(Color.Yellow.ToArgb(), line.Annotation.Color.ToArgb());
			Measurement.Appearance.EdgeSize = 7.5f;                          // kept to the next start, colours too
			Measurement.SaveAppearanceSettings(_plugin.AppearanceFilename);
			Measurement.LoadAppearanceSettings(_plugin.AppearanceFilename);
			Assert.Equal(7.5f, Measurement.Appearance.EdgeSize);
			Assert.Equal(Color.Blue.ToArgb(), Measurement.Appearance.LineColor.ToArgb());
			// With no active configuration, CurrentDPI falls to 0.
			Measurement.Config.SelectedConfiguration = null;                 // none active: other plug-ins read 0
			Assert.Equal(0f, _plugin.CurrentDPI);
		}

		[Fact]
		public void PropertiesDialogEditsTheSelectedObject()
		{
			OpenCamera();
			Press("Line"); Click(new Point(100, 100), new Point(400, 100));
			Press("Line"); Click(new Point(100, 200), new Point(400, 200));
			// The click at (250,200) selects only the second line, so only it may turn red.
			Press("Select"); Click(new Point(250, 200));
			Press("Object Properties");
			var dlg = Application.OpenForms.OfType<ObjectPropertiesDialog>().Single();
			Field<FontDialog.ColorComboBox>(dlg, "cboLineColor").SelectedColor = Color.Red;
			dlg.Close();
			Assert.Equal(new[] { false, true }, Measurement.Objects.Select(o => o.LineColor.ToArgb() == Color.Red.ToArgb()));
		}

		[Fact]
		public void PropertiesDialogLoadsWithoutWritingAndSkipsErasedObjects()
		{
			OpenCamera();
			Press("Line"); Click(new Point(100, 100), new Point(400, 100));
			Press("Line"); Click(new Point(100, 200), new Point(400, 200));
			var objs = Measurement.Objects;
			objs[0].NonDestructive = true;
			Press("Select"); Drag(new Point(50, 50), new Point(450, 250));  // both
			Press("Object Properties");
			var dlg = Application.OpenForms.OfType<ObjectPropertiesDialog>().Single();
			// Loading the first object's values into the dialog must not copy NonDestructive to
			// the second.
			Assert.False(objs[1].NonDestructive);                          // loading the first one's values writes none
			var font = new Timer { Interval = 50 };                         // the font dialog: OK as it stands
			// Any form that is not the properties dialog is taken to be the font dialog and is
			// closed with OK.
			font.Tick += (s, e) => { var f = Application.OpenForms.Cast<Form>().LastOrDefault(); if (f is ObjectPropertiesDialog) return; font.Stop(); f.DialogResult = DialogResult.OK; };
			font.Start();
			Field<Button>(dlg, "cmdSelectFont").PerformClick();
			font.Dispose();
			Assert.Equal(Color.White.ToArgb(), objs[1].Annotation.Color.ToArgb()); // the font goes to the first label only
			// The second line is erased while still in the dialog's list; a later colour change
			// must still reach the first object.
			Press("Eraser"); Click(new Point(250, 200));                   // erased while still in the dialog's list
			Field<FontDialog.ColorComboBox>(dlg, "cboBackColor").SelectedColor = Color.Blue;
			Assert.Equal(Color.Blue.ToArgb(), objs[0].Annotation.BackColor.ToArgb());
			dlg.Close();
			// With a null object list, checking the box must not throw.
			dlg = new ObjectPropertiesDialog(null);
			Field<CheckBox>(dlg, "chkNonDestructive").Checked = true;       // no objects: nothing to write
			dlg.Dispose();
		}

		[Fact]
		public void EraserHoverKeepsTheObjectsColours()
		{
			OpenCamera();
			Press("Line"); Click(new Point(100, 100), new Point(400, 100));
			var line = Measurement.Objects[0];
			line.LineColor = Color.Blue;
			line.EdgeColor = Color.Yellow;
			Press("Eraser");
			// The hover highlights the line; after rendering, its stored colours must be the ones
			// set before.
			_plugin.OnMouseMove(At(new Point(250, 100), MouseButtons.None));
			using (var bmp = new Bitmap(640, 480))
			using (var r = PluginInterface.GDIRenderer.FromImage(bmp))
				_host.Raise("LiveViewRenderOverlay", null, new PluginInterface.RenderOverlayEventArgs(r));
			Assert.Equal(new[] { Color.Blue.ToArgb(), Color.Yellow.ToArgb() }, new[] { line.LineColor.ToArgb(), line.EdgeColor.ToArgb() });
		}

		[Fact]
		public void TableListsObjectsAndPicksThem()
		{
			OpenCamera();
			Press("Line"); Click(new Point(100, 100), new Point(400, 100));
			Press("Circle"); Click(new Point(300, 300), new Point(350, 300));
			Press("Measured Values");
			var grid = Application.OpenForms.OfType<DataView>().Single().DataGrid;
			// The line gives one row (Length) and the circle three, so row 2 belongs to the circle
			// and selecting it selects the circle.
			Assert.Equal(new[] { "Length", "Area", "Perimeter", "Diameter" },
				grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value.ToString()));
			grid.Rows[2].Selected = true;
			Assert.Equal(new[] { Measurement.Objects[1] }, Measurement.SelectedObjects);

			string csv = Path.Combine(ProgramPath, "values.csv");
			DrawingTests.AnswerFileDialog(csv);
			Press("Export .CSV");
			var lines = File.ReadAllLines(csv);
			// Five lines: the header and the four rows, each field quoted and separated by commas.
			Assert.Equal(5, lines.Length);                                 // the grid's header, then its rows
			Assert.Equal(grid.Columns.Cast<DataGridViewColumn>().Select(c => "\"" + c.HeaderText + "\""), lines[0].Split(','));
			Assert.Contains("\"Diameter\"", lines[4]);
		}

		[Fact]
		public void ObjectsRoundTripThroughXmlFile()
		{
			OpenCamera();
			Press("Line"); Click(new Point(100, 100), new Point(400, 120));
			Press("Angle"); Click(new Point(100, 200), new Point(200, 200), new Point(200, 100));
			string file = Path.Combine(ProgramPath, "objects.xml");
			Measurement.SaveObjects(file);
			Press("Delete Objects");
			Assert.Empty(Measurement.Objects);
			Measurement.LoadObjects(file);
			Assert.Equal(new Point(400, 120), Vertices(0)[1].Round());
			// The 300.67 px line reads 1 µm at 221.71 px per µm, and the angle reads 90°.
			Assert.Equal(new[] { "1 微米", "Angle: 90°" }, Measurement.Objects.Select(o => o.ToString()));
		}

		/// <summary>
		/// Counts pixels that are not transparent on a 2-pixel grid, at most 320*240 = 76800; a new
		/// Bitmap starts fully transparent.
		/// </summary>
		int Drawn(Action<Bitmap> render)
		{
			using (var bmp = new Bitmap(640, 480))
			{
				render(bmp);
				int n = 0;
				for (int y = 0; y < 480; y += 2)
					for (int x = 0; x < 640; x += 2)
						if (bmp.GetPixel(x, y).A != 0) n++;
				return n;
			}
		}

		/// <summary>
		/// Mirrors a check box toggle: the value is set, then CheckedChanged is raised.
		/// </summary>
		void Check(string name, bool on)
		{
			var box = _host.Child("/" + name);
			box.Values["Checked"] = on;
			box.Raise("CheckedChanged", null, EventArgs.Empty);
		}

		[Fact]
		public void SavedImageCarriesObjectsAndViewChecksHideThem()
		{
			OpenCamera();
			Press("Line"); Click(new Point(100, 100), new Point(400, 100));
			Action<Bitmap> live = bmp =>
			{
				using (var r = PluginInterface.GDIRenderer.FromImage(bmp))
					_host.Raise("LiveViewRenderOverlay", null, new PluginInterface.RenderOverlayEventArgs(r));
			};
			int liveAll = Drawn(live);                                       // the live view shows the labels
			using (var bmp = new Bitmap(640, 480))
			{
				_plugin.RenderOverlay(bmp);                                  // what the program burns into a saved image
				Assert.NotEqual(0, bmp.GetPixel(250, 100).A);                // the line
				Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(600, 450).ToArgb()); // the scale bar
				// in a row through its ticks: box border, tick, tick, border; 0.5 µm at 221.71 px per µm
				var black = Enumerable.Range(0, 640).Where(x => bmp.GetPixel(x, 458).ToArgb() == Color.Black.ToArgb()).ToList();
				// Half a micrometre is 0.5 * 221.71 = 110.86 px; the test expects 110 between
				// these two black columns.
				Assert.Equal(110, black[3] - black[1]);
			}
			int all = Drawn(_plugin.RenderOverlay);
			Check("Text Annotations", false);
			// Hiding text labels reduces what a saved image draws but leaves the line.
			Assert.InRange(Drawn(_plugin.RenderOverlay), 1, all - 1);
			Check("Scaling", false);
			Assert.InRange(Drawn(live), 1, liveAll - 1);
			using (var bmp = new Bitmap(640, 480))
			{
				_plugin.RenderOverlay(bmp);
				// The scale bar's corner is transparent once Scaling is off.
				Assert.Equal(0, bmp.GetPixel(600, 450).A);                   // nor in a saved image
			}
			Check("Overlay", false);
			// With Overlay off, nothing is drawn in a saved image or in the live view.
			Assert.Equal(0, Drawn(_plugin.RenderOverlay));
			Assert.Equal(0, Drawn(live));
		}

		[Fact]
		public void ObjectsTurnWithTheViewAndKeepPlacesOnFormatChange()
		{
			OpenCamera();
			Press("Line"); Click(new Point(100, 100), new Point(400, 100));
			var dev = (ImageSource.VideoCaptureDevice)_host.Values["Device"];
			dev.VideoFormat = "RGB32 (1280x960)";                        // objects keep their relative places
			// 640x480 to 1280x960 doubles every coordinate: (100,100) becomes (200,200).
			Assert.Equal(new[] { new Point(200, 200), new Point(800, 200) }, Vertices(0).Select(p => p.Round()));
			dev.VideoFormat = "RGB32 (640x480)";
			_host.Values["LiveViewAngle"] = 90f;
			_host.Raise("LiveViewTransformChanged", null, EventArgs.Empty);
			// A quarter turn maps (x,y) to (480 - y, x): (100,100) gives (380,100) and (400,100)
			// gives (380,400).
			Assert.Equal(new[] { new Point(380, 100), new Point(380, 400) }, Vertices(0).Select(p => p.Round()));
			_host.Values["LiveViewHFlip"] = true;                         // the picture's own horizontal axis: up-down when turned
			_host.Raise("LiveViewTransformChanged", null, EventArgs.Empty);
			// The turned picture is 640 high, so y becomes 640 - y: 100 gives 540 and 400 gives
			// 240.
			Assert.Equal(new[] { new Point(380, 540), new Point(380, 240) }, Vertices(0).Select(p => p.Round()));
		}

		[Fact]
		public void ShiftSnapsToAStraightEdgeOfThePicture()
		{
			string file = Path.Combine(ProgramPath, "edge.png");
			using (var bmp = new Bitmap(640, 480))
			using (var g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				g.FillRectangle(Brushes.Black, 0, 300, 640, 180);          // an edge at y = 300
				bmp.Save(file);
			}
			var dev = new ImageSource.VideoCaptureDevice(file);
			_host.Values["Device"] = dev;
			_host.Raise("DeviceChanged", null, EventArgs.Empty);
			Press("Line");
			// Shift is held before clicking, so the clicked points snap to an edge in the picture.
			_host.Raise("LiveViewKeyDown", null, new KeyEventArgs(Keys.Shift | Keys.ShiftKey));
			int frames = 0;
			dev.ImageReady += (s, e) => frames++;
			dev.Start();
			// The loop waits at most 500 × 10 ms for one frame and pumps messages so the frame is
			// handled, which gives the snap an image to search.
			for (int t = 0; frames < 1 && t < 500; t++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
			dev.Stop();
			Click(new Point(200, 290), new Point(200, 100));
			// The click 10 px above the edge at y = 300 snaps onto it.
			Assert.Equal(new Point(200, 300), Vertices(0)[0].Round());
			_host.Values["LiveViewAngle"] = 90f;                         // the edge now stands at x = 480 - 300
			_host.Raise("LiveViewTransformChanged", null, EventArgs.Empty);
			Press("Line"); Click(new Point(170, 5), new Point(170, 100)); // 10 px off it, by the top border
			Assert.Equal(new Point(180, 5), Vertices(1)[0].Round());
		}
	}
}
