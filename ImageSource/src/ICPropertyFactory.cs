/*
 * Builds the list of properties that a camera source exposes, together with static tables that map
 * the device's item, element and interface GUIDs to this library's ID enums. CreateProperties
 * first adds wrappers for the video norm, input channel and frame rate, each only when the device
 * reports it available. It then always adds the video format property and wraps every VCD property
 * item the device lists. Finally it sorts the result by the integer value of each property's ID.
 * The tables are filled once in the type initializer and shared by every caller. CreateProperties
 * itself does not read them.
 */
using System;
using System.Collections.Generic;
using BRARERIX.Imaging;

namespace ImageSource
{
    /// <summary>
    /// The class has only static members, so callers need no instance. Its three tables are
    /// initialized together the first time the class is used. A duplicate key in any of them makes
    /// that first use fail for the whole class, including CreateProperties.
    /// </summary>
    public class ICPropertyFactory
    {

        /// <summary>
        /// Maps a VCD item GUID to this library's property ID. Entries built with Guid.Parse cover
        /// items that have no VCDGUIDs constant. Keys must stay unique, or the type initializer
        /// throws on first use.
        /// </summary>
        internal static Dictionary<Guid, PropertyID> PropertyIDs = new Dictionary<Guid, PropertyID>()
        {
            {VCDGUIDs.VCDID_BacklightCompensation,  PropertyID.BacklightCompensation},
            { VCDGUIDs.VCDID_Brightness,            PropertyID.Brightness},
            { VCDGUIDs.VCDID_ColorEnable,           PropertyID.ColorEnable},
            {VCDGUIDs.VCDID_ColorEnhancement,       PropertyID.ColorEnhancement},
            { VCDGUIDs.VCDID_Contrast,              PropertyID.Contrast},
            { VCDGUIDs.VCDID_Denoise,               PropertyID.Denoise},
            { VCDGUIDs.VCDID_Exposure,              PropertyID.Exposure},
            { VCDGUIDs.VCDID_Focus,                 PropertyID.Focus},
            { VCDGUIDs.VCDID_Gain,                  PropertyID.Gain},
            { VCDGUIDs.VCDID_Gamma,                 PropertyID.Gamma},
            { VCDGUIDs.VCDID_GPIO,                  PropertyID.GPIO},
            { VCDGUIDs.VCDID_Highlightreduction,    PropertyID.Highlightreduction},
            { VCDGUIDs.VCDID_Hue,                   PropertyID.Hue},
            { VCDGUIDs.VCDID_IRCutFilter,           PropertyID.IRCutFilter},
            { VCDGUIDs.VCDID_Iris,                  PropertyID.Iris},
            { VCDGUIDs.VCDID_MultiSlope,            PropertyID.MultiSlope},
            { VCDGUIDs.VCDID_Pan,                   PropertyID.Pan},
            { VCDGUIDs.VCDID_PartialScanOffset,     PropertyID.PartialScanOffset},
            { VCDGUIDs.VCDID_Roll,                  PropertyID.Roll},
            { VCDGUIDs.VCDID_Saturation,            PropertyID.Saturation},
            { VCDGUIDs.VCDID_Sharpness,             PropertyID.Sharpness},
            { VCDGUIDs.VCDID_SignalDetected,        PropertyID.SignalDetected},
            { VCDGUIDs.VCDID_Strobe,                PropertyID.Strobe},
            { VCDGUIDs.VCDID_TestPattern,           PropertyID.TestPattern},
            { VCDGUIDs.VCDID_Tilt,                  PropertyID.Tilt},
            { VCDGUIDs.VCDID_TriggerMode,           PropertyID.TriggerMode},
            { VCDGUIDs.VCDID_VCRCompatibilityMode,  PropertyID.VCRCompatibilityMode},
            { VCDGUIDs.VCDID_WhiteBalance,          PropertyID.WhiteBalance},
            { VCDGUIDs.VCDID_Zoom,                  PropertyID.Zoom},
            { Guid.Parse("{8A78DF27-48BE-4B8E-9D8F-B2E30B326C53}"), PropertyID.HDR},
            { Guid.Parse("{376F685D-1A33-4FE5-A003-C64407D2CA4A}"), PropertyID.HDR2},
            { Guid.Parse("{1D375095-2698-4A1F-8F2F-D82E5BBC8E56}"), PropertyID.ImageStabilization},
            { Guid.Parse("{1D375096-2698-4A1F-8F2F-D82E5BBC8E56}"), PropertyID.NoiseReduction},
            { Guid.Parse("{D01C48E6-C168-45F9-9191-AE234C9DB868}"), PropertyID.FaceDetection},
            { Guid.Parse("{63F62CFB-90FC-4D03-94D1-C9481F667221}"), PropertyID.WDR},
            { Guid.Parse("{3D505AC4-1A28-428B-83E5-85AA8EB441C1}"), PropertyID.ToneMapping}
        };

        /// <summary>
        /// Maps a VCD element GUID to an element ID. Several GUIDs can share one ID, as Auto and
        /// Auto_TemperaturePreset do here, so a reverse lookup by ID is not unique.
        /// </summary>
        internal static Dictionary<Guid, PropertyElementID> ElementIDs = new Dictionary<Guid, PropertyElementID>() { 
                { Guid.Parse("{A72E61AD-B5C5-45F2-BF96-52651534988E}"), PropertyElementID.ToneMappingContrast},
                { Guid.Parse("{BD2F432A-02C1-4F32-9AEB-687CA117D2E7}"), PropertyElementID.ToneMappingIntensity},
                {VCDGUIDs.VCDElement_Auto,              PropertyElementID.Auto},
                {VCDGUIDs.VCDElement_Auto_Preset,       PropertyElementID.Auto_Preset},
                {VCDGUIDs.VCDElement_Auto_TemperaturePreset, PropertyElementID.Auto_TemperaturePreset},
                {VCDGUIDs.VCDElement_AutoMaxValue,      PropertyElementID.AutoMaxValue},
                {Guid.Parse("{F5BC6AA6-46B5-4B7F-AEEC-A691CCCC02CE}"),     PropertyElementID.HDR_Factor},
                {Guid.Parse("{65190391-1ad8-4e91-9021-66d64090cc85}"),     PropertyElementID.AutoMinValue},
                {Guid.Parse("{d229f342-4743-4dba-a623-0e111d9254e7}"),     PropertyElementID.Auto_TemperaturePreset},
                {Guid.Parse("{bcb294c9-6fef-401c-aded-f37bd8e55fe4}"),     PropertyElementID.HDR_Strength},
                {Guid.Parse("{bcb294cb-6fef-401c-aded-f37bd8e55fe4}"),     PropertyElementID.HDR_Contrast},
                {Guid.Parse("{bcb294cc-6fef-401c-aded-f37bd8e55fe4}"),     PropertyElementID.Auto},
                {Guid.Parse("{bcb294cd-6fef-401c-aded-f37bd8e55fe4}"),     PropertyElementID.HDR_Saturation},
                {Guid.Parse("{bcb294ca-6fef-401c-aded-f37bd8e55fe4}"),     PropertyElementID.HDR_BrightenUpShadows},
                {VCDGUIDs.VCDElement_AutoMaxValueAuto,  PropertyElementID.AutoMaxValueAuto},
                {VCDGUIDs.VCDElement_AutoReference,     PropertyElementID.AutoReference},
                {VCDGUIDs.VCDElement_AutoRoiBottom,     PropertyElementID.AutoRoiBottom},
                {VCDGUIDs.VCDElement_AutoRoiEnable,     PropertyElementID.AutoRoiEnable},
                {VCDGUIDs.VCDElement_AutoRoiHeightRelative, PropertyElementID.AutoRoiHeightRelative},
                {VCDGUIDs.VCDElement_AutoRoiLeft,       PropertyElementID.AutoRoiLeft},
                {VCDGUIDs.VCDElement_AutoRoiLeftRelative, PropertyElementID.AutoRoiLeftRelative},
                {VCDGUIDs.VCDElement_AutoRoiRight,      PropertyElementID.AutoRoiRight},
                {VCDGUIDs.VCDElement_AutoRoiTop,        PropertyElementID.AutoRoiTop},
                {VCDGUIDs.VCDElement_AutoRoiTopRelative, PropertyElementID.AutoRoiTopRelative},
                {VCDGUIDs.VCDElement_AutoRoiWidthRelative, PropertyElementID.AutoRoiWidthRelative},
                {VCDGUIDs.VCDElement_GPIOIn,             PropertyElementID.GPIOIn},
                {VCDGUIDs.VCDElement_GPIOOut,            PropertyElementID.GPIOOut},
                {VCDGUIDs.VCDElement_GPIORead,           PropertyElementID.GPIORead},
                {VCDGUIDs.VCDElement_GPIOWrite ,         PropertyElementID.GPIOWrite},
                {VCDGUIDs.VCDElement_MultiSlope_ResetValue0, PropertyElementID.MultiSlope_ResetValue0},
                {VCDGUIDs.VCDElement_MultiSlope_ResetValue1, PropertyElementID.MultiSlope_ResetValue1},
                {VCDGUIDs.VCDElement_MultiSlope_ResetValue2, PropertyElementID.MultiSlope_ResetValue2},
                {VCDGUIDs.VCDElement_MultiSlope_ResetValue3, PropertyElementID.MultiSlope_ResetValue3},
                {VCDGUIDs.VCDElement_MultiSlope_ResetValue4, PropertyElementID.MultiSlope_ResetValue4},
                {VCDGUIDs.VCDElement_MultiSlope_ResetValue5, PropertyElementID.MultiSlope_ResetValue5},
                {VCDGUIDs.VCDElement_MultiSlope_ResetValue6, PropertyElementID.MultiSlope_ResetValue6},
                {VCDGUIDs.VCDElement_MultiSlope_ResetValue7, PropertyElementID.MultiSlope_ResetValue7},
                {VCDGUIDs.VCDElement_MultiSlope_SlopeValue0, PropertyElementID.MultiSlope_SlopeValue0},
                {VCDGUIDs.VCDElement_MultiSlope_SlopeValue1, PropertyElementID.MultiSlope_SlopeValue1},
                {VCDGUIDs.VCDElement_MultiSlope_SlopeValue2, PropertyElementID.MultiSlope_SlopeValue2},
                {VCDGUIDs.VCDElement_MultiSlope_SlopeValue3, PropertyElementID.MultiSlope_SlopeValue3},
                {VCDGUIDs.VCDElement_MultiSlope_SlopeValue4, PropertyElementID.MultiSlope_SlopeValue4},
                {VCDGUIDs.VCDElement_MultiSlope_SlopeValue5, PropertyElementID.MultiSlope_SlopeValue5},
                {VCDGUIDs.VCDElement_MultiSlope_SlopeValue6, PropertyElementID.MultiSlope_SlopeValue6},
                {VCDGUIDs.VCDElement_MultiSlope_SlopeValue7, PropertyElementID.MultiSlope_SlopeValue7},
                {VCDGUIDs.VCDElement_OnePush,            PropertyElementID.OnePush},
                {VCDGUIDs.VCDElement_OnePushRunning,     PropertyElementID.OnePushRunning},
                {VCDGUIDs.VCDElement_PartialScanAutoCenter, PropertyElementID.PartialScanAutoCenter},
                { VCDGUIDs.VCDElement_PartialScanOffsetX, PropertyElementID.PartialScanOffsetX},
                {VCDGUIDs.VCDElement_PartialScanOffsetY, PropertyElementID.PartialScanOffsetY },
                {VCDGUIDs.VCDElement_ResetValue,         PropertyElementID.ResetValue},
                {VCDGUIDs.VCDElement_SoftwareTrigger,    PropertyElementID.SoftwareTrigger},
                {VCDGUIDs.VCDElement_StrobeDelay,        PropertyElementID.StrobeDelay},
                {VCDGUIDs.VCDElement_StrobeDuration,        PropertyElementID.StrobeDuration},
                {VCDGUIDs.VCDElement_StrobeMode,            PropertyElementID.StrobeMode},
                {VCDGUIDs.VCDElement_StrobePolarity,        PropertyElementID.StrobePolarity},
                {VCDGUIDs.VCDElement_Temperature,        PropertyElementID.Temperature},
                {VCDGUIDs.VCDElement_TriggerDelay,       PropertyElementID.TriggerDelay},
                {VCDGUIDs.VCDElement_TriggerMode,        PropertyElementID.TriggerMode},
                {VCDGUIDs.VCDElement_TriggerOperation,        PropertyElementID.TriggerOperation},
                {VCDGUIDs.VCDElement_TriggerPolarity,        PropertyElementID.TriggerPolarity},
                {VCDGUIDs.VCDElement_Value,              PropertyElementID.Value},
                {VCDGUIDs.VCDElement_WhiteBalanceBlue,          PropertyElementID.WhiteBalanceBlue},
                {VCDGUIDs.VCDElement_WhiteBalanceCY,          PropertyElementID.WhiteBalanceCY},
                {VCDGUIDs.VCDElement_WhiteBalanceGreen,          PropertyElementID.WhiteBalanceGreen},
                {VCDGUIDs.VCDElement_WhiteBalanceMG,          PropertyElementID.WhiteBalanceMG},
                {VCDGUIDs.VCDElement_WhiteBalanceMode,          PropertyElementID.WhiteBalanceMode},
                {VCDGUIDs.VCDElement_WhiteBalanceRed,          PropertyElementID.WhiteBalanceRed}    
                };

        /// <summary>
        /// Maps a VCD interface GUID to the interface kind used by the generic property wrappers.
        /// </summary>
        internal static Dictionary<Guid, PropertyInterfaceID> InterfaceIDs = new Dictionary<Guid, PropertyInterfaceID>()
        {
            {VCDGUIDs.VCDInterface_AbsoluteValue, PropertyInterfaceID.AbsoluteValue},
            { VCDGUIDs.VCDInterface_Button, PropertyInterfaceID.Button},
            { VCDGUIDs.VCDInterface_MapStrings, PropertyInterfaceID.MapStrings},
            { VCDGUIDs.VCDInterface_Range, PropertyInterfaceID.Range},
            { VCDGUIDs.VCDInterface_Switch, PropertyInterfaceID.Switch}
        };
        /// <summary>
        /// Builds the property list for a source; the optional properties are added only when the
        /// device reports them available, and the result is sorted by ID.
        /// </summary>
        public static List<Property> CreateProperties(ICImageSource source)
        {
            // A fresh list is built on every call, so the caller owns the result. Calling again
            // creates new wrapper objects rather than reusing earlier ones.
            List<Property> properties = new List<Property>();

            // VCD Properties
            if (source.IC.VideoNormAvailable)
            {
                // Each optional wrapper receives the same source as every other entry. Whether a
                // wrapper exists depends only on the availability flag read at this moment, so a
                // device that lacks the feature yields no entry rather than an unavailable one.
                properties.Add(new ICVideonormProperty(source));
            }
            // The input channel entry follows the same rule as the video norm. It is skipped
            // entirely when the device reports no input channel support.
            if (source.IC.InputChannelAvailable)
            {
                // The wrapper is constructed here, so its constructor runs during list building
                // with the same source as the other entries.
                properties.Add(new ICInputChannelProperty(source));
            }
            // This is the only place a Framerate property is created. The video format setter
            // looks up that ID to refresh the frame-rate list after a format change. When this
            // branch is skipped, that lookup finds nothing and the refresh is silently left out.
            if (source.IC.DeviceFrameRateAvailable)
            {
                // The frame-rate wrapper is built before the video format wrapper. The video
                // format wrapper applies its default format from its own constructor. The
                // frame-rate refresh that this triggers goes through source.Properties rather than
                // through this local list, so it only happens when that collection is already set.
                properties.Add(new ICFramerateProperty(source));
            }

            // The video format property is added unconditionally, unlike the optional ones above.
            properties.Add(new ICVideoformatProperty(source));

            // Every item that the device reports in VCDPropertyItems gets its own generic
            // ICProperty. Nothing here filters or deduplicates items, so the number of entries
            // added equals the number of items that wrap without an exception.
            foreach (VCDPropertyItem vcd in source.IC.VCDPropertyItems)
            {
                // A VCD item that fails to wrap is logged and skipped, so one bad item does not
                // stop the others from being listed.
                try
                {
                    // The ICProperty constructor does the per-item work of reading the VCD item.
                    // Any exception it throws, of whatever type, lands in the catch below instead
                    // of ending the loop.
                    properties.Add(new ICProperty(source, vcd));
                }
                catch
                {
                    // Only the item's ID is written to the console. The exception itself is
                    // dropped, and the failed item is simply absent from the returned list. The
                    // caller gets no other signal that anything was skipped.
                    Console.WriteLine("CreateProperties Failed @" + vcd.ItemID);
                }
            }

            // Orders properties by the integer value of their ID enum. For example, IDs 3 and 7
            // give 3 - 7 = -4, so the property with ID 3 sorts first.
            properties.Sort(delegate (Property a, Property b)
            {
                // Convert.ChangeType with the ID's own type code turns the enum into a boxed value
                // of its underlying integer type, which is then cast to int. List.Sort is not a
                // stable sort, so two properties with equal IDs may come out in either order.
                return (int)Convert.ChangeType(a.ID, a.ID.GetTypeCode()) - (int)Convert.ChangeType(b.ID, b.ID.GetTypeCode());
            });

            // The list always holds at least the video format property. For example, a device with
            // no optional features and no VCD items yields a one-element list. Because the sort
            // runs last, the order in which entries were added does not affect the result.
            return properties;
        }
    }
}
