/*
 * Defines a calibration segment whose Length is the straight-line distance from A to B. It is
 * drawn with a short crossbar at each end instead of round markers. It carries no label: the
 * annotation is detached and hidden, and ToString returns an empty string.
 */
namespace PluginMeasurement
{
	using System.Xml.Serialization;
	using System.Xml.Schema;
	using System.Drawing;
	using System.Windows.Forms;

	using Rendering;

	public class CalibObject : VertexListObject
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
		
		public CalibObject(PointF a, PointF b) : base("Calib", new[] { a, b })
		{
			Annotation.Parent = null;
			Annotation.Visible = false;
		}

		public CalibObject() : base("Calib", new[] { PointF.Empty, PointF.Empty })
		{
			Annotation.Parent = null;
			Annotation.Visible = false;
		}

		public float Length
		{
			get
			{
				return Extensions.Distance(A, B);
			}
		}

		public override string ToString()
		{
			return string.Empty;
		}

		public override void RenderEdge(IRenderer renderer, PointF p)
		{	
			float adjacent = A.X - B.X;
			float opposite = A.Y - B.Y;
			// Adding 90 turns the segment direction into its perpendicular, and the crossbar runs
			// 10 units to each side of p, 20 in all.
			float alpha = getAngle(opposite, adjacent);
			alpha += 90;

			var h1 = new PointF();
			h1.X = p.X + Sin(alpha) * 10f;
			h1.Y = p.Y - Cos(alpha) * 10f;

			var h2 = new PointF();
			h2.X = p.X + Sin(alpha) * -10f;
			h2.Y = p.Y - Cos(alpha) * -10f;
			
			renderer.DrawLine(h1, h2);
		}

		public override void DrawEdges(IRenderer renderer)
		{
			// The end matching the picked index gets the hover color: index 0 is A and 1 is B, and
			// any other value draws both ends in the line color.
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
