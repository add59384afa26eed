/*
 * Defines the tool contract: each tool reports one ToolType key, turns collected points into an
 * object or null, and may react to mouse movement and draw an overlay over the points collected so
 * far.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
namespace PluginMeasurement
{
    public enum ToolType
    {
        Line,
        Polygon,
        Circle,
        Angle,
        Multiline,
        Select,
        Eraser,
        Calib,
        Arrow,
        Annotation
    }

    public interface ITool
    {
        ToolType ToolType { get; }

        BaseMeasurementObject CreateObject(List<PointF> points);
        
        void MouseMove(MouseEventArgs e, List<Point> points);

        bool IsMultiPointTool { get; }
        bool CustomCloseEnabled { get; }
        bool IsPickTool { get; }
        void RenderOverlay(Rendering.IRenderer r, List<Point> points);
    }
}
