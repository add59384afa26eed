using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace BRARERIX.Image
{
    #region Defintions for FOURCCs

    /// <summary>
    /// Provides values for common FourCC identifiers.
    /// </summary>
    public static class FourCC
    {
        /// <summary>
        /// Create a Fourcc-Code
        /// </summary>
        public static uint MakeFCC( char c0, char c1, char c2, char c3 )
        {
            // The first character lands in the lowest byte. For example, 'Y','8','0','0' becomes
            // 0x30303859, which matches the little-endian byte order in memory.
            return   (uint)c0 | (((uint)c1)<<8) | (((uint)c2)<< 16) | (((uint)c3)<< 24);
	    }

        /// <summary>
        /// Create a Fourcc-Code (same as win32 call "mmioFOURCC")
        /// </summary>
        public static uint mmioFOURCC( char c0, char c1, char c2, char c3 )
        {
            return MakeFCC(c0, c1, c2, c3);
	    }

        /// <summary>
        /// Bayer Pattern Start with BLUE (BLUE-GREEN 1st Line, GREEN-RED 2nd Line)
        /// </summary>
        public static readonly uint FOURCC_BGGR8 = FourCC.mmioFOURCC('B','A','8','1');

        /// <summary>
        /// Bayer Pattern Start with GREEN (GREEN-BLUE 1st Line, RED-GREEN 2nd Line)
        /// </summary>
        public static readonly uint FOURCC_GBRG8 = FourCC.mmioFOURCC('G','B','R','G');

        /// <summary>
        /// Bayer Pattern Start with GREEN (GREEN-RED 1st Line, BLUE-GREEN 2nd Line)
        /// </summary>
        public static readonly uint FOURCC_GRBG8 = FourCC.mmioFOURCC('G','R','B','G');

        /// <summary>
        /// Bayer Pattern Start with RED (RED-GREEN 1st Line, GREEN-BLUE 2nd Line)
        /// </summary>
        public static readonly uint FOURCC_RGGB8 = FourCC.mmioFOURCC('R','G','G','B');

        /// <summary>
        /// 16bit Bayer Pattern Start with BLUE (BLUE-GREEN 1st Line, GREEN-RED 2nd Line)
        /// </summary>
        public static readonly uint FOURCC_BGGR16 = FourCC.mmioFOURCC('B','G','1','6');

        /// <summary>
        /// 16bit Bayer Pattern 
        /// </summary>
        public static readonly uint FOURCC_GBRG16 = FourCC.mmioFOURCC('G','B','1','6');

        /// <summary>
        /// 16bit Bayer Pattern 
        /// </summary>
        public static readonly uint FOURCC_GRBG16 = FourCC.mmioFOURCC('B','A','1','6');

        /// <summary>
        /// 16bit RGGB
        /// </summary>
        public static readonly uint FOURCC_RGGB16 = FourCC.mmioFOURCC('R','G','1','6');

    }
    #endregion

    #region Helpers for accessing information about image types (ImageType)
    /// <summary>
    /// This class provides some routines to access addition information about <see cref="BRARERIX.Image.ImageType"/> instances.
    /// </summary>
    public static partial class ColorInfo
    {
        /// <summary>
        /// Get all implemented img types.
        /// </summary>
        public static ImageType[] GetImageTypeList()
        {
            // This returns every declared member, including Undefined, even where other methods
            // here throw for it.
            return (ImageType[])Enum.GetValues(typeof(ImageType));
        }
        /// <summary>
        /// Return the number of bits used by one pixel as defined by the input image type.
        /// </summary>
        /// <param name="t">Image type</param>
        /// <returns>Bits per pixel</returns>
        public static int GetBitsPerPixel(ImageType t)
        {
            // Any type not listed, including Undefined, throws. A new ImageType must be added
            // here, or Copy and ConvertToFourCC callers will fail.
            switch (t)
            {
                case ImageType.RGB24: return 24;
                case ImageType.RGB32: return 32;
                case ImageType.RGB64: return 64;
                case ImageType.RGB128: return 128;

                case ImageType.YUV32: return 32;
                case ImageType.Y16: return 16;
                // The float grey format takes 4 bytes per pixel.
                case ImageType.Y16F: return 32;
                case ImageType.Y800: return 8;
                // Planar types report the total bits across all three planes. For example, 8-bit
                // 4:4:4 is 3 × 8 = 24.
                case ImageType.YUV8planar: return 24;
                case ImageType.YUV16planar: return 48;
                default:
                    throw new NotImplementedException(String.Format("No implementation for ImageType {0}", t));
            }
        }
        /// <summary>
        /// Convert a <see cref="System.Drawing.Imaging.PixelFormat"/> to <see cref="BRARERIX.Image.ImageType"/>.
        /// </summary>
        /// <param name="type">Source value</param>
        /// <returns>Converted <see cref="BRARERIX.Image.ImageType"/> if conversion is possible, <see cref="BRARERIX.Image.ImageType.Undefined"/> if not.</returns>
        public static ImageType ConvertToImageType(System.Drawing.Imaging.PixelFormat type)
        {
            switch (type)
            {
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:   return ImageType.RGB24;
                // Several GDI+ formats collapse into one ImageType, so converting to ImageType and
                // back does not round-trip. For example, PArgb comes back as Format32bppRgb.
                case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:   return ImageType.RGB32;
                case System.Drawing.Imaging.PixelFormat.Format64bppPArgb:
                case System.Drawing.Imaging.PixelFormat.Format64bppArgb:   return ImageType.RGB64;
                case System.Drawing.Imaging.PixelFormat.Format16bppGrayScale:     return ImageType.Y16;
                case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:     return ImageType.Y800;
                default:                return ImageType.Undefined;
            }
        }

        /// <summary>
        /// This duplicates FourCC.MakeFCC and must keep the same byte order so that both produce
        /// identical codes.
        /// </summary>
        private static uint MakeFCC(char c0, char c1, char c2, char c3)
        {
            return (uint)c0 | (((uint)c1) << 8) | (((uint)c2) << 16) | (((uint)c3) << 24);
        }
        /// <summary>
        /// Convert a <see cref="BRARERIX.Image.ImageType"/> to a four character code (FOURCC)
        /// </summary>
        /// <param name="type">source image type</param>
        /// <returns>numerical representation of the FOURCC</returns>
        public static uint ConvertToFourCC(ImageType type)
        {
            // Unlike ConvertToPixelFormat, an unsupported type throws here instead of returning a
            // neutral value.
            switch (type)
            {
                case ImageType.RGB24: return MakeFCC('R', 'G', 'B', '3');
                case ImageType.RGB32: return MakeFCC('R', 'G', 'B', '4');
				case ImageType.RGB64: return MakeFCC('R', 'G', 'B', '5');
				case ImageType.RGB128: return MakeFCC('R', 'G', 'B', '6');
                    
                case ImageType.YUV32: return MakeFCC('A', 'Y', 'U', 'V');
                case ImageType.Y16: return MakeFCC('Y', '1', '6', ' ');
                case ImageType.Y16F: return MakeFCC('Y', '1', '6', 'F');
                case ImageType.Y800: return MakeFCC('Y', '8', '0', '0');
                case ImageType.YUV8planar: return MakeFCC('Y', 'U', '8', 'p');
                case ImageType.YUV16planar: return MakeFCC('Y', 'U', 'G', 'p');

                default:
                    throw new NotImplementedException(String.Format("No implementation for ImageType {0}", type));
            }
        }
        #endregion
    }
}
