/*
 * Turns three dropped points into an angle measurement object for the Angle tool type.
 */
using System.Collections.Generic;
using Rendering;
using System.Drawing;
namespace PluginMeasurement
{
    public class AngleTool : BaseTool
    {
        public override ToolType ToolType
        {
            get { return ToolType.Angle; }
        }

        public override BaseMeasurementObject CreateObject(List<PointF> _dropPoints)
        {
            // A null list or any count but three gives null; the middle drop point is passed
            // first.
            if (_dropPoints != null && _dropPoints.Count == 3)
                return Measurement.CreateAngularObject(_dropPoints[1], _dropPoints[0], _dropPoints[2]);
            return null;
        }
    }
}
