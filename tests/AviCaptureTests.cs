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
using Xunit;

namespace Tests
{
	/// <summary>The parts of an AVI file the tests check, read from the file.</summary>
	class AviInfo
	{
		public int UsPerFrame, Frames, Width, Height, Scale, Rate, Length, Indexed;
		public string Handler;
		public List<byte[]> Chunks = new List<byte[]>();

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
			for (int size; pos + 8 <= end; pos += 8 + size + (size & 1))
			{
				string id = Fcc(b, pos);
				size = I(b, pos + 4);
				if (id == "LIST")
					Walk(b, pos + 12, pos + 8 + size);
				else if (id == "avih")
				{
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
	/// The plug-in, with Drawing, is loaded into a host double holding the simulated camera; its
	/// buttons are clicked through the handlers it hooked on the menu items.
	/// </summary>
	public class AviCaptureTests : IDisposable
	{
		static readonly string Dir = Path.Combine(Path.GetTempPath(), "avicapture-tests");
		readonly string _file = Path.Combine(Dir, "video0.avi");
		readonly FakeHost _host = new FakeHost(typeof(IPluginContext));
		readonly VideoCaptureDevice _dev = new VideoCaptureDevice("Simulated Camera (SIM0001)");
		readonly List<IPlugin> _plugins;
		int _count;
		Bitmap _last;

		public AviCaptureTests()
		{
			if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
			Directory.CreateDirectory(Path.Combine(Dir, "Drawing"));
			// a Drawing script's overlay goes into the frames; the plug-in keeps its folder in a static
			File.WriteAllText(Path.Combine(Dir, "Drawing", "s.lua"), "function OnRender() SetColor(0, 0, 255) DrawFilledRectangle(600, 420, 30, 40) end");
			File.WriteAllText(Path.Combine(Dir, "Drawing", "scripts.xml"), "<ArrayOfScriptItem><ScriptItem><FileName>s.lua</FileName><Enabled>true</Enabled></ScriptItem></ArrayOfScriptItem>");
			DrawingFolder = string.Empty;
			_host.Values["ProgramPath"] = Dir;
			_host.Values["Device"] = _dev;
			_host.Values["SelectedIndex"] = -1; // the codec list's, as the double's Items stay empty
			var ctx = _host.Get<IPluginContext>();
			// loaded as PluginManager.OnLoad does (which would load every plug-in in bin/Plugins)
			_plugins = new List<IPlugin> { new PluginDrawing.PluginDrawing(ctx), new PluginAviCapture.PluginAviCapture(ctx) };
			typeof(PluginManager).GetProperty("EnabledPlugins").SetValue(null, _plugins);
			_plugins.ForEach(p => { p.SetLanguage(null); p.OnLoad(); });
			_plugins[1].GetType().GetField("_filename", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_plugins[1], _file);
			_host.Raise("DeviceChanged", _host, EventArgs.Empty);
			Item("Codec/Codec").Values["SelectedIndex"] = 0;
			Item("Codec/Codec").Values["SelectedItem"] = "Motion JPEG";
			Item("Codec/Codec").Raise("SelectedIndexChanged", null, EventArgs.Empty);
			_dev.ImageReady += (s, e) =>
			{
				_count++;
				_last?.Dispose();
				_last = e.ImageDescriptor.CreateRGB32Bitmap();
			};
		}

		public void Dispose()
		{
			_dev.Stop();
			_plugins.ForEach(p => p.OnClose());
			_dev.Dispose();
			DrawingFolder = string.Empty;
		}

		static string DrawingFolder
		{
			set { typeof(PluginDrawing.PluginDrawing).GetField("CONFIG_PATH", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value); }
		}

		FakeHost Item(string path) { return _host.Child("Avi Capture/" + path); }

		void Click(string path) { Item(path).Raise("Click", null, EventArgs.Empty); }

		bool Recording => (bool)Item("Control/Stop").Values["Enabled"];

		bool? MenuEnabled => (bool?)_host.Calls.LastOrDefault(c => c.MethodName == "SetMenuEnabled")?.Args[1];

		/// <summary>Live for n frames from now, then stopped.</summary>
		void Live(int n)
		{
			int end = _count + n;
			_dev.Start();
			while (_count < end) Thread.Sleep(5);
			_dev.Stop();
		}

		/// <summary>Runs act while a timer closes each form of the given type that opens with
		/// answer (after look has seen it); returns how many were shown.</summary>
		static int Answer(DialogResult answer, Action act, string type = "MessageBoxForm", Action<Form> look = null)
		{
			var shown = new HashSet<Form>();
			using (var t = new System.Windows.Forms.Timer { Interval = 50 })
			{
				t.Tick += (s, e) =>
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == type && shown.Add(f)).ToList())
					{
						look?.Invoke(f);
						f.DialogResult = answer;
					}
				};
				t.Start();
				act();
			}
			return shown.Count;
		}

		[Fact]
		public void RecordsTheLivePictureUprightIntoAnAvi()
		{
			Assert.True(MenuEnabled);
			var offered = (object[])Item("Codec/Codec").Children.SelectMany(c => c.Value.Calls).Single(c => c.MethodName == "AddRange").Args[0];
			Assert.Contains("Motion JPEG", offered);
			Assert.DoesNotContain(offered, c => c.ToString().StartsWith("Uncompressed"));
			Assert.True((bool)Item("Codec/Properties").Values["Enabled"]);
			Assert.Contains(_file, (string)Item("Info/lblFilename").Values["Text"]);
			Assert.Contains("Motion JPEG", (string)Item("Info/lblCodecName").Values["Text"]);

			Click("Control/Start");
			Live(10);
			Click("Control/Stop");

			var avi = new AviInfo(_file);
			Assert.Equal(new[] { _count, _count, _count, _count }, new[] { avi.Frames, avi.Length, avi.Indexed, avi.Chunks.Count });
			Assert.Equal(new Size(640, 480), new Size(avi.Width, avi.Height));
			Assert.Equal("MJPG", avi.Handler);
			Assert.Equal(float.Parse(_dev.Framerate), (float)avi.Rate / avi.Scale);
			Assert.Equal((int)Math.Round(1e6 / float.Parse(_dev.Framerate)), avi.UsPerFrame);
			using (var frame = new Bitmap(new MemoryStream(avi.Chunks.Last())))
			{
				Assert.True(frame.GetPixel(5, 3).R > 150 && frame.GetPixel(5, 3).G < 50);
				for (int y = 4; y < 480; y += 40)
					for (int x = 4; x < 640; x += 40)
					{
						Color a = frame.GetPixel(x, y), b = x > 600 && y > 420 ? Color.Blue : _last.GetPixel(x, y);
						Assert.True(Math.Abs(a.R - b.R) < 40 && Math.Abs(a.G - b.G) < 40 && Math.Abs(a.B - b.B) < 40, $"{x},{y}: {a} {b}");
					}
			}
		}

		[Fact]
		public void AsksBeforeOverwritingAFile()
		{
			File.WriteAllText(_file, "old");
			Assert.Equal(1, Answer(DialogResult.No, () => Click("Control/Start")));
			Assert.False(Recording);
			Assert.Equal("old", File.ReadAllText(_file));

			Assert.Equal(1, Answer(DialogResult.Yes, () => Click("Control/Start")));
			Assert.True(Recording);
			Click("Control/Stop");
			Assert.Equal(0, new AviInfo(_file).Frames);
		}

		[Fact]
		public void DeviceLossOrChangeStopsTheRecording()
		{
			Click("Control/Start");
			_dev.OnDeviceLost(new DeviceLostEventArgs(null));
			Assert.False(Recording);
			Assert.False(MenuEnabled);
			new AviInfo(_file);

			_host.Raise("DeviceChanged", _host, EventArgs.Empty);
			Answer(DialogResult.Yes, () => Click("Control/Start"));
			Assert.Equal(1, Answer(DialogResult.OK, () => _host.Raise("DeviceChange", _host, EventArgs.Empty)));
			Assert.False(Recording);
			new AviInfo(_file);
		}

		[Fact]
		public void VideoFormatChangeWhileRecordingAsksToStop()
		{
			Click("Control/Start");
			Assert.Equal(1, Answer(DialogResult.No, () => _dev.VideoFormat = "RGB32 (1024x768)"));
			Assert.True(Recording);
			Assert.Equal(new Size(640, 480), _dev.VideoFormatCurrrent);

			Assert.Equal(1, Answer(DialogResult.Yes, () => _dev.VideoFormat = "RGB32 (1024x768)"));
			Assert.False(Recording);
			Assert.Equal(new Size(1024, 768), _dev.VideoFormatCurrrent);
		}

		[Fact]
		public void PauseLeavesOutFramesUntilResumed()
		{
			Click("Control/Start");
			Click("Control/Pause");
			Live(5);
			Click("Control/Pause");
			int before = _count;
			Live(5);
			Click("Control/Stop");
			Assert.Equal(_count - before, new AviInfo(_file).Frames);

			// stopped while paused, the next recording still records
			Answer(DialogResult.Yes, () => Click("Control/Start"));
			Click("Control/Pause");
			Click("Control/Stop");
			Answer(DialogResult.Yes, () => Click("Control/Start"));
			Live(3);
			Click("Control/Stop");
			Assert.Equal(3, new AviInfo(_file).Frames);
		}

		[Fact]
		public void RecordingSettingsDialogShowsTheSettings()
		{
			object shown = null;
			Assert.Equal(1, Answer(DialogResult.OK, () => Click("Dialog/Recording Settings"), "RecordingSettingsDialog",
				f => shown = f.Controls.OfType<PropertyGrid>().Single().SelectedObject));
			Assert.Equal("video", shown.GetType().GetProperty("FilenamePrefix").GetValue(shown));
		}
	}
}
