/*
 * Runs a native line detector over an image and returns the found lines as managed Line values.
 * Line also gives the closest point on a segment to a given point and the distance to it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using BRARERIX.Image;

namespace PluginMeasurement
{
    /// <summary>
    /// Four floats in the same order as each line in the buffer DetectLines reads, so a pointer to
    /// those floats is read as a Line.
    /// </summary>
    public struct Line
    {
        public float x1;
        public float y1;
        public float x2;
        public float y2;
        /// <summary>
        /// Projects (x, y) onto the segment as t = dot / lenSq and clamps it to the ends. E.g.
        /// segment (0,0)-(10,0), point (4,3): dot 40, lenSq 100, t 0.4, result (4,0).
        /// </summary>
        public PointF linePointIntersection(float x, float y)
        {

            var A = x - x1;
            var B = y - y1;
            var C = x2 - x1;
            var D = y2 - y1;

            var dot = A * C + B * D;
            var lenSq = C * C + D * D;

            // For a zero-length segment t stays -1, so the result is (x1, y1).
            var param = -1f;
            if (lenSq != 0)// in case of 0 length line
                param = dot / lenSq;

            float xx, yy;

            if (param < 0)
            {
                xx = x1;
                yy = y1;
            }
            else if (param > 1)
            {
                xx = x2;
                yy = y2;
            }
            else
            {
                xx = x1 + param * C;
                yy = y1 + param * D;
            }

            return new PointF(xx, yy);
        }

        /// <summary>
        /// Distance from p to its closest point on the segment; for (4,3) and (0,0)-(10,0) that is
        /// (4,0), 3 away.
        /// </summary>
        public float distance(PointF p)
        {

            var pt = linePointIntersection(p.X, p.Y);

            return pt.Distance(p);
        }
    }

    public unsafe static class LineDetection
    {
        #region DLL Interface
        /// <summary>
        /// Size of the output buffer: up to this many lines of four floats.
        /// </summary>
        const int MAX_LINES = 1024;

        static class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal unsafe extern static void detect_lines_y800(byte* src, int width, int height, float* out_lines, int* out_count, int max_lines);
        }
        #endregion

        /// <summary>
        /// Reads the image read-only and passes its pixel pointer, width and height to the native
        /// call, which writes line end points and a count into the pinned buffer. Lines are copied
        /// into a managed array, so the result stays valid after the image data is released.
        /// </summary>
        public static Line[] DetectLines(ImageDescriptor img)
        {
            List<Line> found = new List<Line>();
            using (var data = img.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadOnly, false))
            {
                var lines = new float[MAX_LINES * 4];
                int lineCount = 0;
                byte* src = data.BytePtr;
                int w = data.Width;
                int h = data.Height;
                // Pins the array so the native code can write into it safely.
                fixed (float* pLine = &lines[0])
                {
                    NativeMethods.detect_lines_y800(src, w, h, pLine, &lineCount, MAX_LINES);
                    for (int i = 0; i < lineCount; i++)
                    {
                        // Line i starts at float i * 4.
                        var ln = ((Line*)&pLine[i * 4]);
                        found.Add(*ln);
                    }
                }
            }

            return found.ToArray();
        }
    }
}
