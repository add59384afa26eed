/*
 * An image that can be refreshed from a bitmap and drawn through an IRenderer at a position, angle
 * and scale, with or without an effect.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using Rendering;

namespace ScrollZoomWindow
{
    public interface ImageFrame : IDisposable
    {
        /// <summary>
        /// Updates the image data with the provided bitmap.
        /// </summary>
        void UpdateContent(Bitmap bmp);
        Size Size { get; }
        void Render(IRenderer renderer, IEffect effect, float x, float y, float angle, float sx, float sy);
        void Render(IRenderer renderer, float x, float y, float angle, float sx, float sy);
    }
}
