/*
 * Wraps a System.Drawing Font so the renderer can use it as an IFont. GDIRenderer casts an IFont
 * back to GDIFont to reach the wrapped Font when it measures or draws text.
 */
using Rendering;


namespace PluginInterface
{
    using System.Drawing;
    using System.Windows.Forms;

    public class GDIFont : IFont
    {
        /// <summary>
        /// The GDI+ font that GDIRenderer.DrawText and MeasureString pass to Graphics.
        /// </summary>
        public Font Font { get; private set; }

        /// <summary>
        /// Wraps the given Font as it is, with no new Font made; Size is copied from f.Size, so it
        /// is in whatever unit f was created with.
        /// </summary>
        public GDIFont(Font f)
        {
            Size = f.Size;
            Height = 0;
            FontFamily = f.FontFamily.Name;
            Font = f;
        }

        /// <summary>
        /// Builds a new Font whose size is taken in points, so here Size is a point size.
        /// </summary>
        public GDIFont(string fontfamily, float size, FontStyle style)
        {
            Size = size;
            Height = 0;
            FontFamily = fontfamily;
            Font = new Font(fontfamily, size, style, GraphicsUnit.Point);
        }

        public FontStyle Style { get; private set; }

        public float Size { get; private set; }

        /// <summary>
        /// Both constructors set this to 0.
        /// </summary>
        public int Height { get; private set; }

        public string FontFamily { get; private set; }
    }
}
