/*
 * Builds an annotation object from exactly one drop point through Measurement; a null list or any
 * other point count returns null, so no object is made.
 */
using System.Collections.Generic;
using System.Drawing;
namespace PluginMeasurement
{
    public class AnnotationTool : BaseTool
    {
        public override ToolType ToolType
        {
            get { return ToolType.Annotation; }
        }

        public override BaseMeasurementObject CreateObject(List<PointF> _dropPoints)
        {
            if (_dropPoints != null && _dropPoints.Count == 1)
                return Measurement.CreateAnnotationObject(_dropPoints[0]);

            return null;
        }
    }
}
