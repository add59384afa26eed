/*
 * Drives the program's main window through its Avi Capture tab on the simulated camera, then reads
 * the AVI it writes back with AviInfo to check header counts, frame rate, codec and pixels. The
 * constructor points XDG_DATA_HOME at a fresh temp folder and resets the plug-ins' cached paths by
 * reflection before the form is built, and Dispose restores both. Buttons are clicked by invoking
 * the protected OnClick, and modal questions are answered by a WinForms timer polling
 * Application.OpenForms. Frames are counted by an ImageReady handler that also keeps the latest
 * picture in _last.
 */
using System;
using System.Collections.Generic;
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
	/// <summary>The parts of an AVI file the tests check, read from the file.</summary>
	class AviInfo
	{
		/// <summary>
		/// UsPerFrame, Frames, Width and Height come from the avih chunk and Scale, Rate, Length
		/// and Handler from strh (the last one met wins); Indexed is the idx1 entry count and
		/// Chunks holds each 00d-prefixed payload in file order.
		/// </summary>
		public int UsPerFrame, Frames, Width, Height, Scale, Rate, Length, Indexed;
		public string Handler;
		public List<byte[]> Chunks = new List<byte[]>();

		/// <summary>
		/// The RIFF size field at offset 4 must equal the file length less its own 8 header bytes,
		/// so a 1000-byte file must store 992; the chunk walk starts after the "AVI " form type at
		/// offset 12.
		/// </summary>
		public AviInfo(string file)
		{
			byte[] b = File.ReadAllBytes(file);
			Assert.Equal("RIFF", Fcc(b, 0));
			Assert.Equal(b.Length - 8, I(b, 4));
			Assert.Equal("AVI ", Fcc(b, 8));
			Walk(b, 12, b.Length);
		}

		static string Fcc(byte[] b, int p) { return System.Text.Encoding.ASCII.GetString(b, p, 4); }
		static int I(byte[] b, int p) { return BitConverter.ToInt32(b, p); }

		void Walk(byte[] b, int pos, int end)
		{
			// Each chunk is a four-character id, a little-endian 4-byte size and a payload padded
			// to even length, so the step is 8 + size + (size & 1): a 13-byte payload advances 22.
			// The loop ends once fewer than 8 bytes remain before end.
			for (int size; pos + 8 <= end; pos += 8 + size + (size & 1))
			{
				string id = Fcc(b, pos);
				size = I(b, pos + 4);
				// A LIST payload begins with its own 4-byte list type, so the recursion starts at
				// pos + 12 and stops at the list's end, pos + 8 + size.
				if (id == "LIST")
					Walk(b, pos + 12, pos + 8 + size);
				else if (id == "avih")
				{
					// Offsets count from the chunk id, so payload field k is read at pos + 8 + k:
					// the main header's total frame count at payload offset 16 is read at pos +
					// 24.
					UsPerFrame = I(b, pos + 8); Frames = I(b, pos + 24); Width = I(b, pos + 40); Height = I(b, pos + 44);
				}
				else if (id == "strh")
				{
					Handler = Fcc(b, pos + 12); Scale = I(b, pos + 28); Rate = I(b, pos + 32); Length = I(b, pos + 40);
				}
				else if (id == "idx1")
					Indexed = size / 16;
				else if (id.StartsWith("00d"))
					Chunks.Add(b.Skip(pos + 8).Take(size).ToArray());
			}
		}
	}

	/// <summary>
	/// Each test runs the program's main window with the plug-ins from bin/Plugins on the simulated
	/// camera and clicks the Avi Capture tab's buttons.
	/// </summary>
	public class AviCaptureTests : IDisposable
	{
		/// <summary>
		/// One fixed folder for every test; the constructor deletes and recreates it, so each test
		/// starts without a test.avi.
		/// </summary>
		static readonly string Data = Path.Combine(Path.GetTempPath(), "avicapture-tests");
		readonly string _file = Path.Combine(Data, "test.avi");
		/// <summary>
		/// Captured before the constructor changes it, so Dispose can put it back.
		/// </summary>
		readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
		readonly MainForm _form;
		readonly TabPage _tab;
		int _count;
		/// <summary>
		/// The latest frame as a bitmap; the previous one is disposed before it is replaced.
		/// </summary>
		Bitmap _last;

		public AviCaptureTests()
		{
			if (Directory.Exists(Data)) Directory.Delete(Data, true);
			Directory.CreateDirectory(Data);
			// the program's data folder (LocalApplicationData: Drawing scripts, Measurement configuration)
			// is the test's own, not the user's; the plug-ins keep the folder's file names in statics
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Data);
			// Runs before MainForm is built so the plug-ins do not carry values cached under
			// another data folder into this form.
			ForgetDataFolder();
			_form = new MainForm();
			_form.Show();
			// Showing and pumping once lets the form create its tab pages before they are
			// searched.
			Application.DoEvents();
			_tab = _form.Controls.OfType<TabControl>().First().TabPages.Cast<TabPage>().Single(t => t.Text == "Avi Capture");
			IPlugin plugin = PluginManager.EnabledPlugins.Single(p => p.GetType().Name == "PluginAviCapture");
			// the Video Filename button's file dialog sets this
			plugin.GetType().GetField("_filename", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(plugin, _file);
		}

		/// <summary>
		/// Restores XDG_DATA_HOME and resets the cached statics again, after the form is closed, so
		/// the next test's form does not start from this test's folder.
		/// </summary>
		public void Dispose()
		{
			_form.Close();
			_form.Dispose();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
			ForgetDataFolder();
		}

		/// <summary>
		/// Sets the Drawing plug-in's script path and the Measurement plug-in's two file names back
		/// to empty and Util.Log's initialized flag to false, all by reflection on private statics.
		/// </summary>
		static void ForgetDataFolder()
		{
			var flags = BindingFlags.NonPublic | BindingFlags.Static;
			typeof(PluginDrawing.PluginDrawing).GetField("CONFIG_PATH", flags).SetValue(null, string.Empty);
			typeof(Util.Log).GetField("_initialized", flags).SetValue(null, false);
			foreach (var f in new[] { "CONFIG_FILE", "APPEARANCE_FILE" })
				typeof(PluginMeasurement.PluginMeasurement).GetField(f, flags).SetValue(null, string.Empty);
		}

		/// <summary>
		/// Find searches the tab recursively; Single throws when the name is missing or appears
		/// twice.
		/// </summary>
		T Item<T>(string name) where T : Control { return (T)_tab.Controls.Find(name, true).Single(); }

		/// <summary>
		/// Invoking the protected OnClick raises the Click event directly, without any mouse input.
		/// </summary>
		void Click(string name) { typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Item<Control>(name), new object[] { EventArgs.Empty }); }

		/// <summary>
		/// The Stop button is enabled exactly while a recording runs, so its state stands in for
		/// the recording state.
		/// </summary>
		bool Recording => Item<Control>("Stop").Enabled;

		void Choose(string list, string item)
		{
			var button = (MenuListButton)_form.Controls.Find(list, true).First();
			button.ClickItem(button.Items.IndexOf(item), new MenuListItem { Object = item });
		}

		/// <summary>
		/// Selecting the device opens it, the handler counts and keeps frames, and the device is
		/// stopped with the count reset so Live counts only frames it asks for.
		/// </summary>
		void OpenCamera()
		{
			Choose("Device", "Simulated Camera (SIM0001)");
			_form.Device.ImageReady += (s, e) =>
			{
				_count++;
				_last?.Dispose();
				_last = e.ImageDescriptor.CreateRGB32Bitmap();
			};
			_form.Device.Stop();
			Application.DoEvents();
			_count = 0;
		}

		/// <summary>Live for at least n frames from now, then stopped.</summary>
		void Live(int n)
		{
			// The target is relative to the current count, so after 7 frames Live(5) waits for 12;
			// it gives up after 20 seconds and then fails on too few frames.
			int end = _count + n;
			var watch = System.Diagnostics.Stopwatch.StartNew();
			_form.Device.Start();
			while (_count < end && watch.ElapsedMilliseconds < 20000) { Application.DoEvents(); Thread.Sleep(5); }
			Assert.True(_count >= end, "too few frames");
			_form.Device.Stop();
			Application.DoEvents();
		}

		/// <summary>Runs act while a timer closes each form of the given type that opens with
		/// answer (after look has seen it); returns how many were shown.</summary>
		static int Answer(DialogResult answer, Action act, string type = "MessageBoxForm", Action<Form> look = null)
		{
			// HashSet.Add is false for a form already seen, so each dialog is answered once and
			// the return value counts distinct dialogs.
			var shown = new HashSet<Form>();
			using (var t = new System.Windows.Forms.Timer { Interval = 50 })
			{
				t.Tick += (s, e) =>
				{
					// ToList snapshots the matches first, because setting DialogResult closes a
					// modal form and changes OpenForms during the loop.
					foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == type && shown.Add(f)).ToList())
					{
						look?.Invoke(f);
						f.DialogResult = answer;
					}
				};
				t.Start();
				// act blocks inside the modal dialog's own message loop, which is what lets the
				// timer tick and close it.
				act();
			}
			return shown.Count;
		}

		[Fact]
		public void RecordsTheLivePictureWithOverlaysUprightIntoAnAvi()
		{
			// The tab stays disabled until a device is open.
			Assert.False(_tab.Enabled);
			OpenCamera();
			Assert.True(_tab.Enabled);
			Assert.Equal(new object[] { "Motion JPEG" }, Item<MenuListButton>("Codec").Items.Cast<object>());
			Assert.True(Item<Control>("Properties").Enabled);
			Assert.Contains("video0.avi", Item<Control>("lblFilename").Text); // the default; the test records to _file
			Assert.Contains("Motion JPEG", Item<Control>("lblCodecName").Text);

			Click("Start");
			Live(5);
			Click("Stop");

			var avi = new AviInfo(_file);
			// Header frame count, stream length, index entries and data chunks must all equal the
			// frames the handler saw.
			Assert.Equal(new[] { _count, _count, _count, _count }, new[] { avi.Frames, avi.Length, avi.Indexed, avi.Chunks.Count });
			Assert.Equal(new Size(640, 480), new Size(avi.Width, avi.Height));
			Assert.Equal("MJPG", avi.Handler);
			Assert.Equal(float.Parse(_form.Device.Framerate), (float)avi.Rate / avi.Scale);
			// At 30 fps this is 1e6 / 30 = 33333.3, rounded to 33333 microseconds.
			Assert.Equal((int)Math.Round(1e6 / float.Parse(_form.Device.Framerate)), avi.UsPerFrame);
			// the last frame is the live picture (red band along the top) but where Measurement's
			// scale bar is burned in at the bottom right
			var changed = new List<Point>();
			// Each chunk is one JPEG picture; the grid samples every 8th pixel from (4, 4), 80 by
			// 60 points.
			using (var frame = new Bitmap(new MemoryStream(avi.Chunks.Last())))
				for (int y = 4; y < 480; y += 8)
					for (int x = 4; x < 640; x += 8)
					{
						Color a = frame.GetPixel(x, y);
						// A colour counts as the same when each channel differs by less than 40.
						Func<Color, bool> near = b => Math.Abs(a.R - b.R) < 40 && Math.Abs(a.G - b.G) < 40 && Math.Abs(a.B - b.B) < 40;
						// JPEG smears the edges by a pixel or two
						if (!Enumerable.Range(-2, 5).Any(d => near(_last.GetPixel(x + d, y)) || near(_last.GetPixel(x, y + d))))
							changed.Add(new Point(x, y));
					}
			Assert.NotEmpty(changed);
			// Every changed point lies in the bottom right, x above 480 and y above 400.
			Assert.All(changed, p => Assert.True(p.X > 480 && p.Y > 400, p.ToString()));
			Assert.True(_last.GetPixel(5, 3).R > 150 && _last.GetPixel(5, 3).G < 50);
		}

		[Fact]
		public void AsksBeforeOverwritingAFile()
		{
			OpenCamera();
			File.WriteAllText(_file, "old");
			// Answering No leaves the file's text as it was and no recording starts.
			Assert.Equal(1, Answer(DialogResult.No, () => Click("Start")));
			Assert.False(Recording);
			Assert.Equal("old", File.ReadAllText(_file));

			Assert.Equal(1, Answer(DialogResult.Yes, () => Click("Start")));
			Assert.True(Recording);
			Click("Stop");
			// Stopping before any frame arrives still writes a readable AVI with zero frames.
			Assert.Equal(0, new AviInfo(_file).Frames);
		}

		[Fact]
		public void DeviceLossOrChangeStopsTheRecording()
		{
			OpenCamera();
			Click("Start");
			// Raising the device's own lost event with null arguments, then pumping, must stop the
			// recording and disable the tab.
			_form.Device.OnDeviceLost(new DeviceLostEventArgs(null));
			Application.DoEvents();
			Assert.False(Recording);
			Assert.False(_tab.Enabled);
			// Constructing AviInfo asserts the file still has a consistent RIFF header after the
			// forced stop.
			new AviInfo(_file);

			OpenCamera();
			Answer(DialogResult.Yes, () => Click("Start"));
			// Opening the camera again while recording shows one message, answered OK, and the
			// recording ends.
			Assert.Equal(1, Answer(DialogResult.OK, () => OpenCamera()));
			Assert.False(Recording);
			new AviInfo(_file);
		}

		[Fact]
		public void VideoFormatChangeWhileRecordingAsksToStop()
		{
			OpenCamera();
			Click("Start");
			// Answering No keeps both the recording and the 640x480 format; answering Yes stops
			// the recording and switches to 1024x768.
			Assert.Equal(1, Answer(DialogResult.No, () => Choose("Video Format", "RGB32 (1024x768)")));
			Assert.True(Recording);
			Assert.Equal(new Size(640, 480), _form.Device.VideoFormatCurrent);

			Assert.Equal(1, Answer(DialogResult.Yes, () => Choose("Video Format", "RGB32 (1024x768)")));
			Assert.False(Recording);
			Assert.Equal(new Size(1024, 768), _form.Device.VideoFormatCurrent);
		}

		[Fact]
		public void PauseLeavesOutFramesUntilResumed()
		{
			OpenCamera();
			Click("Start");
			Click("Pause");
			Live(3);
			Click("Pause");
			int before = _count;
			Live(3);
			Click("Stop");
			// Only frames after the second Pause click are written, so the frame count equals the
			// frames counted since then.
			Assert.Equal(_count - before, new AviInfo(_file).Frames);

			// stopped while paused, the next recording still records
			Answer(DialogResult.Yes, () => Click("Start"));
			Click("Pause");
			Click("Stop");
			Answer(DialogResult.Yes, () => Click("Start"));
			before = _count;
			Live(2);
			Click("Stop");
			Assert.Equal(_count - before, new AviInfo(_file).Frames);
		}

		[Fact]
		public void RecordingSettingsDialogShowsTheSettings()
		{
			OpenCamera();
			object shown = null;
			// look reads the PropertyGrid's SelectedObject before the timer closes the dialog.
			Assert.Equal(1, Answer(DialogResult.OK, () => Click("Recording Settings"), "RecordingSettingsDialog",
				f => shown = f.Controls.OfType<PropertyGrid>().Single().SelectedObject));
			Assert.Equal("video", shown.GetType().GetProperty("FilenamePrefix").GetValue(shown));
		}
	}
}
