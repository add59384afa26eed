/*
 * Draws an arrow from A to B as a line with a closed triangular head at B, and keeps its text
 * annotation detached and hidden.
 */
namespace PluginMeasurement
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	
	using Rendering;

	public class ArrowObject : VertexListObject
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

		public ArrowObject(PointF a, PointF b) : base("Arrow", new[] { a, b })
		{
			Annotation.Parent = null;
			Annotation.Visible = false;
		}

		public ArrowObject() : base("Arrow", new[] { PointF.Empty, PointF.Empty })
		{
			Annotation.Parent = null;
			Annotation.Visible = false;
		}

		/// <summary>
		/// The annotation is hidden again after the base restore, so the arrow stays without a
		/// label.
		/// </summary>
		public override void RestoreFromRelativeLocation(Size s)
		{
			base.RestoreFromRelativeLocation(s);
			Annotation.Visible = false;
		}

		public override void RenderOverlay(IRenderer renderer)
		{
			var p1 = Measurement.RenderPointFromDataPoint(A);
			var p2 = Measurement.RenderPointFromDataPoint(B);

			renderer.LineWidth = LineWidth;
			renderer.Rotation = 0;
			renderer.Scaling = new SizeF(1, 1);

			renderer.Color = CurrentLineColor;
			renderer.DrawLine(p1, p2);

			float adjacent = p1.X - p2.X;
			float opposite = p1.Y - p2.Y;

			// The angle is taken from the vector pointing from the tip back to the tail. As a
			// result, the two wing points, 32 units out at 30 degrees on either side, lie behind
			// the tip and form a 60-degree head.
			float alpha = getAngle(opposite, adjacent);

			PointF helper1 = new PointF();
			helper1.X = p2.X + (float)Math.Sin((alpha - 30) * DEG_TO_RAD) * 32f;
			helper1.Y = p2.Y - (float)Math.Cos((alpha - 30) * DEG_TO_RAD) * 32f;

			PointF helper2 = new PointF();
			helper2.X = p2.X + (float)Math.Sin((alpha + 30) * DEG_TO_RAD) * 32f;
			helper2.Y = p2.Y - (float)Math.Cos((alpha + 30) * DEG_TO_RAD) * 32f;
			
			renderer.DrawPolygon(new PointF[] { p2, helper1, helper2 });
		}
	}
}
