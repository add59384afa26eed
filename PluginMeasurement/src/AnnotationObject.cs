/*
 * Places a movable text label on the measurement view and lets the user edit it in place. The
 * label is a styled, draggable text box built in CreateAnnotation. Double-clicking it hides it and
 * overlays a plain TextBox on ScrollAndZoomWindow, whose edits are copied back live. When the
 * label loses focus, it is shown again and the editor is disposed. Dragging the label converts its
 * window position to a data point and passes it to the base Update, while this class's own Update
 * override does nothing. ScrollAndZoomWindow must be set before the first double-click, because it
 * parents the editor.
 */
namespace PluginMeasurement
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.Xml;

	using GraphicsGui;
	using Rendering;
	using PluginInterface;

	public class AnnotationObject : VertexListObject
	{
		TextBox _txtBox;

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

		public Control ScrollAndZoomWindow { get; set; }

		/// <summary>
		/// Both vertices start at the given point and are later moved together from the label's
		/// position.
		/// </summary>
		public AnnotationObject(PointF a) : base("Annotation", new[] { a, a })
		{
			Annotation.Moved += Annotation_LocationChanged;
		}

		public AnnotationObject() : base("Annotation", new[] { PointF.Empty, PointF.Empty })
		{
			Annotation.Moved += Annotation_LocationChanged;
		}

		protected override void CreateAnnotation()
		{
			MyTextBox textBox = new MyTextBox("Enter Text");
			textBox.Parent = AnnotationPanel;
			textBox.Padding = new Padding(5);

			textBox.Font = Measurement.Appearance.AnnotationFont;
			textBox.BackColor = Measurement.Appearance.AnnotationBackColor;
			textBox.Color = Measurement.Appearance.AnnotationTextColor;
			textBox.BorderEnabled = Measurement.Appearance.AnnotationBorderEnabled;
			AnnotationBorder = Measurement.Appearance.AnnotationBorderColor;
			textBox.BorderColor = Measurement.Appearance.AnnotationBorderColor;
			textBox.AutoSize = true;
			textBox.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			textBox.Alpha = 1;
			textBox.Dragable = true;
			textBox.Moved += Annotation_LocationChanged;
			Annotation = textBox;

			InitAnnotationTextBox(this);
		}

		/// <summary>
		/// Text is written before the base content, and ReadXml reads it back in the same order, so
		/// the two must change together.
		/// </summary>
		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString("Text", Annotation.Text);

			base.WriteXml (writer);
		}

		public override void ReadXml(XmlReader reader)
		{
			string text = reader.ReadElementString();
			base.ReadXml (reader);

			// After loading, the edit handlers are attached with the live view as parent window,
			// and then the saved text is restored.
			InitTextBox(PluginManager.Context.LiveView);

			Annotation.Text = text;
		}

		public void InitTextBox(Control scrollZoomWindow)
		{
			ScrollAndZoomWindow = scrollZoomWindow;

			InitAnnotationTextBox(this);
		}

		public bool IsEdit { get; private set; }

		void InitAnnotationTextBox(AnnotationObject obj)
		{
			obj.Annotation.MouseDoubleClick += delegate (object s, MouseEventArgs a) 
			{
				obj.IsEdit = true;

				obj.Annotation.Visible = false;

				// The editor is created once and reused until the label loses focus and it is
				// disposed.
				if (_txtBox == null) 
				{
					_txtBox = new TextBox();
					_txtBox.Parent = ScrollAndZoomWindow;
					
				}
	
				_txtBox.Text = obj.Annotation.Text;
				_txtBox.Multiline = true;
				_txtBox.Location = obj.Annotation.Location;
				_txtBox.Visible = true;
				_txtBox.Size = new Size(obj.Annotation.ClientRectangle.Width, obj.Annotation.ClientRectangle.Height);
				_txtBox.SelectAll();
				_txtBox.Focus();

				// Each keystroke in the editor is copied into the auto-sized label at once, so the
				// label resizes and the SizeChanged handler below resizes the editor to match.
				_txtBox.TextChanged += (s2, e2) => 
				{
					obj.Annotation.Text = _txtBox.Text;
				};

				_txtBox.LostFocus += (s2, e2) => 
				{
					_txtBox.Visible = false;

					ScrollAndZoomWindow.Focus();
				};
			};

			obj.Annotation.LocationChanged += delegate (object s2, EventArgs a2) 
			{
				if (_txtBox != null) 	
				{
					_txtBox.Invoke(new MethodInvoker(() => 
					{
						_txtBox.Location = obj.Annotation.Location;
					})
								);
				}
			};

			obj.Annotation.LostFocus += (s, a) =>
			{
				obj.IsEdit = false;

				if (_txtBox != null)
				{
					if (obj.Annotation != null)
					{
						obj.Annotation.Visible = true;
					}

					// Disposal is queued on the window's thread and checks _txtBox again, since
					// the field is read anew when the queued call runs.
					ScrollAndZoomWindow.Invoke(new MethodInvoker(() => 
					{
						if (_txtBox != null)
						{
							_txtBox.Dispose();
							_txtBox = null;
						}

						ScrollAndZoomWindow.Focus();
					}));

				}
			};

			obj.Annotation.GotFocus += (s, a) =>
			{
				// Focusing the label makes this object the only selection.
				Measurement.SelectedObjects = new List<BaseMeasurementObject>() { obj };
			};

			obj.Annotation.SizeChanged += delegate (object s, EventArgs a) 
			{
				if (_txtBox != null) 	
				{
					if ((_txtBox.Size.Width != obj.Annotation.ClientRectangle.Width) || 
					    (_txtBox.Size.Height != obj.Annotation.ClientRectangle.Height)) 	
					{
						_txtBox.Invoke(new MethodInvoker(() => 
						{
							_txtBox.Size = new Size(obj.Annotation.ClientRectangle.Width, obj.Annotation.ClientRectangle.Height);
						}));
					}
				}
			};
		}

		public override void RotateRight()
		{
			base.RotateRight();

			// After the base transform, the label's location goes through the same rotation and is
			// passed to the base Update with no pick offset.
			base.Update(RotateRight(new PointF(Annotation.Location.X, Annotation.Location.Y)), Point.Empty);
		}

		public override void RotateLeft()
		{
			base.RotateLeft();

			base.Update(RotateLeft(new PointF(Annotation.Location.X, Annotation.Location.Y)), Point.Empty);
		}

		public override void FlipVertical()
		{
			base.FlipVertical();

			base.Update(FlipVertical(new PointF(Annotation.Location.X, Annotation.Location.Y)), Point.Empty);
		}

		public override void FlipHorizontal()
		{
			base.FlipHorizontal();

			base.Update(FlipHorizontal(new PointF(Annotation.Location.X, Annotation.Location.Y)), Point.Empty);
		}

		/// <summary>
		/// Left empty, so the vertices move only through the base.Update calls made from the
		/// label's position.
		/// </summary>
		public override void Update(PointF p, Point pickOffset)
		{																		   
		}

		/// <summary>
		/// A hit is reported when the point lies inside the label's client rectangle, which
		/// WinForms places at 0,0 with the control's size.
		/// </summary>
		public override bool checkMouseOver(float x, float y, bool linePick)
		{																		
			return Annotation.ClientRectangle.IntersectsWith(new Rectangle((int)x, (int)y, 1, 1));
		}

		/// <summary>
		/// Nothing is drawn here because the label control itself is the visible part.
		/// </summary>
		public override void RenderOverlay(IRenderer renderer)
		{
		}

		protected override void Annotation_LocationChanged(object sender, EventArgs e)
		{
			FixAnnotationLocation();

			PointF p = Measurement.DataPointFromWindowPoint(new PointF(Annotation.Location.X, Annotation.Location.Y));
			// The pick is set to MOVE_ALL before base.Update receives the data point converted
			// from the label's window position.
			_pickedIndex = MOVE_ALL;
			base.Update(p, Point.Empty);
		}
	}
}
