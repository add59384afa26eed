using System;
using System.Drawing;

namespace ScrollZoomWindow
{
    /// <summary>
    /// Point conversions used by the window when it maps the pointer.
    /// </summary>
    public static class ExtensionMethods
    {
        public static Point Round(this PointF pt)
        {
            return new Point((int)Math.Round(pt.X), (int)Math.Round(pt.Y));
        }

        public static PointF ToPointF(this Point pt)
        {
            return new PointF(pt.X, pt.Y);
        }

        public static Size ToSize(this Point pt)
        {
            return new Size(pt.X, pt.Y);
        }
    }
}
