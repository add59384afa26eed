using System.Drawing;
using System.Linq;
using Rendering;

namespace GraphicsGui
{
    /// <summary>
    /// Text of one or more lines ('\n'), placed by TextAlign inside Size, which starts Padding
    /// from the gadget's top-left. LineSpacing scales the step from one line to the next.
    /// </summary>
    public class MyLabel : MyGadget
    {
        public MyLabel(string text)
        {
            Text = text;
        }

        /// <summary>
        /// When set, each draw makes Size the text size plus 10 by 5 pixels.
        /// </summary>
        public bool AutoSize { get; set; }
        public ContentAlignment TextAlign { get; set; } = ContentAlignment.TopLeft;
        /// <summary>
        /// When set, each draw shows its ToString().
        /// </summary>
        public object DataSource { get; set; }
        public float LineSpacing { get; set; } = 1f;
        /// <summary>
        /// Measured when the label is drawn, so it can be read off the render thread; empty
        /// before the first draw.
        /// </summary>
        public SizeF TextSize { get; private set; }

        internal override void Draw(IRenderer renderer)
        {
            if (DataSource != null)
            {
                Text = DataSource.ToString();
            }

            IFont font = MyGui.GetFont(Font);
            string[] lines = Text.Split('\n');
            SizeF[] sizes = lines.Select(line => renderer.MeasureString(line, font)).ToArray();
            TextSize = new SizeF(sizes.Max(s => s.Width), sizes.Sum(s => s.Height) * (lines.Length > 1 ? LineSpacing : 1f));
            if (AutoSize)
            {
                Size = new Size((int)TextSize.Width + 10, (int)TextSize.Height + 5);
            }

            DrawBackground(renderer);
            SetColor(renderer, Color);

            // ContentAlignment is one bit per cell: 0x111 the left column, 0x222 the centre, 0x444
            // the right; below 0x10 the top row, below 0x100 the middle.
            int align = (int)TextAlign;
            float fx = (align & 0x222) != 0 ? 0.5f : (align & 0x444) != 0 ? 1f : 0f;
            float fy = align >= 0x100 ? 1f : align >= 0x10 ? 0.5f : 0f;
            float y = Padding.Top + (Size.Height - TextSize.Height) * fy;
            for (int i = 0; i < lines.Length; i++)
            {
                renderer.DrawText(lines[i], Padding.Left + (Size.Width - sizes[i].Width) * fx, y, font);
                y += sizes[i].Height * LineSpacing;
            }
        }
    }

    /// <summary>
    /// A label the user edits: the editing itself is done by whoever handles its events.
    /// </summary>
    public class MyTextBox : MyLabel
    {
        public MyTextBox(string text) : base(text)
        {
        }
    }
}
