/*
 * Wraps a raw pixel buffer, either a locked GDI+ bitmap or a caller's pointer, together with its
 * width, height, signed stride and type. The factory methods compute the start pointer and stride.
 * The private constructor builds an img_descriptor from those values. An optional release action
 * given at construction is called once with the stored data object, by Dispose or else by the
 * finalizer.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;

namespace BRARERIX.Image
{
    public class ImageData : IDisposable
    {
        private object _Data = null;
        private Action<object> _ReleaseFunc = null;
        private img_descriptor _ImageDesc;
        private bool _disposed = false;

        private ImageData(object data, IntPtr ptr, int width, int height, int stride, ImageType type, Action<object> releaseFunc = null)
        {
            this._Data = data;
            this.Scan0 = ptr;
            this.Width = width;
            this.Height = height;
            this.Stride = stride;
            this.Type = type;
            // The byte length ignores row padding: 640 x 480 RGB24 gives 24 * 640 * 480 / 8 =
            // 921,600 even when the stride is larger than 1920.
            int len = (ColorInfo.GetBitsPerPixel(type) * width * height) / 8;
            this._ImageDesc = new img_descriptor()
            {
                pData = this.Scan0,
                dim_x = (uint)this.Width,
                dim_y = (uint)this.Height,
                length = (uint)len,
                type = ColorInfo.ConvertToFourCC(Type),
                pitch = (uint)this.Stride
            };
            // kept only once the descriptor is built: a half-built object's finalizer releases nothing
            this._ReleaseFunc = releaseFunc;

        }

        public img_descriptor GetImgDescriptor()
        {
            return this._ImageDesc;
        }

        public static ImageData FromBitmap(Bitmap bmp, System.Drawing.Rectangle region, ImageLockMode lockMode, PixelFormat fmt, bool interpretAsTopDownImage = true)
        {
            BitmapData data = bmp.LockBits(region, lockMode, fmt);
            Action<object> releaseFunc = s => bmp.UnlockBits((BitmapData)s);

            var ptr = data.Scan0;
            int stride = data.Stride;
            ImageType type = ColorInfo.ConvertToImageType(data.PixelFormat);
            // The pointer moves to the last locked row and the stride is negated, so row 0 of this
            // view is the bitmap's bottom row: with height 480 and stride 2560 the offset is 479 *
            // 2560 = 1,226,240 bytes and the stride becomes -2560.
            if (interpretAsTopDownImage)
            {
                int offset = (data.Height - 1) * data.Stride;
                unsafe
                {
                    byte* lptr = (byte*)ptr.ToPointer();
                    lptr += offset;
                    ptr = new IntPtr(lptr);
                }
                stride = -stride;
            }
            try
            {
                return new ImageData(data, ptr, data.Width, data.Height, stride, type, releaseFunc);
            }
            catch
            {
                // no ImageData owns the lock (e.g. a format without an ImageType)
                bmp.UnlockBits(data);
                throw;
            }
        }
        public static ImageData FromBitmap(Bitmap bmp, ImageLockMode lockMode, PixelFormat fmt)
        {
            return FromBitmap(bmp, new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height), lockMode, fmt, true);
        }

        public static ImageData FromPtr(IntPtr ptr, int width, int height, ImageType type, Action<object> releaseFunc = null)
        {
            // Rows are assumed packed, so a 640-pixel RGB24 row is 640 * 24 / 8 = 1920 bytes; the
            // planar YUV types use one or two bytes per pixel for the row instead, so 640-pixel
            // YUV8planar gets 640, not 1280.
            int stride = (width * ColorInfo.GetBitsPerPixel(type)) / 8;
            if (type == ImageType.YUV8planar)
            {
                stride = width;
            }
            else if (type == ImageType.YUV16planar)
            {
                stride = width * 2;
            }
            return FromPtr(ptr, width, height, stride, type, releaseFunc);
        }

        public static ImageData FromPtr(IntPtr ptr, int width, int height, int stride, ImageType type, Action<object> releaseFunc = null)
        {
            // The pointer doubles as the data object, so a release action receives it boxed as an
            // IntPtr.
            return new ImageData(ptr, ptr, width, height, stride, type, releaseFunc);
        }

        public IntPtr Scan0 { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }
        public ImageType Type { get; private set; }


        public unsafe void* Ptr { get { return Scan0.ToPointer(); } }
        public unsafe byte* BytePtr { get { return (byte*)Scan0.ToPointer(); } }

        ~ImageData()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed makes the release run at most once, and this also runs from the finalizer with
        /// disposing false; with a null release action nothing is freed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed && this._ReleaseFunc != null)
            {
                this._ReleaseFunc(_Data);
                this._ReleaseFunc = null;
                this._Data = null;
            }
            _disposed = true;
        }
    }
}
