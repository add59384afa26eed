/*
 * Polygon tool needing at least three points with a close shortcut: MouseMove sets a flag when the
 * cursor nears the first point, and RenderOverlay then draws a translucent ring there.
 */
using System.Collections.Generic;
using System.Linq;
using Rendering;
using System.Drawing;
using System.Windows.Forms;

namespace PluginMeasurement
{
    public class PolygonTool : BaseTool
    {
        /// <summary>
        /// Volatile so the value written in MouseMove is seen by later reads of CustomCloseEnabled
        /// without a lock.
        /// </summary>
        private volatile bool _customCloseEnabled;

        public override bool IsMultiPointTool { get { return true; } }
        public override bool CustomCloseEnabled { get { return _customCloseEnabled; } }

        public override void MouseMove(MouseEventArgs e, System.Collections.Generic.List<Point> points)
        {
            bool customCloseEnabled = false;
            if (points.Count > 1)
            {
                PointF first = Measurement.MousePointFromDataPoint(points[0]);
                Point current = e.Location;
                // The first point is converted to mouse coordinates to match e.Location; a
                // distance of 6 enables closing, 10 does not.
                customCloseEnabled = first.Distance(current) < 10;
            }

            _customCloseEnabled = customCloseEnabled;
        }

        public override void RenderOverlay(IRenderer r, System.Collections.Generic.List<Point> points)
        {
            if (points != null && points.Count > 1 && CustomCloseEnabled)
            {
                PointF sp = Measurement.RenderPointFromDataPoint(points[0]);
                r.Color = Color.LightGray;
                r.Alpha = 0.5f;
                r.DrawOval(sp.X - 10, sp.Y - 10, 20, 20);
                r.Alpha = 1;
            }
        }

        public override ToolType ToolType
        {
            get { return ToolType.Polygon; }
        }

        public override BaseMeasurementObject CreateObject(List<PointF> _dropPoints)
        {
            if (_dropPoints != null && _dropPoints.Count > 2)
                return Measurement.CreatePolygonObject(_dropPoints.ToArray());

            return null;
        }
    }
}
