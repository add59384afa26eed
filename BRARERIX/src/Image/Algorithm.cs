using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using BRARERIX.Image;
using FCC=BRARERIX.Image.FourCC;
using ICS=BRARERIX.Image.ColorInfo;
using BRARERIX.Helper;

namespace BRARERIX.Image
{
    /// <summary>
    /// Low level image algorithms.
    /// </summary> 
    public static class Algorithm
    {
        #region Helpers for optimization levels
        /// <summary>
        /// CPU features returned by <see cref="GetCPUFeatures"/>
        /// </summary>
        [Flags]
        public enum CPUFeatureFlags: int 
        {
            CPU_NOFEATURES = 0,
            CPU_MMX = 1,
            CPU_SSE1 = 2,
            CPU_SSE2 = 4,
            CPU_SSE3 = 8,
            CPU_SSSE3 = 16,
            CPU_SSE41 = 32,
            CPU_SSE42 = 64,
            CPU_SSE4a = 128,
            CPU_AVX1 = 256,
            CPU_AVX2 = 512,
            /// <summary>
            /// Each Uses* mask is the set of feature bits a routine at that level may rely on, so
            /// every lower SSE bit is included as well.
            /// </summary>
            CPU_UsesSSE1 = CPU_MMX | CPU_SSE1,
            CPU_UsesSSE2 = CPU_MMX | CPU_SSE1 | CPU_SSE2,
            CPU_UsesSSE3 = CPU_MMX | CPU_SSE1 | CPU_SSE2 | CPU_SSE3,
            CPU_UsesSSSE3 = CPU_MMX | CPU_SSE1 | CPU_SSE2 | CPU_SSE3 | CPU_SSSE3,
            CPU_UsesSSE41 = CPU_MMX | CPU_SSE1 | CPU_SSE2 | CPU_SSE3 | CPU_SSSE3 | CPU_SSE41,
            /// <summary>
            /// AVX1 also includes SSE4.2, while the AVX2 mask below leaves out SSE4.2 and AVX1. A
            /// check against these masks therefore does not treat AVX2 as a superset of AVX1.
            /// </summary>
            CPU_UsesAVX1 = CPU_MMX | CPU_SSE1 | CPU_SSE2 | CPU_SSE3 | CPU_SSSE3|CPU_SSE41|CPU_SSE42|CPU_AVX1 ,
            CPU_UsesAVX2 = CPU_MMX | CPU_SSE1 | CPU_SSE2 | CPU_SSE3 | CPU_SSSE3|CPU_SSE41|CPU_AVX2 ,
        }

        /// <summary>
        /// CPU optimization levels used
        /// </summary>
        public enum OptimizationLevel
        {
            /// <summary>
            /// The declaration order is also the sort order used by ColorConversion when it picks a
            /// routine. Adding or reordering members changes which implementation is treated as
            /// "higher".
            /// </summary>
            CSharp,
            C,
            SSE2,
            SSSE3,
            SSE4_1,
            AVX1,
            AVX2,
        }

        /// <summary>
        /// Nested so these imports don't collide with the same-named NativeMethods class in
        /// ColorConvertImpl.
        /// </summary>
        static class NativeMethods
        {
            /// <summary>
            /// Query various CPU features.
            /// </summary>
            /// <returns>A bitfield with features</returns>
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern static uint GetCPUFeatures();



            /// <summary>
            /// Apply RGB LUT.
            /// </summary>
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern unsafe static void apply_lut(
                byte* /*uint8_t**/     dstPtr,
                int/*int32_t*/ width,
                int/*int32_t*/ height,
                int/*int32_t*/ stride,
                int* /*int32_t**/	lut_r,
                int* /*int32_t**/	lut_g,
                int* /*int32_t**/	lut_b);

        }
        static CPUFeatureFlags GetCPUFeatures()
        {
            // The native uint bitfield is reinterpreted directly, so its bit positions must match
            // the CPUFeatureFlags values.
            return (CPUFeatureFlags)NativeMethods.GetCPUFeatures();
        }
        /// <summary>
        /// Get optimization level available
        /// </summary>
        public static OptimizationLevel OptimizationLevelAvailable
        {
            get 
            {
                // This queries the native library on every read and is not cached. The highest
                // single feature bit wins, and lower bits are not verified.
                var features = GetCPUFeatures();
                if( (features & CPUFeatureFlags.CPU_AVX2) != 0)
                    return OptimizationLevel.AVX2;
                // SSE2 is the floor even when no feature bit is reported, so C# and C are never
                // returned here.
                if ((features & CPUFeatureFlags.CPU_AVX1) != 0)
                    return OptimizationLevel.AVX1;
                else if ((features & CPUFeatureFlags.CPU_SSE41) != 0)
                    return OptimizationLevel.SSE4_1;
                else if ((features & CPUFeatureFlags.CPU_SSSE3) != 0)
                    return OptimizationLevel.SSSE3;
                else
                    return OptimizationLevel.SSE2;
            }
        }

        /// <summary>
        /// Convert OptimizationLevel to CPUFeatureFlags for comparison with GetCPUFeatures()
        /// </summary>
        public static CPUFeatureFlags Convert(OptimizationLevel lvl)
        {
            // CSharp, C and any unknown value all map to CPU_NOFEATURES, so callers cannot tell
            // them apart from the returned flags.
            switch (lvl)
            {
                case OptimizationLevel.CSharp:
                    return CPUFeatureFlags.CPU_NOFEATURES;
                case OptimizationLevel.C:
                    return CPUFeatureFlags.CPU_NOFEATURES;
                case OptimizationLevel.SSE2:
                    return CPUFeatureFlags.CPU_UsesSSE2;
                case OptimizationLevel.SSSE3:
                    return CPUFeatureFlags.CPU_UsesSSSE3;
                case OptimizationLevel.SSE4_1:
                    return CPUFeatureFlags.CPU_UsesSSE41;
                case OptimizationLevel.AVX1:
                    return CPUFeatureFlags.CPU_UsesAVX1;
                case OptimizationLevel.AVX2:
                    return CPUFeatureFlags.CPU_UsesAVX2;
                default:
                    return CPUFeatureFlags.CPU_NOFEATURES;
            }
        }


        /// <summary>
        /// The level is detected once, in the static initializer, so the first use of Algorithm
        /// requires NativeFilterImpl.dll to load. Later writes to OptimizationSetting override it
        /// process-wide.
        /// </summary>
        static OptimizationLevel _OptimizationSetting = OptimizationLevelAvailable;

        /// <summary>
        /// Get the current optimization setting.
        /// </summary>
        /// <returns>CPUOptBase</returns>
        public static int OptimizationSettingOptBase
        {
            // The int form of the Uses* mask, for example 7 (MMX|SSE1|SSE2) when the setting is
            // SSE2.
            get { return (int)Convert(OptimizationSetting); }
        }
        /// <summary>
        /// Get the current optimization setting.
        /// </summary>
        public static OptimizationLevel OptimizationSetting
        {
            get { return _OptimizationSetting; }
            // Any value is accepted without checking it against the CPU. Setting a level above
            // what the processor supports lets dispatch select routines that may not run on it.
            set { _OptimizationSetting = value; }
        }
        #endregion


        /// <summary>
        /// Clip val to the range [ min .. max ]
        /// </summary>
        /// <param name="val">Value to clip</param>
        /// <param name="min">Min value</param>
        /// <param name="max">Maximum value</param>
        /// <returns>Clipped value. min if less min, max is larger max, val otherwise.</returns>
        public static int Clip(int val, int min, int max)
        {
            // The max test comes first, so if min > max every input above max returns max and
            // every other input returns min or val unchecked.
            if (val > max) return max;
            return (val < min) ? min : val;
        }

        /// <summary>
        /// Clip val to the range [ min .. max ]
        /// </summary>
        /// <param name="val">Value to clip</param>
        /// <param name="min">Min value</param>
        /// <param name="max">Maximum value</param>
        /// <returns>Clipped value. min if less min, max is larger max, val otherwise.</returns>
        public static float Clip(float val, float min, float max)
        {
            // A NaN val fails both comparisons and is returned unchanged.
            if (val > max) return max;
            return (val < min) ? min : val;
        }

        /// <summary>
        /// Clip val to the range [ min .. max ]
        /// </summary>
        /// <param name="val">Value to clip</param>
        /// <param name="min">Min value</param>
        /// <param name="max">Maximum value</param>
        /// <returns>Clipped value. min if less min, max is larger max, val otherwise.</returns>
        public static double Clip(double val, double min, double max)
        {
            if (val > max) return max;
            return (val < min) ? min : val;
        }

        /// <summary>
        /// Convert an integer value to an byte (unsigned char)
        /// </summary>
        /// <param name="val">value to convert</param>
        /// <returns>unsigned char (byte) value in range [0,255]</returns>
        public static byte ClipToByte( int val )
        {
            return (byte)Clip(val, 0, 255);
        }

        /// <summary>
        /// Convert an float value to an byte (unsigned char)
        /// </summary>
        /// <param name="val">value to convert</param>
        /// <returns>unsigned char (byte) value in range [0,255]</returns>
        public static byte ClipToByte( float val)
        {
            // A NaN reaching this cast gives an unspecified byte value. Fractions truncate toward
            // zero, so 254.9f becomes 254.
            return (byte)Clip(val, 0f, 255.0f);
        }

        /// <summary>
        /// Convert an float value to an byte (unsigned char)
        /// </summary>
        /// <param name="val">value to convert</param>
        /// <returns>unsigned char (byte) value in range [0,255]</returns>
        public static byte ClipToByte( double val)
        {
            return (byte)Clip(val, 0d, 255.0d);
        }

        /// <summary>
        /// Convert a ColorYUV to ColorRGB
        /// </summary>
        /// <param name="src">Input color value of type ColorYUV</param>
        /// <returns>RGB color with each channel in [0..255]</returns>
        public static ColorRGB conv_to_rgb(ColorYUV src)
        {
            // The offsets are centred at 128 for 8-bit chroma. For example, Y=100, U=128, V=228
            // gives r = 100 + 1.370705*100 ≈ 237.
            const float inv_coeff = 1.370705f;
            const float Cg = 0.337633f;
            const float Cb = 0.698001f;
            const float x = 1.732446f;
            float b, g, r;
            r = src.Y + inv_coeff * (src.V - 128f);
            g = src.Y - Cb * (src.V - 128f) - Cg * (src.U - 128f);
            b = src.Y + x * (src.U - 128f);
            // The (int) cast truncates toward zero before clipping, so -0.7 becomes 0 and 255.9
            // becomes 255.
            int R = Clip((int)r, 0, 255);
            int G = Clip((int)g, 0, 255);
            int B = Clip((int)b, 0, 255);

            return new ColorRGB(R, G, B);
        }


        /// <summary>
        /// Convert a ColorYUV64 to ColorRGB
        /// </summary>
        /// <param name="src">Input color value of type ColorYUV16bit</param>
        /// <returns>RGB color with each channel in [0..65535]</returns>
        public static ColorRGB conv_to_rgb64(ColorYUV src)
        {
            const float inv_coeff = 1.370705f;
            const float Cg = 0.337633f;
            const float Cb = 0.698001f;
            const float x = 1.732446f;
            float b, g, r;
			
			// This is the same matrix as conv_to_rgb, with the chroma centre moved to 32768 for
			// 16-bit components and results clipped to [0..65535].
			r = src.Y + inv_coeff * (src.V - 32768f);
			g = src.Y - Cb * (src.V - 32768f) - Cg * (src.U - 32768f);
			b = src.Y + x * (src.U - 32768f);
			int R = Clip((int)r, 0, 65535);
			int G = Clip((int)g, 0, 65535);
			int B = Clip((int)b, 0, 65535);

            return new ColorRGB(R, G, B);
        }

	    /// <summary>
        /// Convert a ColorRGB to ColorYUV
        /// </summary>
        /// <param name="src">Input color value of type ColorRGB</param>
        /// <returns>ColorYUV YUV32 format color with Y,U and V in [0,255]</returns>
        public static ColorYUV conv_to_yuv(ColorRGB src)
        {
            // Every coefficient is pre-divided by Cr. As a check, the luma weights
            // (1.209249+2.3746724+0.46279523)/Cr ≈ 1.0, so white (255,255,255) gives Y ≈ 255.
            const float Cr = 4.0467167f;
            const float KR = (1.209249f / Cr);
            const float KG = (2.3746724f / Cr);
            const float KB = (0.46279523f / Cr);
            const float x1 = -0.698f / Cr;
            const float x2 = -1.370705f / Cr;
            const float x3 = 2.068706f / Cr;
            const float x4 = 2.070079f / Cr;
            const float x5 = -1.732446f / Cr;
            const float x6 = -0.337633f / Cr; 	
            float fy, fu, fv;
			fy = KR * src.R + KG * src.G + KB * src.B;
            // The chroma rows each sum to about zero, so any grey input yields U = V = 128 after
            // the offset.
            fu = x1 * src.R + x2 * src.G + x3 * src.B + 128f;
            fv = x4 * src.R + x5 * src.G + x6 * src.B + 128f;
            int y = Clip((int)fy, 0, 255);
            int u = Clip((int)fu, 0, 255);
            int v = Clip((int)fv, 0, 255);
            return new ColorYUV(y, u, v);
        }

        /// <summary>
        /// Convert a ColorRGB to ColorYUV64 with 16 bit per component
        /// </summary>
        /// <param name="src">Input color value of type ColorRGB</param>
        /// <returns>ColorYUV YUV64 format color with Y,U and V in [0,65535]</returns>
        public static ColorYUV conv_rgb64_to_yuv64(ColorRGB src)
        {
            const float Cr = 4.0467167f;
            const float KR = (1.209249f / Cr);
            const float KG = (2.3746724f / Cr);
            const float KB = (0.46279523f / Cr);
            const float x1 = -0.698f / Cr;
            const float x2 = -1.370705f / Cr;
            const float x3 = 2.068706f / Cr;
            const float x4 = 2.070079f / Cr;
            const float x5 = -1.732446f / Cr;
            const float x6 = -0.337633f / Cr; 	
            float fy, fu, fv;
			fy = KR * src.R + KG * src.G + KB * src.B;
            // The arithmetic is identical to conv_to_yuv, except the chroma offset is 32768 and
            // results are clipped to 16-bit range.
            fu = x1 * src.R + x2 * src.G + x3 * src.B + 32768f;
            fv = x4 * src.R + x5 * src.G + x6 * src.B + 32768f;
            int y = Clip((int)fy, 0, 65535);
            int u = Clip((int)fu, 0, 65535);
            int v = Clip((int)fv, 0, 65535);
            return new ColorYUV(y, u, v);
        }

        /// <summary>
        /// Apply LUT
        /// </summary>
        public unsafe static void ApplyLUT_RGB32_c(ImageData data, int[] lut_r_arr, int[] lut_g_arr, int[] lut_b_arr)
        {
            // The LUT is applied in place on the image buffer. The native routine receives the raw
            // pointers and no lengths, so each LUT array must cover every channel value that can
            // occur.
            byte* pSrc = (byte*)data.Scan0.ToPointer();
            // The arrays are pinned only for the duration of the native call, so the pointers must
            // not be kept beyond it.
            fixed (int* lut_r = lut_r_arr, lut_g = lut_g_arr, lut_b = lut_b_arr)
            {
                NativeMethods.apply_lut(pSrc, data.Width, data.Height, data.Stride, lut_r, lut_g, lut_b);
            }
        }
    }
}
