/*
 * Owns or borrows an image buffer of a given size and ImageType, and copies pixels between it,
 * other descriptors and System.Drawing images. Pixel memory sits behind an IDataHandle:
 * PinDataHandle owns a managed byte array that is pinned only while locked, and RefDataHandle
 * wraps a caller's pointer. Every read or write goes through GetImageData, which locks the handle
 * and returns an ImageData whose Dispose unlocks it. Each copy is therefore a using block around
 * ColorConversion.Transform, which is given the destination first and the source second. Create
 * and CreateCopy reuse a caller's cached instance when its size and type still fit.
 */
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BRARERIX.Image
{
    /// <summary>
    /// Describes an image
    /// ConvWrap ignore
    /// </summary>
    public class ImageDescriptor : IDisposable
    {
        /// <summary>
        /// Null after an explicit Dispose; any later lock or fill then throws a
        /// NullReferenceException.
        /// </summary>
        private IDataHandle _Data = null;
        ~ImageDescriptor()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the handle, and the finalizer path leaves it
            // alone. For PinDataHandle this just drops the byte array reference, and for
            // RefDataHandle it does nothing, so adapted memory stays the caller's.
            if (disposing && _Data != null)
            {
                _Data.Dispose();
                _Data = null;
            }
        }
        /// <summary>
        /// The width of the image in pixels
        /// </summary>
        public int Width { get; private set; }
        /// <summary>
        /// The height of the image
        /// </summary>
        public int Height { get; private set; }
        /// <summary>
        /// The dimension of the image
        /// </summary>
        public System.Drawing.Size Size { get { return new System.Drawing.Size(Width, Height); } }
        /// <summary>
        /// THe pixel type of the image
        /// </summary>
        public ImageType Type { get; private set; }

        /// <summary>
        /// ctor:  creates a new image of the given properties
        /// </summary>
        /// <param name="width">the width in pixels</param>
        /// <param name="height">the height in pixels</param>
        /// <param name="type">the image type</param>
        public ImageDescriptor(int width, int height, ImageType type)
        {
            Width = width;
            Height = height;
            Type = type;
            // The array gets 16 spare bytes so that a 16-byte-aligned start still leaves room for
            // the full image: 640 x 480 RGB32 allocates 1,228,800 + 16 bytes.
            _Data = new PinDataHandle((width * height * ColorInfo.GetBitsPerPixel(type) / 8), 16);
        }

        /// <summary>
        /// ctor:  creates a new image of the given properties
        /// </summary>
        /// <param name="dim">dimension of the image</param>
        /// <param name="type">the image type</param>
        public ImageDescriptor(System.Drawing.Size dim, ImageType type) : this(dim.Width, dim.Height, type) { }

        /// <summary>
        /// converts a system.drawing image to an image descriptor of type RGB32
        /// </summary>
        /// <param name="img">system.drawing image which should be converted</param>
        public ImageDescriptor(System.Drawing.Image img) 
            : this(img.Width, img.Height,  ImageType.RGB32) 
        {
            // The new descriptor is RGB32, which has a GDI+ format, so a non-bitmap source takes
            // the direct drawing path in _Fill and never recurses back into this constructor.
            _Fill(img);
        }

        /// <summary>
        /// creates a new image descriptor by copying the given ither
        /// </summary>
        /// <param name="img"></param>
        public ImageDescriptor(ImageDescriptor img) : this(img.Width, img.Height, img.Type) 
        {
            _Fill(img);
        }

        private ImageDescriptor(IDataHandle handle, int width, int height, ImageType type)
        {
            _Data = handle;
            Width = width;
            Height = height;
            Type = type;
        }
        /// <summary>
        /// Fills the content of this image with the contetn of src.
        /// </summary>
        /// <param name="src">The source image  from which the data is copied.</param>
        public void _Fill(ImageDescriptor src)
        {
            // The source is locked read-only and this image write-only, and the lock on this image
            // is passed first, as the destination.
            using (ImageData srcLock = src.GetImageData(ImageLockMode.ReadOnly))
            using (ImageData dstLock = this.GetImageData(ImageLockMode.WriteOnly))
            {
                ColorConversion.Transform(dstLock, srcLock);
            }
        }

        /// <summary>
        /// Copies an already locked buffer into this image; the caller keeps ownership of src_data
        /// and disposes it.
        /// </summary>
        private void _Fill(ImageData src_data, ImageType srcType)
        {
            using (ImageData dstLock = this.GetImageData(ImageLockMode.WriteOnly))
            {
                ColorConversion.Transform(dstLock, src_data);
            }
        }

        /// <summary>
        /// Fills the content of this image from a system.drawing image
        /// </summary>
        /// <param name="systemDrawingImage"></param>
        public void _Fill(System.Drawing.Image systemDrawingImage)
        {
            // Bitmaps are locked as 32-bit RGB, which GDI+ converts from their own format, and are
            // read through FromBitmap's flipped view, whose row 0 is the bitmap's bottom row.
            Bitmap bmp = systemDrawingImage as Bitmap;
            if (bmp != null)
            {
                    using (BRARERIX.Image.ImageData img = BRARERIX.Image.ImageData.FromBitmap(bmp, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
                    {
                        this._Fill(img,  BRARERIX.Image.ImageType.RGB32);
                    }
            }
            else
            {
                // Other images, such as a Metafile, are rendered straight into this buffer when
                // its type has a GDI+ format. A Bitmap is built over the locked memory with the
                // packed stride, so drawing writes directly into the pinned array. Unlike the
                // bitmap branch, no rows are flipped here.
                var fmt = ColorInfo.ConvertToPixelFormat(Type);
                if (fmt != PixelFormat.Undefined)
                {
                    using (BRARERIX.Image.ImageData img = this.GetImageData(ImageLockMode.WriteOnly))
                    using (Bitmap target = new Bitmap(Width, Height, img.Stride, fmt, img.Scan0))
                    using (Graphics g = Graphics.FromImage(target))
                    {
                        g.DrawImageUnscaled(systemDrawingImage, 0, 0);
                    }
                }
                else
                {
                    // For types without a GDI+ format, the image is first drawn into a temporary
                    // RGB32 descriptor, which is then converted into this one and disposed.
                    using (var temp32Img = new ImageDescriptor(systemDrawingImage)) this._Fill(temp32Img);
                }
            }

        }
        /// <summary>
		/// Creates a RGB-32 windows bitmap, and converts the ImageDescriptor content into it.
        /// </summary>
        /// <param name="curBitmap">reference to maybe existing windows bitmap</param>
        /// <param name="disposeOnRecreate">when curBitmap is not null and becomes recreated, when true, calls dispose() on the old instance of curBitmap</param>
        /// <returns>the stored bitmap</returns>
        public Bitmap CreateRGB32Bitmap(ref Bitmap curBitmap, bool disposeOnRecreate = true)
        {
            // The existing bitmap is reused only when its size matches; its pixel format is not
            // checked, and the lock requests 32-bit RGB either way.
            var bmp = curBitmap;
            if (bmp == null || bmp.Size != this.Size)
            {
                bmp = new Bitmap(Width, Height, PixelFormat.Format32bppRgb);
            }

            using (ImageData destImg = BRARERIX.Image.ImageData.FromBitmap(bmp, ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            using (BRARERIX.Image.ImageData srcImg = this.GetImageData(ImageLockMode.ReadOnly, true))
            {
                ColorConversion.Transform(destImg, srcImg);
            }
            // The old bitmap is disposed only when it was replaced and disposeOnRecreate is true;
            // the ref parameter always ends up pointing at the returned bitmap.
            if (bmp != curBitmap && curBitmap != null)
            {
                if (disposeOnRecreate)
                {
                    curBitmap.Dispose();
                }
            }
            return curBitmap = bmp;
        }

        /// <summary>
        /// Creates a new windows windows bitmap of type RBG-32, and converts the content of this ImageDescriptor to it. 
        /// </summary>
        /// <returns></returns>
        public Bitmap CreateRGB32Bitmap()
        {
            // Always allocates a fresh bitmap, which the caller owns and must dispose.
            var bmp = new Bitmap(Width, Height, PixelFormat.Format32bppRgb);
            using (ImageData destImg = BRARERIX.Image.ImageData.FromBitmap(bmp, ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            using (BRARERIX.Image.ImageData srcImg = this.GetImageData(ImageLockMode.ReadOnly))
            {
                ColorConversion.Transform(destImg, srcImg);
            }
            return bmp;
        }


        public static ImageDescriptor CreateCopy(System.Drawing.Image img, ref ImageDescriptor cachedInstance, bool disposeOnRecreate = true)
        {
            // Only the size is compared, so a same-size cached instance of another type is kept
            // and refilled, with _Fill converting into its type; a newly created instance is
            // always RGB32.
            if (cachedInstance == null || cachedInstance.Width != img.Width || cachedInstance.Height != img.Height)
            {
                if (cachedInstance != null)
                {
                    if (disposeOnRecreate)
                        cachedInstance.Dispose();
                }
                return cachedInstance = new ImageDescriptor(img);
            }
            else
            {
                cachedInstance._Fill(img);
                return cachedInstance;
            }
        }

        /// <summary>
        /// tries to reuse a given image of type copyTargetInst, when the dimensions are equal and reuse is set to true. Otherwise creates a new image of that type, and copies the srcImg content inside it. 
        /// </summary>
        /// <param name="copyTargetType">target image type</param>
        /// <param name="srcImg">source image</param>
        /// <param name="cachedInstance">reference to a maybe already exisiting target image of the given type</param>
        /// <param name="disposeOnRecreate">when the target image has the wrong size or type, flag, when the source instance should be disposed on recreation</param>
        /// <returns></returns>
        public static ImageDescriptor CreateCopy(ImageType copyTargetType, ImageDescriptor srcImg, ref ImageDescriptor cachedInstance, bool disposeOnRecreate = true)
        {
            // Unlike the Image overload, a type mismatch also forces a new instance, and the fill
            // runs in both cases, so the cached object's old pixels are always overwritten.
            if (cachedInstance == null || cachedInstance.Size != srcImg.Size || cachedInstance.Type != copyTargetType)
            {
                if (disposeOnRecreate)
                {
                    if (cachedInstance != null)
                        cachedInstance.Dispose();
                }
                cachedInstance = new ImageDescriptor(srcImg.Size, copyTargetType);
            }
            cachedInstance._Fill(srcImg);
            return cachedInstance;
        }

        /// <summary>
        /// creates a new target image of the given type, and fills it from the srcImg
        /// </summary>
        /// <param name="copyTargetType"></param>
        /// <param name="srcImg"></param>
        /// <returns></returns>
        public static ImageDescriptor CreateCopy(ImageType copyTargetType, ImageDescriptor srcImg)
        {
            var result = new ImageDescriptor(srcImg.Size, copyTargetType);
            result._Fill(srcImg);
            return result;
        }

        /// <summary>
        /// attaches a pointer to an image descriptor.
        /// </summary>
        /// <param name="ptr">Pointer to the image.</param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ImageDescriptor Adapt(IntPtr ptr, int width, int height, ImageType type)
        {
            // RefDataHandle never frees or pins anything, so the memory must outlive this
            // descriptor and every ImageData taken from it; the stride is assumed packed.
            return new ImageDescriptor(new RefDataHandle(ptr), width, height, type);
        }

        /// <summary>
        /// attaches a pointer to an image descriptor.
        /// </summary>
        /// <param name="ptr">The pointer to the image</param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="fourCC"></param>
        /// <returns></returns>
        public static ImageDescriptor Adapt(IntPtr ptr, int width, int height, string fourCC)
        {
            ImageType type = ImageType.RGB32;
            // The code is compared exactly, including case and the trailing space in the Y16 code;
            // any unrecognized string, and null, falls back to RGB32.
            if (fourCC == "Y16 ")
                type = ImageType.Y16;
            else if (fourCC == "Y800")
                type = ImageType.Y800;
            else if (fourCC == "RGB6")
                type = ImageType.RGB64;

            return new ImageDescriptor(new RefDataHandle(ptr), width, height, type);
        }

        /// <summary>
        /// creates a new image of the given properties
        /// </summary>
        /// <param name="width">width of the image in pixels</param>
        /// <param name="height">height of the image in pixels</param>
        /// <param name="type">type of the image</param>
        /// <returns></returns>
        public static ImageDescriptor Create(System.Drawing.Size dim, ImageType type)
        {
            return new ImageDescriptor(dim, type);
        }
        /// <summary>
        /// creates a new image of the given properties
        /// </summary>
        /// <param name="width">width of the image width</param>
        /// <param name="height">height of the image in pixels</param>
        /// <param name="type">type of the image</param>
        /// <returns></returns>
        public static ImageDescriptor Create(int width, int height, ImageType type)
        {
            return new ImageDescriptor(width, height, type);
        }
        /// <summary>
        /// Creates a new instance of an image. If cachedInstance does not match the given properties, new instance of ImageDescriptor will be created.
        /// </summary>
        /// <param name="width">the width in pixels</param>
        /// <param name="height">height in pixels</param>
        /// <param name="type">the image type</param>
        /// <param name="cachedInstance">the cached instance: reference to a existing image</param>
        /// <param name="disposeDestOnRecreate">when the cachedInstance is disposed when creating a new instace of the image.</param>
        /// <returns></returns>
        public static ImageDescriptor Create(int width, int height, ImageType type, ref ImageDescriptor cachedInstance, bool disposeDestOnRecreate = true)
        {
            // A matching cached instance is returned as is and keeps its old pixel content; only a
            // new instance starts with a zeroed buffer.
            if (cachedInstance == null || cachedInstance.Width != width || cachedInstance.Height != height || cachedInstance.Type != type)
            {
                if (disposeDestOnRecreate)
                {
                    if (cachedInstance != null)
                    {
                        cachedInstance.Dispose();
                    }
                }
                return cachedInstance = new ImageDescriptor(width, height, type);
            }
            else
            {
                return cachedInstance;
            }
        }
        /// <summary>
        /// Creates a new instance of an image. If cachedInstance does not match the given properties, new instance of ImageDescriptor will be created.
        /// </summary>
        /// <param name="dim">the dimension</param>
        /// <param name="type">the image type</param>
        /// <param name="cachedInstance">the cached image</param>
        /// <param name="disposeOnRecreate">dispose when recreation takes place</param>
        /// <returns></returns>
        public static ImageDescriptor Create(System.Drawing.Size dim, ImageType type, ref ImageDescriptor cachedInstance, bool disposeOnRecreate = true) { return Create(dim.Width, dim.Height, type, ref cachedInstance, disposeOnRecreate); }

        public ImageData GetImageData(ImageLockMode lockMode, bool flipVertical = false)
        {
            // Each call adds one lock to the handle, and the returned ImageData's release action
            // removes it. Every call must therefore be paired with Dispose, or the array stays
            // pinned until the finalizer runs.
            return ImageData.FromPtr(_Data.Lock(), this.Width, this.Height, this.Type, s => _Data.Unlock((IntPtr)s));
        }

        public ImageData GetImageData(ImageLockMode lockMode, ImageType type)
        {
            // No conversion is done here: the requested type must equal this image's type, or a
            // plain Exception is thrown.
            if (type != this.Type)
            {
                throw new Exception("incompatible types");
            }
            return GetImageData(lockMode, false);
        }


        /// <summary>
        /// Lock returns the start of pixel memory and Unlock ends that access; GetImageData pairs
        /// the two around every ImageData it hands out.
        /// </summary>
        private interface IDataHandle : IDisposable
        {
            IntPtr Lock();
            void Unlock(IntPtr ptr);

        }

        private class RefDataHandle : IDataHandle
        {
            IntPtr _DataRef;
            internal RefDataHandle(IntPtr ptr)
            {
                this._DataRef = ptr;
            }
            public IntPtr Lock()
            {
                return _DataRef;
            }

            public void Unlock(IntPtr ptr)
            {
                
            }

            public void Dispose()
            {
            }
        }

        private class PinDataHandle : IDataHandle
        {
            /// <summary>
            /// Counts outstanding locks: the first Lock pins the array and the last Unlock frees
            /// the pin, so nested GetImageData calls share one pin.
            /// </summary>
            volatile int _LockCount;
            Object _Object;
            GCHandle _Handle;
            int _align;
            int _offset;
            internal PinDataHandle(int size, int align)
            {
                this._align = align;
                // The extra align bytes let MakeAligned move the start forward by up to align - 1
                // bytes without running past size.
                _Object = new byte[size + align];
            }

            public void Dispose()
            {
                _Object = null;
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Rounds the address up to the next multiple of align: address 1000 with align 16
            /// gives r = 8 and offset 8, so 1008, while an already aligned address gets offset (16
            /// - 0) % 16 = 0.
            /// </summary>
            static IntPtr MakeAligned(IntPtr ptr, int align)
            {
                Int64 intPtr = ptr.ToInt64();
                int r = (int)(intPtr % align);
                int offset = (align - r) % align;
                return IntPtr.Add(ptr, offset);
            }

            public IntPtr Lock()
            {
                if (++_LockCount == 1)
                {
                    _Handle = GCHandle.Alloc(_Object, GCHandleType.Pinned);
                    // Between an Unlock and the next Lock the collector may move the array, so the
                    // returned address can differ between locks and must not be kept past Unlock.
                    // The aligned start within the array can change too: the data moves with it.
                    IntPtr start = _Handle.AddrOfPinnedObject();
                    int offset = (int)(MakeAligned(start, _align).ToInt64() - start.ToInt64());
                    if (offset != _offset)
                    {
                        byte[] data = (byte[])_Object;
                        Buffer.BlockCopy(data, _offset, data, offset, data.Length - _align);
                        _offset = offset;
                    }
                }
                return IntPtr.Add(_Handle.AddrOfPinnedObject(), _offset);
            }

            public void Unlock(IntPtr ptr)
            {
                // The ptr argument is not used; only the count decides when the pin is freed.
                if (--_LockCount == 0)
                    _Handle.Free();
            }
        }
    }
}
