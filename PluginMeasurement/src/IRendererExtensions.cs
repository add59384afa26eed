/*
 * Adds outline drawing to any IRenderer using only its DrawLine(PointF, PointF): an open polyline
 * and a circle made of straight segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Rendering;


namespace PluginMeasurement
{
    public static class IRendererExtensions
    {
        /// <summary>
        /// Joins each point to the next; the last is not joined back to the first, and fewer than
        /// two points draw nothing.
        /// </summary>
        public static void DrawPolygon(this IRenderer renderer, List<PointF> points)
        {
            for (int i =0; i < points.Count - 1; i++)
                renderer.DrawLine(points[i], points[i + 1]);
        }

        /// <summary>
        /// Draws a circle whose diameter is the segment from Left to Right, centred on its
        /// midpoint.
        /// </summary>
        public static void DrawCircle(this IRenderer renderer, PointF Left, PointF Right)
        {
            var width = Right.X - Left.X;
            var height = Right.Y - Left.Y;
            var d = Left.Distance(Right);
            var centroid = new PointF(Left.X + (width / 2f), Left.Y + (height / 2f));
            var x = centroid.X - d/2;
            var y = centroid.Y - d / 2;
            var x1 = centroid.X + d / 2;
            var y1 = centroid.Y + d / 2;


            // w and h both equal the radius, d / 2.
            float w = (x1 - x)* 0.5f;
            float h = (y1 - y) * 0.5f;

            // Segment count is about the diameter: w + h = d, e.g. d = 50 gives 50.
            var num_segments = (int)(Math.Abs(w) + Math.Abs(h));

            // At least 12, then rounded down to a multiple of 4: 50 becomes 48, and d = 5 gives
            // 12.
            num_segments = Math.Max(num_segments , 12) & ~3;

            // x, y now hold the centre.
            x += w;
            y += h;
            for (var i = 0; i < num_segments; i++)
            {
                // Angles step evenly round 360 degrees; 0.017453292 turns degrees into radians for
                // Math.Cos and Math.Sin.
                float a = -i * 360f / num_segments*0.017453292F;
                float b = -(i + 1) * 360f / num_segments * 0.017453292F; ;

                var o1 = new PointF(x + (float)Math.Cos(a) * w, y - (float)Math.Sin(a) * h);
                var o2 = new PointF(x + (float)Math.Cos(b) * w, y - (float)Math.Sin(b) * h);
                renderer.DrawLine(o1, o2);
            }
        }
    }

}
