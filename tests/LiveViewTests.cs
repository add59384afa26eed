using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GraphicsGui;
using Xunit;
using LiveView = ScrollZoomWindow.ScrollZoomWindow;

namespace Tests
{
	/// <summary>
	/// One live view on a form whose own thread runs the message loop (the renderer presents
	/// through it); MyGui is static, so the class shares the one window.
	/// </summary>
	public class LiveViewWindow : IDisposable
	{
		public Form Form;
		public LiveView View;
		readonly Thread _ui;

		public LiveViewWindow()
		{
			var shown = new ManualResetEvent(false);
			_ui = new Thread(() =>
			{
				Form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = Point.Empty, ClientSize = new Size(640, 500) };
				View = new LiveView { Dock = DockStyle.Fill, Name = "Camera 1" };
				// below a bar, as in the program: the view's Top is not 0
				Form.Controls.Add(View);
				Form.Controls.Add(new Panel { Dock = DockStyle.Top, Height = 20 });
				Form.Shown += (s, e) => shown.Set();
				Application.Run(Form);
			});
			_ui.SetApartmentState(ApartmentState.STA);
			_ui.Start();
			shown.WaitOne();
		}

		public void Do(Action a) { Form.Invoke(a); }

		public void Mouse(string name, MouseButtons button, int x, int y, int delta = 0)
		{
			Do(() => typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(View, new object[] { new MouseEventArgs(button, 1, x, y, delta) }));
		}

		/// <summary>
		/// What the window shows once the zoom label has faded.
		/// </summary>
		public Bitmap Grab()
		{
			Thread.Sleep(600);
			var bmp = new Bitmap(640, 480);
			Do(() => { using (var g = Graphics.FromImage(bmp)) g.CopyFromScreen(View.PointToScreen(Point.Empty), Point.Empty, bmp.Size); });
			return bmp;
		}

		public void Dispose()
		{
			Do(() => Form.Close());
			_ui.Join();
		}
	}

	public class LiveViewTests : IClassFixture<LiveViewWindow>
	{
		readonly LiveViewWindow _w;
		readonly LiveView _v;

		public LiveViewTests(LiveViewWindow w)
		{
			_w = w;
			_v = w.View;
			_w.Do(() => { _v.IsWaiting = false; _v.Angle = 0; _v.HFlip = false; _v.VFlip = false; _v.ZoomFactor = 0; });
		}

		/// <summary>
		/// 800x600 black with a red square at the top-left and a green one at the top-right.
		/// </summary>
		static Bitmap Frame(PixelFormat format = PixelFormat.Format32bppRgb)
		{
			var bmp = new Bitmap(800, 600, format);
			using (var g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.Black);
				g.FillRectangle(Brushes.Red, 0, 0, 100, 100);
				g.FillRectangle(Brushes.Lime, 700, 0, 100, 100);
			}
			return bmp;
		}

		void Live(PixelFormat format = PixelFormat.Format32bppRgb)
		{
			_w.Do(() => { _v.Start(); _v.UpdateImage(Frame(format)); });
			Thread.Sleep(300);
		}

		static bool IsRed(Color c) { return c.R > 200 && c.G < 60 && c.B < 60; }
		static float Brightest(Bitmap bmp, Rectangle r)
		{
			float max = 0;
			for (int y = r.Top; y < r.Bottom; y++)
				for (int x = r.Left; x < r.Right; x++)
					max = Math.Max(max, bmp.GetPixel(x, y).GetBrightness());
			return max;
		}

		static bool IsWhite(Color c) { return c.R > 240 && c.G > 240 && c.B > 240; }

		[Fact]
		public void NameThenFrameFittedThenLoading()
		{
			_w.Do(() => _v.State = ScrollZoomWindow.ViewState.None);
			var none = _w.Grab();
			Assert.True(IsWhite(none.GetPixel(5, 5)));
			Assert.Equal(Color.FromArgb(64, 64, 64), none.GetPixel(320 - 30, 240));

			Live();
			var live = _w.Grab();
			Assert.Equal(0.8f, _v.ZoomFactor, 3);
			Assert.True(IsRed(live.GetPixel(5, 5)) && IsRed(live.GetPixel(75, 75)));
			Assert.Equal(Color.Black.ToArgb(), live.GetPixel(85, 85).ToArgb());
			Assert.Equal(Color.Lime.ToArgb(), live.GetPixel(634, 5).ToArgb());

			_w.Do(() => _v.End());
			Assert.True(IsWhite(_w.Grab().GetPixel(5, 5)));
		}

		[Fact]
		public void WheelZoomsAboutThePointerDragPansAndTurnsRaiseEvents()
		{
			Live();
			_w.Grab();
			int zoomed = 0, changed = 0;
			_v.ZoomChanged += (s, e) => zoomed++;
			_v.DisplayParamsChanged += (s, e) => changed++;
			PointF under = _v.DataPointFromWindowPoint(new PointF(100, 100));
			_w.Mouse("OnMouseWheel", MouseButtons.None, 100, 100, 120);
			Assert.Equal(0.96f, _v.ZoomFactor, 3);
			Assert.Equal(under, _v.DataPointFromWindowPoint(new PointF(100, 100)));
			Assert.Equal(1, zoomed);

			PointF origin = _v.DrawingOrigin;
			_w.Mouse("OnMouseDown", MouseButtons.Right, 300, 300);
			_w.Mouse("OnMouseMove", MouseButtons.Right, 290, 295);
			Assert.Equal(new PointF(origin.X - 10, origin.Y - 5), _v.DrawingOrigin);

			_w.Do(() => { _v.Angle = 90; _v.HFlip = true; });
			Assert.Equal(new Size(600, 800), _v.DataSize);
			Assert.True(changed >= 4);
			// turned a quarter and mirrored: the picture is 600 data pixels wide
			var turned = _w.Grab();
			int left = (int)_v.WindowPointFromDataPoint(PointF.Empty).X, right = left + (int)(600 * _v.ZoomFactor);
			Assert.True(IsWhite(turned.GetPixel(left - 5, 240)) && IsWhite(turned.GetPixel(right + 5, 240)));
			Assert.False(IsWhite(turned.GetPixel(left + 5, 240)) || IsWhite(turned.GetPixel(right - 5, 240)));
		}

		/// <summary>
		/// Data points are pixels of the picture as shown: the mapping is inverse at any zoom,
		/// pan and angle, and the red square's centre is drawn where it maps to.
		/// </summary>
		[Fact]
		public void ControllerMapsWindowAndDataPointsBothWays()
		{
			Live();
			_w.Do(() => { _v.ZoomFactor = 3f; _v.Angle = 270; });
			_w.Mouse("OnMouseDown", MouseButtons.Right, 100, 100);
			_w.Mouse("OnMouseMove", MouseButtons.Right, 130, 80);
			var p = new PointF(123.5f, 456.25f);
			PointF back = _v.DataPointFromWindowPoint(_v.WindowPointFromDataPoint(p));
			Assert.Equal(p.X, back.X, 3);
			Assert.Equal(p.Y, back.Y, 3);

			_w.Do(() => { _v.Angle = 0; _v.ZoomFactor = 2f; });
			_w.Mouse("OnMouseDown", MouseButtons.Right, 100, 100);
			_w.Mouse("OnMouseMove", MouseButtons.Right, 1000, 1000);
			PointF red = _v.WindowPointFromDataPoint(new PointF(50, 50));
			Assert.Equal(new PointF(100, 100), red);
			Assert.True(IsRed(_w.Grab().GetPixel(100, 100)));
		}

		[Fact]
		public void OverlayAndGuiDrawnOnTopAndGadgetDraggable()
		{
			Live();
			EventHandler<LiveView.OverlayUpdateEventArgs> overlay = (s, e) =>
			{
				e.Renderer.Color = Color.Magenta;
				e.Renderer.DrawFilledRectangle(200, 200, 100, 100);
				// the clear colour is not a draw colour
				e.Renderer.ClearColor = Color.Black;
				e.Renderer.DrawFilledRectangle(400, 100, 50, 50);
			};
			_v.OverlayUpdate += overlay;
			var panel = new MyPanel { Layer = 1000, Size = new Size(640, 480) };
			var gadget = new MyLabel("drag") { Parent = panel, Location = new Point(250, 250), Size = new Size(100, 100), BackColor = Color.Blue, Dragable = true };
			int moved = 0;
			gadget.Moved += (s, e) => moved++;
			try
			{
				var shot = _w.Grab();
				Assert.Equal(Color.Magenta.ToArgb(), shot.GetPixel(220, 220).ToArgb());
				Assert.Equal(Color.Magenta.ToArgb(), shot.GetPixel(420, 120).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), shot.GetPixel(280, 280).ToArgb());

				_w.Mouse("OnMouseDown", MouseButtons.Left, 260, 260);
				_w.Mouse("OnMouseMove", MouseButtons.Left, 460, 300);
				_w.Mouse("OnMouseUp", MouseButtons.Left, 460, 300);
				Assert.Equal(new Point(450, 290), gadget.Location);
				Assert.Equal(1, moved);
				Assert.Equal(Color.Blue.ToArgb(), _w.Grab().GetPixel(500, 350).ToArgb());
			}
			finally
			{
				_v.OverlayUpdate -= overlay;
				gadget.Dispose();
				panel.Dispose();
			}
		}

		[Fact]
		public void WaitingShowsTheProgressBar()
		{
			_w.Do(() => { _v.Start(); _v.UpdateImage(new Bitmap(640, 480, PixelFormat.Format32bppRgb)); });
			// the bar's white border: centred, 75 pixels above the middle
			var bar = new Rectangle(240, 160, 160, 35);
			_w.Do(() => _v.IsWaiting = true);
			Assert.True(Brightest(_w.Grab(), bar) > 0.5f);
			_w.Do(() => _v.IsWaiting = false);
			Assert.True(Brightest(_w.Grab(), bar) < 0.1f);
		}

		/// <summary>
		/// Frames of other pixel formats (image files are 24 bits) are converted for the textures,
		/// and a frame of a new size is fitted anew.
		/// </summary>
		[Fact]
		public void OtherFormatsAndSizesAreShown()
		{
			Live(PixelFormat.Format24bppRgb);
			Assert.True(IsRed(_w.Grab().GetPixel(40, 40)));
			_w.Do(() => _v.UpdateImage(new Bitmap(320, 480, PixelFormat.Format24bppRgb)));
			var shot = _w.Grab();
			Assert.Equal(1f, _v.ZoomFactor, 3);
			Assert.Equal(Color.Black.ToArgb(), shot.GetPixel(170, 240).ToArgb());
			Assert.True(IsWhite(shot.GetPixel(150, 240)));
		}

		/// <summary>
		/// A texture's data goes only into a bitmap with its pixel size: a grey texture does not
		/// write into a 32-bit bitmap.
		/// </summary>
		[Fact]
		public void TextureDataNeedsABitmapOfTheTexturesFormat()
		{
			using (var r = new BRARERIX.Graphics.Renderer())
			{
				var grey = r.CreateTexture(8, 8, BRARERIX.Graphics.PixelFormat.PY800, BRARERIX.Graphics.TextureFlags.DEFAULT);
				Assert.Throws<Exception>(() => grey.GetData(new Bitmap(8, 8, PixelFormat.Format32bppArgb)));
				var rgb = r.CreateTexture(8, 8, BRARERIX.Graphics.PixelFormat.RGB32, BRARERIX.Graphics.TextureFlags.DEFAULT);
				Assert.True(rgb.GetData(new Bitmap(8, 8, PixelFormat.Format32bppArgb)));
				Assert.True(rgb.GetData(new Bitmap(8, 8, PixelFormat.Format32bppRgb)));
			}
		}

		[Fact]
		public void AFrameOfTheSameSizeInAnotherFormatIsShown()
		{
			Live(PixelFormat.Format24bppRgb);
			_w.Do(() => _v.UpdateImage(Frame()));
			var shot = _w.Grab();
			Assert.True(IsRed(shot.GetPixel(5, 5)));
			Assert.Equal(Color.Lime.ToArgb(), shot.GetPixel(634, 5).ToArgb());
		}
	}

	public class LiveViewDisposeTests
	{
		/// <summary>
		/// A disposed view leaves nothing running.
		/// </summary>
		[Fact]
		public void DisposeStopsTheTimer()
		{
			var view = new LiveView();
			view.Dispose();
			var timer = (System.Threading.Timer)typeof(LiveView).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
			// its GUI layer would be drawn over later views
			((MyPanel)typeof(LiveView).GetField("_scrollZoomPanel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view)).Dispose();
			Assert.Throws<ObjectDisposedException>(() => timer.Change(16, -1));
		}
	}
}
