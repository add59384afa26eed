/*
 * Byte-exact pixel layouts packed with no padding: RGB32 and RGB64 store blue first and alpha
 * last, in 8-bit and 16-bit channels, and YUV32 stores U, Y, V and then a pad byte.
 */
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BRARERIX.Image
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct RGB32
    {
        public byte B;
        public byte G;
        public byte R;
        public byte A;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct RGB64
    {
        public ushort B;
        public ushort G;
        public ushort R;
        public ushort A;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct YUV32
    {
        public byte U;
        public byte Y;
        public byte V;
        public byte Pad;
    }
}
