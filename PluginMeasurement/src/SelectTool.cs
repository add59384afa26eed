/*
 * Marks selection as a pick tool that acts on existing objects; CreateObject always returns null,
 * so it never creates anything.
 */
using System.Collections.Generic;
using System.Drawing;
namespace PluginMeasurement
{
    public class SelectTool : BaseTool
    {
        public override bool IsPickTool { get { return true; } }
        public override ToolType ToolType
        {
            get { return ToolType.Select; }
        }

        public override BaseMeasurementObject CreateObject(List<PointF> _dropPoints)
        {
            return null;
        }
    }
}
