/*
 * A texture with a 2D size plus a depth, filled from raw memory.
 */
using System;
using System.Drawing;

namespace Rendering
{
    public interface ITexture3D
    {
        void UpdateContent(IntPtr ptr);

        void Free();

        Size Size { get; }
        int Depth { get; }
    }
}
