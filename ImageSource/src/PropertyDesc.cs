/*
 * Pairs image property identifiers with the element and interface they are reached through, in one
 * shared static table of five entries: Brightness, Contrast, Sharpness and Denoise use a Value
 * element with a Range interface, while Focus uses a OnePush element with a Button interface.
 */
using System;

namespace ImageSource
{
    public class PropertyDesc
    {
        public PropertyID PropertyID;
        public PropertyElementID ElementID;
        public PropertyInterfaceID InterfaceID;

        /// <summary>
        /// Each PropertyID appears once here, so a search by PropertyID finds at most one entry.
        /// </summary>
        public static PropertyDesc[] Items = 
        { 
            new PropertyDesc { PropertyID = PropertyID.Brightness, ElementID = PropertyElementID.Value, InterfaceID = PropertyInterfaceID.Range },
            new PropertyDesc { PropertyID = PropertyID.Contrast,   ElementID = PropertyElementID.Value, InterfaceID = PropertyInterfaceID.Range },
            new PropertyDesc { PropertyID = PropertyID.Sharpness,  ElementID = PropertyElementID.Value, InterfaceID = PropertyInterfaceID.Range },
            new PropertyDesc { PropertyID = PropertyID.Denoise,    ElementID = PropertyElementID.Value, InterfaceID = PropertyInterfaceID.Range },
            new PropertyDesc { PropertyID = PropertyID.Focus,    ElementID = PropertyElementID.OnePush, InterfaceID = PropertyInterfaceID.Button },
        };
    }
}
