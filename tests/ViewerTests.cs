/*
 * These tests drive the viewer's main window in-process, with no mouse or keyboard input:
 * protected handlers are invoked by reflection, list choices are made through ClickItem, and
 * WaitFor pumps the message loop until the device or view catches up. Each test gets a fresh
 * MainForm from the constructor, and Dispose resets two static settings so the next window starts
 * clean. Most tests first open the simulated camera from the "Device" list, which is what fills
 * the view, the format lists and the property sliders. OverlayPlugin is added to
 * PluginManager.EnabledPlugins by hand to watch overlay rendering and mouse routing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ImageSource;
using PluginInterface;
using Viewer;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A plug-in that records the mouse calls it gets and draws a red square as its overlay.
	/// </summary>
	class OverlayPlugin : Plugin
	{
		public List<string> Calls = new List<string>();
		/// <summary>
		/// Each handler appends a tag, so the order of entries in Calls is the order in which the
		/// form raised the events.
		/// </summary>
		public OverlayPlugin(IPluginContext ctx) : base(ctx) { LiveViewMouseMove += (s, e) => Calls.Add("move"); LiveViewMouseUp += (s, e) => Calls.Add("up"); }
		public override bool HasOverlay { get { return true; } }
		/// <summary>
		/// Fills a 20x20 blue square at the bitmap's top left corner, which the save test later
		/// finds in the saved file.
		/// </summary>
		public override void RenderOverlay(Bitmap image) { using (var g = Graphics.FromImage(image)) g.FillRectangle(Brushes.Blue, 0, 0, 20, 20); }
	}

	/// <summary>
	/// Each test runs the program's main window with the plug-ins from bin/Plugins.
	/// </summary>
	public class ViewerTests : IDisposable
	{
		const string Camera = "Simulated Camera (SIM0001)";
		MainForm _form;

		public ViewerTests()
		{
			_form = new MainForm();
			_form.Show();
			// Pumps pending messages so the window's handles and plug-in tabs exist before a test
			// looks them up.
			Application.DoEvents();
		}

		/// <summary>
		/// The program set the log folder and the Drawing folder, which are kept in statics.
		/// </summary>
		public void Dispose()
		{
			_form.Close();
			_form.Dispose();
			// Setting these statics by reflection lets the next test's MainForm set the log and
			// Drawing folders again. Without this reset they would keep the values from the first
			// test.
			typeof(PluginDrawing.PluginDrawing).GetField("CONFIG_PATH", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
			typeof(Util.Log).GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}

		/// <summary>
		/// Searches all nested controls by name. The cast goes through object so it compiles for
		/// any T, including interfaces. First throws if no control has that name.
		/// </summary>
		T Item<T>(string name) { return (T)(object)_form.Controls.Find(name, true).First(); }

		ScrollZoomWindow.ScrollZoomWindow View { get { return (ScrollZoomWindow.ScrollZoomWindow)_form.LiveView; } }

		/// <summary>
		/// OnClick is protected, so it is invoked by reflection. This raises Click without a
		/// visible, hit-tested mouse press.
		/// </summary>
		static void Click(Control c) { typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty }); }

		static void Choose(string list, string item, MainForm form)
		{
			var button = (MenuListButton)form.Controls.Find(list, true).First();
			// IndexOf gives -1 if the item is not in the list. The MenuListItem passed along
			// carries the text that the form's handler reads.
			button.ClickItem(button.Items.IndexOf(item), new MenuListItem { Object = item });
		}

		static void WaitFor(Func<bool> done)
		{
			var watch = Stopwatch.StartNew();
			// Pumps messages between 10 ms sleeps, so frames and UI updates can arrive. It gives
			// up after 5 seconds, and the assert then fails the test.
			while (!done() && watch.ElapsedMilliseconds < 5000) { Application.DoEvents(); Thread.Sleep(10); }
			Assert.True(done());
		}

		[Fact]
		public void StartLoadsEachPluginTabAndCloseStopsTheDevice()
		{
			var tabs = _form.Controls.OfType<TabControl>().First().TabPages.Cast<TabPage>().Select(t => t.Text).ToList();
			// Three named plug-in tabs in this order, plus one more tab whose title is left out of
			// the comparison. That makes four tabs while three plug-ins are enabled.
			Assert.Equal(new[] { "Camera", "Drawing", "Avi Capture" }, tabs.Where(t => t != "测量"));
			Assert.Equal(4, tabs.Count);
			Assert.Equal(3, PluginManager.EnabledPlugins.Count);

			Choose("Device", Camera, _form);
			int frames = 0;
			_form.Device.ImageReady += (s, e) => frames++;
			WaitFor(() => frames > 0);
			_form.Close();
			// Closing the form clears Device. After a 150 ms pause the frame count must not have
			// grown, so no frame arrives after close.
			Assert.Null(_form.Device);
			int closed = frames;
			Thread.Sleep(150);
			Assert.Equal(closed, frames);
		}

		[Fact]
		public void SourceFromTheDeviceListShowsLiveUntilStopped()
		{
			int changed = 0;
			_form.DeviceChanged += (s, e) => changed++;
			Choose("Device", Camera, _form);
			// One choice raises DeviceChanged exactly once.
			Assert.Equal(1, changed);
			Assert.Equal(Camera, _form.Device.UniqueName);
			WaitFor(() => View.ImageSize == new Size(640, 480));

			var live = Item<MenuButton>("Live");
			Click(live);
			// The first click unchecks Live and stops live video. The second click starts it
			// again.
			Assert.False(live.Checked);
			Assert.False(_form.Device.LiveVideoRunning);
			Click(live);
			Assert.True(_form.Device.LiveVideoRunning);
		}

		[Fact]
		public void CancelledImportAndUnknownDeviceLeaveNoSource()
		{
			Choose("Device", Camera, _form);
			// the Import Image file dialog is closed as soon as it shows
			var timer = new System.Windows.Forms.Timer { Interval = 200 };
			// Every 200 ms the timer closes all open forms except the main one, which dismisses
			// the modal dialog that the next Choose opens.
			timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != _form).ToList().ForEach(f => f.Close());
			timer.Start();
			Choose("Device", "导入图像", _form);
			timer.Stop();
			// The camera opened first is gone and nothing replaces it, so Save Image is disabled.
			Assert.Null(_form.Device);
			Assert.False(Item<MenuButton>("Save Image").Enabled);

			_form.OpenDevice("No such camera (0)");
			Assert.Null(_form.Device);
			// A name that matches no device also leaves Device null and the view empty.
			Assert.Equal(ScrollZoomWindow.ViewState.None, View.State);
		}

		[Fact]
		public void VideoFormatAndFrameRateFromTheMenu()
		{
			Choose("Device", Camera, _form);
			Choose("Video Format", "RGB32 (1024x768)", _form);
			Assert.Equal(new Size(1024, 768), _form.Device.VideoFormatCurrent);
			WaitFor(() => View.ImageSize == new Size(1024, 768));
			// the frame rate list now holds the larger format's rates
			var rates = Item<MenuListButton>("Frame Rate");
			// After the format change, the Frame Rate list must hold exactly the device's
			// Framerates, in the same order.
			Assert.Equal(_form.Device.Framerates, rates.Items.Cast<string>());
			Choose("Frame Rate", "15", _form);
			Assert.Equal("15", _form.Device.Framerate);
		}

		[Fact]
		public void QuickPropertySlidersAndOnePush()
		{
			Choose("Device", Camera, _form);
			var brightness = (RangeInterface)_form.Device.FindInterface(PropertyID.Brightness, PropertyElementID.Value, PropertyInterfaceID.Range);
			var slider = Item<MenuSliderButton>("Brightness");
			Assert.Equal(brightness.Maximum, slider.Maximum);
			// Moving the slider by 20 writes the same value to the device's Brightness range.
			// Reset then restores the default so later reads are not affected.
			slider.Value = slider.Value + 20;
			Assert.Equal(slider.Value, brightness.Value);
			brightness.Reset();

			var focus = (RangeInterface)_form.Device.FindInterface(PropertyID.Focus, PropertyElementID.Value, PropertyInterfaceID.Range);
			int before = focus.Value;
			// The Focus button runs a one-push action. Update rereads the value from the device,
			// so a changed value shows the push happened.
			Click(Item<MenuButton>("Focus"));
			focus.Update();
			Assert.NotEqual(before, focus.Value);
		}

		[Fact]
		public void RotateFlipZoomAndPanTheLiveView()
		{
			Choose("Device", Camera, _form);
			WaitFor(() => View.ImageSize == new Size(640, 480));
			int changes = 0;
			_form.LiveViewTransformChanged += (s, e) => changes++;
			Click(Item<MenuButton>("Rotate Right"));
			Assert.Equal(90, _form.LiveViewAngle);
			Click(Item<MenuButton>("Rotate Left"));
			Click(Item<MenuButton>("Rotate Left"));
			// Rotate Right gives 90. Two Rotate Left clicks go 90 -> 0 -> 270, so the angle wraps
			// into 0..359. Each click raises LiveViewTransformChanged once, hence 3.
			Assert.Equal(270, _form.LiveViewAngle);
			Assert.Equal(3, changes);
			Click(Item<MenuButton>("Flip H"));
			Click(Item<MenuButton>("Flip V"));
			Assert.True(_form.LiveViewHFlip && _form.LiveViewVFlip);
			Assert.Equal(5, changes);

			float zoom = _form.LiveViewZoomfactor;
			Raise(View, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 300, 300, 120));
			// One wheel notch of 120 multiplies the zoom by 1.2, checked to 3 decimals, for
			// example 1.0 -> 1.2. Zooming also raises at least one more transform change.
			Assert.Equal(zoom * 1.2f, _form.LiveViewZoomfactor, 3);
			Assert.True(changes > 5);
			var origin = _form.LiveViewOrigin;
			Raise(View, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 300, 300, 0));
			// A right-button drag of (40, 20) from (300, 300) pans the view, so the origin
			// changes.
			Raise(View, "OnMouseMove", new MouseEventArgs(MouseButtons.Right, 0, 340, 320, 0));
			Assert.NotEqual(origin, _form.LiveViewOrigin);
		}

		static void Raise(Control c, string method, EventArgs e)
		{
			// GetType() finds the protected handler on the control's runtime type, for example the
			// view's own OnMouseWheel override.
			c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
		}

		[Fact]
		public void SavedImageIsTurnedAsShownWithEachOverlay()
		{
			Choose("Device", Camera, _form);
			PluginManager.EnabledPlugins.Add(new OverlayPlugin(_form));
			Click(Item<MenuButton>("Rotate Right"));
			var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
			try
			{
				_form.SaveShownImage(file);
				using (var saved = new Bitmap(file))
				{
					Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
					// The shown image is rotated 90 degrees, so the 640x480 camera frame is saved
					// as 480x640.
					Assert.Equal(new Size(480, 640), saved.Size);
					// the overlay at the top left, the camera's red top band turned to the right
					Assert.True(saved.GetPixel(5, 5).B > 200 && saved.GetPixel(5, 5).R < 60);
					// After a right turn the camera's top band lies along the right edge. Green is
					// low at x=472 inside the band and higher at x=440 outside it.
					Assert.True(saved.GetPixel(472, 300).G < 40 && saved.GetPixel(440, 300).G > 30);
				}
			}
			finally
			{
				// Runs even when an assert fails, so the temporary file is always removed.
				File.Delete(file);
			}
		}

		[Fact]
		public void MenuAndValueRules()
		{
			IPluginContext ctx = _form;
			var a = ctx.AddMenuButton("T", "G", "X");
			var b = ctx.AddMenuButton("T", "G2", "X");
			var container = ctx.AddMenuContainer("T", "G2", "C");
			container.AddItem(a);
			Assert.Same(container, ((Control)a).Parent);
			ctx.SetMenuItemEnabled("X", false);
			// Two buttons share the name X in different groups. Enabling by name reaches both, and
			// RemoveMenuItem removes every control named X.
			Assert.False(a.Enabled || b.Enabled);
			ctx.RemoveMenuItem("X");
			Assert.Empty(_form.Controls.Find("X", true));
			ctx.ClearMenu("T", "G2");
			// ClearMenu on group G2 also removes the container added to that group.
			Assert.Empty(_form.Controls.Find("C", true));

			var list = ctx.AddMenuButtonList("T", "G", "L");
			list.Items.AddRange(new object[] { "s0.lua", "s1.lua" });
			list.AutoCheckOnClick = list.MultiSelectEnabled = true;
			list.SetItemChecked(1, true);
			var clicked = new List<IMenuListItem>();
			list.ItemClick += (s, e) => clicked.Add((IMenuListItem)s);
			((MenuListButton)list).ClickItem(1, new MenuListItem { Object = "s1.lua", Checked = true });
			// Item 1 starts checked. With AutoCheckOnClick on, clicking it turns the check off,
			// and the handler's sender is the clicked item, whose text is its Object.
			Assert.False(clicked[0].Checked);
			Assert.Equal("s1.lua", clicked[0].ToString());
			int selected = 0;
			list.SelectedIndexChanged += (s, e) => selected++;
			list.SelectedIndex = 0;
			// Setting SelectedIndex from code raises SelectedIndexChanged once.
			Assert.Equal(1, selected);

			new Thread(() => ctx.SetMenuEnabled("T", false)).Start();
			// SetMenuEnabled is called from a worker thread. WaitFor keeps the message loop
			// running until the control four parents above L is disabled.
			WaitFor(() => !Item<Control>("L").Parent.Parent.Parent.Parent.Enabled);

			ctx.SetExternalValue("P.A", 5);
			Assert.Equal(5, ctx.GetExternalValue("P.A"));
			Assert.Null(ctx.GetExternalValue("P.B"));
			var holder = new OverlayPlugin(ctx);
			ctx.SetExternalValue("P.C", typeof(Plugin).GetProperty("Context"), holder);
			// With a PropertyInfo and a target object, reading the value gets that property from
			// the target. Here the plug-in's Context is the form itself.
			Assert.Same(ctx, ctx.GetExternalValue("P.C"));
			ctx.SetExternalValue("P.D", typeof(Plugin).GetProperty("Context"), "not a plug-in");
			// A target that is not a Plugin gives null when read.
			Assert.Null(ctx.GetExternalValue("P.D"));
		}

		[Fact]
		public void MouseGoesToTheCapturingPluginAndKeysToTheContext()
		{
			var first = new OverlayPlugin(_form);
			var second = new OverlayPlugin(_form);
			PluginManager.EnabledPlugins.AddRange(new[] { first, second });
			// SetCapture returns the previous capturing plug-in: none at first, then first when
			// capture is released.
			Assert.Null(_form.SetCapture(first));
			Raise(View, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 10, 10, 0));
			Raise(View, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
			Assert.Equal(new[] { "move", "up" }, first.Calls);
			// While first holds capture, a mouse move goes only to first, but mouse up goes to
			// every enabled plug-in.
			Assert.Equal(new[] { "up" }, second.Calls);
			Assert.Same(first, _form.SetCapture(null));

			Keys key = Keys.None;
			_form.LiveViewKeyDown += (s, e) => key = e.KeyCode;
			Raise(View, "OnKeyDown", new KeyEventArgs(Keys.Delete));
			Assert.Equal(Keys.Delete, key);
			// the keys a plug-in reads go to the view again after a menu button's click
			var button = Item<MenuButton>("Flip H");
			button.Focus();
			Click(button);
			// After a menu button's click, focus returns to the view.
			Assert.True(View.Focused);
			var p = new PointF(200, 100);
			Assert.Equal(View.DataPointFromWindowPoint(p), _form.DataPointFromWindowPoint(p));
			// Converting a window point to data and back gives the same X to 2 decimals.
			Assert.Equal(p.X, _form.WindowPointFromDataPoint(_form.DataPointFromWindowPoint(p)).X, 2);
		}
	}
}
