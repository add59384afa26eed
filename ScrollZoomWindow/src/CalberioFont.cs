/*
 * Adapts a BRARERIX.Graphics ImageFont to IFont: the constructor rejects null, FontFamily, Size
 * and Style read straight through to the wrapped font, and Height always reports 0.
 */
using System;
using System.Drawing;
using Rendering;
using BRARERIX.Graphics;

namespace ScrollZoomWindow
{
    class CalberioFont : IFont
    {
        public ImageFont Font { get; private set; }

        public CalberioFont(ImageFont font)
        {
            if (font == null)
            {
                throw new ArgumentNullException();
            }
            this.Font = font;
        }
#region IFont Members

        public string FontFamily
        {
            get { return Font.FontFamily; }
        }

        public int Height
        {
            get { return 0; }
        }

        public float Size
        {
            get { return Font.Size; }
        }

        public FontStyle Style
        {
            get { return Font.Style; }
        }
#endregion
    }
}
