/*
 * Wraps IKSPropertySet calls so callers can test support and read or write a property as a struct.
 * Get and Set size the buffer with Marshal.SizeOf and pass the same boxed object as both instance
 * data and property data.
 */
using System;

namespace ImageSource.COM
{
    static class KsPropertySet
    {
        /// <summary>
        /// Returns true whenever QuerySupported completes without an exception; the supported flags
        /// it outputs are not examined.
        /// </summary>
        public static bool IsPropertySetSupported(IKSPropertySet ps, Guid pset, int id) 
        {
            try
            {
                uint supported;
                ps.QuerySupported(ref pset, id, out supported);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static int Get<TStruct>(IKSPropertySet ps, Guid guid, int id, ref TStruct buffer)
        {
            int bufferSize = System.Runtime.InteropServices.Marshal.SizeOf(buffer);
            // The struct is boxed so it can be passed as object; after the call the box is unboxed
            // back into the caller's ref argument.
            object objBuffer = buffer;

            int retBytes;
            ps.Get(ref guid, id, objBuffer, bufferSize, objBuffer, bufferSize, out retBytes);
            buffer = (TStruct)objBuffer;

            // Reports the byte count the driver says it returned, which callers can compare with
            // bufferSize.
            return retBytes;
        }

        public static TStruct Get<TStruct>(IKSPropertySet ps, Guid guid, int id)
        {
            // Starts from default(TStruct) so Marshal.SizeOf has an instance to measure; the value
            // returned is the unboxed objBuffer.
            TStruct buffer = default(TStruct);
            var bufferSize = System.Runtime.InteropServices.Marshal.SizeOf(buffer);
            object objBuffer = buffer;

            int retBytes;
            ps.Get(ref guid, id, objBuffer, bufferSize, objBuffer, bufferSize, out retBytes);
            var charBuffer = new char[bufferSize / 2];
            ps.Get(ref guid, id, charBuffer, bufferSize, charBuffer, bufferSize, out retBytes);

            buffer = (TStruct)objBuffer;
            return buffer;
        }

        public static void Set<TStruct>(IKSPropertySet ps, Guid guid, int id, TStruct buffer)
        {
            var bufferSize = System.Runtime.InteropServices.Marshal.SizeOf(buffer);
            object objBuffer = buffer;
            // No byte count is returned, so a short write is not visible to the caller.
            ps.Set(ref guid, id, objBuffer, bufferSize, objBuffer, bufferSize);
        }        
    }
}
