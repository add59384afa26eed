/*
 * Maps ImageType to GDI+ pixel formats (the rest of ColorInfo is in ImageDefines.cs), and defines
 * img_descriptor, the flat record
 * that ImageData fills in with pointer, dimensions, pitch, byte length and type code. Only RGB24
 * and RGB32 have GDI+ counterparts. Every other value maps to PixelFormat.Undefined or
 * ImageType.Undefined, which ImageDescriptor checks to choose how to draw into its buffer.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;

namespace BRARERIX.Image
{
    public struct img_descriptor
    {
        public uint type;
        public uint dim_x;
        public uint dim_y;
        public uint pitch;
        public uint length;
        public IntPtr pData;
    }
    static partial class ColorInfo
    {
        public static PixelFormat ConvertToPixelFormat(ImageType type)
        {
            switch (type)
            {
                case ImageType.RGB24:
                    return PixelFormat.Format24bppRgb;
                case ImageType.RGB32:
                    return PixelFormat.Format32bppRgb;
                default:
                    return PixelFormat.Undefined;
            }
        }
    }


}
