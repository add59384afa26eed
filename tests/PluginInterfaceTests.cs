using System.Drawing;
using PluginInterface;
using Xunit;

namespace Tests
{
	public class PluginInterfaceTests
	{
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
			Assert.True(Near(bmp.GetPixel(35, 40), Color.Black));
			Assert.True(Near(bmp.GetPixel(100, 30), Color.Lime));
			Assert.True(Near(bmp.GetPixel(180, 20), Color.Lime));
			Assert.True(Near(bmp.GetPixel(150, 50), Color.Black));
			Assert.True(Near(bmp.GetPixel(30, 105), Color.Blue));
			Assert.True(Near(bmp.GetPixel(45, 105), Color.Black));
			Assert.True(Near(bmp.GetPixel(30, 95), Color.Black));
			int white = 0;
			for (int x = 100; x < 200; x++) for (int y = 100; y < 140; y++) if (bmp.GetPixel(x, y).R > 200) white++;
			Assert.True(white > 50);
		}
	}
}
