/*
 * Supplies the defaults every concrete tool inherits: not a pick tool, single-point, no custom
 * close, and empty mouse-move and overlay hooks, so a subclass need only give its ToolType and
 * CreateObject.
 */
using Rendering;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
namespace PluginMeasurement
{
    public abstract class BaseTool : ITool
    {
        public abstract ToolType ToolType { get; }
        public abstract BaseMeasurementObject CreateObject(List<PointF> points);

        public virtual bool IsPickTool { get { return false; } }
        public virtual bool IsMultiPointTool { get { return false; } }
        public virtual bool CustomCloseEnabled { get { return false; } }

        public virtual void MouseMove(MouseEventArgs e, List<Point> points)
        { }

        public virtual void RenderOverlay(IRenderer r, List<Point> points)
        { }
    }
}
