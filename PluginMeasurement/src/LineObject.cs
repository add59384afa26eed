/*
 * A measurement line between two points: A and B are vertices 0 and 1 of the base vertex list.
 * Length turns their pixel distance into the configured unit through Measurement, and ToString
 * adds the unit name. DrawEdges draws a short tick at each end and highlights the end whose index
 * is in _pickedIndex.
 */
using Rendering;
using System.Drawing;
using System.Drawing.Drawing2D;
using UnitsNet;
using UnitsNet.Units;

namespace PluginMeasurement
{
    /// <summary>
    /// A and B read and write _vertices directly, so both constructors supply exactly two points.
    /// </summary>
    public class LineObject : VertexListObject, ILengthMeasurand
    {
        public PointF A
        {
            get
            {
                return _vertices[0];
            }
            set
            {
                _vertices[0] = value;
            }
        }

        public PointF B
        {
            get
            {
                return _vertices[1];
            }
            set
            {
                _vertices[1] = value;
            }
        }

        public LineObject(PointF a, PointF b) : base("Line", new PointF[] { a, b })
        {
        }

        public LineObject() : base("Line", new PointF[] { PointF.Empty, PointF.Empty })
        {
        }

        /// <summary>
        /// Pixel distance divided by Measurement.Dpi and passed to Measurement.Round, e.g. 300
        /// apart at a Dpi of 100 gives 3 before rounding.
        /// </summary>
        public float Length
        {
            get
            {
                float ab = A.Distance(B);
                return Measurement.Round(ab / Measurement.Dpi);
            }
        }

        /// <summary>
        /// If working out the length throws, the text shows 0 in the selected unit rather than
        /// passing the exception on.
        /// </summary>
        public override string ToString()
        {
            string str;
            try
            {
                str = Length.ToString()
    + " " + Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString();
            }
            catch
            {
                str = "0 " + Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString();
            }

            return str;
        }


        /// <summary>
        /// Draws a tick 20 long centred on p, 10 each way along the direction given by the angle of
        /// A minus B plus 90.
        /// </summary>
        public override void RenderEdge(IRenderer renderer, PointF p)
        {
            var abX = A.X - B.X;
            var abY = A.Y - B.Y;
            var angle = getAngle(abY, abX) + 90;

            var a = Measurement.RenderPointFromDataPoint(A);
            var b = Measurement.RenderPointFromDataPoint(B);

            var gauge = new PointF(p.X + Sin(angle) * 10, p.Y - Cos(angle) * 10);
            var gauge_b = new PointF(p.X + Sin(angle) * -10, p.Y - Cos(angle) * -10);

            renderer.DrawLine(gauge, gauge_b);
        }

        /// <summary>
        /// A picked index of 0 or 1 draws that end in EdgeOverColor and the other in
        /// CurrentLineColor; any other value draws both in CurrentLineColor. The renderer keeps the
        /// last colour set here.
        /// </summary>
        public override void DrawEdges(IRenderer renderer)
        {
            if (_pickedIndex == 0)
            {
                renderer.Color = EdgeOverColor;
                RenderEdge(renderer, Measurement.RenderPointFromDataPoint(A));
                renderer.Color = CurrentLineColor;
                RenderEdge(renderer, Measurement.RenderPointFromDataPoint(B));
            }
            else if (_pickedIndex == 1)
            {
                renderer.Color = CurrentLineColor;
                RenderEdge(renderer, Measurement.RenderPointFromDataPoint(A));
                renderer.Color = EdgeOverColor;
                RenderEdge(renderer, Measurement.RenderPointFromDataPoint(B));
            }
            else
            {
                renderer.Color = CurrentLineColor;
                RenderEdge(renderer, Measurement.RenderPointFromDataPoint(A));
                RenderEdge(renderer, Measurement.RenderPointFromDataPoint(B));
            }
        }


    }
}
