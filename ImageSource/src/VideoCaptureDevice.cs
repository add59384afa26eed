using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.IO;

namespace ImageSource
{
    public class VideoCaptureDevice : ImageSourceEventContext, IDisposable
    {
        #region Static members

        /// <summary>
        /// Built on first access. Every class in the loaded assemblies that derives from
        /// ImageSourceFactory is created through its parameterless constructor. Each factory's
        /// device-list event is forwarded once to the static DeviceListChanged, with the factory as
        /// sender. Assemblies loaded later are not scanned.
        /// </summary>
        private static List<ImageSourceFactory> Factories
        {
            get
            {
                if (_factories == null)
                {
                    var type = typeof(ImageSourceFactory);
                    var types = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(s => s.GetTypes())
                        .Where(p => type.IsAssignableFrom(p));

                    _factories = new List<ImageSourceFactory>();
                    foreach (var t in types)
                    {
                        if (t.IsClass)
                        {
                            _factories.Add((ImageSourceFactory)Activator.CreateInstance(t));
                        }
                    }
                    if (_factories != null)
                    {
                        foreach (var f in _factories)
                        {
                            f.DeviceListChanged += (s, e) => { OnDeviceListChanged(e, f); };
                        }
                    }
                }
                return _factories;
            }
        }

        
        public static IEnumerable<string> Devices
        {
            get
            {
                return Factories.SelectMany(f => f.Sources);
            }
        }


        public static IEnumerable<string> UniqueDeviceList
        {
            get
            {
                return Devices.Select(device => UniqueDeviceName(device));
            }
        }

        /// <summary>
        /// Appends the serial in brackets when the factory reports one. For example, device "Cam"
        /// with serial "1234" gives "Cam (1234)". A device without a serial keeps its plain name.
        /// </summary>
        public static string UniqueDeviceName(string device)
        {
            return device + ((GetDeviceSerialNumber(device) == string.Empty) ? string.Empty : " (" + GetDeviceSerialNumber(device) + ")");
        }

        public static string GetDeviceSerialNumber(string name)
        {
            // The first factory that lists the name answers. An unknown name gives an empty
            // string.
            foreach (var f in Factories)
            {
                if (f.Sources.Contains(name))
                {
                    return f.GetDeviceSerialNumber(name);
                }
            }
            return string.Empty;
        }

        private static List<ImageSourceFactory> _factories;

        public static event EventHandler<DeviceListChangedEventArgs> DeviceListChanged;
        #endregion

        public event EventHandler<ImageReadyEventArgs> ImageReady;
        public event EventHandler<DeviceLostEventArgs> DeviceLost;
        public event EventHandler<PropertyUpdateEventArgs> PropertyInvalid;
        public event EventHandler<PropertyUpdateEventArgs> PropertyBeforeChange;
        public event EventHandler<PropertyUpdateEventArgs> PropertyChanged;
        public event EventHandler LiveStart;
        public event EventHandler LiveStarted;
        public event EventHandler LiveStop;
        public event EventHandler DevicePrepare;
        public event EventHandler DevicePrepared;
        public event EventHandler NoImagesInLiveMode;
        public event EventHandler PropertyChanging;

        public void OnImageReady(ImageReadyEventArgs e)
        {
            // Counted for every frame, so the no-images timer in CheckIfNoImagesInLiveMode can
            // tell whether any frame arrived since live mode started.
            _frameCount++;
            try
            {
                // SnapImage sets this flag and then waits. Only the first frame after the request
                // is copied, and the flag is cleared before copying so later frames do not
                // overwrite it.
                if (_snapImage == true)
                {
                    _snapImage = false;
                    if (_lastSnappedImage != null) // free last image if necessary
                    {
                        _lastSnappedImage.Dispose();
                        // The previous bitmap holds unmanaged memory. Forcing a collection here
                        // releases it before the next full-size bitmap is allocated.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                    _lastSnappedImage = e.ImageDescriptor.CreateRGB32Bitmap();
                    _waitHandle.Set();
                }
                if (ImageReady != null)
                {
                    ImageReady(this, e);
                }
            }
            catch {
                // The handle is also released on failure, so a waiting SnapImage returns at once
                // instead of running to its one-second timeout.
                _waitHandle.Set();
            }
        }

        public static void OnDeviceListChanged(DeviceListChangedEventArgs e,ImageSourceFactory f)
        {
            if (DeviceListChanged != null)
            {
                DeviceListChanged(f, e);
            }
        }

        public void OnDeviceLost(DeviceLostEventArgs e)
        {
            if (DeviceLost != null)
            {
                DeviceLost(this, e);
            }
        }

        public void OnDevicePrepare()
        {
            if (DevicePrepare != null)
            {
                DevicePrepare(this, EventArgs.Empty);
            }
        }

        public void OnDevicePrepared()
        {
            if (DevicePrepared != null)
            {
                DevicePrepared(this, EventArgs.Empty);
            }
        }

        public void OnLiveStart()
        {
            if (LiveStart != null)
            {
                LiveStart(this, EventArgs.Empty);
            }
        }

        public void OnLiveStarted()
        {
            CheckIfNoImagesInLiveMode();
            if (LiveStarted != null)
            {
                LiveStarted(this, EventArgs.Empty);
            }
        }

        public void OnLiveStop()
        {
            if (LiveStop != null)
            {
                LiveStop(this, EventArgs.Empty);
            }
        }

        public void OnPropertyInvalid(PropertyUpdateEventArgs e)
        {
            if (PropertyInvalid != null)
            {
                PropertyInvalid(this, e);
            }
        }

        public void OnPropertyChanging(PropertyUpdateEventArgs e)
        {
            if (PropertyChanging != null) {
                PropertyChanging(this, e);
            }
        }
        
        public void OnPropertyBeforeChange(PropertyUpdateEventArgs e)
        {
            if (PropertyBeforeChange != null)
            {
                PropertyBeforeChange(this, e);
            }
        }

        private ImageSource _source; // wrapped device
        private volatile bool _snapImage = false;
        private ManualResetEventSlim _waitHandle = new ManualResetEventSlim();        
        private Bitmap _lastSnappedImage = null;
        private int _snapErrorCnt = 0;
        ListValueInterface _pVideoformat;
        ListValueInterface _pFramerates;
        ListValueInterface _pVideonorm;
        ListValueInterface _pInputChannel;
        private volatile int _frameCount;
        System.Threading.Timer _timer;
        /// <summary>
        /// Re-arms a one-shot check each time live video starts. If no frame has arrived 5000 ms
        /// later, NoImagesInLiveMode is raised on a thread-pool thread. When live video is not
        /// running, any pending check is cancelled.
        /// </summary>
        private void CheckIfNoImagesInLiveMode()
        {
            if (LiveVideoRunning)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                // Check if device is in trigger mode.
                // In this case there is no need to start the timer.
                var trigger = (SwitchInterface)FindInterface(
                    PropertyID.TriggerMode, PropertyElementID.Value, PropertyInterfaceID.Switch);

                // In trigger mode, frames only arrive on an external trigger, so an idle stream is
                // expected and no warning timer is started.
                if (trigger != null && trigger.Available)
                {
                    if (trigger.Switch)
                    {
                        return;
                    }
                }

                // Start a timer
                _timer = new Timer(o =>
                    {
                        if (_frameCount == 0)
                        {
                            if (NoImagesInLiveMode != null)
                            {
                                NoImagesInLiveMode(this, EventArgs.Empty);
                            }
                        }

                    });
                // The counter is cleared before the timer is armed, so only frames delivered after
                // this point count towards the 5000 ms check.
                _frameCount = 0;
                _timer.Change(5000,Timeout.Infinite);
            }
            else
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        public void OnPropertyChanged(PropertyUpdateEventArgs e)
        {
            // A new video format can change the available frame rates, norms and frame size, so
            // the cached interfaces and VideoFormatCurrent are rebuilt before subscribers are
            // told about the change.
            if (e.PropertyID == PropertyID.VideoFormat)
            {
                PrepareDevice();
            }
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        #region Constructor
        public ImageSourceFactory Factory { get; private set; }
        
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name">Unique name of the device or path of an image file</param>
        public VideoCaptureDevice(string name)
        {
            
            // Try to find a factory that has the name.
            if (File.Exists(name))
            {
                Factory = Factories.FirstOrDefault(f => f is BitmapImageSourceFactory);
            }
            else
            {

                foreach (var f in Factories)
                {
                    if (f.Sources.Any(device => name == UniqueDeviceName(device)))
                    {
                        Factory = f;
                        break;
                    }
                }
            }

            if (Factory != null)
            {
                //Create the source using the device factory.
                _source = Factory.CreateSource(name,this);
                if (_source != null)
                {
                    PrepareDevice();
                }
            }
            else
            {
                throw new Exception("Device does not exist.");
            }
        }

        public override string  ToString()
        {
            return _source.ToString();
        }

        public string UniqueName { get { return UniqueDeviceName(Name); } }

            
        /// <summary>
        /// Prepare a device. 
        /// Find the video format, frame rate, video norm and input channel interfaces
        /// and determine the current frame size.
        /// </summary>
        private void PrepareDevice()
        {
            // The four list interfaces are looked up again on every call because a video format
            // change can replace the device's property set, so references from an earlier call may
            // no longer belong to the current format.
            _pVideoformat = (ListValueInterface)FindInterface(PropertyID.VideoFormat, PropertyElementID.Value, PropertyInterfaceID.MapStrings);
            _pFramerates = (ListValueInterface)FindInterface(PropertyID.Framerate, PropertyElementID.Value, PropertyInterfaceID.MapStrings);
            _pVideonorm = (ListValueInterface)FindInterface(PropertyID.VideoNorm, PropertyElementID.Value, PropertyInterfaceID.MapStrings);
            _pInputChannel = (ListValueInterface)FindInterface(PropertyID.InputChannel, PropertyElementID.Value, PropertyInterfaceID.MapStrings);

            if (_pVideoformat != null)
            {
                //convert to videoFormatCurrent
                //set videoFormat (width,height)
                var s = VideoFormat.Split(' ');
                if(s.Length>1)
                {
                    // This strips the first and last character, which are assumed to be the
                    // brackets. A token shorter than two characters makes Substring throw.
                    s[1] = s[1].Substring(1, s[1].Length - 2);
                    s = s[1].Split('x');
                    if (s.Length > 1)
                    {
                        VideoFormatCurrent = new Size(Convert.ToInt32(s[0]), Convert.ToInt32(s[1]));
                    }
                }
            }

            else if (_source is BitmapImageSource)
            {
                var source = ((BitmapImageSource)_source);
                VideoFormatCurrent = new Size(source.Size.Width, source.Size.Height);
            }
        }
        #endregion

        public ImageSource Source
        {
            get { return _source;}
        }
        #region public methods
        /// <summary>
        /// Start a device
        /// </summary>
        public void Start()
        {
            _source.StartLive();
        }
        /// <summary>
        /// Stop a device
        /// </summary>
        public void Stop()
        {
            _source.StopLive();
        }
       
        // Video Format

        public bool VideoFormatsAvailable
        {
            // The list and value members below dereference the interface directly, so check this
            // first on devices without a format property.
            get { return (_pVideoformat != null) && _pVideoformat.Available; }
        }
        
        public IEnumerable<string> VideoFormats
        {
            get { return _pVideoformat.Values; }
        }

        public Size VideoFormatCurrent { get; private set; }

        public string VideoFormat
        {
            get { return _pVideoformat.Value; }
            set 
            {
                _pVideoformat.Value = value;
            }
        }

        // Camera Framerates

        public bool FramerateAvailable
        {
            get
            {
                try
                {
                    // A throwing or empty value list is reported as unavailable, so callers can
                    // test this before touching Framerates or Framerate.
                    return ( _pFramerates != null) && _pFramerates.Available &&
                        (_pFramerates.Values.ToList().Count > 0);
                }
                catch
                {
                    return false;
                }
            }
        }

        public IEnumerable<string> Framerates
        {
            get { return _pFramerates.Values; }
        }

        public string Framerate
        {
            get { return _pFramerates.Value; }
            set 
            { 
                _pFramerates.Value = value; 
            }
        }

        // Input Channels

        public bool InputChannelAvailable
        {
            get {
                try
                {
                    return (_pInputChannel != null) && _pInputChannel.Available && (_pInputChannel.Values.Count() > 0);
                }
                catch
                {
                    return false;
                }
            }
        }
        
        public IEnumerable<string> InputChannels
        {
            get { return _pInputChannel.Values; }
        }

        public string InputChannel
        {
            get { return _pInputChannel.Value; }
            set 
            { 
                _pInputChannel.Value = value; 
            }
        }

        // Video Norm

        public bool VideoNormAvailable
        {
            get
            {
                try
                {
                    return ( _pVideonorm != null) && _pVideonorm.Available && (_pVideonorm.Values.Count() > 0);
                }
                catch
                {
                    return false;
                }
            }
        }
        public IEnumerable<string> VideoNorms
        {
            get { return _pVideonorm.Values; }
        }
        public string VideoNorm
        {
            get { return _pVideonorm.Value; }
            set 
            { 
                _pVideonorm.Value = value; 
            }
        }

        public string Name
        {
            get { return _source.ToString(); }
        }

        /// <summary>
        /// Indicate if device is valid and ready for use
        /// </summary>
        public bool DeviceValid
        {
            get { return _source.DeviceValid; }
        }

        public bool LiveVideoRunning
        {
            get { return _source.LiveVideoRunning; }
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Method to find a specific control like: (Exposure,Brightness,Focus,Gain, etc.)
        /// </summary>
        /// <param name="propertyID">ID of the property</param>
        /// <param name="elementID">ID of the element of the property</param>
        /// <param name="interfaceID">ID of the interface of the element</param>
        /// <returns>null if not found</returns>
        public PropertyInterface FindInterface(
            PropertyID propertyID, PropertyElementID elementID, PropertyInterfaceID interfaceID)
        {
            //first try to find the ControlItem
            var property = Properties.FirstOrDefault(
                p => p.ID == propertyID);
            if (property != null)
            {
                //then try to find the ControlProperty
                var element = property.Elements.FirstOrDefault(
                    e => e.ID == elementID);
                if (element != null)
                {
                    //return the ControlInterface-> can be null if not exist.
                    return element.Interfaces.FirstOrDefault(
                        itf => itf.ID == interfaceID);
                }
            }
            return null;
        }
       
        #endregion

        public IEnumerable<Property> Properties
        {
            get { return _source.Properties; }
        }

        #region Snap Image
         /// <summary>
        /// Get an Image from stream 
        /// </summary>
        /// <returns>Bitmap or null if no image is in buffer</returns>
        public Bitmap SnapImage()
        {
            // set flag, this triggers, that the next frame is saved separatley
            return GetNextImage();
        }

        /// <summary>
        /// Try to get a new SnapImage
        /// </summary>
        /// <returns></returns>
        private Bitmap GetNextImage()
        {
            // Request handshake with OnImageReady: start from an unsignalled handle, set the flag,
            // then wait up to 1000 ms for the frame callback to signal the handle.
            _waitHandle.Reset();
            if (_snapImage == false)
            {
                _snapImage = true;
            }
            if (!_waitHandle.Wait(1000))
            {
                // The request is withdrawn on a timeout, so a later frame does not answer it.
                _snapImage = false;
            }
            Bitmap image = null;
            try
            {
                // After a timeout, _lastSnappedImage still holds the frame from an earlier snap, so
                // a copy of that older image is returned. The result is null only if no snap has
                // ever succeeded.
                if (_lastSnappedImage != null)
                {
                    // A copy is handed out so the caller owns a bitmap that stays valid when
                    // OnImageReady disposes and replaces _lastSnappedImage.
                    image = new Bitmap(_lastSnappedImage);
                }
            }
            catch
            {
                // A failed copy retries with a new snap. The counter allows three attempts in a
                // row in total, and it resets once an image is obtained.
                _snapErrorCnt++;
                if (_snapErrorCnt < 3)
                {
                    image = GetNextImage();
                }
            }
            if (image != null)
            {
                _snapErrorCnt = 0;
            }
            return image;
        }
        #endregion

        public string SerialNumber
        {
            get
            {
                return _source.SerialNumber;
            }
        }


        #region IDisposable Members

        private volatile bool _disposed = false;

        public void Dispose()
        {
            if (!_disposed)
            {
                if (_source != null)
                {
                    _source.Dispose();
                }
                // The no-images timer, the snap handle and the last snapped frame go with the source.
                _timer?.Dispose();
                _waitHandle.Dispose();
                _lastSnappedImage?.Dispose();
                _disposed = true;
            }
        }

        /// <summary>
        /// Properties become elements named after their ID, with GUID attributes that
        /// LoadDeviceState uses for matching. Button elements and elements with a button interface
        /// are skipped because they carry no state. Only each element's first interface is stored,
        /// as value text. An interface of another type is written with empty text.
        /// </summary>
        public void SaveDeviceState(string filename)
        {
            var doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),

                // Save all Properties in an Xml Element   
                new XElement("Properties",

                    from p in Properties
                    select


                      new XElement(p.ID.ToString(),
                          new XAttribute("Item", p.Guid.ToString()),
                          // Save only those Xml Elements that represent a Property  
                          // having exactly one Interface 
                          from e in p.Elements
                              where e.ID != PropertyElementID.OnePush &&
                              !e.Interfaces.Any(i=>i.ID == PropertyInterfaceID.Button)
                          let i = e.Interfaces.First()
                          select
                            new XElement(i.Element.ID.ToString(),             // Element name
                              new XAttribute("Element", i.Element.Guid.ToString()),   // Element GUID
                              new XAttribute("Interface", i.Guid.ToString()),         // Interface GUID

                              i is RangeInterface ? ((RangeInterface)i).Value.ToString() :              // The value of the RangeInterface
                              i is AbsoluteValueInterface ? ((AbsoluteValueInterface)i).Value.ToString() :  // The value of the AbsoluteValueInterface
                              i is SwitchInterface ? ((SwitchInterface)i).Switch.ToString() :           // The value if the SwitchInterface
                              i is ListValueInterface ? ((ListValueInterface)i).Value.ToString() :		// The current String of the list
                              "")))                                                                 // No possible interface


               );
            doc.Save(filename);
        }

        /// <summary>
        /// Entries are matched by GUID, not by element name, and applied in file order. Entries
        /// whose property, element or interface is absent, unavailable or read-only are skipped. A
        /// value that fails to convert or is rejected by the device is ignored for that entry
        /// alone. A missing or malformed GUID attribute throws and stops the load.
        /// </summary>
        public void LoadDeviceState(string filename)
        {
            // Load the Xml document from a file  
            var doc = XDocument.Load(filename);
            // Iterate over all XML elements and set the properties of the device accordingly 
            foreach (var elProperties in doc.Elements())
            {
                var elPropertyList = elProperties.Elements();
                foreach (var elProperty in elPropertyList)
                {
                    var name = elProperty.Name.ToString();
                    var propertyGuid = Guid.Parse(elProperty.Attribute("Item").Value);

                    var elPropertyElementList = elProperty.Elements();
                    foreach (var elPropertyElement in elPropertyElementList)
                    {
                        var elementName = elPropertyElement.Name.ToString();
                        var elementGuid = Guid.Parse(elPropertyElement.Attribute("Element").Value);
                        var interfaceGuid = Guid.Parse(elPropertyElement.Attribute("Interface").Value);

                        // Get the property from the device with the same GUID than in the 
                        // Xml element 
                        var prop = Properties.FirstOrDefault(p => p.Guid == propertyGuid);
                        if (prop != null)
                        {
                            // Now get the Element of the Property with the same
                            // GUID than in the Xml element
                            var elem = prop.Elements.FirstOrDefault(e => e.Guid == elementGuid);
                            if (elem != null)
                            {
                                // Get the Element Interface of the Property
                                var iface = elem.Interfaces.FirstOrDefault(i => i.Guid == interfaceGuid);
                                if (iface != null && iface.Available && !iface.ReadOnly)
                                {
                                    // Now switch to the interface type, convert the strings into appropriate 
                                    // values and set it in the camera
                                    try
                                    {
                                        switch (iface.ID)
                                        {
                                            case PropertyInterfaceID.AbsoluteValue:
                                                {
                                                    var ifc = (AbsoluteValueInterface)iface;
                                                    // Convert uses the current culture, so the file has
                                                    // to be read under the same number format it was
                                                    // written with.
                                                    ifc.Value = Convert.ToDouble(elPropertyElement.Value);
                                                    break;
                                                } 
                                            case PropertyInterfaceID.Range:
                                                {
                                                    var ifc = (RangeInterface)iface;
                                                    ifc.Value = Convert.ToInt32(elPropertyElement.Value);
                                                    break;
                                                }
                                            case PropertyInterfaceID.Switch:
                                                {
                                                    var ifc = (SwitchInterface)iface;
                                                    ifc.Switch = Convert.ToBoolean(elPropertyElement.Value);
                                                    break;
                                                }
                                            case PropertyInterfaceID.MapStrings:
                                                {
                                                    var ifc = (ListValueInterface)iface;
                                                    ifc.Value = elPropertyElement.Value;
                                                    break;
                                                }
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }

}
