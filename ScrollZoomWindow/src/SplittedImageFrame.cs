using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Rendering;

namespace ScrollZoomWindow
{
    /// <summary>
    /// A frame held in tiles no larger than MaxTextureSize. Each tile's handle is the image centre
    /// seen from the tile, so drawing every tile at one point with one angle and scale turns and
    /// scales the whole image about its centre, which lands on that point.
    /// </summary>
    public class SplittedImageFrame : ImageFrame
    {
        public const int MaxTextureSize = 2048;

        private readonly List<ITexture> _tiles = new List<ITexture>();
        private readonly List<Rectangle> _rects = new List<Rectangle>();
        private readonly Size _size;

        public SplittedImageFrame(IRenderer renderer, int width, int height)
        {
            _size = new Size(width, height);
            try
            {
                for (int y = 0; y < height; y += MaxTextureSize)
                {
                    for (int x = 0; x < width; x += MaxTextureSize)
                    {
                        Rectangle rect = new Rectangle(x, y, Math.Min(MaxTextureSize, width - x), Math.Min(MaxTextureSize, height - y));
                        ITexture tile = renderer.CreateTexture(rect.Width, rect.Height, false);
                        tile.Handle = new PointF(width / 2f - x, height / 2f - y);
                        _tiles.Add(tile);
                        _rects.Add(rect);
                    }
                }
            }
            catch (Exception ex)
            {
                Dispose();
                throw new MaxTextureSizeException(ex);
            }
        }

        public Size Size
        {
            get { return _size; }
        }

        /// <summary>
        /// Any pixel format is read as 32 bits a pixel (LockBits converts), as the textures take it.
        /// </summary>
        public void UpdateContent(Bitmap bmp)
        {
            PixelFormat format = bmp.PixelFormat == PixelFormat.Format32bppRgb ? bmp.PixelFormat : PixelFormat.Format32bppArgb;
            for (int i = 0; i < _tiles.Count; i++)
            {
                BitmapData data = bmp.LockBits(_rects[i], ImageLockMode.ReadOnly, format);
                try
                {
                    _tiles[i].UpdateContent(data.Scan0, _rects[i].Size, data.Stride);
                }
                finally
                {
                    bmp.UnlockBits(data);
                }
            }
        }

        public void Render(IRenderer renderer, IEffect effect, float x, float y, float angle, float sx, float sy)
        {
            renderer.Effect = effect;
            Render(renderer, x, y, angle, sx, sy);
        }

        public void Render(IRenderer renderer, float x, float y, float angle, float sx, float sy)
        {
            foreach (ITexture tile in _tiles)
            {
                renderer.DrawTexture(tile, x, y, angle, sx, sy);
            }
        }

        public void Dispose()
        {
            foreach (ITexture tile in _tiles)
            {
                tile.Free();
            }
            _tiles.Clear();
            _rects.Clear();
        }
    }
}
