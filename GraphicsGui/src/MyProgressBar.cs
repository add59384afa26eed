using System.Drawing;
using Rendering;

namespace GraphicsGui
{
    /// <summary>
    /// A bar filled Value percent with Color at half its alpha, its Text centred on it.
    /// </summary>
    public class MyProgressBar : MyGadget
    {
        private int _value;

        public MyProgressBar(string text)
        {
            Text = text;
        }

        /// <summary>
        /// 0 to 100; callers count up without end, so 101 wraps round to 0.
        /// </summary>
        public int Value
        {
            get { return _value; }
            set { _value = value % 101; }
        }

        internal override void Draw(IRenderer renderer)
        {
            DrawBackground(renderer);
            SetColor(renderer, Color.FromArgb(Color.A / 2, Color));
            renderer.DrawFilledRectangle(Padding.Left, Padding.Top, Size.Width * Value / 100f, Size.Height);

            IFont font = MyGui.GetFont(Font);
            SizeF textSize = renderer.MeasureString(Text, font);
            SetColor(renderer, Color);
            renderer.DrawText(Text, Padding.Left + (Size.Width - textSize.Width) / 2, Padding.Top + (Size.Height - textSize.Height) / 2, font);
        }
    }
}
