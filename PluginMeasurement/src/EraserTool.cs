/*
 * Marks the eraser as a pick tool that acts on existing objects; CreateObject returns null
 * whatever points it is given.
 */
using System.Collections.Generic;
using System.Drawing;
namespace PluginMeasurement
{
    public class EraserTool : BaseTool
    {
        public override bool IsPickTool { get { return true; } }

        public override ToolType ToolType
        {
            get { return ToolType.Eraser; }
        }

        public override BaseMeasurementObject CreateObject(List<PointF> _dropPoints)
        {
            return null;
        }
    }
}
