/*
 * Maps points between window, data, render and mouse coordinates and exposes the data size and
 * visible rectangle.
 */
using System.Drawing;
namespace PluginMeasurement
{
    public interface IViewTransform
    {
        Size DataSize { get; }

        PointF DataPointFromWindowPoint(PointF p);
        PointF RenderPointFromDataPoint(PointF p);
        PointF MousePointFromDataPoint(PointF p);
        Rectangle ViewRectangle();
    }
}
