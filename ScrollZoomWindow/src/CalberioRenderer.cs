/*
 * Implements IRenderer by forwarding to one owned BRARERIX.Graphics.Renderer. The setters for
 * alpha, colour, blend, filter and line width store the value and push it to the wrapped renderer
 * at once. Rotation, scaling and clear colour are only stored, and Cls and DrawTexture read them
 * later. Fonts and textures handed back in must be the CalberioFont and CalberioTexture objects
 * this class creates, and features it does not offer throw NotSupportedException. Dispose releases
 * the wrapped renderer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Rendering;
namespace ScrollZoomWindow
{
    /// <summary>
    /// Maps IRenderer onto BRARERIX.Graphics. Origin is applied to every draw call, and the shape and
    /// text draws also subtract Handle; texture draws use only Origin.
    /// </summary>
    class CalberioRenderer : IRenderer, IDisposable
    {
        /// <summary>
        /// The one wrapped renderer that every member forwards to; it lives as long as this object
        /// and is released by Dispose(true).
        /// </summary>
        private BRARERIX.Graphics.Renderer _calberio = new BRARERIX.Graphics.Renderer();
        public BRARERIX.Graphics.Renderer CalbeRio { get { return _calberio; } }

        /// <summary>
        /// Alpha, blend mode, line width and angle are volatile, so a read on another thread sees
        /// the latest write.
        /// </summary>
        private volatile float _alpha = 1f;
        private volatile BlendMode _blendMode = BlendMode.Overwrite;
        /// <summary>
        /// The getters return these stored values and never read them back from the wrapped
        /// renderer.
        /// </summary>
        private Color _clsColor = Color.Black;
        private Color _color = Color.White;
        private FilterMode _filter = FilterMode.Linear;
        private volatile float _lineWidth = 1f;
        private volatile float _angle;
        private SizeF _scaling = new SizeF(1f, 1f);
#region IRenderer Conforming
        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization;
        /// Dispose(false) leaves the wrapped renderer alone and only marks the object disposed.
        /// </summary>
        ~CalberioRenderer()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        public float Alpha
        {
            get { return _alpha; }
            set
            {
                _alpha = value;
                _calberio.SetAlpha(value);
            }
        }

        public System.Drawing.Bitmap BackBufferBitmap(int x, int y, int width, int height)
        {
            throw new NotSupportedException();
        }

        public BlendMode Blending
        {
            get { return _blendMode; }
            set
            {
                _blendMode = value;
                // The +1 assumes the BRARERIX.Graphics enum has one extra member before the values that
                // match, so both enums must keep that order.
                _calberio.SetBlend((BRARERIX.Graphics.BlendMode)value + 1);
            }
        }

        public Color ClearColor
        {
            get { return _clsColor; }
            set
            {
                // Only stored, so the draw colour stays the one Color set; Cls passes the stored
                // clear colour itself.
                _clsColor = value;
            }
        }

        public void Cls()
        {
            // Clears with the stored ClearColor, which reaches the wrapped renderer only through
            // this call.
            _calberio.Cls(_clsColor);
        }

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                _calberio.SetColor(value);
            }
        }

        public ITexture CreateTexture(Bitmap bmp, bool automidhandle)
        {
            // The wrapper has no 16-bit colour format, so every bitmap is stored as RGB32.
            BRARERIX.Graphics.PixelFormat format = BRARERIX.Graphics.PixelFormat.RGB32;
            // The texture is created as a render target at the bitmap's size before any pixels are
            // uploaded.
            CalberioTexture tex = new CalberioTexture(_calberio.CreateTexture(bmp.Width, bmp.Height, format, BRARERIX.Graphics.TextureFlags.RENDERTARGET));
            // The texture takes 8 bpp as grey and no 24 bpp, so any other bitmap is handed on as a 32-bit copy.
            Bitmap argb = bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb ? bmp : new Bitmap(bmp);
            tex.UpdateContent(argb);
            // Only the temporary 32-bit copy is disposed; the caller's own bitmap is left for the
            // caller to dispose.
            if (argb != bmp) argb.Dispose();
            // The mid-handle is worked out from the texture's Size, so a 64×32 bitmap gets a
            // handle of (32, 16).
            tex.AutoMidHandle = automidhandle;
            return tex;
        }

        public ITexture CreateTexture(int width, int height, bool automidhandle)
        {
            CalberioTexture tex = new CalberioTexture(_calberio.CreateTexture(width, height, BRARERIX.Graphics.PixelFormat.RGB32, BRARERIX.Graphics.TextureFlags.RENDERTARGET));
            tex.AutoMidHandle = automidhandle;
            return tex;
        }

        public ITexture CreateTexture(int width, int height, eTextureFlags flags)
        {
            // The flags value gets the same +1 offset as Blending, so eTextureFlags and the
            // wrapped TextureFlags must keep matching order.
            return new CalberioTexture(_calberio.CreateTexture(width, height, BRARERIX.Graphics.PixelFormat.RGB32, (BRARERIX.Graphics.TextureFlags)flags + 1));
        }

        public ITexture3D CreateTexture3D(int width, int height, int depth)
        {
            throw new NotSupportedException();
        }

        public bool DeviceValid
        {
            get { return _calberio.DeviceValid(); }
        }

        public void DrawFilledRectangle(float x, float y, float width, float height)
        {
            // The matrix is pushed before the translations and popped after, so the Origin and
            // Handle offsets apply to this shape only and do not pile up across calls; every shape
            // and text draw below works the same way.
            _calberio.PushMatrix();
            _calberio.Translate(Origin.X, Origin.Y);
            _calberio.Translate(-Handle.X, -Handle.Y);
            // Width and height are each passed one smaller, so a 10×4 request is drawn as 9×3.
            _calberio.DrawFilledRectangle(x, y, width-1, height-1);
            _calberio.PopMatrix();
        }

        public void DrawLine(float x0, float y0, float x1, float y1)
        {
            _calberio.PushMatrix();
            _calberio.Translate(Origin.X, Origin.Y);
            _calberio.Translate(-Handle.X, -Handle.Y);
            _calberio.DrawLine(x0, y0, x1, y1);
            _calberio.PopMatrix();
        }

        public void DrawLine(PointF p1, PointF p2)
        {
            _calberio.PushMatrix();
            _calberio.Translate(Origin.X, Origin.Y);
            _calberio.Translate(-Handle.X, -Handle.Y);
            _calberio.DrawLine(p1, p2);
            _calberio.PopMatrix();
        }

        public void DrawOval(float x, float y, float width, float height)
        {
            _calberio.PushMatrix();
            _calberio.Translate(Origin.X, Origin.Y);
            _calberio.Translate(-Handle.X, -Handle.Y);
            _calberio.DrawOval(x, y, width, height);
            _calberio.PopMatrix();
        }

        public void DrawPolygon(PointF[] points)
        {
            _calberio.PushMatrix();
            _calberio.Translate(Origin.X, Origin.Y);
            _calberio.Translate(-Handle.X, -Handle.Y);
            // Draws the edges from point i to point i+1. A single point gives no edges here, only
            // a zero-length closing line, and an empty array throws when the closing step reads
            // index -1.
            for (int i = 0; i < points.Length-1; ++i)
            {
                _calberio.DrawLine(points[i], points[i + 1]);
            }
            // last line seg between last and first point
            _calberio.DrawLine(points[points.Length - 1], points[0]);
            _calberio.PopMatrix();
        }

        public void DrawRectangle(RectangleF rect)
        {
            _calberio.PushMatrix();
            _calberio.Translate(Origin.X, Origin.Y);
            _calberio.Translate(-Handle.X, -Handle.Y);
            _calberio.DrawRectangle(rect);
            _calberio.PopMatrix();
        }

        public void DrawText(string text, float x, float y, IFont font)
        {
            _calberio.PushMatrix();
            _calberio.Translate(Origin.X, Origin.Y);
            _calberio.Translate(-Handle.X, -Handle.Y);
            // The font must be a CalberioFont, or else the cast gives null and this line throws.
            _calberio.SetFont((font as CalberioFont).Font);
            _calberio.DrawString(text, x, y);
            _calberio.PopMatrix();
        }

        public void DrawTexture(ITexture tex, float x, float y)
        {
            // Uses the stored Scaling and Rotation, which change only through their own
            // properties.
            _calberio.PushMatrix();
            _calberio.Translate(Origin.X, Origin.Y);
            _calberio.DrawTexture((tex as CalberioTexture).Internal, x, y, _scaling.Width, _scaling.Height, _angle);
            _calberio.PopMatrix();
        }

        public void DrawTexture(ITexture tex, float x, float y, float rotation, float sx, float sy)
        {
            _calberio.PushMatrix();
            _calberio.Translate(Origin.X, Origin.Y);
            // The explicit rotation and scale replace the stored Rotation and Scaling for this
            // call only.
            _calberio.DrawTexture((tex as CalberioTexture).Internal, x, y, sx, sy, rotation);
            _calberio.PopMatrix();
        }

        public void DrawTexture(ITexture tex, float x, float y, float width, float height)
        {
            _calberio.PushMatrix();
            _calberio.Translate(Origin.X, Origin.Y);
            // The target size becomes a scale factor, so a 64-pixel-wide texture drawn at width
            // 128 gets sx = 2; the stored Rotation still applies.
            _calberio.DrawTexture((tex as CalberioTexture).Internal, x, y, width / tex.Size.Width, height / tex.Size.Height, _angle);
            _calberio.PopMatrix();
        }

        public void DrawTexture(ITexture tex, float x, float y, float rotation, float sx, float sy, PointF[] coords)
        {
            throw new NotSupportedException();
        }

        public void DrawTextureExt(ITexture tex, float x, float y, float width, float height, PointF[] coords)
        {
            throw new NotSupportedException();
        }

        public IEffect Effect
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public FilterMode Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                // Uses the same +1 enum offset as Blending and reads the value just stored through
                // the Filter getter.
                _calberio.SetFilter((BRARERIX.Graphics.FilterMode)Filter + 1);
            }
        }

        public void Flip(PaintEventArgs pe)
        {
            // The paint arguments are not used; presenting is left entirely to the wrapped
            // renderer's Flip.
            _calberio.Flip();
        }

        /// <summary>
        /// Subtracted from shape and text positions after Origin is added. With Origin (100, 50)
        /// and Handle (10, 10), a line from (0, 0) starts at (90, 40).
        /// </summary>
        public PointF Handle { get; set; }

        public void Init(IntPtr window)
        {
            _calberio.Init(window);
        }

        public float LineWidth
        {
            get { return _lineWidth; }
            set
            {
                _lineWidth = value;
                _calberio.SetLineWidth(value);
            }
        }

        public IEffect LoadEffect(string filename)
        {
            throw new NotSupportedException();
        }

        public IFont LoadFont(string fontfamily, float size, FontStyle style)
        {
            // The size is cut down to a whole number and then raised by 4, so a request for 12.7
            // creates an image font of size 16.
            return new CalberioFont(_calberio.CreateImageFont(fontfamily, (uint)size + 4, style));
        }

        public ITexture LoadTexture(Type type, string filename, bool automidhandle)
        {
            CalberioTexture calberioTex = new CalberioTexture(_calberio.LoadTexture(type, filename));
            calberioTex.AutoMidHandle = automidhandle;
            return calberioTex;
        }

        public ITexture LoadTexture(string filename, bool automidhandle)
        {
            CalberioTexture calberioTex = new CalberioTexture(_calberio.LoadTexture(filename));
            calberioTex.AutoMidHandle = automidhandle;
            return calberioTex;
        }

        public SizeF MeasureString(string text, IFont font)
        {
            // The font must be a CalberioFont, or else the cast gives null and the call throws;
            // the measured font stays set on the wrapped renderer afterwards.
            IFont oldFont = font;
            _calberio.SetFont((font as CalberioFont).Font);
            SizeF size = _calberio.MeasureString(text);
            _calberio.SetFont((oldFont as CalberioFont).Font);
            return size;
        }

        public void NotifyResize(Size size)
        {
            _calberio.NotifyResize(size.Width, size.Height);
        }

        /// <summary>
        /// PointF is a struct, so Origin starts at (0, 0) and draws are not shifted until it is
        /// set.
        /// </summary>
        public PointF Origin { get; set; }

        public bool Reset()
        {
            _calberio.Reset();
            // Always reports success, because the result of the wrapped Reset is not checked.
            return true;
        }

        /// <summary>
        /// Only stored; it takes effect in the DrawTexture overloads that take no rotation
        /// argument.
        /// </summary>
        public float Rotation
        {
            get { return _angle; }
            set { _angle = value; }
        }

        /// <summary>
        /// Only stored; the DrawTexture(tex, x, y) overload is the only one that reads it.
        /// </summary>
        public SizeF Scaling
        {
            get { return _scaling; }
            set { _scaling = value; }
        }
#endregion
#region IDisposable conforming
        /// <summary>
        /// Guards Dispose so that repeated calls release the wrapped renderer at most once.
        /// </summary>
        bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // The wrapped renderer is a managed object, so it is released only when
                    // disposing is true and never from the finalizer.
                    _calberio.Dispose();
                }
                disposed = true;
            }
        }
#endregion
    }
    
}
