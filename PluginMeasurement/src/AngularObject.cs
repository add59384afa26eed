/*
 * Measures the angle at a vertex between two legs and draws it as two lines, an arc and round
 * vertex markers. The three vertices are kept in the base list in the order A, Origin, B, and the
 * picked-index values 0, 1 and 2 used for highlighting follow that same order. Angle folds the
 * signed difference of the two leg directions into 0 to 180 degrees. RenderOverlay computes the
 * same difference again to decide which way to sweep the arc.
 */
namespace PluginMeasurement
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using GraphicsGui;

	using UnitsNet;

	using Rendering;

	public class AngularObject : VertexListObject, IAngleMeasurand
	{
		PointF Origin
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

		PointF A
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

		PointF B
		{
			get
			{
				return _vertices[2];
			}
			set
			{
				_vertices[2] = value;
			}
		}

		/// <summary>
		/// The first argument becomes the vertex (Origin) and the third becomes A, because the
		/// array is stored as { c, a, b }.
		/// </summary>
		public AngularObject(PointF a, PointF b, PointF c) : base("Angle", new[] { c, a, b })
		{
		}

		public AngularObject() : base("Angle")
		{
		}

		public float Angle
		{
			get
			{
				float angleA = (float)Math.Atan2((A.Y - Origin.Y), (A.X - Origin.X)) * RAD_TO_DEG;
				float angleB = (float)Math.Atan2((B.Y - Origin.Y), (B.X - Origin.X)) * RAD_TO_DEG;
    
				// Example: A at 170 degrees and B at -170 degrees give -340, which the wrap below
				// turns into 20. A difference above 180 is reported as 360 minus it, so the result
				// never exceeds 180.
				float difference = angleB - angleA;
    
				if (difference < 0) {
					difference = 360 + difference;
				}

				return Measurement.Round(difference > 180 ? 360 - difference : difference);
			}
		}

		public override string ToString()
		{			
			string text;
			
			try
			{
				text = "Angle: " + Angle.ToString() + "°";
			} catch {
				text = "Angle: 0°";
			}

			return text;
		}

		public override void RenderOverlay(IRenderer renderer)
		{
			renderer.LineWidth = LineWidth;
			renderer.Rotation = 0;
			renderer.Scaling = new SizeF(1, 1);

			renderer.Color = CurrentLineColor;
			var p0 = Measurement.RenderPointFromDataPoint(Origin);
			var p1 = Measurement.RenderPointFromDataPoint(A);
			var p2 = Measurement.RenderPointFromDataPoint(B);
			
			renderer.DrawLine(p0, p1);
			renderer.DrawLine(p0, p2);

			float f0 = getAngle(A.Y - Origin.Y, A.X - Origin.X);

			float angleA = (float)Math.Atan2((A.Y - Origin.Y), (A.X - Origin.X)) * RAD_TO_DEG;
			float angleB = (float)Math.Atan2((B.Y - Origin.Y), (B.X - Origin.X)) * RAD_TO_DEG;
	
			float difference = angleB - angleA;
    
			if (difference < 0) {
				difference = 360 + difference;
			}

			// The arc is drawn as one-degree chords of radius 32 starting at f0, and for a
			// difference of 90 the loop draws 89 segments. Points use Sin for x and minus Cos for
			// y, so 0 degrees is straight up on screen and angles grow clockwise.
			if (difference < 180) {
				for (int i = 0; i < difference - 1; i++) {	
					float a = f0 + i;
					if (a > 360) {
						a = a - 360;
					}

					float b = f0 + (i+1);
					if (b > 360) {
						b = b - 360;
					}

					float x = p0.X + (float)Math.Sin(a  * DEG_TO_RAD) * 32f;
					float y = p0.Y - (float)Math.Cos(a  * DEG_TO_RAD) * 32f;
					float xx = p0.X + (float)Math.Sin(b  * DEG_TO_RAD) * 32f;
					float yy = p0.Y - (float)Math.Cos(b  * DEG_TO_RAD) * 32f;

					renderer.DrawLine(x, y, xx, yy);
				}
			} else {
				// From here on difference is the short way round, stepped backward from f0.
				difference = 360 - difference;
				
				for (int i = 0; i < (int)difference - 1; i++) {	
					float a = f0 - i;
					if (a < 0) {
						a = 360 + a;
					}
					float b = f0 - (i+1);
					if (b < 0) {
						b = 360 + b;
					}
					
					float x = p0.X + (float)Math.Sin(b  * DEG_TO_RAD) * 32f;
					float y = p0.Y - (float)Math.Cos(b  * DEG_TO_RAD) * 32f;
					float xx = p0.X + (float)Math.Sin(a  * DEG_TO_RAD) * 32f;
					float yy = p0.Y - (float)Math.Cos(a  * DEG_TO_RAD) * 32f;

					renderer.DrawLine(x, y, xx, yy);
				}
			}

			renderer.Color = EdgeColor;
			renderer.DrawOval(p0.X - 5, p0.Y - 5, 10, 10);
			renderer.DrawOval(p1.X - 5, p1.Y - 5, 10, 10);
			renderer.DrawOval(p2.X - 5, p2.Y - 5, 10, 10);

			// The picked vertex's marker is redrawn on top in the hover color, while any other
			// index leaves all three markers in EdgeColor.
			renderer.Color = EdgeOverColor;
			if (_pickedIndex == 0) { 
				renderer.DrawOval(p1.X - 5, p1.Y - 5, 10, 10);
			} else if (_pickedIndex == 1) { 
				renderer.DrawOval(p0.X - 5, p0.Y - 5, 10, 10);
			} else  if (_pickedIndex == 2) {  
				renderer.DrawOval(p2.X -5, p2.Y - 5, 10, 10);
			} 
		}
	}
}
