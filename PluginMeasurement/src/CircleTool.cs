/*
 * Turns two dropped points into a circle measurement object for the Circle tool type, passing them
 * in drop order.
 */
using System.Collections.Generic;
using Rendering;
using System.Drawing;
using System.Windows.Forms;

namespace PluginMeasurement
{
    public class CircleTool : BaseTool
    {
        public override ToolType ToolType
        {
            get { return ToolType.Circle; }
        }

        public override BaseMeasurementObject CreateObject(List<PointF> _dropPoints)
        {
            // Needs exactly two points; any other count yields no object.
            if (_dropPoints != null && _dropPoints.Count == 2)
                return Measurement.CreateCircleObject(_dropPoints[0], _dropPoints[1]);

            // A null list also ends here.
            return null;
        }
    }
}
