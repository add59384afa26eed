/*
 * Supplies the concrete image-format conversion routines that ColorConversion finds by reflection.
 * Each static method carries a ColorConvertFunction attribute naming its source type, destination
 * type and optimization level. The ColorConversion static constructor scans this class for those
 * attributes, and Transform later invokes, with arguments in the order (dest, src), the registered
 * entry with the highest level that does not exceed Algorithm.OptimizationSetting. Apart from one
 * managed copy routine, each method forwards to a native entry point in NativeFilterImpl.dll. It
 * passes either raw pointers, pitches and the source size, or image descriptors plus CPU feature
 * flags. The wrappers neither allocate nor check the destination buffer; the caller must supply
 * one large enough for the source's width and height.
 */
using System;
using System.Runtime.InteropServices;
using BRARERIX.Image;
using System.Drawing.Imaging;
using ICS=BRARERIX.Image.ColorInfo;

namespace BRARERIX.Image
{
    /// <summary>
    /// Registration keys on source type, destination type and level, and each destination's set is
    /// ordered only by level, so a second method with the same triple would be dropped by the
    /// SortedSet. Private methods are registered too, because the scan asks for non-public static
    /// members.
    /// </summary>
    class ColorConvertImpl
    {
        #region Conversion functions C#
        /// <summary>
        /// Convert YUV planar 8bit layout 444 to Y800.
        /// </summary>
        /// <param name="dest_data">Output data with Y800</param>
        /// <param name="src_data">Input data with YUV8planar</param>
        [ColorConvertFunction(ImageType.YUV8planar, ImageType.Y800, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_YUV8planar_to_Y800_csharp(ImageData dest_data, ImageData src_data)
        {
            // The destination is addressed with its real stride, so padded destination rows are
            // fine.
            var dest_ptr = dest_data.Ptr;
            var src_ptr = src_data.Ptr;
            var dest_pitch = dest_data.Stride;
            // The source row pitch is taken as Width rather than Stride. Height rows of Width
            // bytes therefore cover the first Width*Height bytes, the leading plane of the planar
            // buffer. For a 640x480 source that is 307200 bytes, copied into 480 destination rows.
            var src_pitch = src_data.Width;
            var pixel_per_line = src_data.Width;
            var lines = src_data.Height;

            // Width is also the byte count per line, because Y800 uses one byte per pixel. This is
            // the only CSharp-level entry, and CSharp is the lowest level, so this conversion is
            // available under every optimization setting.
            ColorConversion.CopyByLines(dest_ptr, dest_pitch,
                                        src_ptr, src_pitch,
                                        lines, pixel_per_line);
        }
        #endregion

        #region Conversion Functions for C
        // NATIVE Implementations.
        // NativeMethods-class to avoid name collisions
        // For all functions that are usable in the ColorConvertImpl class we use the dispatch attribute to tag the class that implements the conversion. The
        // following details are provided:
        //      src-type: Type of the source image data
        //      dst-type: Type of the destination image data
        //      opt-level: Optimization level of the routine

        static class NativeMethods
        {
            /// <summary>
            /// Convert YUV32 packed buffer to common RGB32 with c-optimization
            /// </summary>
            /// <param name="dest_ptr">[OUT] Destination buffer</param>
            /// <param name="dest_pitch">[IN] Destination pitch</param>
            /// <param name="src_ptr">[IN] Input buffer</param>
            /// <param name="src_pitch">[IN] Source pitch</param>
            /// <param name="pixel_per_line">[IN] Width of image in pixel</param>
            /// <param name="lines">[IN] Height of image</param>
            /// <remarks>buffers pointed to, may not overlap!</remarks>
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern unsafe static void transform_YUV32_to_RGB32_c0(
                    void* dest_ptr, int dest_pitch,
                    void* src_ptr, int src_pitch,
                    int pixel_per_line, int lines);


            /// <summary>
            /// Same pointer/pitch/size contract as the YUV32-to-RGB32 C routine above, in the
            /// opposite direction.
            /// </summary>
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern unsafe static void transform_RGB32_to_YUV32_c0(
                   void* dest_ptr, int dest_pitch,
                   void* src_ptr, int src_pitch,
                   int pixel_per_line, int lines);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern unsafe static void transform_RGB32_to_YUV32_sse4_1(
                   void* dest_ptr, int dest_pitch,
                   void* src_ptr, int src_pitch,
                   int pixel_per_line, int lines);

            /// <summary>
            /// Registered at SSE4_1 beside the C variant of the same pair, so Transform selects it
            /// only when the setting is SSE4_1, AVX1 or AVX2.
            /// </summary>
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern unsafe static void transform_YUV32_to_RGB32_sse4_1(
                    void* dest_ptr, int dest_pitch,
                    void* src_ptr, int src_pitch,
                    int pixel_per_line, int lines);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern unsafe static void transform_RGB32_to_YUV8planar_sse2(
                    void* dest_ptr, /* pointer to destination buffer */
                    void* src_ptr, /* pointer to source image data */
                    int src_pitch, /* pitch of the source image */
                    int pixel_per_line, /* width of the image to convert */
                    int lines /* height */
                    );

            /// <summary>
            /// The source has no pitch argument, so the planar source layout is derived from
            /// pixel_per_line and lines alone.
            /// </summary>
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern unsafe static void transform_YUV8planar_to_RGB32_sse2(
                            void* dest_ptr, int dest_pitch,
                            void* src_ptr,
                            int pixel_per_line, int lines);

            /// <summary>
            /// These entry points take image descriptors plus a CPU feature bitmask. The managed
            /// wrappers choose the mask per level instead of selecting separate native symbols.
            /// </summary>
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern static void transform_YUV16planar_to_RGB24(
                            img_descriptor dst, img_descriptor src,/*uint32_t*/ int cpu_features);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern static void transform_YUV16planar_to_RGB32(
                            img_descriptor dst, img_descriptor src, /*uint32_t*/ int cpu_features);


            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern static void transform_YUV16planar_to_RGB64(
                            img_descriptor dst, img_descriptor src, /*uint32_t*/int cpu_features);

            /// <summary>
            /// Takes a destination pitch and the source width and height, but no source pitch.
            /// </summary>
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern unsafe static void transform_RGB32_to_YUV8planar_sse4(
                    void* dest_ptr, /* pointer to destination buffer */
                    int dest_pitch, /* pitch of the destination buffer in bytes */
                    void* src_ptr,  /* pointer to source image data */
                    int pixel_per_line, /* width of the image to convert */
                    int lines /* height */
                    );

            /// <summary>
            /// Descriptor-based, so it receives whatever GetImgDescriptor builds from each
            /// ImageData instead of a separate pointer and pitch.
            /// </summary>
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern static void transform_RGB32_to_YUV8planar_c(/* img_descriptor_t */ img_descriptor dst, /* img_descriptor_t */ img_descriptor src);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal extern static void transform_RGB32to_y800_c(/* img_descriptor_t */ img_descriptor dst, /* img_descriptor_t */ img_descriptor src);
        }
        #endregion

        #region Conversion functions using C-Routines


        /// <summary>
        /// RGB32 to Y800 has only this C entry. With the setting at CSharp, Transform finds no
        /// level at or below the setting and throws NotImplementedException.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.Y800, Algorithm.OptimizationLevel.C)]
        static void Convert_RGB32_to_Y800_c(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_RGB32to_y800_c(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor());
        }

        /// <summary>
        /// The size passed comes from the source. The destination must hold src.Width by src.Height
        /// RGB32 pixels at its own stride.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV32, ImageType.RGB32, Algorithm.OptimizationLevel.C)]
        static unsafe void Convert_YUV32_to_RGB32_c0(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV32_to_RGB32_c0(dest_data.Ptr, dest_data.Stride, src_data.Ptr, src_data.Stride, src_data.Width, src_data.Height);
        }

        /// <summary>
        /// Paired with the SSE4_1 routine below: settings C, SSE2 and SSSE3 resolve here, while
        /// SSE4_1 and above resolve to the SIMD version.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.YUV32, Algorithm.OptimizationLevel.C)]
        static unsafe void Convert_RGB32_to_YUV32_c0(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_RGB32_to_YUV32_c0(dest_data.Ptr, dest_data.Stride, src_data.Ptr, src_data.Stride, src_data.Width, src_data.Height);
        }
        #endregion

        #region SSE Conversion functions
        /// <summary>
        /// Registered under the same source and destination pair as the C0 routine, with a higher
        /// level. The SortedSet keeps both, and Transform's TakeWhile then Max picks the higher one
        /// that is allowed.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.YUV32, Algorithm.OptimizationLevel.SSE4_1)]
        static unsafe void Convert_RGB32_to_YUV_SSE4_1(ImageData dest_data, ImageData src_data)
        {

            NativeMethods.transform_RGB32_to_YUV32_sse4_1(dest_data.Ptr, dest_data.Stride,
                src_data.Ptr, src_data.Stride,
                src_data.Width, src_data.Height);
        }


        /// <summary>
        /// Example: with the setting at SSSE3, TakeWhile stops before this entry, so Max returns
        /// the C routine.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV32, ImageType.RGB32, Algorithm.OptimizationLevel.SSE4_1)]
        internal unsafe static void Convert_YUV32_to_RGB32_SSE4_1(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV32_to_RGB32_sse4_1(dest_data.Ptr, dest_data.Stride, src_data.Ptr, src_data.Stride, src_data.Width, src_data.Height);
        }

        /// <summary>
        /// YUV8planar to RGB32 is registered only at SSE2. Settings CSharp and C find no candidate,
        /// Max over the empty sequence yields null, and Transform throws.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV8planar, ImageType.RGB32, Algorithm.OptimizationLevel.SSE2)]
        internal unsafe static void Convert_YUV8planar_to_RGB32_sse2(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV8planar_to_RGB32_sse2(
                dest_data.Ptr, dest_data.Stride,
                src_data.Ptr,
                src_data.Width, src_data.Height);
        }


        /// <summary>
        /// The two RGB32-to-YUV8planar entries are this one and the C routine further down. A
        /// setting of SSE2 or SSSE3 falls back to C, and SSE4_1 or higher lands here.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.YUV8planar, Algorithm.OptimizationLevel.SSE4_1)]
        internal unsafe static void Convert_RGB32_to_YUV8planar_sse4(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_RGB32_to_YUV8planar_sse4(dest_data.Ptr, dest_data.Stride,
                src_data.Ptr, src_data.Width, src_data.Height);
        }

        #endregion
        #region Conversion functions using improved c-library properties
        /// <summary>
        /// Native code reads the layout from the descriptors, so no pitch or size is passed here.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.YUV8planar, Algorithm.OptimizationLevel.C)]
        internal static void Convert_RGB32_to_YUV8planar_c(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_RGB32_to_YUV8planar_c(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor());
        }
        #endregion

        #region Conversion Functions helper for high level YUV16 <--> RGB conversion
        /// <summary>
        /// Level C passes a feature mask of zero (CPU_NOFEATURES), so this entry and the SSE4_1
        /// entry differ only in the flags value handed to the same native function.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB32, Algorithm.OptimizationLevel.C)]
        internal static void Convert_YUV16planar_to_RGB32_0(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV16planar_to_RGB32(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), (int)Algorithm.CPUFeatureFlags.CPU_NOFEATURES);
        }

        /// <summary>
        /// CPU_UsesSSE41 is 1|2|4|8|16|32 = 63. Under an AVX2 setting this SSE4_1 entry is still
        /// the highest one registered for this pair, so 63 is what native code receives.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB32, Algorithm.OptimizationLevel.SSE4_1)]
        internal static void Convert_YUV16planar_to_RGB32_1(ImageData dest_data, ImageData src_data)
        {
            // CPU_UsesSSE41 sets the bits for MMX through SSE4.1. It is fixed here rather than taken
            // from the current optimization setting.
            NativeMethods.transform_YUV16planar_to_RGB32(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), (int)Algorithm.CPUFeatureFlags.CPU_UsesSSE41);
        }

        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB24, Algorithm.OptimizationLevel.C)]
        internal static void Convert_YUV16planar_to_RGB24_0(ImageData dest_data, ImageData src_data)
        {
            // CPU_NOFEATURES requests the plain path regardless of what the CPU supports.
            NativeMethods.transform_YUV16planar_to_RGB24(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), (int)Algorithm.CPUFeatureFlags.CPU_NOFEATURES);
        }

        /// <summary>
        /// Same pattern as the RGB32 pair: C passes 0 and SSE4_1 passes 63, so the same native
        /// routine receives different masks.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB24, Algorithm.OptimizationLevel.SSE4_1)]
        internal static void Convert_YUV16planar_to_RGB24_1(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV16planar_to_RGB24(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), (int)Algorithm.CPUFeatureFlags.CPU_UsesSSE41);
        }

        /// <summary>
        /// RGB64 output follows the same two-level scheme. A setting of SSE2 or SSSE3 selects this
        /// zero-mask call.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB64, Algorithm.OptimizationLevel.C)]
        internal static void Convert_YUV16planar_to_RGB64_0(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV16planar_to_RGB64(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), (int)Algorithm.CPUFeatureFlags.CPU_NOFEATURES);
        }

        /// <summary>
        /// Selected for settings SSE4_1, AVX1 and AVX2, because no higher level is registered for
        /// YUV16planar to RGB64.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB64, Algorithm.OptimizationLevel.SSE4_1)]
        internal static void Convert_YUV16planar_to_RGB64_1(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV16planar_to_RGB64(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), (int)Algorithm.CPUFeatureFlags.CPU_UsesSSE41);
        }
        #endregion
    }
}
