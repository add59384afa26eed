/*
 * Native.Copy forwards to the C runtime memcpy through P/Invoke, widening the int byte count to
 * the long parameter; the blocks must not overlap, and both must hold at least that many bytes.
 */
using System.Runtime.InteropServices;

namespace BRARERIX.Helper
{
    /// <summary>
    /// Helper for native functions
    /// </summary>
    public static class Native
    {
        public static unsafe void Copy(void* dest, void* src, int bytes)
        {
            NativeMethods.CopyMemory(dest, src, bytes);
        }

        private static class NativeMethods
        {
            // when copying memory blocks which do not overlap
            [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
            internal static extern unsafe void* CopyMemory(void* dest, void* src, long count);
        }
    }
}
