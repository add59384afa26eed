/*
 * Holds a System.Drawing Bitmap as a renderer texture, with its size and a handle point that
 * GDIRenderer rotates around and places at the draw position. The bitmap can be swapped through
 * UpdateContent, which disposes the old one first. AutoMidHandle puts the handle at the bitmap's
 * centre and keeps it there when new content is set.
 */
namespace PluginInterface
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;

    public class GDITexture : Rendering.ITexture
    {
        private Bitmap _data;
        /// <summary>
        /// Size is stored each time _data is assigned rather than read from the bitmap on demand.
        /// </summary>
        private Size _size;

        [DllImport("msvcr100.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern void* memcpy(void* dest, void* src, int count);

        /// <summary>
        /// Keeps the caller's bitmap itself; disposing this texture disposes it.
        /// </summary>
        public GDITexture(Bitmap bmp)
        {
            _data = bmp;
            _size = _data.Size;
        }

        public GDITexture(int width, int height)
        {
            _data = new Bitmap(width, height);
            _size = _data.Size;
        }

        public GDITexture(string filename)
        {
            _data = new Bitmap(filename);
            _size = _data.Size;
        }

        /// <summary>
        /// Disposes the bitmap; Data still returns the disposed object afterwards.
        /// </summary>
        public void Free()
        {
            _data.Dispose();
        }

        public void UpdateContent(Bitmap image)
        {
            // Same object: returning here keeps ReleaseBitmap from disposing the bitmap that is
            // about to be kept.
            if (_data == image)
            {
                return;
            }

            ReleaseBitmap();
            _data = image;
            _size = _data.Size;
            if (_automidhandle && _data != null)
                _handle = new PointF(Size.Width / 2.0f, Size.Height / 2.0f);
        }

        /// <summary>
        /// The new Bitmap uses the memory at ptr directly, so that memory must stay valid while
        /// this texture is used; stride is the byte length of one row.
        /// </summary>
        public void UpdateContent(IntPtr ptr, Size size, int stride)
        {
            ReleaseBitmap();
            _data = new Bitmap(size.Width, size.Height, stride, PixelFormat.Format32bppRgb, ptr);
            _size = _data.Size;
            if (_automidhandle && _data != null)
                _handle = new PointF(Size.Width / 2.0f, Size.Height / 2.0f);
        }

        /// <summary>
        /// Disposes the current bitmap; _data keeps the reference until it is replaced.
        /// </summary>
        public void ReleaseBitmap()
        {
            var tmp = _data;
            if (tmp != null)
                tmp.Dispose();
        }

        public Size Size
        {
            get { return _size; }
        }

        public Bitmap Data { get { return _data; } }

        private PointF _handle = new PointF(0, 0);

        public PointF Handle
        {
            get { return _handle; }

            set { _handle = value; }
        }

        private bool _automidhandle;

        /// <summary>
        /// Set-only; when true the handle is the centre, e.g. a 64x48 bitmap gives (32, 24), and
        /// UpdateContent recomputes it for new content.
        /// </summary>
        public bool AutoMidHandle
        {
            set
            {
                _automidhandle = value;
                if (_automidhandle && _data != null)
                    _handle = new PointF(Size.Width / 2.0f, Size.Height / 2.0f);
            }
        }
    }
}
