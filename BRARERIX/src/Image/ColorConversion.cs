using System;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Image;
using BRARERIX.Helper;
using System.Reflection;


namespace BRARERIX.Image
{
    /// <summary>
    /// Attribute class for adding metadata to conversion routines. Used for runtime dispatch of conversion routines.
    /// </summary>
    public class ColorConvertFunctionAttribute : Attribute
    {
        /// <summary>
        /// Several attributes on one method register it for several conversions, because
        /// AddFunctionsFromType adds one entry per attribute.
        /// </summary>
        public ColorConvertFunctionAttribute(ImageType srcType, ImageType destType, Algorithm.OptimizationLevel optLevel)
        {
            this.SrcType = srcType;
            this.DestType = destType;
            this.OptLevel = optLevel;
        }
        public ImageType SrcType { get; private set; }
        public ImageType DestType { get; private set; }
        public Algorithm.OptimizationLevel OptLevel { get; private set; }
    }

    /// <summary>
    /// This class controls ImageType conversions
    /// </summary>
    /// for Helper methods implementing transformation of one ImageType to another ImageType
    public static partial class ColorConversion
    {

        /// <summary>
        /// This class used as info entry to sorted set of conversion functions in _ConversionFuncMap
        /// </summary>
        private class ConvertFuncInfo : IComparable
        {
            private ColorConvertFunctionAttribute _Attributes;
            public ConvertFuncInfo(MethodInfo method, ColorConvertFunctionAttribute attrib)
            {
                this.Method = method;
                this._Attributes = attrib;
            }
            /// <summary>
            /// Reflection info for method
            /// </summary>
            public MethodInfo Method { get; private set; } 
            /// <summary>
            /// Optimization level of this implementation (0 for C#, 1 for C, 2 for SSE2, 3 for SSSE3...)
            /// </summary>
            public Algorithm.OptimizationLevel OptLevel { get { return _Attributes.OptLevel; } }

            public int CompareTo(object obj)
            {
                // This lets a bare OptimizationLevel be compared against an entry, which Transform
                // relies on in its TakeWhile filter.
                var optLevel = obj as Algorithm.OptimizationLevel?;
                if (optLevel.HasValue)
                    return _Attributes.OptLevel.CompareTo(optLevel);

                // Ordering uses only OptLevel, so the SortedSet treats two routines with the same
                // level as duplicates.
                var info = obj as ConvertFuncInfo;
                if (info != null)
                    return _Attributes.OptLevel.CompareTo(info._Attributes.OptLevel);

                // Any other argument type, including null, throws.
                throw new NotImplementedException();
            }
        }

        // The _ConversionFuncMap is a mapping from source image type to destination image type. The entry for a destination is a set ordered by optimization level, lowest first.
        static Dictionary<ImageType, Dictionary<ImageType, SortedSet<ConvertFuncInfo>>> _ConversionFuncMap = new Dictionary<ImageType, Dictionary<ImageType, SortedSet<ConvertFuncInfo>>>();

        /// <summary>
        /// Add a conversion function to the conversion function map used for runtime dispatch.
        /// </summary>
        public static void AddFunction(MethodInfo method, ColorConvertFunctionAttribute methodAttributes)
        {
            // The map is not synchronised, so registrations must not run concurrently with
            // Transform or FindTransform.
            if (!_ConversionFuncMap.ContainsKey(methodAttributes.SrcType))
                _ConversionFuncMap.Add(methodAttributes.SrcType, new Dictionary<ImageType, SortedSet<ConvertFuncInfo>>());
            var srcMap = _ConversionFuncMap[methodAttributes.SrcType];

            if (!srcMap.ContainsKey(methodAttributes.DestType))
                srcMap.Add(methodAttributes.DestType, new SortedSet<ConvertFuncInfo>());
            var destMap = srcMap[methodAttributes.DestType];

            // SortedSet.Add ignores an entry whose level equals an existing one. The first method
            // registered for a given src, dest and level wins silently.
            destMap.Add(new ConvertFuncInfo(method, methodAttributes));
        }

        /// <summary>
        /// Add all functions in a type to the _ConversionFuncMap for conversion routines.
        /// </summary>
        /// <param name="type">Type to add</param>
        public static void AddFunctionsFromType(Type type)
        {
            // Static methods only. Instance methods carrying the attribute are never registered,
            // and Invoke is later called with a null target.
            var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            foreach (var method in methods)
            {
                var attribs = method.GetCustomAttributes(typeof(ColorConvertFunctionAttribute), false);
                foreach (var attrib in attribs)
                {
                    // Static constructor registration order decides which of two same-level
                    // methods is kept.
                    ColorConversion.AddFunction(method, attrib as ColorConvertFunctionAttribute);
                }
            }
        }

        /// <summary>
        /// Setup all static structures.
        /// </summary>
        static ColorConversion()
        {
            // empty map
            _ConversionFuncMap.Clear();
            // add all static functions in ColorConversion class
            AddFunctionsFromType(typeof(ColorConversion));
            // add all static functions in ColorConvertImpl class
            AddFunctionsFromType(typeof(ColorConvertImpl));
        }

        #region Public Helper Functions on ImageType
        /// <summary>
        /// Transform source data to destination with respect to type and current optimization state
        /// </summary>
        /// <param name="dest">Destination data. Destination type will be dest.Type</param>
        /// <param name="src">Source data</param>
        /// Attention: Function only takes care of types or Format. If source and target buffers have different strides, it won't work
        public static void Transform(ImageData dest, ImageData src)
        {
            // Identical types skip dispatch and copy line by line using each buffer's own stride.
            if (dest.Type == src.Type)
            {
                try
                {
                    InStackProfiler.StartSection(string.Format("Copying {0} to {1}", src.Type, dest.Type));
                    Copy(dest, src, src.Type);
                }
                finally
                {
                    InStackProfiler.EndSection();
                }
            }
            else
            {
                if (!_ConversionFuncMap.ContainsKey(src.Type))
                    throw new NotImplementedException(String.Format("No implementation available to convert from {0} to {1}. Source type missing in table.", src.Type, dest.Type));
                var srcMap = _ConversionFuncMap[src.Type];

                if (!srcMap.ContainsKey(dest.Type))
                    throw new NotImplementedException(String.Format("No implementation available to convert from {0} to {1}. Dest type missing in table", src.Type, dest.Type));
                var destMap = srcMap[dest.Type];

                var optLevel = Algorithm.OptimizationSetting; //get the optimization level
		        //get the highest optimized function that is below optLevel
                var convertFunc = destMap.TakeWhile(x => x.CompareTo(optLevel) <= 0).Max();

                // Max on an empty sequence of reference types returns null, which happens when
                // every registered level is above the setting.
                if (convertFunc == null)
                    throw new NotImplementedException(String.Format("No implementation available to convert from {0} to {1}. No accessible opt level.", src.Type, dest.Type));

                InStackProfiler.StartSection(string.Format("Transform {0} to {1} with {2}", src.Type, dest.Type, convertFunc.OptLevel));
                // An exception thrown by the routine arrives wrapped in TargetInvocationException.
                // As in the copy branch, EndSection still runs.
                try
                {
                    convertFunc.Method.Invoke(null, new object[]{dest,src});
                }
                finally
                {
                    InStackProfiler.EndSection();
                }
            }

        }
        /// <summary>
        /// Try to find the best matching transformation of format <paramref name="srcType"/> to any format in <paramref name="dstTypes"/>.
        /// </summary>
        /// <param name="srcType">Image Type of the data that is to be transformed</param>
        /// <param name="dstTypes">List of destination image types to choose from</param>
        /// <returns>Available image type (i.e. in list of destination types) or <see cref="BRARERIX.Image.ImageType.Undefined"/> if no matching image type is available.</returns>
        public static ImageType FindTransform(ImageType srcType, List<ImageType> dstTypes)
        {
            // Returning the source type means no conversion is needed, since Transform copies when
            // the types match.
            if (dstTypes.Contains(srcType))
                return srcType;

            if (!_ConversionFuncMap.ContainsKey(srcType))
                return ImageType.Undefined;

            var srcMap = _ConversionFuncMap[srcType];

            // look for any supported type in the requested list
            foreach (var type in dstTypes)
            {
                if (srcMap.ContainsKey(type))
                    return type;
            }
            // if we arrive here, we have not found a suitable transformation
            return ImageType.Undefined;
        }

       
        /// <summary>
        /// Copy Image to image
        /// </summary>
        /// <param name="dest">Destination data</param>
        /// <param name="src">Source data</param>
        /// <param name="type">Type of data to copy</param>
        public unsafe static void Copy(ImageData dest, ImageData src, ImageType type)
        {
            // The row byte count comes from the destination width. For example, 640 pixels of
            // RGB24 gives 640*24/8 = 1920 bytes per line. The source must be at least as large.
            CopyByLines(dest.Ptr, dest.Stride, src.Ptr, src.Stride, dest.Height, dest.Width * ColorInfo.GetBitsPerPixel(type) / 8);
        }

        /// <summary>
        /// Copy a number of lines between two buffers; a negative stride walks the lines upwards.
        /// </summary>
        internal unsafe static void CopyByLines(void* dest, int destStride, void* src, int srcStride, int lines, int bytesPerLine)
        {
            for (int y = 0; y < lines; y++)
                BRARERIX.Helper.Native.Copy((byte*)dest + (long)y * destStride, (byte*)src + (long)y * srcStride, bytesPerLine);
        }

        #endregion

     
    }
}
