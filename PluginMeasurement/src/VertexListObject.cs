/*
 * Models a measurement as an ordered list of data-space vertices drawn as a polyline, closed back
 * to the first vertex when AutoClose is set. Each rotate, flip or restore builds a new list and
 * passes it through Create, which stores the list and repositions the label relative to vertex 0.
 * Picking through checkMouseOver sets _pickedIndex to a vertex index, MOVE_ALL or -1, and Update
 * and DrawEdges then act on that index. XML persistence writes the vertices and the label position
 * as fractions of Measurement.DataSize and scales them back on read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Rendering;

namespace PluginMeasurement
{
	// ReSharper disable once InconsistentNaming
	public abstract class VertexListObject : BaseMeasurementObject
	{
		protected const float DEG_TO_RAD = (float)(Math.PI / 180.0);
		protected const float RAD_TO_DEG = (float)(180.0 / Math.PI);

		/// <summary>
		/// Working list that the other members change in place; members that place the annotation
		/// index element 0, so an empty list throws there.
		/// </summary>
		protected List<PointF> _vertices { get; set; }

		protected bool AutoClose { get; set; }

		/// <summary>
		/// Reads return a copy, so callers cannot change the internal list through it.
		/// </summary>
		public IEnumerable<PointF> Vertices
		{
			get { return _vertices.ToList(); }
			private set { _vertices = value.ToList(); }
		}

		public VertexListObject(string name, params PointF[] vertices) : base(name)
		{
			Create(vertices.ToList());
		}

		public VertexListObject(string name) : base(name)
		{
			// Starts with three vertices at the origin.
			Create(new List<PointF> { PointF.Empty, PointF.Empty, PointF.Empty });
		}

		/// <summary>
		/// Called by the constructors and after each transform; AutoClose is set to false on every
		/// call. UpdateAnnotationLocation here uses Annotation, which the base constructor has
		/// already created.
		/// </summary>
		protected virtual void Create(List<PointF> vertices)
		{
			AutoClose = false;
			Vertices = vertices;
			UpdateAnnotationLocation();
		}

		protected List<PointF> _relativeVertices;

		/// <summary>
		/// Divides each vertex by the size: with 200 by 100, (50, 25) becomes (0.25, 0.25);
		/// RestoreFromRelativeLocation multiplies it back.
		/// </summary>
		public override void StoreRelativeLocation(Size s)
		{
			_relativeVertices = _vertices.Select(v => new PointF(v.X / s.Width, v.Y / s.Height)).ToList();
		}

		public override void RestoreFromRelativeLocation(Size s)
		{
			var vertices = _relativeVertices.Select(v => new PointF(v.X * s.Width, v.Y * s.Height))
											.ToList();

			Create(vertices);
		}

		/// <summary>
		/// Maps each vertex through the static point helper of the same name and rebuilds through
		/// Create; the other three transforms follow the same pattern.
		/// </summary>
		public override void RotateRight()
		{
			var vertices = _vertices.Select(v => RotateRight(v))
									.ToList();

			Create(vertices);
		}

		public override void RotateLeft()
		{
			var vertices = _vertices.Select(v => RotateLeft(v))
									.ToList();

			Create(vertices);
		}

		public override void FlipVertical()
		{
			var vertices = _vertices.Select(v => FlipVertical(v))
									.ToList();

			Create(vertices);
		}

		public override void FlipHorizontal()
		{
			var vertices = _vertices.Select(v => FlipHorizontal(v))
									.ToList();

			Create(vertices);
		}

		#region IMeasurementObject
		#region Serialization
		public override XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Elements are written in a fixed order that ReadXml reads back by position, so the two
		/// methods must change together. The label position is divided by DataSize, and the
		/// vertices go through StoreRelativeLocation, which also overwrites _relativeVertices.
		/// </summary>
		public override void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteElementString("Identifier", Name);
			writer.WriteElementString("LineColor", LineColor.ToArgb().ToString());
			writer.WriteElementString("EdgeColor", EdgeColor.ToArgb().ToString());
			writer.WriteElementString("LineWidth", LineWidth.ToString());
			writer.WriteElementString("BorderColor", Annotation.BorderColor.ToArgb().ToString());
			writer.WriteElementString("BackColor", Annotation.BackColor.ToArgb().ToString());
			writer.WriteElementString("Color", Annotation.Color.ToArgb().ToString());
			writer.WriteElementString("FontName", Annotation.Font.Name.ToString());
			writer.WriteElementString("FontSize", Annotation.Font.Size.ToString());

			var annotationPosition = new PointF(Annotation.Location.X / (float)Measurement.DataSize.Width, Annotation.Location.Y / (float)Measurement.DataSize.Height);
			writer.WriteElementString("Annotation", annotationPosition.X + "/" + annotationPosition.Y);
			StoreRelativeLocation(Measurement.DataSize);
			foreach (PointF v in _relativeVertices)
			{
				writer.WriteElementString("Point", v.X + "/" + v.Y);
			}
		}

		/// <summary>
		/// Every element left after Annotation is read as a vertex, until the reader is no longer
		/// on a start element. RestoreFromRelativeLocation rebuilds the vertices and places the
		/// label, and the stored label position, scaled back by DataSize, then overrides that
		/// placement.
		/// </summary>
		public override void ReadXml(System.Xml.XmlReader reader)
		{
			Name = reader.ReadElementString();
			LineColor = Color.FromArgb(Convert.ToInt32(reader.ReadElementString()));
			EdgeColor = Color.FromArgb(Convert.ToInt32(reader.ReadElementString()));
			LineWidth = Convert.ToSingle(reader.ReadElementString());
			Annotation.BorderColor = Color.FromArgb(Convert.ToInt32(reader.ReadElementString()));
			Annotation.BackColor = Color.FromArgb(Convert.ToInt32(reader.ReadElementString()));
			Annotation.Color = Color.FromArgb(Convert.ToInt32(reader.ReadElementString()));
			string fontName = reader.ReadElementString();
			float fontSize = Convert.ToSingle(reader.ReadElementString());
			Annotation.Font = new Font(fontName, fontSize);
			_relativeVertices = new List<PointF>();
			PointF annotationPosition = PointFFromString(reader.ReadElementString());
			while (reader.IsStartElement())
			{
				_relativeVertices.Add(PointFFromString(reader.ReadElementString()));
			}
			RestoreFromRelativeLocation(Measurement.DataSize);
			Annotation.Location = new Point((int)(annotationPosition.X * Measurement.DataSize.Width), (int)(annotationPosition.Y * Measurement.DataSize.Height));
		}
		#endregion Serialization

		/// <summary>
		/// x and y are window coordinates. Vertices are tested first, using 8 by 8 boxes, so the
		/// lowest-index vertex within about 4 pixels wins. Only then, if linePick is set, are
		/// segments tested; a segment hit selects MOVE_ALL and stores Offset as the data-space
		/// distance from vertex 0 to the cursor. A miss resets the index to -1 and Offset to empty.
		/// </summary>
		public override bool checkMouseOver(float x, float y, bool linePick)
		{
			int i = 0;
			RectangleF pickRect = new RectangleF(x - 4, y - 4, 8, 8);

			foreach (PointF p in _vertices)
			{
				PointF p1 = Measurement.MousePointFromDataPoint(p);
				RectangleF r1 = new RectangleF(p1.X - 4, p1.Y - 4, 8, 8);
				if (RectangleF.Intersect(pickRect, r1) != RectangleF.Empty)
				{
					_pickedIndex = i; return (true);
				}
				i++;
			}

			if (linePick)
			{
				List<PointF> loop = _vertices.ToList();

				// Appending vertex 0 adds the closing segment to the loop.
				if (AutoClose)
				{
					loop.Add(_vertices[0]);
				}

				PointF p = new PointF(x, y);

				for (int i1 = 0; i1 < loop.Count - 1; i1++)
				{
					PointF p0 = Measurement.MousePointFromDataPoint(loop[i1]);
					PointF p1 = Measurement.MousePointFromDataPoint(loop[i1 + 1]);
					if (PointOnLine(p0, p1, x, y))
					{
						_pickedIndex = MOVE_ALL;
						p = Measurement.DataPointFromWindowPoint(new PointF(x, y));
						Offset = new PointF(p.X - _vertices[0].X, p.Y - _vertices[0].Y);
						return (true);
					}
				}
			}

			_pickedIndex = -1;
			Offset = Point.Empty;
			return (false);
		}

		public override void FixAnnotationLocation()
		{
			base.FixAnnotationLocation();
			UpdateRelativeAnnotationLocation();
		}

		/// <summary>
		/// Stores the label position as a data-space offset from vertex 0, truncated to whole
		/// units: a label at data (130.7, 40.2) with vertex 0 at (100, 20) gives (30, 20).
		/// </summary>
		public void UpdateRelativeAnnotationLocation()
		{
			PointF dataPoint = Measurement.DataPointFromWindowPoint(Annotation.Location);
			_relativeAnnotationLocation = new Point(
				(int)(dataPoint.X - _vertices[0].X),
				(int)(dataPoint.Y - _vertices[0].Y));
		}

		/// <summary>
		/// Reverses UpdateRelativeAnnotationLocation: places the label at vertex 0 plus the stored
		/// offset, then clamps it, which also refreshes that offset.
		/// </summary>
		public override void UpdateAnnotationLocation()
		{
			var dataPoint = new PointF(_relativeAnnotationLocation.X + _vertices[0].X, _relativeAnnotationLocation.Y + _vertices[0].Y);
			var mousePoint = Measurement.MousePointFromDataPoint(dataPoint);
			Annotation.Location = mousePoint.Round();
			FixAnnotationLocation();
		}

		/// <summary>
		/// Shifts every vertex by the data-space delta, raises ValueChanged through the base, then
		/// moves the label along with the vertices.
		/// </summary>
		public override void Move(float dx, float dy)
		{
			for (var n = 0; n < _vertices.Count; n++)
			{
				_vertices[n] = new PointF(_vertices[n].X + dx, _vertices[n].Y + dy);
			}

			base.Move(dx, dy);
			UpdateAnnotationLocation();
		}

		/// <summary>
		/// p is a data point, and the picked vertex is clamped to the view through FixLocation. The
		/// range check leaves the vertices unchanged when _pickedIndex is -1, or when it is
		/// MOVE_ALL and the list has fewer than 1000 vertices.
		/// </summary>
		public override void Update(PointF p, Point pickOffset)
		{
			if (_pickedIndex >= 0 && _pickedIndex < _vertices.Count)
			{
				_vertices[_pickedIndex] = FixLocation(p);
			}

			UpdateRelativeAnnotationLocation();
			base.Update(p, pickOffset);
		}

		/// <summary>
		/// On the currently picked object, the picked vertex is drawn in EdgeOverColor and every
		/// other vertex in EdgeColor.
		/// </summary>
		public override void DrawEdges(IRenderer renderer)
		{
			int i = 0;
			foreach (PointF p in _vertices)
			{
				PointF rp = Measurement.RenderPointFromDataPoint(p);
				if (Measurement.PickedObject == this)
				{
					if (_pickedIndex != i)
					{
						renderer.Color = EdgeColor;
						RenderEdge(renderer, rp);
					}
					else
					{
						renderer.Color = EdgeOverColor;
						RenderEdge(renderer, rp);
					}
				}
				else
				{
					renderer.Color = EdgeColor;
					RenderEdge(renderer, rp);
				}
				i++;
			}
		}

		/// <summary>
		/// Draws a segment between each consecutive pair of vertices, adds the closing segment when
		/// AutoClose is set, then draws the vertex markers on top.
		/// </summary>
		public override void RenderOverlay(IRenderer renderer)
		{
			renderer.LineWidth = LineWidth;

			//reset the transformation
			renderer.Rotation = 0f;
			renderer.Scaling = new SizeF(1f, 1f);

			renderer.Color = CurrentLineColor;


			for (int n = 0; n < _vertices.Count - 1; n++)
			{
				var p0 = Measurement.RenderPointFromDataPoint(_vertices[n]);
				var p1 = Measurement.RenderPointFromDataPoint(_vertices[n + 1]);
				renderer.DrawLine(p0, p1);
			}

			if (AutoClose)
			{
				var p0 = Measurement.RenderPointFromDataPoint(_vertices[_vertices.Count - 1]);
				var p1 = Measurement.RenderPointFromDataPoint(_vertices[0]);
				renderer.DrawLine(p0, p1);
			}

			DrawEdges(renderer);
		}
		#endregion IMeasurementObject

		#region Protected
		/// <summary>
		/// Converts Atan2 to degrees and adds 90, kept within 0 to 360: dx 1, dy 0 gives 90; dx 0,
		/// dy 1 gives 180; dx 0, dy -1 gives 0.
		/// </summary>
		protected static float getAngle(float dy, float dx) => ((float)Math.Atan2(dy, dx) * RAD_TO_DEG + 450.0f) % 360.0f;

		protected static float Cos(float x) => (float)Math.Cos(x * DEG_TO_RAD);

		protected static float Sin(float x) => (float)Math.Sin(x * DEG_TO_RAD);


		/// <summary>
		/// Holds a vertex index, MOVE_ALL, or -1 when nothing is picked; checkMouseOver sets it.
		/// </summary>
		protected int _pickedIndex = -1;
		#endregion Protected
	}
}
