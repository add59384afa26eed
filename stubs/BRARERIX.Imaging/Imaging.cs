// Stand-in for the camera SDK (namespace BRARERIX.Imaging; a device driver library that can't run
// here): a simulated camera with only the members ImageSource calls. It lists one device with a
// serial, offers RGB32 formats, and while live a worker thread draws a moving test pattern (dark
// squares with straight edges, a red band along the top) from the property values into a bottom-up
// RGB32 buffer and hands it to the sink's frame filters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace BRARERIX.Imaging
{
	public enum EventExecutionMode { Invoke, AsyncInvoke, MultiThreaded }

	public enum AbsDimFunction { Other, Linear, Log }

	public static class MediaSubtypes
	{
		public static readonly Guid Y16 = new Guid("6c3e0a01-5d2b-4f7e-9a10-3b8e2f6d1c01");
		public static readonly Guid Y800 = new Guid("6c3e0a01-5d2b-4f7e-9a10-3b8e2f6d1c02");
		public static readonly Guid RGB32 = new Guid("6c3e0a01-5d2b-4f7e-9a10-3b8e2f6d1c03");
		public static readonly Guid RGB24 = new Guid("6c3e0a01-5d2b-4f7e-9a10-3b8e2f6d1c04");
		public static readonly Guid BY8 = new Guid("6c3e0a01-5d2b-4f7e-9a10-3b8e2f6d1c05");
		public static readonly Guid RGB64 = new Guid("6c3e0a01-5d2b-4f7e-9a10-3b8e2f6d1c06");

		// subtype -> (format ID, FourCC, bits per pixel)
		internal static readonly Dictionary<Guid, Tuple<string, string, int>> Info = new Dictionary<Guid, Tuple<string, string, int>>
		{
			{ Y16, Tuple.Create("Y16", "Y16 ", 16) }, { Y800, Tuple.Create("Y800", "Y800", 8) },
			{ RGB32, Tuple.Create("RGB32", "RGB4", 32) }, { RGB24, Tuple.Create("RGB24", "RGB3", 24) },
			{ BY8, Tuple.Create("BY8", "BY8 ", 8) }, { RGB64, Tuple.Create("RGB64", "RGB6", 64) },
		};
	}

	/// <summary>A media type: subtype and, once known, the frame size. Name is "ID (WxH)".</summary>
	public class FrameType
	{
		public FrameType() : this(Guid.Empty) { }
		public FrameType(Guid subtype) : this(subtype, 0, 0) { }
		/// <summary>Takes a format ID ("RGB32") or a FourCC ("RGB6").</summary>
		public FrameType(string type)
			: this(MediaSubtypes.Info.First(i => i.Value.Item1 == type || i.Value.Item2 == type).Key) { }
		internal FrameType(Guid subtype, int width, int height)
		{
			Subtype = subtype;
			Width = width;
			Height = height;
		}
		public Guid Subtype { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public Size Size { get { return new Size(Width, Height); } }
		public string FourCC { get { return Subtype == Guid.Empty ? string.Empty : MediaSubtypes.Info[Subtype].Item2; } }
		internal int BitsPerPixel { get { return MediaSubtypes.Info[Subtype].Item3; } }
		public string Name { get { return string.Format("{0} ({1}x{2})", MediaSubtypes.Info[Subtype].Item1, Width, Height); } }
	}

	public interface IFrame
	{
		IntPtr Ptr { get; }
		IntPtr GetIntPtr();
		FrameType FrameType { get; }
	}

	class Frame : IFrame
	{
		public Frame(IntPtr ptr, FrameType type) { Ptr = ptr; FrameType = type; }
		public IntPtr Ptr { get; private set; }
		public IntPtr GetIntPtr() { return Ptr; }
		public FrameType FrameType { get; private set; }
	}

	/// <summary>A user frame filter: the worker thread calls Transform once per frame.</summary>
	public abstract class FrameFilterImpl
	{
		public virtual void GetSupportedInputTypes(ArrayList frameTypes) { }
		public virtual bool GetTransformOutputTypes(FrameType inType, ArrayList outTypes) { return false; }
		public virtual void NotifyStart(FrameType inType, FrameType outType) { }
		public virtual void NotifyStop() { }
		public virtual bool Transform(IFrame src, IFrame dest) { return false; }
	}

	public class FrameFilter
	{
		internal FrameFilter(FrameFilterImpl impl) { Impl = impl; }
		internal FrameFilterImpl Impl { get; private set; }
	}

	public class FrameHandlerSink : IDisposable
	{
		public FrameHandlerSink(bool snapMode, FrameType frameType)
		{
			SnapMode = snapMode;
			FrameType = frameType;
			FrameFilters = new List<FrameFilter>();
		}
		public bool SnapMode { get; private set; }
		public FrameType FrameType { get; private set; }
		public List<FrameFilter> FrameFilters { get; private set; }
		public void Dispose() { FrameFilters.Clear(); }
	}

	public class VideoFormat
	{
		internal VideoFormat(FrameType type) { FrameType = type; }
		public FrameType FrameType { get; private set; }
		public int Width { get { return FrameType.Width; } }
		public int Height { get { return FrameType.Height; } }
		public int BitsPerPixel { get { return FrameType.BitsPerPixel; } }
		public int BinningFactorVertical { get { return 1; } }
		public string Name { get { return FrameType.Name; } }
	}

	/// <summary>A format family: one subtype, any size from MinSize to MaxSize in steps of 8x2.</summary>
	public class VideoFormatDesc
	{
		internal VideoFormatDesc(Guid subtype, Size min, Size max)
		{
			Subtype = subtype;
			MinSize = min;
			MaxSize = max;
		}
		public Guid Subtype { get; private set; }
		public Size MinSize { get; private set; }
		public Size MaxSize { get; private set; }
		public int BinningFactorHorizontal { get { return 1; } }
		public int BinningFactorVertical { get { return 1; } }
		public int SkippingFactorHorizontal { get { return 1; } }
		public int SkippingFactorVertical { get { return 1; } }
		public bool IsValidSize(Size s)
		{
			return s.Width >= MinSize.Width && s.Height >= MinSize.Height && s.Width <= MaxSize.Width
				&& s.Height <= MaxSize.Height && s.Width % 8 == 0 && s.Height % 2 == 0;
		}
		public VideoFormat CreateVideoFormat(Size s)
		{
			if (!IsValidSize(s))
				throw new ArgumentException("Invalid size " + s);
			return new VideoFormat(new FrameType(Subtype, s.Width, s.Height));
		}
	}

	public class VideoNorm { public string Name { get; internal set; } }

	public class InputChannel { public string Name { get; internal set; } }

	public class Device
	{
		readonly string _serial;
		internal Device(string name, string serial) { Name = name; _serial = serial; }
		public string Name { get; private set; }
		public bool GetSerialNumber(out string serial)
		{
			serial = _serial;
			return serial != null;
		}
		/// <summary>The simulated device has no driver (COM) interfaces.</summary>
		public T GetInternalInterface<T>()
		{
			throw new NotSupportedException("The simulated camera has no " + typeof(T).Name + " interface.");
		}
	}

	#region VCD properties
	public static class VCDGUIDs
	{
		// Made-up values, distinct from each other: the last field is a running number.
		static int _n;
		static Guid Next() { return new Guid(0x7f3c2a10, 0x41d2, 0x4b8e, 0x9e, 0x5a, 0x21, 0x6b, 0x3c, 0xd4, 0, (byte)++_n); }

		public static readonly Guid VCDID_BacklightCompensation = Next(), VCDID_Brightness = Next(), VCDID_ColorEnable = Next(),
			VCDID_ColorEnhancement = Next(), VCDID_Contrast = Next(), VCDID_Denoise = Next(), VCDID_Exposure = Next(),
			VCDID_Focus = Next(), VCDID_Gain = Next(), VCDID_Gamma = Next(), VCDID_GPIO = Next(), VCDID_Highlightreduction = Next(),
			VCDID_Hue = Next(), VCDID_IRCutFilter = Next(), VCDID_Iris = Next(), VCDID_MultiSlope = Next(), VCDID_Pan = Next(),
			VCDID_PartialScanOffset = Next(), VCDID_Roll = Next(), VCDID_Saturation = Next(), VCDID_Sharpness = Next(),
			VCDID_SignalDetected = Next(), VCDID_Strobe = Next(), VCDID_TestPattern = Next(), VCDID_Tilt = Next(),
			VCDID_TriggerMode = Next(), VCDID_VCRCompatibilityMode = Next(), VCDID_WhiteBalance = Next(), VCDID_Zoom = Next();

		public static readonly Guid VCDElement_Value = Next(), VCDElement_Auto = Next(), VCDElement_OnePush = Next(),
			VCDElement_Auto_Preset = Next(), VCDElement_Auto_TemperaturePreset = Next(), VCDElement_AutoMaxValue = Next(),
			VCDElement_AutoMaxValueAuto = Next(), VCDElement_AutoReference = Next(), VCDElement_AutoRoiBottom = Next(),
			VCDElement_AutoRoiEnable = Next(), VCDElement_AutoRoiHeightRelative = Next(), VCDElement_AutoRoiLeft = Next(),
			VCDElement_AutoRoiLeftRelative = Next(), VCDElement_AutoRoiRight = Next(), VCDElement_AutoRoiTop = Next(),
			VCDElement_AutoRoiTopRelative = Next(), VCDElement_AutoRoiWidthRelative = Next(), VCDElement_GPIOIn = Next(),
			VCDElement_GPIOOut = Next(), VCDElement_GPIORead = Next(), VCDElement_GPIOWrite = Next(),
			VCDElement_MultiSlope_ResetValue0 = Next(), VCDElement_MultiSlope_ResetValue1 = Next(),
			VCDElement_MultiSlope_ResetValue2 = Next(), VCDElement_MultiSlope_ResetValue3 = Next(),
			VCDElement_MultiSlope_ResetValue4 = Next(), VCDElement_MultiSlope_ResetValue5 = Next(),
			VCDElement_MultiSlope_ResetValue6 = Next(), VCDElement_MultiSlope_ResetValue7 = Next(),
			VCDElement_MultiSlope_SlopeValue0 = Next(), VCDElement_MultiSlope_SlopeValue1 = Next(),
			VCDElement_MultiSlope_SlopeValue2 = Next(), VCDElement_MultiSlope_SlopeValue3 = Next(),
			VCDElement_MultiSlope_SlopeValue4 = Next(), VCDElement_MultiSlope_SlopeValue5 = Next(),
			VCDElement_MultiSlope_SlopeValue6 = Next(), VCDElement_MultiSlope_SlopeValue7 = Next(),
			VCDElement_OnePushRunning = Next(), VCDElement_PartialScanAutoCenter = Next(), VCDElement_PartialScanOffsetX = Next(),
			VCDElement_PartialScanOffsetY = Next(), VCDElement_ResetValue = Next(), VCDElement_SoftwareTrigger = Next(),
			VCDElement_StrobeDelay = Next(), VCDElement_StrobeDuration = Next(), VCDElement_StrobeMode = Next(),
			VCDElement_StrobePolarity = Next(), VCDElement_Temperature = Next(), VCDElement_TriggerDelay = Next(),
			VCDElement_TriggerMode = Next(), VCDElement_TriggerOperation = Next(), VCDElement_TriggerPolarity = Next(),
			VCDElement_WhiteBalanceBlue = Next(), VCDElement_WhiteBalanceCY = Next(), VCDElement_WhiteBalanceGreen = Next(),
			VCDElement_WhiteBalanceMG = Next(), VCDElement_WhiteBalanceMode = Next(), VCDElement_WhiteBalanceRed = Next();

		public static readonly Guid VCDInterface_AbsoluteValue = Next(), VCDInterface_Button = Next(),
			VCDInterface_MapStrings = Next(), VCDInterface_Range = Next(), VCDInterface_Switch = Next();
	}

	public class VCDPropertyInterface
	{
		internal VCDPropertyInterface(Guid guid) { InterfaceGUID = guid; }
		public Guid InterfaceGUID { get; private set; }
		public bool Available { get { return true; } }
		public bool ReadOnly { get { return false; } }
		/// <summary>Values live in this object, so there is nothing to re-read.</summary>
		public void Update() { }
	}

	/// <summary>A value with its range and default; setting a value outside the range throws.</summary>
	public abstract class VCDValueProperty<T> : VCDPropertyInterface where T : IComparable<T>
	{
		T _value;
		internal VCDValueProperty(Guid guid, T min, T max, T def) : base(guid)
		{
			RangeMin = min;
			RangeMax = max;
			Default = _value = def;
		}
		public T RangeMin { get; private set; }
		public T RangeMax { get; private set; }
		public T Default { get; private set; }
		public T Value
		{
			get { return _value; }
			set
			{
				if (value.CompareTo(RangeMin) < 0 || value.CompareTo(RangeMax) > 0)
					throw new ArgumentOutOfRangeException("value", value, "outside " + RangeMin + ".." + RangeMax);
				_value = value;
			}
		}
	}

	public class VCDRangeProperty : VCDValueProperty<int>
	{
		internal VCDRangeProperty(int min, int max, int def) : this(VCDGUIDs.VCDInterface_Range, min, max, def) { }
		internal VCDRangeProperty(Guid guid, int min, int max, int def) : base(guid, min, max, def) { }
	}

	/// <summary>A list of strings; its range view's Value is the index of the current string.</summary>
	public class VCDMapStringsProperty : VCDRangeProperty
	{
		internal VCDMapStringsProperty(string[] strings, int def)
			: base(VCDGUIDs.VCDInterface_MapStrings, 0, strings.Length - 1, def)
		{
			Strings = strings;
		}
		public string[] Strings { get; private set; }
		public string String
		{
			get { return Strings[Value]; }
			set { Value = Array.IndexOf(Strings, value); }
		}
	}

	public class VCDAbsoluteValueProperty : VCDValueProperty<double>
	{
		internal VCDAbsoluteValueProperty(double min, double max, double def, string dimType, AbsDimFunction dimFunction)
			: base(VCDGUIDs.VCDInterface_AbsoluteValue, min, max, def)
		{
			DimType = dimType;
			DimFunction = dimFunction;
		}
		public string DimType { get; private set; }
		public AbsDimFunction DimFunction { get; private set; }
	}

	public class VCDSwitchProperty : VCDPropertyInterface
	{
		internal VCDSwitchProperty(bool def) : base(VCDGUIDs.VCDInterface_Switch) { Switch = def; }
		public bool Switch { get; set; }
	}

	public class VCDButtonProperty : VCDPropertyInterface
	{
		readonly Action _push;
		internal VCDButtonProperty(Action push) : base(VCDGUIDs.VCDInterface_Button) { _push = push; }
		public void Push() { _push(); }
	}

	public class VCDPropertyElement
	{
		readonly VCDPropertyInterface[] _interfaces;
		internal VCDPropertyElement(Guid guid, string name, params VCDPropertyInterface[] interfaces)
		{
			ElementGUID = guid;
			Name = name;
			_interfaces = interfaces;
		}
		public Guid ElementGUID { get; private set; }
		public string Name { get; private set; }
		/// <summary>The interface of that kind, or null.</summary>
		public VCDPropertyInterface FindInterface(Guid interfaceGuid)
		{
			return _interfaces.FirstOrDefault(i => i.InterfaceGUID == interfaceGuid);
		}
	}

	public class VCDPropertyItem
	{
		internal VCDPropertyItem(Guid guid, string id, params VCDPropertyElement[] elements)
		{
			ItemGUID = guid;
			ItemID = id;
			Elements = elements;
		}
		public Guid ItemGUID { get; private set; }
		public string ItemID { get; private set; }
		public VCDPropertyElement[] Elements { get; private set; }
	}

	public class VCDCategoryMap
	{
		/// <summary>Category name -> GUIDs of the items in it.</summary>
		public Dictionary<string, List<Guid>> ItemIDs { get; private set; }
		internal VCDCategoryMap() { ItemIDs = new Dictionary<string, List<Guid>>(); }
	}

	public class VCDPropertyItems : IEnumerable<VCDPropertyItem>
	{
		readonly List<VCDPropertyItem> _items = new List<VCDPropertyItem>();
		internal VCDPropertyItems() { CategoryMap = new VCDCategoryMap(); }
		public VCDCategoryMap CategoryMap { get; private set; }
		internal void Add(string category, VCDPropertyItem item)
		{
			_items.Add(item);
			if (!CategoryMap.ItemIDs.ContainsKey(category))
				CategoryMap.ItemIDs.Add(category, new List<Guid>());
			CategoryMap.ItemIDs[category].Add(item.ItemGUID);
		}
		public IEnumerator<VCDPropertyItem> GetEnumerator() { return _items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
	#endregion

	/// <summary>
	/// The control: selects the simulated device, its format and frame rate, owns its properties
	/// and runs the live worker thread.
	/// </summary>
	public class ICImagingControl : IDisposable
	{
		public class DeviceLostEventArgs : EventArgs { }

		static readonly Device[] _devices = { new Device("Simulated Camera", "SIM0001") };
		static readonly VideoFormatDesc[] _descs = { new VideoFormatDesc(MediaSubtypes.RGB32, new Size(320, 240), new Size(1280, 960)) };

		Device _device;
		VideoFormat _format;
		float _frameRate;
		VCDPropertyItems _items;
		VCDRangeProperty _brightness, _contrast, _sharpness, _denoise, _focus;
		VCDAbsoluteValueProperty _exposure;
		VCDSwitchProperty _exposureAuto;
		Thread _worker;
		ManualResetEvent _stop;

		public event EventHandler<DeviceLostEventArgs> DeviceLost;
		public event EventHandler DeviceListChanged;

		public Device[] Devices { get { return _devices; } }

		/// <summary>Selecting a device opens it with its default format, frame rate and properties.</summary>
		public string Device
		{
			get { return _device == null ? string.Empty : _device.Name; }
			set
			{
				var device = _devices.FirstOrDefault(d => d.Name == value);
				if (device == null)
					throw new ArgumentException("Device does not exist: " + value);
				LiveStop();
				_device = device;
				_format = VideoFormats[0];
				_frameRate = DeviceFrameRates.Max();
				CreateProperties();
			}
		}
		public bool DeviceValid { get { return _device != null; } }
		public Device DeviceCurrent { get { return _device; } }
		public bool LiveDisplay { get; set; }
		public EventExecutionMode ImageAvailableExecutionMode { get; set; }
		public EventExecutionMode DeviceLostExecutionMode { get; set; }
		public FrameHandlerSink Sink { get; set; }

		public FrameFilter FrameFilterCreate(FrameFilterImpl impl) { return new FrameFilter(impl); }

		public VideoFormatDesc[] VideoFormatDescs { get { return _descs; } }
		/// <summary>The formats the device lists; VideoFormat also takes any size a desc accepts.</summary>
		public VideoFormat[] VideoFormats
		{
			get { return new[] { new Size(640, 480), new Size(1024, 768), new Size(1280, 960) }.Select(s => _descs[0].CreateVideoFormat(s)).ToArray(); }
		}
		public VideoFormat VideoFormatCurrent { get { return _format; } }
		public string VideoFormat
		{
			get { return _format == null ? string.Empty : _format.Name; }
			set
			{
				ThrowIfLive();
				// "ID (WxH)"
				var parts = value.Split(' ');
				var size = parts[1].Trim('(', ')').Split('x');
				var desc = _descs.First(d => MediaSubtypes.Info[d.Subtype].Item1 == parts[0]);
				_format = desc.CreateVideoFormat(new Size(int.Parse(size[0]), int.Parse(size[1])));
				if (!DeviceFrameRates.Contains(_frameRate))
					_frameRate = DeviceFrameRates.Max();
			}
		}

		public bool DeviceFrameRateAvailable { get { return DeviceValid; } }
		/// <summary>Larger frames allow fewer frames a second.</summary>
		public float[] DeviceFrameRates
		{
			get { return _format.Width * _format.Height <= 640 * 480 ? new[] { 60f, 30f, 15f, 7.5f } : new[] { 30f, 15f, 7.5f }; }
		}
		public float DeviceFrameRate
		{
			get { return _frameRate; }
			set
			{
				if (!DeviceFrameRates.Contains(value))
					throw new ArgumentException("Frame rate not supported: " + value);
				_frameRate = value;
			}
		}

		// The simulated camera has no analog video norms and one input.
		public bool VideoNormAvailable { get { return false; } }
		public VideoNorm[] VideoNorms { get { return new VideoNorm[0]; } }
		public string VideoNorm { set { throw new NotSupportedException("No video norms."); } }
		public bool InputChannelAvailable { get { return false; } }
		public InputChannel[] InputChannels { get { return new InputChannel[0]; } }
		public string InputChannel { set { throw new NotSupportedException("No input channels."); } }

		public VCDPropertyItems VCDPropertyItems { get { return _items; } }

		void CreateProperties()
		{
			_brightness = new VCDRangeProperty(0, 255, 128);
			_contrast = new VCDRangeProperty(0, 100, 50);
			_sharpness = new VCDRangeProperty(0, 14, 0);
			_denoise = new VCDRangeProperty(0, 15, 0);
			_focus = new VCDRangeProperty(0, 1000, 500);
			_exposure = new VCDAbsoluteValueProperty(0.0001, 1.0, 1.0 / 30, "s", AbsDimFunction.Log);
			_exposureAuto = new VCDSwitchProperty(false);
			_items = new VCDPropertyItems();
			_items.Add("Image", Item(VCDGUIDs.VCDID_Brightness, "Brightness", _brightness));
			_items.Add("Image", Item(VCDGUIDs.VCDID_Contrast, "Contrast", _contrast));
			_items.Add("Image", Item(VCDGUIDs.VCDID_Sharpness, "Sharpness", _sharpness));
			_items.Add("Image", Item(VCDGUIDs.VCDID_Denoise, "Denoise", _denoise));
			_items.Add("Exposure", new VCDPropertyItem(VCDGUIDs.VCDID_Exposure, "Exposure",
				new VCDPropertyElement(VCDGUIDs.VCDElement_Value, "Value", _exposure),
				new VCDPropertyElement(VCDGUIDs.VCDElement_Auto, "Auto", _exposureAuto)));
			// One push focus moves the lens to where the test pattern is sharp.
			_items.Add("Lens", new VCDPropertyItem(VCDGUIDs.VCDID_Focus, "Focus",
				new VCDPropertyElement(VCDGUIDs.VCDElement_Value, "Value", _focus),
				new VCDPropertyElement(VCDGUIDs.VCDElement_OnePush, "One Push", new VCDButtonProperty(() => _focus.Value = 640))));
		}

		static VCDPropertyItem Item(Guid guid, string id, VCDRangeProperty range)
		{
			return new VCDPropertyItem(guid, id, new VCDPropertyElement(VCDGUIDs.VCDElement_Value, "Value", range));
		}

		void ThrowIfLive()
		{
			if (LiveVideoRunning)
				throw new InvalidOperationException("Not allowed while live video is running.");
		}

		public bool LiveVideoRunning { get { return _worker != null; } }

		public void LiveStart()
		{
			if (!DeviceValid)
				throw new InvalidOperationException("No device selected.");
			if (LiveVideoRunning)
				return;
			_stop = new ManualResetEvent(false);
			_worker = new Thread(Run) { IsBackground = true, Name = "Simulated camera" };
			_worker.Start();
		}

		public void LiveStop()
		{
			if (_worker == null)
				return;
			_stop.Set();
			// A frame handler may stop live from the worker thread itself.
			if (Thread.CurrentThread != _worker)
				_worker.Join();
			_worker = null;
		}

		void Run()
		{
			var stop = _stop;
			var type = new FrameType(MediaSubtypes.RGB32, _format.Width, _format.Height);
			int size = type.Width * type.Height * 4;
			var filters = Sink == null ? new FrameFilter[0] : Sink.FrameFilters.ToArray();
			IntPtr src = Marshal.AllocHGlobal(size), dest = Marshal.AllocHGlobal(size);
			try
			{
				foreach (var f in filters)
					f.Impl.NotifyStart(type, type);
				for (int t = 0; ; t++)
				{
					DrawTestPattern(src, type.Width, type.Height, t);
					foreach (var f in filters)
						f.Impl.Transform(new Frame(src, type), new Frame(dest, type));
					if (stop.WaitOne((int)(1000 / _frameRate)))
						break;
				}
				foreach (var f in filters)
					f.Impl.NotifyStop();
			}
			finally
			{
				Marshal.FreeHGlobal(src);
				Marshal.FreeHGlobal(dest);
			}
		}

		/// <summary>
		/// Bottom-up BGRA: 64-pixel squares of light and dark grey that move 4 pixels a frame, and a
		/// red band over the top 16 rows. Brightness shifts, contrast and exposure scale the levels.
		/// </summary>
		unsafe void DrawTestPattern(IntPtr buffer, int width, int height, int t)
		{
			double contrast = _contrast.Value / 50.0;
			double gain = _exposureAuto.Switch ? 1.0 : Math.Min(_exposure.Value * 30, 4.0);
			int brightness = _brightness.Value - 128;
			for (int y = 0; y < height; y++)
			{
				byte* p = (byte*)buffer + (long)(height - 1 - y) * width * 4;
				for (int x = 0; x < width; x++, p += 4)
				{
					int level = ((((x + 4 * t) >> 6) + (y >> 6)) & 1) == 0 ? 200 : 40;
					byte v = (byte)Math.Max(0, Math.Min(255, (int)(((level - 128) * contrast + 128 + brightness) * gain)));
					p[0] = p[1] = y < 16 ? (byte)0 : v;
					p[2] = v;
					p[3] = 255;
				}
			}
		}

		public void Dispose()
		{
			LiveStop();
			_device = null;
		}
	}
}
