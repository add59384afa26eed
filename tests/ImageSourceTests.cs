/*
 * Exercises VideoCaptureDevice against a simulated camera and a PNG file used as a device. The
 * tests check the device list, frame delivery and stopping, format and frame-rate changes with
 * their cancellable change events, property interfaces that alter the picture, snapping, saving
 * and loading state, and refusal of unknown names. Most tests open a device in a using block and
 * take frames through NextFrame, which subscribes to ImageReady, starts live video and waits for
 * one frame. Pixels are judged with GetPixel or MeanGrey, and property interfaces are fetched
 * through Find by property, element and interface ID.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using ImageSource;
using Xunit;

// The program's parts share static state (Util.LocalizationManager.Resource is set by each part's
// code, VideoCaptureDevice keeps one factory list), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class ImageSourceTests
	{
		/// <summary>
		/// The name the simulated camera is listed under; tests pass it to the constructor and
		/// expect it in UniqueDeviceList.
		/// </summary>
		const string Camera = "Simulated Camera (SIM0001)";

		/// <summary>Starts live if needed and returns the next delivered frame as a bitmap.</summary>
		static Bitmap NextFrame(VideoCaptureDevice dev)
		{
			// ImageReady runs on another thread, so the frame is written there and read here only
			// after Wait succeeds; the event's Set orders the write before the read.
			Bitmap frame = null;
			var got = new ManualResetEventSlim();
			EventHandler<ImageReadyEventArgs> handler = (s, e) =>
			{
				// The IsSet check keeps only the first delivered frame, so frames arriving before
				// the handler is removed do not replace it.
				if (!got.IsSet)
				{
					frame = e.ImageDescriptor.CreateRGB32Bitmap();
					got.Set();
				}
			};
			dev.ImageReady += handler;
			// Several tests call NextFrame again on a device that is already live, so they rely on
			// a second Start leaving the stream running.
			dev.Start();
			Assert.True(got.Wait(5000), "no frame");
			// Removing the handler stops further conversions, but the device stays live.
			dev.ImageReady -= handler;
			return frame;
		}

		/// <summary>
		/// Samples the green channel on an 8-pixel grid as a brightness measure; the divisor is the
		/// sample count, ceil(h/8)*ceil(w/8), for example 60*80 = 4800 for 640x480.
		/// </summary>
		static double MeanGrey(Bitmap bmp)
		{
			double sum = 0;
			for (int y = 0; y < bmp.Height; y += 8)
				for (int x = 0; x < bmp.Width; x += 8)
					sum += bmp.GetPixel(x, y).G;
			return sum / ((bmp.Height + 7) / 8 * ((bmp.Width + 7) / 8));
		}

		/// <summary>
		/// FindInterface returns an untyped object, so a wrong T fails here with
		/// InvalidCastException.
		/// </summary>
		static T Find<T>(VideoCaptureDevice dev, PropertyID id, PropertyElementID element, PropertyInterfaceID itf)
		{
			return (T)dev.FindInterface(id, element, itf);
		}

		[Fact]
		public void DeviceListHoldsCameraAndImportImage()
		{
			var list = VideoCaptureDevice.UniqueDeviceList.ToList();
			Assert.Contains(Camera, list);
			Assert.Contains("导入图像", list);
		}

		[Fact]
		public void CameraDeliversUprightFramesUntilStopped()
		{
			using (var dev = new VideoCaptureDevice(Camera))
			{
				int count = 0;
				// Interlocked is used because the count is incremented on the device's thread and
				// read on the test thread.
				dev.ImageReady += (s, e) => Interlocked.Increment(ref count);
				using (var frame = NextFrame(dev))
				{
					Assert.Equal(dev.VideoFormatCurrent, frame.Size);
					// the pattern's red band lies along the top
					var top = frame.GetPixel(5, 3);
					var bottom = frame.GetPixel(5, frame.Height - 4);
					Assert.True(top.R > 150 && top.G < 50, top.ToString());
					Assert.True(bottom.G == bottom.R, bottom.ToString());
				}
				using (var snap = dev.SnapImage())
					Assert.Equal(dev.VideoFormatCurrent, snap.Size);
				dev.Stop();
				Assert.False(dev.LiveVideoRunning);
				// The count must not change during 150 ms after Stop, showing no frame arrives
				// once Stop has returned.
				int stopped = count;
				Thread.Sleep(150);
				Assert.Equal(stopped, count);
			}
		}

		[Fact]
		public void ImageFileFramesAreThatImage()
		{
			// A file path is accepted as a device name; a GUID keeps the temporary file unique.
			var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
			using (var bmp = new Bitmap(24, 10))
			{
				for (int y = 0; y < bmp.Height; y++)
					for (int x = 0; x < bmp.Width; x++)
						bmp.SetPixel(x, y, Color.FromArgb(x * 10, y * 20, 99));
				bmp.Save(file);
			}
			try
			{
				using (var dev = new VideoCaptureDevice(file))
				using (var frame = NextFrame(dev))
				{
					Assert.Equal(new Size(24, 10), dev.VideoFormatCurrent);
					for (int y = 0; y < frame.Height; y++)
						for (int x = 0; x < frame.Width; x++)
							Assert.Equal(Color.FromArgb(x * 10, y * 20, 99).ToArgb(), frame.GetPixel(x, y).ToArgb());
				}
			}
			finally
			{
				// Deleted only after the using blocks have disposed the device and frame.
				File.Delete(file);
			}
		}

		[Fact]
		public void VideoFormatChangeIsCancellableAndResizesFrames()
		{
			using (var dev = new VideoCaptureDevice(Camera))
			{
				Assert.Equal(new[] { "RGB32 (640x480)", "RGB32 (1024x768)", "RGB32 (1280x720)", "RGB32 (1280x960)" }, dev.VideoFormats);
				Assert.Equal(new Size(640, 480), dev.VideoFormatCurrent);
				// Frame rates are listed as strings from float.ToString, so "7.5" is compared in
				// the current culture's format.
				Assert.Equal(new[] { 60f, 30f, 15f, 7.5f }.Select(f => f.ToString()), dev.Framerates);

				bool cancel = true;
				var changed = new List<PropertyID>();
				// The lambda reads cancel at each event, so setting it to false later lets the
				// same subscription allow the change.
				dev.PropertyBeforeChange += (s, e) => e.Cancel = cancel;
				dev.PropertyChanged += (s, e) => changed.Add(e.PropertyID);
				dev.VideoFormat = "RGB32 (1024x768)";
				// A cancelled change leaves the format as it was and raises no PropertyChanged.
				Assert.Equal("RGB32 (640x480)", dev.VideoFormat);
				Assert.Empty(changed);

				cancel = false;
				dev.VideoFormat = "RGB32 (1024x768)";
				Assert.Equal(new Size(1024, 768), dev.VideoFormatCurrent);
				Assert.Contains(PropertyID.VideoFormat, changed);
				// the larger format allows fewer frames a second
				Assert.Equal(new[] { 30f, 15f, 7.5f }.Select(f => f.ToString()), dev.Framerates);
				using (var frame = NextFrame(dev))
					Assert.Equal(new Size(1024, 768), frame.Size);

				// while live, the change stops and restarts the stream
				dev.VideoFormat = "RGB32 (640x480)";
				// The stream is live here because NextFrame started it.
				Assert.True(dev.LiveVideoRunning);
				using (var frame = NextFrame(dev))
					Assert.Equal(new Size(640, 480), frame.Size);

				// Assert.Throws checks the exact type, so the device must throw Exception itself,
				// not a subclass, for a format not in VideoFormats.
				Assert.Throws<Exception>(() => dev.VideoFormat = "RGB32 (100x100)");
			}
		}

		[Fact]
		public void PropertiesHaveFriendlyNamesAndChangeThePicture()
		{
			using (var dev = new VideoCaptureDevice(Camera))
			{
				var names = dev.Properties.Select(p => p.Name).ToList();
				foreach (var name in new[] { "视频格式", "帧频", "亮度", "对比度", "曝光", "对焦", "锐度", "消除噪点" })
					Assert.Contains(name, names);
				var brightness = Find<RangeInterface>(dev, PropertyID.Brightness, PropertyElementID.Value, PropertyInterfaceID.Range);
				Assert.Equal("图像", brightness.Element.Property.Category);
				Assert.Equal("值", brightness.Element.Name);

				double before;
				using (var frame = NextFrame(dev))
					before = MeanGrey(frame);
				// Adding 50 to brightness must lift the sampled mean green by more than 40.
				brightness.Value = brightness.Value + 50;
				using (var frame = NextFrame(dev))
					Assert.True(MeanGrey(frame) > before + 40, "brightness had no effect");

				var focus = Find<RangeInterface>(dev, PropertyID.Focus, PropertyElementID.Value, PropertyInterfaceID.Range);
				var onePush = Find<ButtonInterface>(dev, PropertyID.Focus, PropertyElementID.OnePush, PropertyInterfaceID.Button);
				Assert.Equal("一键对焦(OnePush)", onePush.Element.Name);
				int oldFocus = focus.Value;
				// Pushing the one-push element changes focus on the device; Update rereads the
				// value, which must then differ from the old one.
				onePush.Push();
				focus.Update();
				Assert.NotEqual(oldFocus, focus.Value);
			}
		}

		[Fact]
		public void NormAndChannelListsOfCameraWithoutThemAreEmpty()
		{
			using (var dev = new VideoCaptureDevice(Camera))
			{
				// The norm and channel properties are built directly over the device's source; the
				// first interface of each property's first element is a value list, empty for this
				// camera.
				var source = (ICImageSource)dev.Source;
				foreach (Property p in new Property[] { new ICVideonormProperty(source), new ICInputChannelProperty(source) })
					Assert.Empty(((ListValueInterface)p.Elements.First().Interfaces.First()).Values);
			}
		}

		[Fact]
		public void SnapAfterTimedOutSnapIsFresh()
		{
			using (var dev = new VideoCaptureDevice(Camera))
			{
				// Not live, so the snap times out and may return null; the later snap must still
				// show the brightness change made after it.
				dev.SnapImage()?.Dispose(); // not live: times out
				var brightness = Find<RangeInterface>(dev, PropertyID.Brightness, PropertyElementID.Value, PropertyInterfaceID.Range);
				double before;
				using (var frame = NextFrame(dev))
					before = MeanGrey(frame);
				brightness.Value = brightness.Value + 50;
				using (var snap = dev.SnapImage())
					Assert.True(MeanGrey(snap) > before + 40, "stale snap");
			}
		}

		[Fact]
		public void DeviceStateIsSavedAndLoaded()
		{
			// GetTempFileName creates an empty file, which SaveDeviceState then writes.
			var file = Path.GetTempFileName();
			try
			{
				using (var dev = new VideoCaptureDevice(Camera))
				{
					var brightness = Find<RangeInterface>(dev, PropertyID.Brightness, PropertyElementID.Value, PropertyInterfaceID.Range);
					var exposure = Find<AbsoluteValueInterface>(dev, PropertyID.Exposure, PropertyElementID.Value, PropertyInterfaceID.AbsoluteValue);
					var auto = Find<SwitchInterface>(dev, PropertyID.Exposure, PropertyElementID.Auto, PropertyInterfaceID.Switch);
					// Non-default values are set across four kinds of interface: format, range,
					// absolute value and switch.
					dev.VideoFormat = "RGB32 (1280x960)";
					brightness.Value = 40;
					exposure.Value = 0.01;
					auto.Switch = true;
					dev.SaveDeviceState(file);

					// Each value is moved or reset so the load has something to restore.
					dev.VideoFormat = "RGB32 (640x480)";
					brightness.Reset();
					exposure.Reset();
					auto.Reset();
					dev.LoadDeviceState(file);

					Assert.Equal("RGB32 (1280x960)", dev.VideoFormat);
					Assert.Equal(40, brightness.Value);
					// Exact double comparison: 0.01 must come back unchanged through the saved
					// file.
					Assert.Equal(0.01, exposure.Value);
					Assert.True(auto.Switch);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void ClosedDeviceStopsAndAnotherOpens()
		{
			// Not in a using block, so the count can be checked after Dispose returns.
			var first = new VideoCaptureDevice(Camera);
			int count = 0;
			first.ImageReady += (s, e) => Interlocked.Increment(ref count);
			NextFrame(first).Dispose();
			first.Dispose();
			int closed = count;
			Thread.Sleep(150);
			// No frame may arrive within 150 ms of Dispose.
			Assert.Equal(closed, count);

			// The same camera must open again and deliver frames once the first device is closed.
			using (var second = new VideoCaptureDevice(Camera))
			using (var frame = NextFrame(second))
				Assert.Equal(second.VideoFormatCurrent, frame.Size);
		}

		[Fact]
		public void UnknownDeviceIsRefused()
		{
			// Only the exact type Exception passes Assert.Throws.
			Assert.Throws<Exception>(() => new VideoCaptureDevice("No such camera (0)"));
		}
	}
}
