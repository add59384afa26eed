/*
 * Draws onto plain bitmaps through GDIRenderer and GDITexture and checks the result by sampling
 * pixels. Each drawing test wraps a bitmap with FromImage, sets Color, LineWidth or Alpha, draws,
 * and disposes the renderer before reading pixels. One test holds the private _gfxlock to show
 * that drawing waits for it.
 */
using System.Drawing;
using System.Reflection;
using System.Threading;
using PluginInterface;
using Xunit;

namespace Tests
{
	public class PluginInterfaceTests
	{
		/// <summary>
		/// Each channel may be off by less than 40, so antialiased or blended pixels still match:
		/// (230, 20, 10) counts as Red.
		/// </summary>
		static bool Near(Color c, Color want) { return System.Math.Abs(c.R - want.R) < 40 && System.Math.Abs(c.G - want.G) < 40 && System.Math.Abs(c.B - want.B) < 40; }

		[Fact]
		public void GDIRendererDrawsOntoTheImageWhereAsked()
		{
			var bmp = new Bitmap(200, 200);
			using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Black);
			var r = GDIRenderer.FromImage(bmp);
			r.Color = Color.Red;
			r.LineWidth = 3;
			r.DrawLine(10, 10, 60, 10);
			r.DrawRectangle(new RectangleF(10, 30, 50, 20));
			r.Color = Color.Lime;
			r.DrawOval(80, 10, 40, 40);
			r.DrawPolygon(new[] { new PointF(140, 10), new PointF(190, 10), new PointF(190, 60) });
			var texBmp = new Bitmap(20, 10);
			using (var g = Graphics.FromImage(texBmp)) g.Clear(Color.Blue);
			r.DrawTexture(r.CreateTexture(texBmp, false), 20, 100);
			r.Color = Color.White;
			r.DrawText("XXXX", 100, 100, r.LoadFont("Arial", 20, FontStyle.Bold));
			r.Dispose();

			Assert.True(Near(bmp.GetPixel(35, 10), Color.Red));
			Assert.True(Near(bmp.GetPixel(10, 40), Color.Red));
			// (35, 40) is the middle of the 50x20 rectangle at (10, 30), so black there shows
			// DrawRectangle only outlines.
			Assert.True(Near(bmp.GetPixel(35, 40), Color.Black));
			Assert.True(Near(bmp.GetPixel(100, 30), Color.Lime));
			Assert.True(Near(bmp.GetPixel(180, 20), Color.Lime));
			// The oval's box centres on (100, 30), so lime there shows DrawOval fills; (180, 20)
			// lies above the triangle's edge y = x - 130 and (150, 50) below it.
			Assert.True(Near(bmp.GetPixel(150, 50), Color.Black));
			Assert.True(Near(bmp.GetPixel(30, 105), Color.Blue));
			Assert.True(Near(bmp.GetPixel(45, 105), Color.Black));
			Assert.True(Near(bmp.GetPixel(30, 95), Color.Black));
			int white = 0;
			for (int x = 100; x < 200; x++) for (int y = 100; y < 140; y++) if (bmp.GetPixel(x, y).R > 200) white++;
			Assert.True(white > 50);
		}

		[Fact]
		public void GDIRendererScalesATextureDrawnAtAnotherSizeWithAlpha()
		{
			var bmp = new Bitmap(200, 100);
			using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Black);
			var texBmp = new Bitmap(20, 10);
			using (var g = Graphics.FromImage(texBmp)) { g.Clear(Color.Blue); g.FillRectangle(Brushes.Red, 10, 0, 10, 10); }
			var r = GDIRenderer.FromImage(bmp);
			var tex = r.CreateTexture(texBmp, false);
			r.Color = Color.White;
			// At 40x20, twice its size, blue spans x 10..29 and red 30..49, so x + 5 and x + 35
			// land in each half.
			r.DrawTexture(tex, 10, 10, 40, 20);
			r.Alpha = 0.6f;
			r.DrawTexture(tex, 110, 10, 40, 20);
			r.Dispose();

			foreach (int x in new[] { 10, 110 })
			{
				Color left = bmp.GetPixel(x + 5, 25), right = bmp.GetPixel(x + 35, 25);
				Assert.True(left.B > 100 && left.R < 40, x + ": " + left);
				Assert.True(right.R > 100 && right.B < 40, x + ": " + right);
			}
		}

		[Fact]
		public void GDIRendererDrawsOvalAndPolygonUnderItsLock()
		{
			var bmp = new Bitmap(100, 100);
			var r = GDIRenderer.FromImage(bmp);
			r.Color = Color.Lime;
			object gfxlock = typeof(GDIRenderer).GetField("_gfxlock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(r);
			var oval = new Thread(() => r.DrawOval(10, 10, 30, 30));
			var polygon = new Thread(() => r.DrawPolygon(new[] { new PointF(50, 50), new PointF(90, 50), new PointF(90, 90) }));
			lock (gfxlock)
			{
				oval.Start();
				polygon.Start();
				// another draw or a resize holds the renderer: both wait for it
				Assert.False(oval.Join(300));
				// The 300 ms wait already gave the polygon thread time to run, so a zero timeout
				// just checks it is still blocked.
				Assert.False(polygon.Join(0));
			}
			oval.Join();
			polygon.Join();
			r.Dispose();
			Assert.True(Near(bmp.GetPixel(25, 25), Color.Lime));
			Assert.True(Near(bmp.GetPixel(85, 60), Color.Lime));
		}

		[Fact]
		public void GDITextureReleasesTheBitmapItsNewContentReplaces()
		{
			var old = new Bitmap(10, 10);
			var tex = new GDITexture(old);
			var next = new Bitmap(20, 10);
			tex.UpdateContent(next);
			Assert.Equal(new Size(20, 10), tex.Size);
			// Reading Width of a disposed Bitmap throws ArgumentException, so this shows
			// UpdateContent released the old bitmap.
			Assert.Throws<System.ArgumentException>(() => old.Width);
			tex.Free();
		}
	}
}
