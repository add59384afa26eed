// Stand-in for the native calberio renderer (Direct3D on the original platform): the Module1
// functions the BRARERIX.Graphics wrapper calls, compiled into the d assembly. It draws with
// System.Drawing into a 32bpp back buffer under a matrix stack and presents it to the window on
// Flip through BeginInvoke. Every draw runs under a world transform (libgdiplus mis-draws
// DrawImage with destination points under one). SOLIDBLEND copies and ignores alpha; the other
// blend modes are drawn as alpha blending. A negative int result means failure, as the wrapper
// expects.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using std;

/// <summary>
/// Backs each renderer, texture, font and shader handle with managed state reached through a
/// GCHandle kept in the handle's memory, which State reads back. Resources are registered with
/// their renderer, so FreeResource can unset one that is the current target, font or shader before
/// disposing it, and destroy frees whatever is still registered. Each draw goes through Prepare
/// onto the texture chosen by SetTarget, or else onto the back buffer that Flip swaps with the
/// front one.
/// </summary>
internal static unsafe class Module1
{
    private class Resource
    {
        internal RendererState Owner;
        internal IntPtr Native;
        internal virtual void Free() { }
    }

    private class TextureState : Resource
    {
        internal Bitmap Argb;
        internal Bitmap Rgb; // the same pixels with alpha ignored, made when SOLIDBLEND draws them
        internal bool RgbStale = true;
        internal calberio.PixelFormat Format;
        internal int Flags;
        internal float HandleX, HandleY;
        internal override void Free() { Argb.Dispose(); if (Rgb != null) Rgb.Dispose(); }

        internal Bitmap Opaque()
        {
            if (Rgb == null) Rgb = new Bitmap(Argb.Width, Argb.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            if (RgbStale)
            {
                Rectangle all = new Rectangle(Point.Empty, Argb.Size);
                BitmapData src = Argb.LockBits(all, ImageLockMode.ReadOnly, Argb.PixelFormat);
                BitmapData dst = Rgb.LockBits(all, ImageLockMode.WriteOnly, Rgb.PixelFormat);
                for (int y = 0; y < all.Height; y++)
                    Buffer.MemoryCopy((byte*)src.Scan0 + y * src.Stride, (byte*)dst.Scan0 + y * dst.Stride, dst.Stride, all.Width * 4);
                Rgb.UnlockBits(dst);
                Argb.UnlockBits(src);
                RgbStale = false;
            }
            return Rgb;
        }
    }

    private class FontState : Resource
    {
        internal Font Font;
        internal override void Free() { Font.Dispose(); }
    }

    private class ShaderState : Resource
    {
        internal string Source; // kept only: the stand-in has no pixel shaders
    }

    private class RendererState
    {
        internal Control Window;
        internal Bitmap Back, Front;
        internal Graphics BackGraphics, TargetGraphics;
        internal TextureState Target;
        internal Matrix Matrix = new Matrix();
        internal Stack<Matrix> Stack = new Stack<Matrix>();
        internal Color Color = Color.White;
        internal float Alpha = 1f;
        internal calberio.BlendMode Blend = calberio.BlendMode.SOLIDBLEND;
        internal calberio.FilterMode Filter = calberio.FilterMode.LINEAR;
        internal FontState Font;
        internal ShaderState Shader;
        internal Rectangle? Viewport;
        internal List<Resource> Resources = new List<Resource>();
        internal bool Running, PresentPending;
        internal readonly object FrontLock = new object();
    }

    private static T State<T>(void* native) where T : class
    {
        return native == null ? null : (T)GCHandle.FromIntPtr(*(IntPtr*)native).Target;
    }

    private static void* New(object state, uint size)
    {
        void* native = @new(size);
        *(IntPtr*)native = GCHandle.ToIntPtr(GCHandle.Alloc(state));
        return native;
    }

    private static void Release(void* native)
    {
        GCHandle.FromIntPtr(*(IntPtr*)native).Free();
        @delete(native);
    }

    // ---- memory and the std::string container (16-byte buffer, size at 0x10, capacity at 0x14)
    internal static void* @new(uint size)
    {
        byte* p = (byte*)Marshal.AllocHGlobal((int)size);
        for (uint i = 0; i < size; i++) p[i] = 0;
        return p;
    }

    internal static void @delete(void* p) { if (p != null) Marshal.FreeHGlobal((IntPtr)p); }

    internal static void _delete_array(sbyte* p) { @delete(p); }

    private static byte* Chars(NativeContainer* c)
    {
        return *(int*)((byte*)c + 0x14) >= 16 ? *(byte**)c : (byte*)c;
    }

    internal static void Tidy(NativeContainer* c, bool built, uint newSize)
    {
        if (built && *(int*)((byte*)c + 0x14) >= 16) @delete(*(byte**)c);
        *(int*)((byte*)c + 0x14) = 15;
        *(int*)((byte*)c + 0x10) = (int)newSize;
        ((byte*)c)[newSize] = 0;
    }

    internal static void Assign(NativeContainer* dst, NativeContainer* src, uint offset, uint count)
    {
        uint n = Math.Min(count, (uint)*(int*)((byte*)src + 0x10) - offset);
        byte* from = Chars(src) + offset;
        Tidy(dst, true, 0);
        if (n >= 16)
        {
            *(byte**)dst = (byte*)@new(n + 1);
            *(int*)((byte*)dst + 0x14) = (int)n;
        }
        Buffer.MemoryCopy(from, Chars(dst), n, n);
        *(int*)((byte*)dst + 0x10) = (int)n;
        Chars(dst)[n] = 0;
    }

    // ---- renderer lifetime
    internal static calberio.Renderer* ConstructRenderer(calberio.Renderer* r)
    {
        r->State = GCHandle.ToIntPtr(GCHandle.Alloc(new RendererState()));
        r->LineWidth = 1f;
        return r;
    }

    internal static int init(calberio.Renderer* r, HWND__* window, bool fullscreen)
    {
        RendererState s = State<RendererState>(r);
        s.Window = Control.FromHandle((IntPtr)window);
        if (s.Window == null) return -1;
        s.Running = true;
        Size size = s.Window.ClientSize;
        return NotifyResize(r, size.Width, size.Height);
    }

    internal static void stopApp(calberio.Renderer* r) { State<RendererState>(r).Running = false; }

    internal static void destroy(calberio.Renderer* r)
    {
        RendererState s = State<RendererState>(r);
        foreach (Resource res in s.Resources.ToArray()) FreeResource(r, (calberio.GraphicsResource*)res.Native);
        lock (s.FrontLock)
        {
            s.BackGraphics?.Dispose();
            s.Back?.Dispose();
            s.Front?.Dispose();
            s.Front = null;
        }
        GCHandle.FromIntPtr(r->State).Free();
        r->State = IntPtr.Zero;
    }

    internal static int NotifyResize(calberio.Renderer* r, int width, int height)
    {
        RendererState s = State<RendererState>(r);
        width = Math.Max(1, width);
        height = Math.Max(1, height);
        lock (s.FrontLock)
        {
            s.BackGraphics?.Dispose();
            s.Back?.Dispose();
            s.Front?.Dispose();
            s.Back = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            s.Front = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            s.BackGraphics = Graphics.FromImage(s.Back);
        }
        r->Width = width;
        r->Height = height;
        return 0;
    }

    // Swaps the buffers and lets the window's thread paint the front one; a present still pending
    // paints the newest front buffer, so a slow window thread drops frames instead of queueing.
    internal static int Flip(calberio.Renderer* r)
    {
        RendererState s = State<RendererState>(r);
        if (!s.Running || !s.Window.IsHandleCreated) return -1;
        lock (s.FrontLock)
        {
            Bitmap shown = s.Front;
            s.Front = s.Back;
            s.Back = shown;
            s.BackGraphics.Dispose();
            s.BackGraphics = Graphics.FromImage(s.Back);
            if (s.PresentPending) return 0;
            s.PresentPending = true;
        }
        try
        {
            s.Window.BeginInvoke((MethodInvoker)delegate
            {
                lock (s.FrontLock)
                {
                    s.PresentPending = false;
                    if (s.Front == null || !s.Running || s.Window.IsDisposed) return;
                    using (Graphics g = s.Window.CreateGraphics())
                    {
                        g.CompositingMode = CompositingMode.SourceCopy;
                        g.DrawImageUnscaled(s.Front, 0, 0);
                    }
                }
            });
        }
        catch (InvalidOperationException)
        {
            s.PresentPending = false;
            return -1;
        }
        return 0;
    }

    internal static int Reset(calberio.Renderer* r) { return DeviceValid(r); }

    internal static int DeviceValid(calberio.Renderer* r)
    {
        RendererState s = State<RendererState>(r);
        return s.Running && s.Back != null ? 0 : -1;
    }

    internal static string GetDriverName(calberio.Renderer* r)
    {
        return State<RendererState>(r).Running ? "System.Drawing" : null;
    }

    // ---- state
    internal static void FreeResource(calberio.Renderer* r, calberio.GraphicsResource* resource)
    {
        Resource res = State<Resource>(resource);
        if (res == null) return;
        RendererState s = res.Owner;
        if (s.Target == res) SetTarget(r, null);
        if (s.Font == res) s.Font = null;
        if (s.Shader == res) s.Shader = null;
        s.Resources.Remove(res);
        res.Free();
        Release(resource);
    }

    internal static void SetBlend(calberio.Renderer* r, calberio.BlendMode blend) { State<RendererState>(r).Blend = blend; }

    internal static void SetFilter(calberio.Renderer* r, calberio.FilterMode filter) { State<RendererState>(r).Filter = filter; }

    // The components are 0-255, as the wrapper's Color overloads pass them.
    internal static void SetColor(calberio.Renderer* r, float red, float green, float blue)
    {
        State<RendererState>(r).Color = Color.FromArgb(Byte(red), Byte(green), Byte(blue));
    }

    internal static void Cls(calberio.Renderer* r, float red, float green, float blue)
    {
        Surface(State<RendererState>(r)).Clear(Color.FromArgb(Byte(red), Byte(green), Byte(blue)));
    }

    internal static void SetAlpha(calberio.Renderer* r, float alpha) { State<RendererState>(r).Alpha = alpha; }

    internal static void SetViewport(calberio.Renderer* r, int x, int y, int width, int height)
    {
        RendererState s = State<RendererState>(r);
        s.Viewport = new Rectangle(x, y, width, height);
    }

    internal static int SetTarget(calberio.Renderer* r, calberio.Texture* texture)
    {
        RendererState s = State<RendererState>(r);
        s.TargetGraphics?.Dispose();
        s.TargetGraphics = null;
        s.Target = State<TextureState>(texture);
        if (s.Target != null) s.TargetGraphics = Graphics.FromImage(s.Target.Argb);
        return 0;
    }

    internal static void SetFont(calberio.Renderer* r, calberio.ImageFont* font) { State<RendererState>(r).Font = State<FontState>(font); }

    internal static void SetShader(calberio.Renderer* r, calberio.Shader* shader) { State<RendererState>(r).Shader = State<ShaderState>(shader); }

    // ---- the matrix stack: each call applies before the current matrix, as a scene graph does
    internal static void SetMatrix(calberio.Renderer* r, float ix, float iy, float jx, float jy, float tx, float ty)
    {
        State<RendererState>(r).Matrix = new Matrix(ix, iy, jx, jy, tx, ty);
    }

    internal static void Transform(calberio.Renderer* r, float ix, float iy, float jx, float jy, float tx, float ty)
    {
        State<RendererState>(r).Matrix.Multiply(new Matrix(ix, iy, jx, jy, tx, ty));
    }

    internal static void Translate(calberio.Renderer* r, float x, float y) { State<RendererState>(r).Matrix.Translate(x, y); }

    internal static void Scale(calberio.Renderer* r, float x, float y) { State<RendererState>(r).Matrix.Scale(x, y); }

    internal static void Rotate(calberio.Renderer* r, float angle) { State<RendererState>(r).Matrix.Rotate(angle); }

    internal static void PushMatrix(calberio.Renderer* r)
    {
        RendererState s = State<RendererState>(r);
        s.Stack.Push(s.Matrix.Clone());
    }

    internal static void PopMatrix(calberio.Renderer* r)
    {
        RendererState s = State<RendererState>(r);
        if (s.Stack.Count > 0) s.Matrix = s.Stack.Pop();
    }

    // ---- drawing
    private static readonly Graphics Measurer = Graphics.FromImage(new Bitmap(1, 1));

    private static int Byte(float v) { return Math.Max(0, Math.Min(255, (int)v)); }

    // The render target with no transform, clipped to the viewport.
    private static Graphics Surface(RendererState s)
    {
        Graphics g = s.TargetGraphics ?? s.BackGraphics;
        g.ResetTransform();
        if (s.Viewport.HasValue) g.SetClip(s.Viewport.Value); else g.ResetClip();
        return g;
    }

    // The target with the current matrix, blending and filtering set for one draw call.
    private static Graphics Prepare(calberio.Renderer* r, Matrix local = null)
    {
        RendererState s = State<RendererState>(r);
        Graphics g = Surface(s);
        Matrix m = s.Matrix.Clone();
        if (local != null) m.Multiply(local);
        g.Transform = m;
        bool solid = s.Blend == calberio.BlendMode.SOLIDBLEND;
        // SOLIDBLEND draws opaque colours and pixels over the target: libgdiplus's SourceCopy
        // clears all outside what is drawn once a transform scales or turns it.
        g.CompositingMode = CompositingMode.SourceOver;
        g.SmoothingMode = solid ? SmoothingMode.None : SmoothingMode.AntiAlias;
        g.InterpolationMode = s.Filter == calberio.FilterMode.LINEAR ? InterpolationMode.Bilinear : InterpolationMode.NearestNeighbor;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        if (s.Target != null) s.Target.RgbStale = true;
        return g;
    }

    private static Color DrawColor(RendererState s)
    {
        return Color.FromArgb(s.Blend == calberio.BlendMode.SOLIDBLEND ? 255 : Byte(s.Alpha * 255), s.Color);
    }

    private static Pen MakePen(calberio.Renderer* r) { return new Pen(DrawColor(State<RendererState>(r)), r->LineWidth); }

    private static Brush MakeBrush(calberio.Renderer* r) { return new SolidBrush(DrawColor(State<RendererState>(r))); }

    internal static void DrawRectangle(calberio.Renderer* r, float x, float y, float width, float height)
    {
        using (Pen pen = MakePen(r)) Prepare(r).DrawRectangle(pen, x, y, width, height);
    }

    // Covers the far edge as the outline does, so a w x h request fills w+1 x h+1 pixels.
    internal static void DrawFilledRectangle(calberio.Renderer* r, float x, float y, float width, float height)
    {
        using (Brush brush = MakeBrush(r)) Prepare(r).FillRectangle(brush, x, y, width + 1, height + 1);
    }

    internal static void DrawLine(calberio.Renderer* r, float x0, float y0, float x1, float y1)
    {
        using (Pen pen = MakePen(r)) Prepare(r).DrawLine(pen, x0, y0, x1, y1);
    }

    internal static void DrawOval(calberio.Renderer* r, float x, float y, float width, float height)
    {
        using (Brush brush = MakeBrush(r)) Prepare(r).FillEllipse(brush, x, y, width, height);
    }

    internal static void DrawString(calberio.Renderer* r, string text, float x, float y)
    {
        RendererState s = State<RendererState>(r);
        if (s.Font == null) return;
        using (Brush brush = MakeBrush(r)) Prepare(r).DrawString(text, s.Font.Font, brush, x, y);
    }

    internal static SizeF MeasureString(calberio.Renderer* r, string text)
    {
        RendererState s = State<RendererState>(r);
        if (s.Font == null) return SizeF.Empty;
        lock (Measurer) return Measurer.MeasureString(text, s.Font.Font);
    }

    internal static void DrawTexture(calberio.Renderer* r, calberio.Texture* texture, float x, float y)
    {
        DrawTexture(r, texture, x, y, 1f, 1f, 0f);
    }

    internal static void DrawTexture(calberio.Renderer* r, calberio.Texture* texture, float x, float y, float sx, float sy, float angle)
    {
        TextureState t = State<TextureState>(texture);
        DrawTexture(r, texture, x, y, 0, 0, t.Argb.Width, t.Argb.Height, sx, sy, angle);
    }

    internal static void DrawTexture(calberio.Renderer* r, calberio.Texture* texture, float x, float y, int srcX, int srcY, int srcWidth, int srcHeight)
    {
        DrawTexture(r, texture, x, y, srcX, srcY, srcWidth, srcHeight, 1f, 1f, 0f);
    }

    // The texture (or its source rectangle) is scaled and turned (degrees, clockwise) about its
    // handle, which lands on (x, y).
    internal static void DrawTexture(calberio.Renderer* r, calberio.Texture* texture, float x, float y, int srcX, int srcY, int srcWidth, int srcHeight, float sx, float sy, float angle)
    {
        RendererState s = State<RendererState>(r);
        TextureState t = State<TextureState>(texture);
        Matrix local = new Matrix();
        local.Translate(x, y);
        local.Rotate(angle);
        local.Scale(sx, sy);
        local.Translate(-t.HandleX, -t.HandleY);
        Graphics g = Prepare(r, local);
        bool solid = s.Blend == calberio.BlendMode.SOLIDBLEND;
        Bitmap bmp = solid ? t.Opaque() : t.Argb;
        ImageAttributes attributes = null;
        if (s.Color.ToArgb() != Color.White.ToArgb() || (!solid && s.Alpha < 1f))
        {
            attributes = new ImageAttributes();
            attributes.SetColorMatrix(new ColorMatrix { Matrix00 = s.Color.R / 255f, Matrix11 = s.Color.G / 255f, Matrix22 = s.Color.B / 255f, Matrix33 = solid ? 1f : s.Alpha });
        }
        Rectangle whole = new Rectangle(Point.Empty, bmp.Size);
        Rectangle src = new Rectangle(srcX, srcY, srcWidth, srcHeight);
        if (attributes == null && src == whole)
            g.DrawImage(bmp, 0, 0);  // the only form libgdiplus samples nearest without blurring
        else
            g.DrawImage(bmp, new Rectangle(0, 0, srcWidth, srcHeight), srcX, srcY, srcWidth, srcHeight, GraphicsUnit.Pixel, attributes);
    }

    // ---- resources
    private static void* Add(calberio.Renderer* r, Resource res)
    {
        res.Owner = State<RendererState>(r);
        res.Owner.Resources.Add(res);
        res.Native = (IntPtr)New(res, (uint)IntPtr.Size);
        return (void*)res.Native;
    }

    internal static calberio.Texture* CreateTexture(calberio.Renderer* r, int width, int height, calberio.PixelFormat format, int flags)
    {
        TextureState t = new TextureState { Format = format, Flags = flags };
        t.Argb = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        return (calberio.Texture*)Add(r, t);
    }

    internal static calberio.ImageFont* CreateImageFont(calberio.Renderer* r, string family, uint size, FontStyle style)
    {
        return (calberio.ImageFont*)Add(r, new FontState { Font = new Font(family, size, style, GraphicsUnit.Pixel) });
    }

    internal static calberio.Shader* CreateShader(calberio.Renderer* r, string filename)
    {
        return (calberio.Shader*)Add(r, new ShaderState { Source = System.IO.File.ReadAllText(filename) });
    }

    // Copies width x height pixels from data (rows stride bytes apart) into the texture; 8 and
    // 16 bit grey become grey RGB32.
    internal static void UpdateContent(calberio.Texture* texture, byte* data, int width, int height, calberio.PixelFormat format, int stride, bool discard)
    {
        TextureState t = State<TextureState>(texture);
        Rectangle rect = new Rectangle(0, 0, Math.Min(width, t.Argb.Width), Math.Min(height, t.Argb.Height));
        BitmapData bits = t.Argb.LockBits(rect, ImageLockMode.WriteOnly, t.Argb.PixelFormat);
        for (int y = 0; y < rect.Height; y++)
        {
            byte* src = data + y * stride;
            uint* dst = (uint*)((byte*)bits.Scan0 + y * bits.Stride);
            for (int x = 0; x < rect.Width; x++)
            {
                if (format == calberio.PixelFormat.RGB32) dst[x] = ((uint*)src)[x];
                else dst[x] = 0xff000000u | 0x010101u * (format == calberio.PixelFormat.PY800 ? src[x] : src[2 * x + 1]);
            }
        }
        t.Argb.UnlockBits(bits);
        t.RgbStale = true;
    }

    // Writes the texture into data in its own format (one byte a pixel for PY800).
    internal static bool GetData(calberio.Texture* texture, void* data, int stride)
    {
        TextureState t = State<TextureState>(texture);
        Rectangle rect = new Rectangle(Point.Empty, t.Argb.Size);
        BitmapData bits = t.Argb.LockBits(rect, ImageLockMode.ReadOnly, t.Argb.PixelFormat);
        for (int y = 0; y < rect.Height; y++)
        {
            uint* src = (uint*)((byte*)bits.Scan0 + y * bits.Stride);
            byte* dst = (byte*)data + y * stride;
            for (int x = 0; x < rect.Width; x++)
            {
                if (t.Format == calberio.PixelFormat.PY800) dst[x] = (byte)(src[x] >> 8);
                else ((uint*)dst)[x] = src[x];
            }
        }
        t.Argb.UnlockBits(bits);
        return true;
    }

    internal static int getWidth(calberio.Texture* texture) { return State<TextureState>(texture).Argb.Width; }
    internal static int getHeight(calberio.Texture* texture) { return State<TextureState>(texture).Argb.Height; }
    internal static int getHeight(calberio.ImageFont* font) { return State<FontState>(font).Font.Height; }
    internal static calberio.PixelFormat getFormat(calberio.Texture* texture) { return State<TextureState>(texture).Format; }
    internal static int getFlags(calberio.Texture* texture) { return State<TextureState>(texture).Flags; }
    internal static float getHandleX(calberio.Texture* texture) { return State<TextureState>(texture).HandleX; }
    internal static float getHandleY(calberio.Texture* texture) { return State<TextureState>(texture).HandleY; }

    internal static void setHandle(calberio.Texture* texture, float x, float y)
    {
        TextureState t = State<TextureState>(texture);
        t.HandleX = x;
        t.HandleY = y;
    }
}
