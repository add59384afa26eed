
/*
 * Implements the renderer interface with System.Drawing. All drawing goes into an off-screen
 * Bitmap through one Graphics, and Flip copies that bitmap onto a window's paint Graphics.
 * Init(Control) and NotifyResize create a buffer the renderer owns, sized to the client area,
 * while Init(Bitmap) draws straight into a caller's bitmap. Colour, alpha, origin, handle,
 * scaling, rotation, blend and filter are kept in fields and applied on each draw call. Access to
 * the buffer and Graphics goes through _gfxlock, so a paint and a draw from different threads do
 * not interleave. Init or NotifyResize must run before any draw call or any set of Blending or
 * Filter, since those use _gfx.
 */
using Rendering;

#pragma warning disable 0169
#pragma warning disable 0108

namespace PluginInterface
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Windows.Forms;
    using System.Drawing.Text;

    public class GDIRenderer : IRenderer, IDisposable
    {
        /// <summary>
        /// Target of every draw call; replaced by NotifyResize and read by Flip and
        /// BackBufferBitmap.
        /// </summary>
        private Bitmap _buffer;
        private Graphics _gfx;
        private bool disposed;

        /// <summary>
        /// Guards _buffer and _gfx: a resize disposes and replaces both, so readers and drawers
        /// take this lock too.
        /// </summary>
        private object _gfxlock = new object();

        /// <summary>
        /// Gives a renderer that draws into the given image rather than into a buffer of its own.
        /// </summary>
        public static GDIRenderer FromImage(Bitmap image)
        {
            GDIRenderer renderer = new GDIRenderer();
            renderer.Init(image);
            return renderer;
        }

        /// <summary>
        /// Does nothing, so a renderer set up this way has no Graphics until NotifyResize is
        /// called.
        /// </summary>
        public void Init(IntPtr window)
        {
        }

        /// <summary>
        /// Makes the back buffer match the control's client area; call NotifyResize again when the
        /// control is resized.
        /// </summary>
        public void Init(Control window)
        {
            NotifyResize(window.ClientRectangle.Size);
        }

        /// <summary>
        /// The renderer draws into the caller's bitmap in place; a later NotifyResize disposes this
        /// bitmap along with the Graphics.
        /// </summary>
        public void Init(Bitmap image)
        {
            lock (_gfxlock)
            {
                _buffer = image;
                _gfx = Graphics.FromImage(_buffer);
                _gfx.InterpolationMode = InterpolationMode.Bilinear;
                _gfx.CompositingQuality = CompositingQuality.HighQuality;
                _gfx.SmoothingMode = SmoothingMode.AntiAlias;
                _gfx.TextRenderingHint = TextRenderingHint.SystemDefault;
                _gfx.PixelOffsetMode = PixelOffsetMode.Half;

                // Filter and Blending are set after _gfx exists because their setters write to it;
                // Filter = Linear replaces the Bilinear mode above with HighQualityBilinear.
                Filter = Rendering.FilterMode.Linear;
                Blending = Rendering.BlendMode.AdditiveGlow;
                Scaling = new SizeF(1, 1);
                Origin = new Point(0, 0);
                Handle = new PointF(0, 0);
            }
        }

        /// <summary>
        /// Throws away the old buffer and Graphics and makes new ones of the given size, then
        /// resets scaling, origin, handle, filter and blending.
        /// </summary>
        public void NotifyResize(Size size)
        {
            lock (_gfxlock)
            {

                // A zero width or height becomes a 1x1 bitmap, since a Bitmap cannot be 0 pixels
                // wide or high, e.g. a minimised window.
                if (size.Width == 0 || size.Height == 0)
                    size = new Size(1, 1);

                // The Graphics is disposed before the bitmap it draws on.
                if (_gfx != null)
                    _gfx.Dispose();
                if (_buffer != null)
                    _buffer.Dispose();

                _buffer = new Bitmap(size.Width, size.Height);
                _gfx = Graphics.FromImage(_buffer);
                _gfx.InterpolationMode = InterpolationMode.NearestNeighbor;
                _gfx.CompositingQuality = CompositingQuality.HighSpeed;
                _gfx.SmoothingMode = SmoothingMode.HighSpeed;
                _gfx.TextRenderingHint = TextRenderingHint.SystemDefault;

                // Filter = Linear overrides the NearestNeighbor and HighSpeed settings just made
                // with HighQualityBilinear and HighQuality.
                Filter = Rendering.FilterMode.Linear;
                Blending = Rendering.BlendMode.AdditiveGlow;
                Scaling = new SizeF(1, 1);
                Origin = new Point(0, 0);
                Handle = new PointF(0, 0);
            }
        }

        //Origin
        private PointF _origin;
        public PointF Origin
        {
            get { return _origin; }
            set {
                _origin = new PointF(value.X, value.Y);
            }
        }

        //Brush
        private Color _color = Color.White;
        private Pen _pen = new Pen(Color.White);
        private SolidBrush _brush = new SolidBrush(Color.White);

        /// <summary>
        /// Only the RGB part of value is kept: alpha always comes from Alpha, e.g. Alpha 0.5 gives
        /// A = (int)127.5 = 127.
        /// </summary>
        public Color Color
        {
            get { return _color; }
            set
            {
                _color = Color.FromArgb((int)(_alpha * 255f), value);
                _pen.Color = _color;
                _brush.Color = _color;
            }
        }

        public bool DeviceValid {get { return true; }}

        /// <summary>
        /// Drawn at rect's position plus Origin plus Handle, with no world transform.
        /// </summary>
        public void DrawRectangle(System.Drawing.RectangleF rect)
        {
            lock (_gfxlock)
            {
                _gfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                _gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;

                _gfx.ResetTransform();
                _gfx.DrawRectangle(_pen, rect.X + _origin.X + _handle.X, rect.Y + _origin.Y + _handle.Y, rect.Width, rect.Height);

                // Ends with HighQuality and AntiAlias whatever Filter had set before.
                _gfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                _gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            }
        }

        public void DrawFilledRectangle(float x, float y, float width, float height)
        {
            lock (_gfxlock)
            {
                _gfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                _gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;

                _gfx.ResetTransform();
                // Placed at x + Origin + Handle, less one pixel on each axis; width and height are
                // not changed.
                _gfx.FillRectangle(_brush, new RectangleF(x + _origin.X + _handle.X - 1, y + _origin.Y + _handle.Y - 1, width, height));

                _gfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                _gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            }
        }

        /// <summary>
        /// Only Handle is added to the end points, not Origin as in the rectangle and text calls.
        /// </summary>
        public void DrawLine(float x0, float y0, float x1, float y1)
        {
                lock (_gfxlock)
                {
                    _gfx.ResetTransform();

                    _gfx.DrawLine(_pen, x0 + _handle.X, y0 + _handle.Y, x1 + _handle.X, y1 + _handle.Y);
                }
        }

        /// <summary>
        /// Returns a copy of the given region under the lock; the caller owns it, and the region
        /// must lie inside the buffer.
        /// </summary>
        public Bitmap BackBufferBitmap(int x, int y, int width, int height)
        {
            Bitmap backbuffer;
            lock (_gfxlock)
            {
                backbuffer = _buffer.Clone(new System.Drawing.Rectangle(x, y, width, height), _buffer.PixelFormat);
            }

            return backbuffer;
        }

        /// <summary>
        /// Colour that AdditiveMask drawing makes transparent in a texture.
        /// </summary>
        private Color _maskColor = Color.Black;

        public void SetMaskColor(Color value)
        {
            _maskColor = value;
        }

        private BlendMode _blend = BlendMode.AdditiveGlow;

        /// <summary>
        /// Both additive modes map to SourceOver, and so does Alpha: it blends over the picture, as
        /// the live view's renderer does. Values not listed leave CompositingMode unchanged.
        /// </summary>
        public Rendering.BlendMode Blending
        {
            get { return _blend; }
            set
            {
                lock (_gfxlock)
                {
                    _blend = value;
                    switch (_blend)
                    {
                        case BlendMode.AdditiveGlow:
                            _gfx.CompositingMode = CompositingMode.SourceOver;
                            break;
                        case BlendMode.AdditiveMask:
                            _gfx.CompositingMode = CompositingMode.SourceOver;
                            break;
                        case BlendMode.Alpha:
                            _gfx.CompositingMode = CompositingMode.SourceOver;
                            break;
                    }
                }
            }
        }

        private Rendering.FilterMode _filter;
        /// <summary>
        /// Only Point, None and Linear are mapped. Other values store _filter but leave _gfx as
        /// it is.
        /// </summary>
        public Rendering.FilterMode Filter
        {
            get { return _filter; }
            set
            {
                lock (_gfxlock)
                {
                    _filter = value;
                    switch (_filter)
                    {
                        case Rendering.FilterMode.Point:
                            _gfx.CompositingQuality = CompositingQuality.HighSpeed;
                            _gfx.InterpolationMode = InterpolationMode.NearestNeighbor;
                            break;
                        case Rendering.FilterMode.None:
                            _gfx.CompositingQuality = CompositingQuality.Default;
                            _gfx.InterpolationMode = InterpolationMode.NearestNeighbor;
                            break;
                        case Rendering.FilterMode.Linear:
                            _gfx.CompositingQuality = CompositingQuality.HighQuality;
                            _gfx.InterpolationMode = InterpolationMode.HighQualityBilinear;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Bitmap(Type, string) reads the image from a resource in the type's assembly rather than
        /// from disk.
        /// </summary>
        public Rendering.ITexture LoadTexture(Type type, string filename, bool automidhandle)
        {
            return new GDITexture(new Bitmap(type, filename)) { AutoMidHandle = automidhandle };
        }

        public Rendering.ITexture LoadTexture(string filename, bool automidhandle)
        {
            return new GDITexture(new Bitmap(filename)) { AutoMidHandle = automidhandle };
        }

        public Rendering.ITexture CreateTexture(Bitmap bmp, bool automidhandle)
        {
            return new GDITexture(bmp) { AutoMidHandle = automidhandle };
        }

        public Rendering.ITexture CreateTexture(int width, int height, bool automidhandle)
        {
            return new GDITexture(width, height) { AutoMidHandle = automidhandle };
        }

        /// <summary>
        /// The pool and usage values do not affect the GDI texture, and AutoMidHandle is left off.
        /// </summary>
        public Rendering.ITexture CreateTexture(int width, int height, Rendering.eTexturePool pool, Rendering.eTextureUsage usage)
        {
            return new GDITexture(width, height);
        }

        public void DrawTextureExt(Rendering.ITexture tex, float x, float y, float width, float height, System.Drawing.PointF[] coords)
        {
            DrawTexture(tex, x, y);
        }

        /// <summary>
        /// Rotation and Scaling stay set after this call, so later DrawTexture calls use them too.
        /// </summary>
        public void DrawTexture(Rendering.ITexture tex, float x, float y, float rotation, float sx, float sy)
        {
            Scaling = new SizeF(sx, sy);
            Rotation = rotation;
            DrawTexture(tex, x, y);
        }

        public void DrawTexture(Rendering.ITexture tex, float x, float y, float width, float height)
        {
            DrawTextureInternal(tex, x, y, width, height);
        }

        public void DrawTexture(Rendering.ITexture tex, float x, float y)
        {
            // Draws at the texture's own size.
            DrawTextureInternal(tex, x, y, tex.Size.Width, tex.Size.Height);
        }

        /// <summary>
        /// Maps the texture onto a parallelogram given by three transformed corners; the brush
        /// alpha gives the opacity, while the brush RGB does not tint the image.
        /// </summary>
        private void DrawTextureInternal(Rendering.ITexture tex, float x, float y, float width, float height)
        {
            lock (_gfxlock)
            {
                // Fully transparent colour: nothing to draw.
                if (_brush.Color.A == 0) return;

                //set alpha
                ImageAttributes ia = null;
                bool alphaMix = false;
                // Below full opacity, a colour matrix scales each pixel's alpha by A/255, e.g. A =
                // 127 multiplies it by about 0.5.
                if (_brush.Color.A < 255)
                {
                    alphaMix = true;
                    float[][] c = {
					                  new float[] {1, 0, 0, 0, 0},
					                  new float[] {0, 1, 0, 0, 0},
					                  new float[] {0, 0, 1, 0, 0},
					                  new float[] {0, 0, 0, (float)_brush.Color.A / 255, 0},
					                  new float[] {0, 0, 0, 0, 1}
				                  };

                    ColorMatrix cm = new ColorMatrix(c);
                    ia = new ImageAttributes();
                    ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                }

                Bitmap bmp = ((GDITexture)tex).Data;
                // MakeTransparent changes the texture's own bitmap, so mask-colour pixels stay
                // transparent in it for later draws in any blend mode.
                if(_blend == BlendMode.AdditiveMask)
                    bmp.MakeTransparent(_maskColor);
                // Final move to the target position plus Origin; the renderer's Handle is not used
                // for textures.
                var matrix = new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, 0, 0);
                matrix.Translate(x + _origin.X, y + _origin.Y, MatrixOrder.Append);
                _gfx.ResetTransform();


                // Order: rotate about the texture's handle, move the handle to 0,0, scale, then
                // move to (x, y). E.g. handle (16,16), no rotation, scale 1, x=100, y=50, Origin
                // 0: corner (0,0) ends at (84,34).
                Matrix mat = new Matrix();
                mat.RotateAt(_angle, tex.Handle, MatrixOrder.Append);
                mat.Translate(-tex.Handle.X, -tex.Handle.Y, MatrixOrder.Append);
                mat.Scale(_scaleX, _scaleY, MatrixOrder.Append);
                // The move to (x, y) goes into the points too: libgdiplus ignores a world
                // transform for DrawImage with points.
                mat.Multiply(matrix, MatrixOrder.Append);


                // The three points are the upper-left, upper-right and lower-left corners
                // DrawImage takes; width and height are cut to whole numbers first.
                GraphicsPath p = new GraphicsPath();
                p.AddPolygon(new Point[] { new Point(0, 0), new Point((int)width, 0), new Point(0, (int)height) });
                p.Transform(mat);
                PointF[] points = p.PathPoints;

                // Locks the Bitmap object itself, so this draw does not overlap other code that
                // locks the same texture bitmap.
                lock (bmp)
                {
                    if (alphaMix)
                    {
                        _gfx.DrawImage(
                          bmp,
                          points,
                          new Rectangle(0, 0, bmp.Width, bmp.Height),
                          GraphicsUnit.Pixel,
                          ia);
                    }
                    else {
                        _gfx.DrawImage(bmp, points);
                    }

                }
                // Each draw makes its own ImageAttributes, matrices and path and disposes them
                // here.
                if (ia != null)
                    ia.Dispose();
                matrix.Dispose();
                mat.Dispose();
                p.Dispose();
            }
        }

        private Color _clsColor = Color.Black;

        /// <summary>
        /// Fills the whole buffer with ClearColor; the transform does not matter for Clear.
        /// </summary>
        public void Cls()
        {
            lock (_gfxlock)
            {
                _gfx.Clear(_clsColor);
            }
        }

        public Color ClearColor { 
            set
            {
                this._clsColor = value;
            }
            get { return _clsColor; }    
        }


        /// <summary>
        /// Copies the whole back buffer at 0,0 onto the paint Graphics, under the lock so a resize
        /// or draw cannot change the buffer mid-copy.
        /// </summary>
        public void Flip(System.Windows.Forms.PaintEventArgs pe)
        {
            lock (_gfxlock)
            {
                _gfx.ResetTransform();
                pe.Graphics.DrawImage(_buffer, 0, 0);
            }
        }

        /// <summary>
        /// Scale applied to textures only, after rotation about the handle.
        /// </summary>
        private float _scaleX = 1;
        private float _scaleY = 1;
        public SizeF Scaling
        {
            get
            {
                return new SizeF(_scaleX, _scaleY);
            }
            set
            {
                _scaleX = value.Width;
                _scaleY = value.Height;
            }
        }

        /// <summary>
        /// Texture rotation, passed to Matrix.RotateAt, which takes degrees.
        /// </summary>
        private float _angle;
        public float Rotation
        {
            get
            {
                return _angle;
            }
            set
            {
                _angle = value;
            }
        }

        private float _alpha = 1;
        /// <summary>
        /// Expected in 0..1; the pen and brush alpha becomes (int)(value * 255), e.g. 0.25 gives
        /// 63, and a value of 0 makes DrawTextureInternal skip drawing.
        /// </summary>
        public float Alpha
        {
            get
            {
                return _alpha;
            }
            set
            {
                _alpha = value;
                // Keeps the current RGB and changes only the alpha.
                _pen.Color = Color.FromArgb((int)(_alpha * 255f), _pen.Color);
                _brush.Color = Color.FromArgb((int)(_alpha * 255f), _brush.Color);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes later calls do nothing; the pen, brush and buffer are not
        /// disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && _gfx != null)
                {
                    _gfx.Dispose();
                    _gfx = null;
                }
                disposed = true;
            }
        }

        ~GDIRenderer()
        {
            Dispose();
        }

        public void DrawText(string text, float x, float y, Rendering.IFont font)
        {
            lock (_gfxlock)
            {
                _gfx.ResetTransform();

                // The font must be a GDIFont; text is placed at x, y plus Origin plus Handle.
                _gfx.DrawString(text, ((GDIFont)font).Font, _brush, new PointF(x + _origin.X + _handle.X, y + _origin.Y + _handle.Y));
            }
        }

        public Rendering.IFont LoadFont(string fontfamily, float size, FontStyle style)
        {
            return new GDIFont(fontfamily, size, style);
        }

        //extension
        public bool Reset()
        {
            return true;
        }

        /// <summary>
        /// Measured with the back buffer's Graphics, so it uses the same settings DrawText uses;
        /// the font must be a GDIFont.
        /// </summary>
        public SizeF MeasureString(string text, Rendering.IFont font)
        {
            SizeF size;
            lock (_gfxlock)
            {
                _gfx.ResetTransform();
                size = _gfx.MeasureString(text, ((GDIFont)font).Font);
            }
            return size;
        }

        /// <summary>
        /// Offset added to rectangle, line and text positions; textures use their own Handle
        /// instead.
        /// </summary>
        private PointF _handle = new PointF(0, 0);

        public PointF Handle
        {
            get { return _handle; }

            set { _handle = value; }
        }

        /// <summary>
        /// Throws NotSupportedException, as do CreateTexture3D, the DrawTexture overload with
        /// coords, Effect and LoadEffect.
        /// </summary>
        public Rendering.ITexture CreateTexture(int width, int height, Rendering.eTextureFlags flags)
        {
            throw new NotSupportedException();
        }

        public Rendering.ITexture3D CreateTexture3D(int width, int height, int depth)
        {
            throw new NotSupportedException();
        }

        public void DrawLine(PointF p1, PointF p2)
        {
            DrawLine(p1.X, p1.Y, p2.X, p2.Y);
        }

        public void DrawOval(float x, float y, float width, float height)
        {
            lock (_gfxlock)
            {
                _gfx.ResetTransform();

                // Filled with the brush, at the given coordinates cut to whole numbers, with no
                // Origin or Handle.
                _gfx.FillEllipse(_brush, new Rectangle((int)x, (int)y, (int)width, (int)height));
            }
        }

        public void DrawTexture(Rendering.ITexture tex, float x, float y, float rotation, float sx, float sy, PointF[] coords)
        {
            throw new NotSupportedException();
        }

        public Rendering.IEffect Effect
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

        public float LineWidth
        {
            get
            {
                return _pen.Width;
            }
            set
            {
                _pen.Width = value;
            }
        }

        public Rendering.IEffect LoadEffect(string filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Filled with the brush at the points as given, with no Origin or Handle.
        /// </summary>
        public void DrawPolygon(PointF[] points)
        {
            lock (_gfxlock)
            {
                _gfx.ResetTransform();
                _gfx.FillPolygon(_brush, points);
            }
        }
    }
}
