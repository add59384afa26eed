/*
 * Builds an arrow from exactly two drop points, passed in list order to
 * Measurement.CreateArrowObject; a null list or any other count returns null.
 */
using System.Collections.Generic;
using System.Drawing;
namespace PluginMeasurement
{
    public class ArrowTool : BaseTool
    {
        public override ToolType ToolType
        {
            get { return ToolType.Arrow; }
        }

        public override BaseMeasurementObject CreateObject(List<PointF> _dropPoints)
        {
            if( _dropPoints != null && _dropPoints.Count == 2)
                return Measurement.CreateArrowObject(_dropPoints[0], _dropPoints[1]);

            return null;
        }
    }
}
