using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Rendering
{
    /// <summary>
    /// Contract for a 2D drawing back end. The draw calls read shared state (Color, Alpha,
    /// Blending, transforms), so that state must be set before the calls it should affect.
    /// </summary>
    public interface IRenderer : IDisposable
    {
        /// <summary>
        /// Handle of the window where the renderer will 
        /// draw
        /// </summary>
        void Init(IntPtr window);

        /// <summary>
        /// resize renderbuffers, etc...
        /// </summary>
        void NotifyResize(Size size);

        /// <summary>
        /// create a font
        /// </summary>
        IFont LoadFont(string fontfamily, float size, FontStyle style);

        /// <summary>
        /// load a texture from a file
        /// </summary>
        ITexture LoadTexture(string filename, [MarshalAs(UnmanagedType.U1)] bool automidhandle);
        /// <summary>
        /// The Type argument is passed along with the filename so an implementation can resolve the
        /// file relative to that type.
        /// </summary>
        ITexture LoadTexture(Type type, string filename, [MarshalAs(UnmanagedType.U1)] bool automidhandle);

        /// <summary>
        /// create a texture
        /// </summary>
        ITexture CreateTexture(int width, int height, eTextureFlags flags);
        /// <summary>
        /// The flags and automidhandle overloads differ only in their third argument type, so
        /// callers pick the overload by passing an enum or a bool.
        /// </summary>
        ITexture CreateTexture(int width, int height, [MarshalAs(UnmanagedType.U1)] bool automidhandle);
        ITexture CreateTexture(Bitmap bmp, [MarshalAs(UnmanagedType.U1)] bool automidhandle);
        ITexture3D CreateTexture3D(int width, int height, int depth);

        /// <summary>
        /// Loading an effect does not activate it. It only takes effect once it is assigned to
        /// Effect.
        /// </summary>
        IEffect LoadEffect(string filename);
        IEffect Effect { get; set; }

        void DrawRectangle(RectangleF rect);
        void DrawFilledRectangle(float x, float y, float width, float height);
        void DrawLine(PointF p1, PointF p2);
        void DrawLine(float x0, float y0, float x1, float y1);
        void DrawPolygon(PointF[] points);
        void DrawOval(float x, float y, float width, float height);
        /// <summary>
        /// Coords supplies per-vertex texture coordinates, so only part of the texture can be
        /// drawn.
        /// </summary>
        void DrawTexture(ITexture tex, float x, float y, float rotation, float sx, float sy, PointF[] coords);
        void DrawTexture(ITexture tex, float x, float y, float width, float height);
        void DrawTexture(ITexture tex, float x, float y, float rotation, float sx, float sy);
        void DrawTexture(ITexture tex, float x, float y);
        void DrawText(string text, float x, float y, IFont font);

        /// <summary>
        /// Returns the size DrawText would cover with the same font, so callers can lay out text
        /// before drawing it.
        /// </summary>
        SizeF MeasureString(string text, IFont font);
        /// <summary>
        /// present result to framebuffer
        /// </summary>
        /// <param name="pe">event args of paint event</param>
        void Flip(PaintEventArgs pe);

        // cls using the clear color
        void Cls();

        /// <summary>
        /// call in case of RendererResetRequired or
        /// before a cSGui only renderer handle rendering
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool Reset();

        // bitmap of current backbuffer
        Bitmap BackBufferBitmap(int x, int y, int width, int height);

        /// <summary>
        /// Cls fills the frame with this color.
        /// </summary>
        Color ClearColor { get; set; }
        Color Color { get; set; }
        float LineWidth { get; set; }
        /// <summary>
        /// The bool is marshalled as one byte, matching the other bool members of this contract.
        /// </summary>
        bool DeviceValid { [return: MarshalAs(UnmanagedType.U1)] get; }

        SizeF Scaling { get; set; }
        float Rotation { get; set; }

        BlendMode Blending { get; set; }
        FilterMode Filter { get; set; }
        float Alpha { get; set; }

        /// <summary>
        /// Origin and Handle are both PointF offsets for positioning, set on the renderer as a
        /// whole.
        /// </summary>
        PointF Origin { get; set; }
        PointF Handle { get; set; }
     

        /// <summary>
        /// Like the coords overload of DrawTexture, but sized by width and height instead of
        /// rotation and scale.
        /// </summary>
        void DrawTextureExt(ITexture tex, 
                            float x, float y,
                            float width, float height, PointF[] coords);
    }
}
