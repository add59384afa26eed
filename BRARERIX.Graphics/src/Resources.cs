/*
 * ImageFont and Shader wrap native resources made by Module1 for a given Renderer: each
 * constructor hands the new native object to the base class, then reads it back through
 * getResource and keeps it as its own native type. Renderer's methods forward to Module1 with its
 * internal native renderer.
 */
namespace BRARERIX.Graphics
{
    using System.Drawing;

    public partial class ImageFont
    {
        internal unsafe ImageFont(Renderer renderer, string fontfamily, uint size, FontStyle style) : base(renderer, (calberio.GraphicsResource*) Module1.CreateImageFont(renderer.getInternal(), fontfamily, size, style))
        {
            // The base constructor has already received the native resource by this point, so its
            // pointer can be cast back here.
            this._font = (calberio.ImageFont*) base.getResource();
            this._fontfamily = fontfamily;
            this._size = size;
            this._style = style;
            // The height is read from the native font only once and then cached.
            this._height = Module1.getHeight(this._font);
        }
    }

    public partial class Shader
    {
        internal unsafe Shader(Renderer renderer, string filename) : base(renderer, (calberio.GraphicsResource*) Module1.CreateShader(renderer.getInternal(), filename))
        {
            this._shader = (calberio.Shader*) base.getResource();
        }
    }

    public partial class Renderer
    {
        public ImageFont CreateImageFont(string fontfamily, uint size, FontStyle style)
        {
            // The font is tied to this renderer, which is passed on to the native creation call.
            return new ImageFont(this, fontfamily, size, style);
        }

        /// <summary>
        /// Draws with the font last given to SetFont.
        /// </summary>
        public unsafe void DrawString(string text, float x, float y)
        {
            Module1.DrawString(this._renderer, text, x, y);
        }

        public unsafe SizeF MeasureString(string text)
        {
            return Module1.MeasureString(this._renderer, text);
        }

        public unsafe string GetDriverName()
        {
            return Module1.GetDriverName(this._renderer);
        }
    }
}
