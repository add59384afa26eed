/*
 * Opens one named camera through the imaging control and passes its frames, property events and
 * device loss to an ImageSourceEventContext. The constructor calls OnDevicePrepare, then selects
 * the device, then builds the property list, then calls OnDevicePrepared. Selecting the device
 * reads the serial number, installs a frame sink and hooks the device-lost and frame events.
 * Frames flow from the sink's frame filter to OnImageReady. Property events go to the context,
 * except a video format change, which rebuilds the sink. Public members that reach the control
 * first call ValidateDevice, so after Dispose they throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Imaging;
using ImageSource.COM;
using System.Runtime.InteropServices;

namespace ImageSource
{
    public class ICImageSource : ImageSource, IDisposable
    {
        /// <summary>
        /// Set only when the device is valid after selection, and otherwise left null. A driver
        /// that reports no serial gets a fresh GUID string instead, so that value differs every
        /// time the device is opened.
        /// </summary>
        public string SerialNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// Set once by Dispose(bool), and never cleared. ValidateDevice checks it together with
        /// _ic.
        /// </summary>
        private bool Disposed = false;
        private string _deviceName = string.Empty;
        private BRARERIX.Imaging.ICImagingControl _ic;
        /// <summary>
        /// Reads the field directly, with no ValidateDevice check, so it returns null after
        /// Dispose.
        /// </summary>
        public BRARERIX.Imaging.ICImagingControl IC { get { return _ic; } }
        private IEnumerable<Property> _properties;
        private ImageSourceEventContext _eventContext;
        /// <summary>
        /// If any step throws, OnDevicePrepare has already been raised but OnDevicePrepared never
        /// is.
        /// </summary>
        public ICImageSource(string name, ImageSourceEventContext eventContext)
        {
            // Checked first, because the context is called immediately after.
            if (eventContext == null)
                throw new ArgumentNullException("eventContext");

            _eventContext = eventContext;
            _eventContext.OnDevicePrepare();

			// Properties are built from this control, so the device must be set before
			// InitProperties runs.
			SetInternalDevice(name);
            InitProperties();

            _eventContext.OnDevicePrepared();
        }

        /// <summary>
        /// Guard for DeviceValid, LiveVideoRunning, StartLive, StopLive and Properties. The other
        /// members do not call it.
        /// </summary>
        private void ValidateDevice()
        {
            if (Disposed || _ic == null)
            {
                throw new ObjectDisposedException("Object diposed");
            }
        }

		public override string ToString()
		{
			return _ic.Device;
		}
        /// <summary>
        /// True only when the driver's device subclass equals one of the three values tested in
        /// SetInternalDevice. It stays false when that read fails or the device is not valid.
        /// </summary>
        public bool IsSony13MP
        {
            get;
            private set;
        }

        private void SetInternalDevice(string name)
        {
            // Both null and empty names raise ArgumentNullException.
            if (name == null || name == string.Empty)
            {
                throw new ArgumentNullException("name");
            }
            _deviceName = name;
            _ic = new BRARERIX.Imaging.ICImagingControl();
            // Each source creates its own control and requires the name to appear in that
            // control's device list.
            if (!_ic.Devices.Any(device => device.Name == name))
            {
                throw new Exception("Device does not exist.");
            }
            _ic.Device = name;
            try
            {
                // When the device is not valid after selection, no sink, handlers or serial are
                // set up, but InitProperties still runs afterwards.
                if (_ic.DeviceValid)
                {
                    string serial = string.Empty;
                    if (_ic.DeviceCurrent.GetSerialNumber(out serial))
                    {
                        this.SerialNumber = serial;
                    }
                    else
                    {
                        this.SerialNumber = Guid.NewGuid().ToString();
                    }

                    // CreateSink reads the current video format, so it must run after the device
                    // is assigned.
                    CreateSink();

                    _ic.LiveDisplay = false;
                    _ic.DeviceLost += new EventHandler<ICImagingControl.DeviceLostEventArgs>(_ic_DeviceLost);
                    // With MultiThreaded execution, frame and device-lost callbacks run on the
                    // control's worker threads, so the context's handlers are reached off the
                    // caller's thread.
                    _ic.ImageAvailableExecutionMode = EventExecutionMode.MultiThreaded;
                    _ic.DeviceLostExecutionMode = EventExecutionMode.MultiThreaded;

                    try
                    {
                        // An exception while getting the internal interface or reading the driver
                        // info is swallowed here, so only a successful read can set the flag.
                        var kspropertySet = _ic.DeviceCurrent.GetInternalInterface<IKSPropertySet>();
                        var driverinfo = new BRARERIXDriverInfoPropertySet(kspropertySet);
                        IsSony13MP = driverinfo.DeviceSubClass == 0x8457 || driverinfo.DeviceSubClass == 0x8407 || driverinfo.DeviceSubClass == 0x8447;
                    }
                    catch
                    {
                        IsSony13MP = false;
                    }
                }
            }
            catch
            {
                // A device that cannot be set up is not reported as prepared.
                throw;
            }
        }

        /// <summary>
        /// Picks the sink's frame type from the current format. Y16 and Y800 keep their own subtype
        /// and RGB6 stays RGB6. Every other format, for example a YUV colour format, is converted
        /// to RGB32.
        /// </summary>
        private void CreateSink()
        {
            // The previous sink, with its filter and handler, goes when a new one is installed.
            _ic.Sink?.Dispose();
            FrameHandlerSink sink = null;
            var format = _ic.VideoFormat;
            if (_ic.VideoFormatCurrent.FrameType.Subtype == MediaSubtypes.Y16 || _ic.VideoFormatCurrent.FrameType.Subtype == MediaSubtypes.Y800)
            {
                sink = new FrameHandlerSink(false, new FrameType(_ic.VideoFormatCurrent.FrameType.Subtype));
                _ic.Sink = sink;
            }
            else if (_ic.VideoFormatCurrent.FrameType.FourCC == "RGB6")
            {
                sink = new FrameHandlerSink(false, new FrameType("RGB6"));
                _ic.Sink = sink;
            }
            else
            {
                sink = new FrameHandlerSink(false, new FrameType("RGB32"));
                _ic.Sink = sink;
            }

            // Each rebuild creates a new filter container and subscribes its ImageAvailable, which
            // is the only path frames take to OnImageReady.
            var filterContainer = new FrameFilterContainer();
            sink.FrameFilters.Add(_ic.FrameFilterCreate(filterContainer));

            filterContainer.ImageAvailable += new EventHandler<ImageReadyEventArgs>(_ic_ImageAvailable);
        }

        /// <summary>
        /// Runs once, from the constructor. Every interface of every element gets the four handlers
        /// below, so a change anywhere is reported to the context.
        /// </summary>
        private void InitProperties()
        {
            _properties = ICPropertyFactory.CreateProperties(this);
            foreach (var property in _properties)
            {
                foreach (var pe in property.Elements)
                {
                    foreach (var pi in pe.Interfaces)
                    {
                        pi.PropertyBeforeChange += new EventHandler<PropertyUpdateEventArgs>(itf_PropertyBeforeChange);
                        pi.PropertyChanged += new EventHandler<PropertyUpdateEventArgs>(itf_PropertyChanged);
                        pi.PropertyChanging += new EventHandler<PropertyUpdateEventArgs>(itf_PropertyChanging);
                        pi.PropertyInvalid += new EventHandler<PropertyUpdateEventArgs>(itf_PropertyInvalid);
                    }
                }
            }
        }

        private void itf_PropertyInvalid(object sender, PropertyUpdateEventArgs e)
        {
            _eventContext.OnPropertyInvalid(e);
        }

        /// <summary>
        /// Reports the name stored at setup rather than asking the control.
        /// </summary>
        void _ic_DeviceLost(object sender, ICImagingControl.DeviceLostEventArgs e)
        {
            _eventContext.OnDeviceLost(new DeviceLostEventArgs(this) { DeviceName = _deviceName });
        }

        private void itf_PropertyChanged(object sender, PropertyUpdateEventArgs e)
        {
            _eventContext.OnPropertyChanged(e);
        }

        private void itf_PropertyBeforeChange(object sender, PropertyUpdateEventArgs e)
        {
            _eventContext.OnPropertyBeforeChange(e);
        }

        /// <summary>
        /// Changing events are not forwarded to the context. Only a VideoFormat change acts,
        /// rebuilding the sink so its frame type follows the new format; other IDs are ignored.
        /// </summary>
        private void itf_PropertyChanging(object sender, PropertyUpdateEventArgs e)
        {

            switch (e.PropertyID)
            {
                case PropertyID.VideoFormat:
                    CreateSink();
                    break;
            }
        }

        private void _ic_ImageAvailable(object sender, ImageReadyEventArgs e)
        {

            _eventContext.OnImageReady(e);
        }

        public bool DeviceValid
        {
            get
            {
                ValidateDevice();
                return _ic.DeviceValid;
            }
        }

        /// <summary>
        /// Reports false for an invalid device even if the control still says live video runs.
        /// </summary>
        public bool LiveVideoRunning
        {
            get
            {
                ValidateDevice();
                return _ic.DeviceValid && _ic.LiveVideoRunning;
            }
        }

        /// <summary>
        /// Does nothing when the device is invalid or already live. If LiveStart throws,
        /// OnLiveStart has been raised but OnLiveStarted is not.
        /// </summary>
        public void StartLive()
        {
            ValidateDevice();
            if (_ic.DeviceValid)
            {
                if (!_ic.LiveVideoRunning)
                {
                    _eventContext.OnLiveStart();
                    _ic.LiveStart();
                    _eventContext.OnLiveStarted();
                }
            }
        }

        /// <summary>
        /// Only a running stream is stopped, and the context hears of it after LiveStop returns.
        /// </summary>
        public void StopLive()
        {
            ValidateDevice();
            if (_ic.DeviceValid)
            {
                if (_ic.LiveVideoRunning)
                {
                    _ic.LiveStop();
                    _eventContext.OnLiveStop();
                }
            }
        }

        public IEnumerable<Property> Properties
        {
            get
            {
                ValidateDevice();
                return _properties;
            }
        }

        /// <summary>
        /// A second call returns at once. Called with disposing false, it only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Disposed)
                return;

            if (disposing)
            {
                if (_ic != null)
                {
                    if (_ic.LiveVideoRunning)
                    {
                        _ic.LiveStop();
                    }
                    var sink = _ic.Sink;
                    // The control is detached from the sink before the sink is disposed, so the
                    // control no longer refers to it when the control itself is disposed.
                    _ic.Sink = null;

                    sink?.Dispose();
                    _ic.Dispose();

                    _ic = null;

                    // Forces a collection and waits, so pending finalizers have run before Dispose
                    // returns.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

            Disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
