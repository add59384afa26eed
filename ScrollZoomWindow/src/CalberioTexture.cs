/*
 * Lets textures made by the renderer travel through ITexture, while the renderer reaches the
 * wrapped texture again through Internal for its draw calls. Handle and Size read and write
 * straight through to the wrapped texture. UpdateContent forwards pixel uploads from either a
 * bitmap or a raw pointer with a stride.
 */
using System;
using System.Drawing;
using Rendering;
using BRARERIX.Graphics;

namespace ScrollZoomWindow
{
    /// <summary>
    /// Wraps a BRARERIX.Graphics texture so it can be used through ITexture. The wrapped texture is
    /// non-null until Free is called, and after that every member except Free fails.
    /// </summary>
    internal class CalberioTexture : ITexture
    {
        BRARERIX.Graphics.Texture2D _texture;
        public CalberioTexture(BRARERIX.Graphics.Texture2D texture)
        {
            if (texture == null)
            {
                throw new ArgumentNullException();
            }
            this._texture = texture;
        }
#region ITexture CONFORMATION
        public bool AutoMidHandle
        {
            set
            {
                if(value)
                {
                    // The size is halved with integer division, so a 65×33 texture gets a handle
                    // of (32, 16).
                    _texture.Handle = new PointF(Size.Width/2, Size.Height/2);
                }
                else
                {
                    _texture.Handle = new PointF(0f, 0f);
                }
            }
        }

        public void Free()
        {
            if (_texture != null)
            {
                _texture.Dispose();
                // Set to null so that a second Free does nothing.
                _texture = null;
            }
        }

        public PointF Handle
        {
            get { return _texture.Handle; }
            set { _texture.Handle = value; }
        }

        public Size Size
        {
            get { return _texture.Size; }
        }

        public void UpdateContent(Bitmap image)
        {
            _texture.UpdateContent(image);
        }

        public void UpdateContent(IntPtr ptr, Size size, int stride)
        {
            _texture.UpdateContent(ptr, size.Width, size.Height, stride);
        }
#endregion
        public BRARERIX.Graphics.Texture2D Internal
        {
            get { return _texture; }
        }
    }
}
