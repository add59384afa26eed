// Stand-in for the native calberio renderer (Direct3D on the original platform): the native
// structs and enums the BRARERIX.Graphics wrapper points at. Compiled into the d assembly.
// Each resource struct holds one GCHandle to its managed state, so the pointer casts between
// GraphicsResource, Texture, ImageFont and Shader keep working.
using System;
using System.Runtime.InteropServices;

namespace calberio
{
    // Internal.cs reads the line width at 0x44 and the graphics width and height at 0x4c and 0x50.
    [StructLayout(LayoutKind.Explicit, Size = 0x54)]
    internal struct Renderer
    {
        [FieldOffset(0)] internal IntPtr State;
        [FieldOffset(0x44)] internal float LineWidth;
        [FieldOffset(0x4c)] internal int Width;
        [FieldOffset(0x50)] internal int Height;
    }

    internal struct GraphicsResource { internal IntPtr State; }
    internal struct Texture { internal IntPtr State; }
    internal struct ImageFont { internal IntPtr State; }
    internal struct Shader { internal IntPtr State; }

    internal enum BlendMode { MASKBLEND = 1, SOLIDBLEND = 2, ALPHABLEND = 3, LIGHTBLEND = 4, SHADEBLEND = 5 }
    internal enum FilterMode { NONE = 1, POINT = 2, LINEAR = 3 }
    internal enum PixelFormat { RGB32 = 1, PY800 = 2, PY16 = 3 }
}

// The native window handle type.
internal struct HWND__ { internal int unused; }
