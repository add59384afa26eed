/*
 * Maps ImageType to GDI+ pixel formats and bit depths, and defines img_descriptor, the flat record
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

        public static ImageType ConvertToImageType(PixelFormat fmt)
        {
            switch (fmt)
            {
                case PixelFormat.Format24bppRgb:
                    return ImageType.RGB24;
                case PixelFormat.Format32bppRgb:
                    return ImageType.RGB32;
                default:
                    return ImageType.Undefined;
            }
        }

        /// <summary>
        /// The result sizes buffers as width * height * bits / 8, so 640 x 480 RGB32 needs
        /// 1,228,800 bytes; YUV32 and Undefined fall to the default and report 0, which yields a
        /// zero length.
        /// </summary>
        public static int GetBitsPerPixel(ImageType imageType)
        {
            switch (imageType)
            {
                case ImageType.RGB24:
                    return 24;
                case ImageType.RGB32:
                    return 32;
                case ImageType.RGB64:
                    return 64;
                case ImageType.RGB128:
                    return 128;
                case ImageType.Y16:
                    return 16;
                case ImageType.Y16F:
                    return 16;
                case ImageType.Y800:
                    return 8;
                case ImageType.YUV8planar:
                    return 16;
                case ImageType.YUV16planar:
                    return 32;

                case ImageType.Undefined:
                default:
                    return 0;
            }
        }
    }


}
