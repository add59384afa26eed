/*
 * Declares the contracts for a live video source layer and its adjustable properties. An
 * ImageSourceFactory lists source names, announces list changes, and builds an ImageSource from a
 * name plus an ImageSourceEventContext that receives that source's notifications. Each source
 * exposes Property objects. Each property holds PropertyElement objects, and each element offers
 * typed PropertyInterface views: absolute double, integer range, string list, button or switch.
 * The enums give numeric identities for device and driver classes, sensor types, properties,
 * elements and interface kinds.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using BRARERIX.Imaging;
using System.Windows.Forms;

// Ignore Visual Studio warnings
#pragma warning disable 3021, 1591
namespace ImageSource {
    /// <summary>
    /// Double-valued element view whose Value is writable while Minimum, Maximum, Default and Unit
    /// are read-only. DimFunction reports which AbsoluteValueDimFunction member applies to the
    /// value.
    /// </summary>
    public interface AbsoluteValueInterface : PropertyInterface {
        System.Double Value { get; set; }
        System.Double Minimum { get; }
        System.Double Maximum { get; }
        System.Double Default { get; }
        System.String Unit { get; }

        AbsoluteValueDimFunction DimFunction { get; }
    }
    /// <summary>
    /// Numbering starts at 1, so default(AbsoluteValueDimFunction), which is 0, matches no named
    /// member.
    /// </summary>
    public enum AbsoluteValueDimFunction  {
        Linear = 1,
        Log = 2,
        Other = 3,
    }
    public interface ButtonInterface : PropertyInterface {
        void Push();
    }
    /// <summary>
    /// Same member names as DriverClass, but the numbers part ways after DFG_USB2. GIGECAM is 7
    /// here and 5 in DriverClass, so casting a value between the two enums gives the wrong member.
    /// </summary>
    public enum DeviceClass : uint {
        FWCAM = 0,
        BT878 = 1,
        VID21394 = 2,
        DFG_USB2 = 3,
        UVC = 4,
        UVC_MPIA_CMOS = 5,
        UVC_CCD = 6,
        GIGECAM = 7,
        USBCONVERTER_CONEXANT = 8,
    }
    /// <summary>
    /// Sensor_Flags is 15, covering bits 1, 2, 4 and 8, so ANDing a value with it keeps only the
    /// low four bits. Sensor_Unknown is 0, and HasFlag(Sensor_Unknown) returns true for every
    /// value, so test for it with equality instead.
    /// </summary>
    [System.Flags]
    public enum DeviceType : uint {
        Sensor_Flags = 15,
        Sensor_Unknown = 0,
        Sensor_Mono = 1,
        Sensor_Bayer = 2,
        Sensor_Color = 4,
    }
    public enum DriverClass : uint {
        FWCAM = 0,
        BT878 = 1,
        VID21394 = 2,
        DFG_USB2 = 3,
        UVC = 4,
        GIGECAM = 5,
        USBCONVERTER_CONEXANT = 6,
    }
    /// <summary>
    /// A source must be disposed by its owner. LiveVideoRunning reports the state that StartLive
    /// and StopLive change, and DeviceValid reports whether the device is usable.
    /// </summary>
    public interface ImageSource : System.IDisposable {
        System.Collections.Generic.IEnumerable<Property> Properties { get; }


        System.Boolean DeviceValid { get; }
        System.Boolean LiveVideoRunning { get; }


        void StartLive();
        void StopLive();





        System.String SerialNumber { get; }
    }
    /// <summary>
    /// Passed to ImageSourceFactory.CreateSource, so every created source gets a sink for image,
    /// device-loss, preparation, live-state and property callbacks. The four property callbacks
    /// take the same PropertyUpdateEventArgs as the four PropertyInterface events.
    /// </summary>
    public interface ImageSourceEventContext {
        void OnImageReady(ImageReadyEventArgs e);
        void OnDeviceLost(DeviceLostEventArgs e);
        void OnDevicePrepare();
        void OnDevicePrepared();

        void OnLiveStart();
        void OnLiveStarted();
        void OnLiveStop();

        void OnPropertyInvalid(PropertyUpdateEventArgs e);
        void OnPropertyBeforeChange(PropertyUpdateEventArgs e);
        void OnPropertyChanging(PropertyUpdateEventArgs e);
        void OnPropertyChanged(PropertyUpdateEventArgs e);
    }
    /// <summary>
    /// The strings yielded by Sources are the names that CreateSource and GetDeviceSerialNumber
    /// take.
    /// </summary>
    public interface ImageSourceFactory {
        System.Collections.Generic.IEnumerable<System.String> Sources { get; }


        event System.EventHandler<DeviceListChangedEventArgs> DeviceListChanged;
        ImageSource CreateSource(System.String name, ImageSourceEventContext context);
        System.String GetDeviceSerialNumber(System.String name);
    }
    /// <summary>
    /// String-valued element view. Values lists the strings offered for Value.
    /// </summary>
    public interface ListValueInterface : PropertyInterface {
        System.String Value { get; set; }
        System.String Default { get; }

        System.Collections.Generic.IEnumerable<System.String> Values { get; }
    }
    /// <summary>
    /// Identified by Name, ID and Guid, and disposable. FindElement looks up one of the Elements by
    /// its PropertyElementID.
    /// </summary>
    public interface Property : System.IDisposable {
        System.String Name { get; }
        System.String Category { get; }
        PropertyID ID { get; }
        System.Guid Guid { get; }
        System.Collections.Generic.IEnumerable<PropertyElement> Elements { get; }
        PropertyElement FindElement(PropertyElementID id);
    }
    /// <summary>
    /// Property points back to the owning property, and Interfaces lists the typed views this
    /// element offers.
    /// </summary>
    public interface PropertyElement {
        System.String Name { get; }
        Property Property { get; }

        PropertyElementID ID { get; }
        System.Guid Guid { get; }
        System.Collections.Generic.IEnumerable<PropertyInterface> Interfaces { get; }
    }
    /// <summary>
    /// OnePush, Auto and Value take 0 to 2, and the more specific elements follow from 3. Unknown
    /// holds the highest number, 66.
    /// </summary>
    public enum PropertyElementID  {
        OnePush = 0,
        Auto = 1,
        Value = 2,





        Auto_Preset = 3,
        Auto_TemperaturePreset = 4,
        AutoMaxValue = 5,
        AutoMaxValueAuto = 6,
        AutoMinValue = 7,
        AutoReference = 8,
        AutoRoiBottom = 9,
        AutoRoiEnable = 10,
        AutoRoiHeightRelative = 11,
        AutoRoiLeft = 12,
        AutoRoiLeftRelative = 13,
        AutoRoiRight = 14,
        AutoRoiTop = 15,
        AutoRoiTopRelative = 16,
        AutoRoiWidthRelative = 17,
        GPIOIn = 18,
        GPIOOut = 19,
        GPIORead = 20,
        GPIOWrite = 21,
        MultiSlope_ResetValue0 = 22,
        MultiSlope_ResetValue1 = 23,
        MultiSlope_ResetValue2 = 24,
        MultiSlope_ResetValue3 = 25,
        MultiSlope_ResetValue4 = 26,
        MultiSlope_ResetValue5 = 27,
        MultiSlope_ResetValue6 = 28,
        MultiSlope_ResetValue7 = 29,
        MultiSlope_SlopeValue0 = 30,
        MultiSlope_SlopeValue1 = 31,
        MultiSlope_SlopeValue2 = 32,
        MultiSlope_SlopeValue3 = 33,
        MultiSlope_SlopeValue4 = 34,
        MultiSlope_SlopeValue5 = 35,
        MultiSlope_SlopeValue6 = 36,
        MultiSlope_SlopeValue7 = 37,
        OnePushRunning = 38,
        PartialScanAutoCenter = 39,
        PartialScanOffsetX = 40,
        PartialScanOffsetY = 41,
        ResetValue = 42,
        SoftwareTrigger = 43,
        StrobeDelay = 44,
        StrobeDuration = 45,
        StrobeMode = 46,
        StrobePolarity = 47,
        Temperature = 48,
        TriggerDelay = 49,
        TriggerMode = 50,
        TriggerOperation = 51,
        TriggerPolarity = 52,
        WhiteBalanceCY = 53,
        WhiteBalanceMG = 54,
        WhiteBalanceMode = 55,
        WhiteBalanceRed = 56,
        WhiteBalanceGreen = 57,
        WhiteBalanceBlue = 58,
        HDR_Strength = 59,
        HDR_Saturation = 60,
        HDR_Contrast = 61,
        HDR_BrightenUpShadows = 62,
        HDR_Factor = 63,
        ToneMappingContrast = 64,
        ToneMappingIntensity = 65,
        Unknown = 66,
    }
    /// <summary>
    /// Unknown holds the highest number, 40.
    /// </summary>
    public enum PropertyID  {
        VideoFormat = 0,
        Framerate = 1,
        InputChannel = 2,
        VideoNorm = 3,
        Hue = 4,
        Saturation = 5,
        WhiteBalance = 6,
        Brightness = 7,
        Contrast = 8,
        Gain = 9,
        Exposure = 10,
        Focus = 11,
        Gamma = 12,
        Sharpness = 13,
        Denoise = 14,
        BacklightCompensation = 15,
        Highlightreduction = 16,
        ColorEnable = 17,
        ColorEnhancement = 18,
        GPIO = 19,
        IRCutFilter = 20,
        PartialScanOffset = 21,
        Pan = 22,
        Iris = 23,
        MultiSlope = 24,
        Roll = 25,
        SignalDetected = 26,
        Strobe = 27,
        TestPattern = 28,
        Tilt = 29,
        TriggerMode = 30,
        VCRCompatibilityMode = 31,
        Zoom = 32,
        HDR = 33,
        HDR2 = 34,
        ImageStabilization = 35,
        NoiseReduction = 36,
        FaceDetection = 37,
        WDR = 38,
        ToneMapping = 39,
        Unknown = 40,
    }
    /// <summary>
    /// Base of every typed element view. Element links back to the owning PropertyElement, and
    /// Available and ReadOnly report whether the view is present and whether it can be written. The
    /// four events carry PropertyUpdateEventArgs.
    /// </summary>
    public interface PropertyInterface {
        event System.EventHandler<PropertyUpdateEventArgs> PropertyInvalid;
        event System.EventHandler<PropertyUpdateEventArgs> PropertyBeforeChange;
        event System.EventHandler<PropertyUpdateEventArgs> PropertyChanging;
        event System.EventHandler<PropertyUpdateEventArgs> PropertyChanged;


        PropertyElement Element { get; }
        PropertyInterfaceID ID { get; }
        System.Guid Guid { get; }
        System.String Name { get; }
        System.Boolean Available { get; }
        System.Boolean ReadOnly { get; }


        void Reset();
        void Update();
    }
    /// <summary>
    /// Kind tags for the typed views. AbsoluteValue, Range, Button and Switch share their names
    /// with the interfaces declared here.
    /// </summary>
    public enum PropertyInterfaceID  {
        AbsoluteValue = 0,
        Range = 1,
        MapStrings = 2,
        Button = 3,
        Switch = 4,
    }
    /// <summary>
    /// Integer counterpart of AbsoluteValueInterface, with no Unit or DimFunction.
    /// </summary>
    public interface RangeInterface : PropertyInterface {
        System.Int32 Value { get; set; }
        System.Int32 Minimum { get; }
        System.Int32 Maximum { get; }
        System.Int32 Default { get; }
    }
    /// <summary>
    /// Boolean element view. Switch is the writable state and Default its default.
    /// </summary>
    public interface SwitchInterface : PropertyInterface {
        System.Boolean Switch { get; set; }
        System.Boolean Default { get; }
    }
    /// <summary>
    /// Standalone rather than derived from Property. Formats is both readable and writable as a
    /// sequence of VideoFormat.
    /// </summary>
    public interface VideoFormatProperty {
        System.Collections.Generic.IEnumerable<VideoFormat> Formats { get; set; }
    }
}
// Ignore Visual Studio warnings (Restore)
#pragma warning restore
