/*
 * Models a circle drawn over the image, given by the two ends of one of its diameters.
 * UpdateInternal derives the center and radius from those vertices after every create, move or
 * drag. The measurand properties turn the radius into calibrated area, circumference and diameter.
 * checkMouseOver sets _pickedIndex, which Update then uses to decide whether a drag resizes the
 * circle or moves it whole. RenderOverlay approximates the ring with line segments and draws
 * handles at both ends and at the center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;


namespace PluginMeasurement
{
    public class CircleObject : VertexListObject, IAreaMeasurand, IPerimeterMeasurand, IDiameterMeasurand
    {
        /// <summary>
        /// Center and radius in data coordinates, derived by UpdateInternal; they must be
        /// recomputed after any change to the vertices.
        /// </summary>
        private PointF Position;
        private float Radius;

        /// <summary>
        /// The two vertices are opposite ends of a diameter; Left is _vertices[0], which also
        /// anchors the annotation offset.
        /// </summary>
        private PointF Left
        {
            get { return _vertices[0]; }
            set { _vertices[0] = value; }
        }

        private PointF Right
        {
            get { return _vertices[1]; }
            set { _vertices[1] = value; }
        }

        public CircleObject( PointF p0, PointF p1 ) : base( "Circle", new PointF[] { p0, p1 } )
        { 
        }

        public CircleObject( ) :
            base( "Circle", new PointF[] { PointF.Empty, PointF.Empty } )
        { 
        }

        /// <summary>
        /// The base stores the vertices first, so the derived center and radius come from the new
        /// points.
        /// </summary>
        protected override void Create(List<PointF> vertices)
        {
            base.Create(vertices);
            UpdateInternal();
        }

        /// <summary>
        /// Example: Left (0,0) and Right (60,80) give dx 60, dy 80, diameter 100, Position (30,40)
        /// and Radius 50.
        /// </summary>
        private void UpdateInternal()
        {
           // (x–a)² + (y–b)² = r²
            float dx = Right.X - Left.X;
            float dy = Right.Y - Left.Y;
            float diameter = (float)Math.Sqrt( dx * dx + dy * dy );

            Position = new PointF(Left.X + dx / 2, Left.Y + dy / 2);

            Radius = diameter / 2; 
        }

        public float Area
        {
            get
            {
                // Radius is in data units; the area divides by Dpi squared and the lengths divide
                // by Dpi once. With Radius 50 and Dpi 10 this gives area ≈ 78.54, circumference ≈
                // 31.42 and diameter 10, before Measurement.Round.
                return Measurement.Round(Radius * Radius * (float)Math.PI / (Measurement.Dpi * Measurement.Dpi) );
            }
        }

        public float Perimeter
        {
            get
            {
                return Measurement.Round(2*  (float)Math.PI *  Radius / Measurement.Dpi );
            }
        }

        public float Diameter
        {
            get
            {
                return Measurement.Round(Radius * 2 / Measurement.Dpi );
            }
        }

        public override string ToString()
        {
            string unitText = Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString();
            string msg =
            "Circumference: " + Perimeter + " " + unitText + "\n" +
            "Area: " + Area + " " + unitText + "²\n" +
            "Diameter: " + Diameter + " " + unitText + "";
            return msg;
        }
        /// <summary>
        /// Hit-tests in window coordinates with 8×8 boxes. Handles are tried in the order Left (0),
        /// Right (1), center (2), so an earlier handle wins where boxes overlap. With pickLine, a
        /// point within 5 pixels of the drawn ring selects MOVE_ALL.
        /// </summary>
        public override bool checkMouseOver(float x, float y, bool pickLine)
        {
            PointF mp = Measurement.MousePointFromDataPoint(Left);
            RectangleF rcP0 = new RectangleF(mp.X - 4, mp.Y - 4, 8, 8);
            RectangleF rc = new RectangleF(x - 4, y - 4, 8, 8);
            
            if (RectangleF.Intersect(rc, rcP0) != RectangleF.Empty)
            {
                _pickedIndex = 0;
                return true;
            }

            PointF mp1 = Measurement.MousePointFromDataPoint(Right);
            RectangleF rcP1 = new RectangleF(mp1.X - 4, mp1.Y - 4, 8, 8);
            if (RectangleF.Intersect(rc, rcP1) != RectangleF.Empty)
            {
                _pickedIndex = 1;
                return true;
            }

            PointF position = Measurement.MousePointFromDataPoint(Position);
            RectangleF rcPosition = new RectangleF(position.X - 4, position.Y - 4, 8, 8);
            if (RectangleF.Intersect(rc, rcPosition) != RectangleF.Empty)
            {
                _pickedIndex = 2;
                return true;
            }
            if (pickLine )
            {
                float dx = mp1.X - mp.X;
                float dy = mp1.Y - mp.Y;
                // This holds the on-screen radius, half the distance between the endpoints.
                float radius = (float)Math.Sqrt(dx * dx + dy * dy) / 2;

                PointF mcenter = Measurement.MousePointFromDataPoint(Position);

                float xd = mcenter.X - x;
                float yd = mcenter.Y - y;
                float centerDistance = (float)Math.Sqrt(xd * xd + yd * yd); 

                if (Math.Abs(centerDistance - radius) < 5)
                {
                    _pickedIndex = MOVE_ALL;
                    PointF ptv = Measurement.DataPointFromWindowPoint(new PointF(x, y));
                    // Records the grab point relative to the center, in data units.
                    Offset = new PointF(ptv.X - Position.X, ptv.Y - Position.Y);
                    return true;
                }

            }
            // A miss clears both the picked index and the offset.
            _pickedIndex = -1;
            Offset = Point.Empty;
            return false;
        }


        public override void FixAnnotationLocation()
        {
            base.FixAnnotationLocation();
            PointF ptf = Measurement.DataPointFromWindowPoint( Annotation.Location );
            // Stores the annotation position relative to vertex 0 in data units, truncated to
            // whole units, so the annotation can follow the circle.
            _relativeAnnotationLocation = new Point( (int)(ptf.X - _vertices[0].X), (int)( ptf.Y-_vertices[0].Y));
        }

        public override void UpdateAnnotationLocation()
        {
            PointF dataPoint = new PointF(_relativeAnnotationLocation.X + _vertices[0].X, _relativeAnnotationLocation.Y + _vertices[0].Y);
            PointF pointF = Measurement.MousePointFromDataPoint(dataPoint);
            Annotation.Location = pointF.Round();
            // Re-fixing after rounding to whole window pixels keeps the stored offset matched to
            // the location actually set.
            FixAnnotationLocation();
        }

        /// <summary>
        /// The base shifts the vertices; the center and radius are then rederived, and the
        /// annotation is placed again by its stored offset.
        /// </summary>
        public override void Move(float dx, float dy)
        {
            base.Move(dx, dy);
            UpdateInternal();
            UpdateAnnotationLocation();
        }


        public override void Update(PointF p, Point pickOffset)
        {
            // Index 0 or 1 drags one endpoint and so resizes the circle. Any other index places
            // both endpoints symmetrically about p with the previous span, which keeps the
            // diameter unchanged.
            if (_pickedIndex == 0)
            {
                Left = FixLocation(p);
            }
            else if (_pickedIndex == 1)
            {
                Right = FixLocation(p);  
            }
            else
            {
                float dx = Right.X - Left.X;
                float dy = Right.Y - Left.Y;
 
                Left = FixLocation( new PointF(p.X + dx / 2, p.Y + dy / 2) );
                Right = FixLocation (new PointF(p.X - dx / 2, p.Y - dy / 2) );
            }
            UpdateInternal();
            FixAnnotationLocation();
            OnPropertyChanged("ValueChanged");        
        }

        

        public override void RenderOverlay(Rendering.IRenderer renderer)
        {
            renderer.LineWidth = LineWidth;
            renderer.Rotation = 0;
            renderer.Scaling = new SizeF( 1, 1 );
            renderer.Color = CurrentLineColor;

            // (x–a)² + (y–b)² = r²
            float dx = Right.X - Left.X;
            float dy = Right.Y - Left.Y;
            float diameter=(float)Math.Sqrt(dx * dx + dy * dy);
            PointF center = new PointF(Left.X + dx / 2, Left.Y + dy / 2);

            float left;
            float top;
            float right;
            float bottom;

            left = center.X - diameter / 2;
            top = center.Y - diameter / 2;
            right = center.X + diameter / 2;
            bottom = center.Y + diameter / 2;

            float dW = (right - left) * 0.5f;
            float dH = (bottom - top) * 0.5f;
            // The segment count is the diameter in data units (dW + dH), at least 12 and rounded
            // down to a multiple of four. A diameter of 30 gives 30 & ~3 = 28 segments; a diameter
            // of 5 gives 12.
            int segmentCount = (int)(Math.Abs(dW) + Math.Abs(dH));

            segmentCount = Math.Max(segmentCount, 12) & (~3);

            // Moves left and top from the bounding corner to the center, which the loop uses as
            // its origin.
            left += dW;
            top += dH;

            for (int i = 0; i < segmentCount; i++)
            {
                float angle1 = -i * 360.0f / segmentCount * DEG_TO_RAD;
                float angle2 = -(i + 1) * 360.0f / segmentCount * DEG_TO_RAD;

                PointF pnt1 = new PointF((float)(left + Math.Cos(angle1) * dW), (float)(top - Math.Sin(angle1) * dH));
                PointF pnt2 = new PointF((float)(left + Math.Cos(angle2) * dW), (float)(top - Math.Sin(angle2) * dH));

                PointF mpnt1 = Measurement.RenderPointFromDataPoint(pnt1);
                PointF mpnt2 = Measurement.RenderPointFromDataPoint(pnt2);

                renderer.DrawLine(mpnt1, mpnt2);
            }
            
            // draw edges
            PointF ml = Measurement.RenderPointFromDataPoint(Left);
            PointF mr = Measurement.RenderPointFromDataPoint(Right);
            PointF mp= Measurement.RenderPointFromDataPoint(Position);
            renderer.Color = EdgeColor;
            renderer.DrawOval(ml.X - 5, ml.Y - 5, 10, 10);
            renderer.DrawOval(mr.X - 5, mr.Y - 5, 10, 10);
            renderer.DrawOval(mp.X - 5, mp.Y - 5, 10, 10);

            renderer.LineWidth = LineWidth;
            if (Measurement.PickedObject == this)
            {
                renderer.Color = EdgeOverColor;
                if (_pickedIndex == 0)
                {
                    renderer.DrawOval(ml.X - 5, ml.Y - 5, 10, 10);
                }
                else if (_pickedIndex == 1)
                {
                    renderer.DrawOval(mr.X - 5, mr.Y - 5, 10, 10);
                }
                else
                {
                    // Any index other than 0 or 1 highlights the center handle.
                    renderer.DrawOval(mp.X - 5, mp.Y - 5, 10, 10);
                }
            }
        }

       
    }
}
