/*
 * Static helpers that build new bitmaps from existing images: a full copy, a copy rotated with
 * optional flips, a rectangle copied row by row through raw pixel memory, and a resized copy drawn
 * with bicubic filtering. The source image is only read, and the caller owns each returned bitmap.
 * The helpers do not call each other and share no state.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace Util
{
    public static class ImageUtil
    {
        /// <summary>
        /// C runtime byte copy that CropImage uses to move one pixel row per call; count is in
        /// bytes.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern void* memcpy(void* dest, void* src, int count);

        /// <summary>
        /// Only the horizontal resolution is reported, so for an image whose x and y dpi differ
        /// this gives the x value.
        /// </summary>
        public static float GetImageDpi(Image img)
        {
            return img.HorizontalResolution;
        }

        public static Bitmap CopyBitmap(Bitmap bmp)
        {
            // A clone of the whole rectangle owns its own pixels and keeps the format and resolution,
            // also the 0 dpi of a bitmap made in memory under Mono, which SetResolution refuses.
            return bmp.Clone(new Rectangle(Point.Empty, bmp.Size), bmp.PixelFormat);
        }

        public static Bitmap TransformBitmap( Bitmap img,
                                              float rotation,
                                              bool vFlip,
                                              bool hFlip)
        {
            Bitmap r = null;
            // Any rotation other than exactly 0 or 180 swaps width and height, as a quarter turn
            // needs: a 400x300 image at 90 gives a 300x400 bitmap in the source's pixel format.
            if (rotation == 0 || rotation == 180)
                r = new Bitmap(img.Width, img.Height, img.PixelFormat);
            else
                r = new Bitmap(img.Height, img.Width, img.PixelFormat);

            using(Graphics g = Graphics.FromImage(r))
            {
                // The destination frame has the y axis flipped and the origin moved to the
                // center of the new bitmap, so the parallelogram below is placed around (0,0).
                // It is applied to the points, not as a world transform (libgdiplus draws those
                // black or shifted).
                System.Drawing.Drawing2D.Matrix mat = new System.Drawing.Drawing2D.Matrix(1,0,0,-1,0,0);
                // Integer division truncates the center for odd sizes; a width of 5 puts the
                // origin at x = 2.
                mat.Translate( r.Width / 2, r.Height / 2, MatrixOrder.Append);

                // For quarter turns the output's horizontal axis comes from the source's vertical
                // one, so vFlip sets the x scale and hFlip the y scale; the branch below restores
                // the direct pairing for 0 and 180.
                float scale_x = vFlip ? 1 : -1;
                float scale_y = hFlip ? -1 : 1;

                if( rotation == 180 || rotation == 0)
                {
                    scale_x = hFlip ? -1 : 1;
                    scale_y = vFlip ? 1 : -1;
                }

                System.Drawing.Drawing2D.Matrix mat2 = new System.Drawing.Drawing2D.Matrix();
                // Rotates by 360 - rotation degrees about the source center, then moves that
                // center to the origin so the following scale mirrors the corners about the center
                // rather than about a corner.
                mat2.RotateAt(360 - rotation, new PointF(img.Width / 2, img.Height/2), MatrixOrder.Append);
                mat2.Translate(-img.Width / 2, -img.Height / 2, MatrixOrder.Append);
                mat2.Scale(scale_x, scale_y, MatrixOrder.Append);

                System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
                // The three path points keep the order they were added in and are passed to
                // DrawImage as the destinations of the image's upper-left, upper-right and
                // lower-left corners; DrawImage infers the fourth.
                path.AddPolygon(new Point[] { new Point(0, img.Height), new Point(img.Width, img.Height), new Point(0, 0) });
                path.Transform(mat2);
                // mat2 works in source coordinates centered on the origin, and mat then moves the
                // result into the new bitmap's frame, so the two calls must stay in this order.
                path.Transform(mat);

                PointF[] pts = path.PathPoints;
                // Only the point array is needed for drawing, so the path and both matrices are
                // released first.
                path.Dispose();
                mat2.Dispose();
                mat.Dispose();

                g.DrawImage(img, pts);
            }

            return r;
        }

        /// <summary>
        /// Copies the region's bytes straight out of the source's locked memory and treats every
        /// pixel as 4 bytes; the region is used as given, so it has to lie inside the source.
        /// </summary>
        public unsafe static Bitmap CropImage(Bitmap img, Rectangle PixelRegion)
        {
            if (PixelRegion.Width <= 0 || PixelRegion.Height <= 0)
            {
                throw new Exception("ImageUtil.CropImage - The width and the height of the selected region must be greater than 0.");
            }

            // The two-argument constructor makes a 32 bpp ARGB bitmap, whose 4 bytes per pixel
            // match the X * 4 offsets and Width * 4 row lengths below.
            Bitmap croppedBitmap = new Bitmap(PixelRegion.Width, PixelRegion.Height);

            // The whole source is locked in its own format, so source rows are addressed by its
            // stride.
            BitmapData sourceImageData = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, img.PixelFormat);
            BitmapData croppedImageData = croppedBitmap.LockBits(new Rectangle(0, 0, croppedBitmap.Width, croppedBitmap.Height), ImageLockMode.WriteOnly, croppedBitmap.PixelFormat);

            byte* srcPixel, dstPixel;
            srcPixel = (byte*)(sourceImageData.Scan0.ToPointer());
            dstPixel = (byte*)(croppedImageData.Scan0.ToPointer());

            for (int y = 0; y < PixelRegion.Height; ++y)
            {
                // Rows are copied one at a time because the two strides may differ. For a region
                // with X=10, Y=5 and width 20, row 0 reads from offset 5 * source stride + 40 and
                // writes 80 bytes to the first destination row.
                memcpy(
                    dstPixel + (y * croppedImageData.Stride),
                    srcPixel + ((y + PixelRegion.Y) * sourceImageData.Stride) + (PixelRegion.X * 4),
                    PixelRegion.Width * 4);

            }

            // Unlocking commits the copied bytes to the cropped bitmap and releases the source.
            img.UnlockBits(sourceImageData);
            croppedBitmap.UnlockBits(croppedImageData);
            return croppedBitmap;
        }

        public static Bitmap ScaleImage(Image img, float sx, float sy)
        {
            // Sizes go through Math.Round, which rounds halves to even: a 101 pixel width at sx
            // 0.5 gives 50.5 and then 50. A result of 0 in either direction makes the Bitmap
            // constructor throw ArgumentException.
            Bitmap r = new Bitmap((int)Math.Round(img.Width * sx), (int)Math.Round(img.Height * sy));
            using (Graphics g = Graphics.FromImage(r))
            {
                // The whole source is stretched onto the full target rectangle, so different sx
                // and sy values change the aspect ratio.
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(img, new Rectangle(0, 0, r.Width, r.Height));
            }
            return r;
        }
    }
}
