using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using BRARERIX.Image;

namespace ImageSource
{
    /// <summary>
    /// Image descriptor used for ImageReady event
    /// </summary>
    public class ImageReadyEventArgs : EventArgs
    {
        /// <summary>
        /// The descriptor can be replaced after construction through the setter.
        /// </summary>
        private ImageDescriptor _imgDesc;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="imgDesc">Image descriptor</param>
        public ImageReadyEventArgs(ImageDescriptor imgDesc)
        {
            _imgDesc = imgDesc;
        }

        /// <summary>
        /// Image descriptor
        /// </summary>
        public ImageDescriptor ImageDescriptor
        {
            get
            {
                return _imgDesc;
            }
            set
            {
                _imgDesc = value;
            }
        }
    }

    /// <summary>
    /// Device Lost Event
    /// </summary>
    public class DeviceLostEventArgs : EventArgs
    {
        /// <summary>
        /// The source is set once in the constructor and cannot be changed afterwards.
        /// </summary>
        ImageSource _source;

        /// <summary>
        /// Device name of the removed device
        /// </summary>
        public string DeviceName
        {
            get;
            // Only code in this assembly can set the name, so handlers see it as read-only.
            internal set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="source">Reference to image source which sent the DeviceLost event</param>
        public DeviceLostEventArgs(ImageSource source)
        {
            _source = source;
        }

        /// <summary>
        /// Reference to the image source which sent the DeviceLost event
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                return _source;
            }
        }
    }

    /// <summary>
    /// Property update event
    /// </summary>
    public class PropertyUpdateEventArgs : CancelEventArgs
    {
        /// <summary>
        /// The three IDs identify the changed interface and are fixed once the event is built.
        /// </summary>
        PropertyID _propertyID;
        PropertyElementID _elementID;
        PropertyInterfaceID _interfaceID;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertyID">Property ID</param>
        /// <param name="elementID">Property Element ID</param>
        /// <param name="interfaceID">Property Interface ID</param>
        public PropertyUpdateEventArgs(PropertyID propertyID, PropertyElementID elementID, PropertyInterfaceID interfaceID)
            : base(false)
        {
            _propertyID = propertyID;
            _elementID = elementID;
            _interfaceID = interfaceID;
        }

        /// <summary>
        /// Property ID
        /// </summary>
        public PropertyID PropertyID
        {
            get
            {
                return _propertyID;
            }
        }

        /// <summary>
        /// Property Element ID
        /// </summary>
        public PropertyElementID ElementID
        {
            get
            {
                return _elementID;
            }
        }

        /// <summary>
        /// Property Interface ID
        /// </summary>
        public PropertyInterfaceID InterfaceID
        {
            get
            {
                return _interfaceID;
            }
        }
    }

    /// <summary>
    /// The list holds the device names present when the event is raised.
    /// </summary>
    public class DeviceListChangedEventArgs : EventArgs
    {
        /// <summary>
        /// List containing the current device names
        /// </summary>
        public List<string> DeviceList { get; set; }
    }

    /// <summary>
    /// Storage class for video format information
    /// </summary>
    public class VideoFormat
    {
        /// <summary>
        /// Width
        /// </summary>
        public int Width;
        /// <summary>
        /// Height
        /// </summary>
        public int Height;
        /// <summary>
        /// Binning factor
        /// </summary>
        public int BinningFactor;
        /// <summary>
        /// Pixelformat
        /// </summary>
        public System.Drawing.Imaging.PixelFormat PixelFormat;
        /// <summary>
        /// Bits per pixel
        /// </summary>
        public int BitsPerPixel;
        /// <summary>
        /// Name
        /// </summary>
        public string Name;
    }
}
