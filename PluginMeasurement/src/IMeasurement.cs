/*
 * Declares the measurement contracts: one-property interfaces let a caller test which of length,
 * area, diameter, perimeter or angle an object offers, and IMeasurementObject lists the
 * hit-testing, editing, rotating, flipping and drawing operations each object supports.
 */
using Rendering;
using System.Drawing;
using System.Windows.Forms;
namespace PluginMeasurement
{
    public interface ILengthMeasurand { float Length { get; } }
    public interface IAreaMeasurand { float Area { get; } }
    public interface IDiameterMeasurand { float Diameter { get; } }
    public interface IPerimeterMeasurand { float Perimeter { get; } }
    public interface IAngleMeasurand { float Angle { get; } }

    public interface IMeasurementObject
    {
        void StoreRelativeLocation(Size s);
        void RestoreFromRelativeLocation(Size s);
        void RotateRight();
        void RotateLeft();
        void FlipVertical();
        void FlipHorizontal();
        bool checkMouseOver(float x, float y, bool linePick);
        void Update(PointF p, Point pickOffset);
        void Move(float dx, float dy);
        void RenderOverlay(IRenderer renderer);
    }
}
