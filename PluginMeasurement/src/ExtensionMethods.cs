/*
 * Geometry helpers for hit-testing: rounding a PointF to a Point and testing whether a point lies
 * inside a rectangle, counting all four edges as inside.
 */
using System;
using System.Drawing;

namespace PluginMeasurement
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Math.Round rounds halves to even, so (2.5, 3.5) becomes (2, 4).
        /// </summary>
        public static Point Round(this PointF pt)
        {
            return new Point((int)Math.Round(pt.X), (int)Math.Round(pt.Y));
        }

        /// <summary>
        /// Edges are inclusive: for a 10x10 rectangle at (0,0) the point (10,10) counts as inside,
        /// unlike Rectangle.Contains.
        /// </summary>
        public static bool IntersectsWith(this Rectangle rect, Point point)
        {
            return rect.Left <= point.X && point.X <= rect.Right &&
                rect.Bottom >= point.Y && !(point.Y < rect.Top);
        }

        /// <summary>
        /// Returns true if the point lies inside the Rectangle or on its edges.
        /// </summary>
        public static bool IntersectsWith(this Rectangle rect, PointF point)
        {
            return rect.Left <= point.X && point.X <= rect.Right &&
                rect.Bottom >= point.Y && point.Y >= rect.Top;
        }
    }
}
