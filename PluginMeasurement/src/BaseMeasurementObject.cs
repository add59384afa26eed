/*
 * Serves as the common base for measurement overlays: each instance gets a sequential ID, colors
 * copied from Measurement.Appearance, and a draggable label annotation. Every label is parented to
 * one lazily created panel shared by all instances. Construction runs Create, which assigns the
 * ID, name and colors and then calls the virtual CreateAnnotation. Dragging the label runs
 * FixAnnotationLocation, which keeps it inside Measurement.ViewRectangle and flags a change, and
 * the next mouse-up on the label calls Measurement.SaveToStack. Geometry, rendering, picking and
 * XML persistence are abstract, while static helpers cover segment intersection, "x/y" parsing,
 * and rotating or flipping points within Measurement.DataSize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using GraphicsGui;
using Rendering;

namespace PluginMeasurement
{
	public abstract class BaseMeasurementObject : INotifyPropertyChanged, IMeasurementObject, IXmlSerializable
	{
		/// <summary>
		/// Sentinel stored in a subclass's picked index to mean the whole object was grabbed by a
		/// line rather than by a single vertex.
		/// </summary>
		protected const int MOVE_ALL = 999;

		/// <summary>
		/// Shared by every instance; created on the first read of AnnotationPanel and reused after
		/// that.
		/// </summary>
		protected static MyPanel _annotationPanel = null;

		/// <summary>
		/// Offset of the annotation from the object's geometry; subclasses decide its reference
		/// point and units.
		/// </summary>
		protected Point _relativeAnnotationLocation = Point.Empty;

		public int ID { get; private set; }

		/// <summary>
		/// Static counter shared across all instances; each construction takes the current value
		/// and then increments it, so IDs start at 0 and rise by one per object.
		/// </summary>
		private static int _idCnt = 0;

		private static int GetID() => _idCnt++;

		public string Name
		{
			get { return _name; }
			// Raises the generic ValueChanged notification rather than the property's own name, so
			// listeners treat a rename like any other value change.
			set { _name = value; OnPropertyChanged("ValueChanged"); }
		}

		public bool NonDestructive { get; set; }

		public PointF Offset { get; set; }

		public Color AnnotationBorder { get; set; }

		public MyGadget Annotation { get; protected set; }

		public Point AnnotationDataPoint { get; private set; }

		public float LineWidth { get; set; }

		public Color LineColor { get; set; }

		public Color EdgeColor { get; set; }

		public Color EdgeOverColor { get; set; }

		public float EdgeSize { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		#region Constructors and Destructors
		public BaseMeasurementObject(string name)
		{
			Create(name);
			OnPropertyChanged("ValueChanged");
		}

		public BaseMeasurementObject()
		{
			Create(string.Empty);
		}

		/// <summary>
		/// Runs from both constructors; Annotation is set only at the end of this call, and
		/// subclass constructors, which run afterwards, use it.
		/// </summary>
		private void Create(string name)
		{
			ID = GetID();
			Name = name;

			ResetColor();
			CreateAnnotation();
		}

		public void ResetColor()
		{
			LineColor = Measurement.Appearance.LineColor;
			EdgeColor = Measurement.Appearance.EdgeColor;
			EdgeOverColor = Measurement.Appearance.EdgeOverColor;
			EdgeSize = Measurement.Appearance.EdgeSize;
			LineWidth = Measurement.Appearance.LineWidth;
		}

		/// <summary>
		/// Lazily builds a 2500 by 2500 panel named MeasurementLayer on layer 1000, which hosts
		/// every annotation label.
		/// </summary>
		protected static MyPanel AnnotationPanel
		{
			get
			{
				if (_annotationPanel == null)
				{
					_annotationPanel = new MyPanel();
					_annotationPanel.Location = new Point(0, 0);
					_annotationPanel.Size = new Size(2500, 2500);
					_annotationPanel.Name = "MeasurementLayer";
					_annotationPanel.Layer = 1000;
				}

				return _annotationPanel;
			}
		}

		/// <summary>
		/// Builds a label showing ToString(), styled from Measurement.Appearance, hidden at first,
		/// and bound to this object as its DataSource. Because it is virtual and called from the
		/// base constructor, an override runs before the subclass constructor body has set any
		/// fields.
		/// </summary>
		protected virtual void CreateAnnotation()
		{
			MyLabel label = new MyLabel(this.ToString());
			label.Padding = new Padding(5);
			label.Font = Measurement.Appearance.AnnotationFont;
			label.BackColor = Measurement.Appearance.AnnotationBackColor;
			label.Color = Measurement.Appearance.AnnotationTextColor;
			label.BorderEnabled = Measurement.Appearance.AnnotationBorderEnabled;

			AnnotationBorder = Measurement.Appearance.AnnotationBorderColor;
			label.BorderColor = Measurement.Appearance.AnnotationBorderColor;
			label.AutoSize = true;
			label.TextAlign = ContentAlignment.TopLeft;
			label.Alpha = 1.0f;
			label.Dragable = true;
			label.DataSource = this;

			label.Parent = AnnotationPanel;
			label.Visible = false;

			// Both Move and Moved route to FixAnnotationLocation, so the label is clamped into
			// view during and after a drag; MouseUp then commits the change.
			label.MouseDoubleClick += (s, e) => OnAnnotationDoubleClick();
			label.Move += (s, e) => FixAnnotationLocation();
			label.Moved += Annotation_LocationChanged;
			label.MouseUp += label_MouseUp;

			Annotation = label;
		}
		#endregion

		#region IMeasurementObject
		public event EventHandler AnnotationDoubleClick;

		public abstract void DrawEdges(IRenderer renderer);

		public abstract void UpdateAnnotationLocation();

		/// <summary>
		/// Raised with the label as sender, not this object.
		/// </summary>
		protected void OnAnnotationDoubleClick()
		{
			AnnotationDoubleClick?.Invoke(Annotation, EventArgs.Empty);
		}

		protected virtual void Annotation_LocationChanged(object sender, EventArgs e)
		{
			FixAnnotationLocation();
		}

		#region Serialization
		public abstract void ReadXml(System.Xml.XmlReader reader);

		public abstract void WriteXml(System.Xml.XmlWriter writer);

		public abstract XmlSchema GetSchema();
		#endregion

		/// <summary>
		/// Draws a 10 by 10 oval centred on p; for the point (20, 30), its bounding box starts at
		/// (15, 25).
		/// </summary>
		public virtual void RenderEdge(IRenderer renderer, PointF p)
		{
			renderer.DrawOval(p.X - 5, p.Y - 5, 10, 10);
		}

		/// <summary>
		/// Guarded by disposed, so repeated calls do nothing; only the managed label is released,
		/// and Annotation is null afterwards.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				if (Annotation != null)
				{
					Annotation.Dispose();
					Annotation = null;
				}
			}

			disposed = true;
		}

		public abstract void StoreRelativeLocation(Size s);

		public abstract void RestoreFromRelativeLocation(Size s);

		public abstract void RotateRight();

		public abstract void RotateLeft();

		public abstract void FlipVertical();

		public abstract void FlipHorizontal();

		public abstract bool checkMouseOver(float x, float y, bool linePick);

		public virtual void Update(PointF p, Point pickOffset)
		{
			OnPropertyChanged("ValueChanged");
		}

		public virtual void Move(float dx, float dy)
		{
			OnPropertyChanged("ValueChanged");
		}

		public abstract void RenderOverlay(IRenderer renderer);

		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		protected void OnPropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		#region IDisposable
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
		#endregion

		#region Protected
		/// <summary>
		/// Selected objects draw in red, whatever LineColor holds.
		/// </summary>
		protected Color CurrentLineColor => Measurement.SelectedObjects.Contains(this) ? Color.Red : LineColor;

		/// <summary>
		/// Records the label's data-space position, then clamps the label so it lies inside the
		/// view rectangle: with a view from x 0 to 800 and a label 100 wide at x 750, x becomes
		/// 700. Sets locationChanged so the next mouse-up on the label saves state.
		/// </summary>
		public virtual void FixAnnotationLocation()
		{
			AnnotationDataPoint = Measurement.DataPointFromWindowPoint(Annotation.Location).Round();

			Rectangle viewRectangle = Measurement.ViewRectangle();
			var annotationPosition = new Point(Annotation.Location.X, Annotation.Location.Y);
			if (annotationPosition.X < viewRectangle.Left)
			{
				annotationPosition.X = viewRectangle.Left;
			}
			else if (annotationPosition.X + Annotation.ClientRectangle.Width > viewRectangle.Right)
			{
				annotationPosition.X = viewRectangle.Right - Annotation.ClientRectangle.Width;
			}
			if (annotationPosition.Y < viewRectangle.Top)
			{
				annotationPosition.Y = viewRectangle.Top;
			}
			else if (annotationPosition.Y + Annotation.ClientRectangle.Height > viewRectangle.Bottom)
			{
				annotationPosition.Y = viewRectangle.Bottom - Annotation.ClientRectangle.Height;
			}

			Annotation.Location = annotationPosition;
			locationChanged = true;
		}

		/// <summary>
		/// Set by FixAnnotationLocation and consumed by label_MouseUp, so a whole drag produces a
		/// single SaveToStack call when the button is released.
		/// </summary>
		private volatile bool locationChanged = false;
		private void label_MouseUp(object sender, MouseEventArgs e)
		{
			if (locationChanged)
			{
				locationChanged = false;
				Measurement.SaveToStack(null);
			}
		}


		/// <summary>
		/// Converts a data point to window coordinates, clamps it to the view rectangle, and
		/// converts it back, so the result stays within the visible area.
		/// </summary>
		protected PointF FixLocation(PointF location)
		{
			Rectangle viewRectangle = Measurement.ViewRectangle();
			PointF fixedPosition = Measurement.MousePointFromDataPoint(new PointF(location.X, location.Y));
			if (fixedPosition.X < viewRectangle.Left)
			{
				fixedPosition.X = viewRectangle.Left;
			}
			else if (fixedPosition.X - 1 > viewRectangle.Right)
			{
				fixedPosition.X = viewRectangle.Right;
			}

			if (fixedPosition.Y < viewRectangle.Top)
			{
				fixedPosition.Y = viewRectangle.Top;
			}
			else if (fixedPosition.Y - 1 > viewRectangle.Bottom)
			{
				fixedPosition.Y = viewRectangle.Bottom - 1;
			}

			return Measurement.DataPointFromWindowPoint(fixedPosition);
		}

		/// <summary>
		/// Solves for r along ab and s along cd; both must lie strictly between 0 and 1, so
		/// touching at an endpoint does not count. A zero denominator means the segments are
		/// parallel or collinear, and the result is false. Example: a(0,0), b(2,0), c(1,-1), d(1,1)
		/// give denominator 4 and r = s = 0.5, so true.
		/// </summary>
		public static bool linesIntersect(PointF a, PointF b, PointF c, PointF d)
		{
			var denominator = (((b.X - a.X) * (d.Y - c.Y)) - ((b.Y - a.Y) * (d.X - c.X)));
			if (denominator == 0)
			{
				return false;
			}

			float firstTest = ((a.Y - c.Y) * (d.X - c.X)) - ((a.X - c.X) * (d.Y - c.Y));

			float secondTest = ((a.Y - c.Y) * (b.X - a.X)) - ((a.X - c.X) * (b.Y - a.Y));

			var r = firstTest / denominator;
			var s = secondTest / denominator;
			return (r > 0.0 && r < 1.0) &&
				   (s > 0.0 && s < 1.000);
		}

		/// <summary>
		/// Tests the segment against a horizontal and a vertical stroke, each 20 units long and
		/// centred on (x, y), so a hit means the segment crosses within 10 units of the point along
		/// either axis.
		/// </summary>
		public static bool PointOnLine(PointF p, PointF p1, float x, float y)
		{
			return linesIntersect(p, p1, new PointF(x - 10, y), new PointF(x + 10, y))
					|| linesIntersect(p, p1, new PointF(x, y + 10), new PointF(x, y - 10));
		}

		/// <summary>
		/// Parses the "x/y" form that WriteXml produces; the text needs a slash with a number on
		/// each side.
		/// </summary>
		protected static Point PointFromString(string str)
		{
			string[] parts = str.Split('/');
			return new Point(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]));
		}

		protected static PointF PointFFromString(string str)
		{
			string[] parts = str.Split('/');
			return new PointF(Convert.ToSingle(parts[0]), Convert.ToSingle(parts[1]));
		}

		/// <summary>
		/// Rotates a point a quarter turn within Measurement.DataSize: with width 100, (10, 20)
		/// maps to (80, 10). The mirror helpers below subtract from the width or height in the same
		/// way.
		/// </summary>
		protected internal static PointF RotateRight(PointF p) => new PointF(Measurement.DataSize.Width - p.Y, p.X);

		protected internal static PointF RotateLeft(PointF p) => new PointF(p.Y, Measurement.DataSize.Height - p.X);

		protected internal static PointF FlipVertical(PointF p) => new PointF(p.X, Measurement.DataSize.Height - p.Y);

		protected internal static PointF FlipHorizontal(PointF p) => new PointF(Measurement.DataSize.Width - p.X, p.Y);
		#endregion

		#region Fields
		private string _name;

		private bool disposed;
		#endregion
	}
}
