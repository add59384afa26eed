/*
 * Flags itself as a multi-point tool and builds a multiline object from all collected points.
 */
using System.Collections.Generic;
using System.Linq;
using Rendering;
using System.Drawing;
using System.Windows.Forms;
namespace PluginMeasurement
{
    public class MultilineTool : BaseTool
    {
        public override bool IsMultiPointTool { get { return true; } }
        public override ToolType ToolType
        {
            get { return ToolType.Multiline; }
        }

        public override BaseMeasurementObject CreateObject(List<PointF> _dropPoints)
        {
            // A single point cannot form a segment, so a null list or fewer than two points
            // returns null; otherwise the points are copied to an array in list order.
            if (_dropPoints != null && _dropPoints.Count > 1)
                return Measurement.CreateMultilineObject(_dropPoints.ToArray());
            return null;
        }
    }
}
