/*
 * Closed polygon measurement on VertexListObject reporting rounded area and perimeter scaled by
 * Measurement.Dpi; area uses the shoelace formula, perimeter walks the ring back to the first
 * vertex, and ToString shows both with the configured unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendering;
using System.Drawing;
using UnitsNet;
using UnitsNet.Units;
namespace PluginMeasurement
{
    public class PolygonObject : VertexListObject, IAreaMeasurand, IPerimeterMeasurand
    {
        public PolygonObject(PointF[] vertices)
            : base("Polygon", vertices)
        {

        }

        public PolygonObject() : base("Polygon") { }

        protected override void Create(List<PointF> vertices)
        {
            base.Create(vertices);
            // Runs after base.Create, so every polygon built through Create is marked
            // auto-closing.
            AutoClose = true;
        }

        public float Area { get { return Measurement.Round(GetArea(_vertices)); } }

        public float Perimeter 
        {
            get
            {
                if (this._vertices == null)
                    return 0f;

                // The copy gets the first vertex appended so the loop also measures the closing
                // edge; an empty but non-null list makes closed[0] throw, which ToString catches
                // and shows as zero.
                List<PointF> closed = _vertices.ToList<PointF>();
                closed.Add(closed[0]);
                float perimeter = 0;
                for (int i = 0; i < closed.Count - 1; i++)
                {
                    perimeter += closed[i].Distance(closed[i + 1]);
                }
                return Measurement.Round(perimeter/Measurement.Dpi);
            } 
        }
    

        public override String ToString()
        {
            String unit = Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString();
            String text;
            try
            {
                text = "Circumference: " + Perimeter + " " + unit + "\nArea: " + Area + " " + unit + "²";
            }
            catch
            {
                text = "Circumference: 0 " + unit + "\nArea: 0 " + unit + "²";
            }
            return text;
            
        }

        static float GetDeterminant(float x1, float y1, float x2, float y2)
        {
            return (x1 * y2) - (x2 * y1);
        }

        static float GetArea(IList<PointF> vertices)
        {
            if (vertices == null || vertices.Count < 3)
                return 0f;

            float area;
            int i;
            // Shoelace sum starting with the last-to-first edge; for the square
            // (0,0),(10,0),(10,10),(0,10) the terms are 0, 0, 100, 100, so area is 200/2 = 100
            // before Abs and division by Dpi squared.
            area = GetDeterminant(vertices[vertices.Count - 1].X, vertices[vertices.Count - 1].Y, vertices[0].X, vertices[0].Y);
            for (i = 1; i < vertices.Count; i++)
                area += GetDeterminant(vertices[i - 1].X, vertices[i - 1].Y, vertices[i].X, vertices[i].Y);

            area = area / 2;
            // Abs makes the result independent of vertex winding order; area divides by Dpi
            // squared while perimeter divides by Dpi once.
            return Math.Abs(area) / (Measurement.Dpi*Measurement.Dpi);
        }
    }
}
