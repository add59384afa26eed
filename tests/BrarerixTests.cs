/*
 * Checks ImageDescriptor conversions on a 3x2 picture of six known colours: bitmap to descriptor
 * and back, copies between RGB32, Y800 and the YUV types, wrapping a caller's buffer with Adapt,
 * and a per-channel lookup table applied by Algorithm.ApplyLUT_RGB32_c. Bytes copies a
 * descriptor's locked buffer out, so the tests can assert its raw layout as well as the
 * round-tripped pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using BRARERIX.Image;
using Xunit;

namespace Tests
{
	public class BrarerixTests
	{
		/// <summary>
		/// Picture and AssertPicture place Colors[i] at (i % 3, i / 3), so index 4 is black at (1,
		/// 1).
		/// </summary>
		static readonly Color[] Colors = { Color.Red, Color.Lime, Color.Blue, Color.White, Color.Black, Color.FromArgb(10, 120, 240) };

		/// <summary>3x2: Red Lime Blue / White Black (10,120,240).</summary>
		static Bitmap Picture()
		{
			var bmp = new Bitmap(3, 2, PixelFormat.Format32bppRgb);
			for (int i = 0; i < Colors.Length; i++)
				bmp.SetPixel(i % 3, i / 3, Colors[i]);
			return bmp;
		}

		static void AssertPicture(Bitmap bmp)
		{
			Assert.Equal(new Size(3, 2), bmp.Size);
			for (int i = 0; i < Colors.Length; i++)
				Assert.Equal(Colors[i].ToArgb(), bmp.GetPixel(i % 3, i / 3).ToArgb());
		}

		static unsafe byte[] Bytes(ImageDescriptor img)
		{
			using (var data = img.GetImageData(ImageLockMode.ReadOnly))
			{
				// Abs keeps the length positive when the locked data reports a negative stride;
				// the length includes any row padding.
				var bytes = new byte[Math.Abs(data.Stride) * data.Height];
				Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
				return bytes;
			}
		}

		[Fact]
		public void BitmapToDescriptorAndBackKeepsPixelsUpright()
		{
			using (var bmp = Picture())
			using (var img = new ImageDescriptor(bmp))
			using (var back = img.CreateRGB32Bitmap())
			{
				Assert.Equal(ImageType.RGB32, img.Type);
				AssertPicture(back);
				// the descriptor holds the rows bottom-up: its first pixel is the bitmap's bottom left
				Assert.Equal(new byte[] { 255, 255, 255 }, Bytes(img).Take(3));
				Bitmap cached = back;
				// Given a bitmap of the right size, the ref overload fills that same instance and
				// returns it.
				Assert.Same(back, img.CreateRGB32Bitmap(ref cached));
				AssertPicture(cached);
			}
		}

		[Fact]
		public void PixelsSurviveTheCollectorMovingTheBuffer()
		{
			using (var bmp = Picture())
				for (int i = 0; i < 64; i++)
					using (var img = new ImageDescriptor(bmp))
					{
						// Forces a collection while the descriptor is alive, 64 times, before its
						// pixels are read back.
						GC.Collect();
						using (var back = img.CreateRGB32Bitmap())
							AssertPicture(back);
					}
		}

		[Fact]
		public void CreateCopyReusesOnlyAMatchingInstance()
		{
			using (var bmp = Picture())
			{
				ImageDescriptor cached = null;
				// With cached null a new descriptor is created and stored in cached.
				var first = ImageDescriptor.CreateCopy(bmp, ref cached);
				using (var other = new Bitmap(3, 2, PixelFormat.Format32bppRgb))
				{
					// same size: the cached instance is refilled
					Assert.Same(first, ImageDescriptor.CreateCopy(other, ref cached));
					// The refilled buffer holds only 0 and 255, the blank bitmap's bytes, and none
					// of Picture's values such as 10, 120 or 240.
					Assert.All(Bytes(cached), b => Assert.True(b == 0 || b == 255));
				}
				using (var larger = new Bitmap(4, 2))
				{
					var second = ImageDescriptor.CreateCopy(larger, ref cached);
					Assert.NotSame(first, second);
					Assert.Same(second, cached);
					// the replaced instance was disposed
					Assert.ThrowsAny<Exception>(() => first.GetImageData(ImageLockMode.ReadOnly));
				}

				using (var img = new ImageDescriptor(bmp))
				using (var copy = ImageDescriptor.CreateCopy(ImageType.RGB32, img))
				using (var back = copy.CreateRGB32Bitmap())
				{
					AssertPicture(back);
					// Asking an RGB32 descriptor for its data as Y800 throws exactly Exception,
					// not a subclass.
					Assert.Throws<Exception>(() => img.GetImageData(ImageLockMode.ReadOnly, ImageType.Y800));
				}
			}
		}

		[Fact]
		public unsafe void AdaptWrapsABottomUpBuffer()
		{
			// BGRA rows, bottom row first: bottom = blue, top = red
			var buffer = new byte[] { 255, 0, 0, 255, 255, 0, 0, 255, 0, 0, 255, 255, 0, 0, 255, 255 };
			fixed (byte* p = buffer)
			{
				var img = ImageDescriptor.Adapt((IntPtr)p, 2, 2, "RGB4");
				Assert.Equal(ImageType.RGB32, img.Type);
				// The same 16 bytes read as 4x4 one-byte pixels for Y800.
				Assert.Equal(ImageType.Y800, ImageDescriptor.Adapt((IntPtr)p, 4, 4, "Y800").Type);
				using (var bmp = img.CreateRGB32Bitmap())
				{
					// The buffer's second row is the bitmap's top row, so (1, 0) is red and (0, 1)
					// blue.
					Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(1, 0).ToArgb());
					Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(0, 1).ToArgb());
				}
				// writes through the descriptor land in the caller's buffer
				using (var src = new Bitmap(2, 2, PixelFormat.Format32bppRgb))
				{
					src.SetPixel(0, 1, Color.Lime);
					img._Fill(src);
				}
				// The source's bottom-left lime lands at the buffer's start as blue 0, green 255,
				// red 0.
				Assert.Equal(new byte[] { 0, 255, 0 }, buffer.Take(3));
			}
		}

		[Fact]
		public unsafe void Rgb32ToY800GivesLuma()
		{
			using (var bmp = Picture())
			using (var img = new ImageDescriptor(bmp))
			using (var grey = ImageDescriptor.CreateCopy(ImageType.Y800, img))
			{
				Assert.Equal(ImageType.Y800, grey.Type);
				// RGB32 rows bottom-up, Y800 rows top-down: Red Lime Blue, then White Black (10,120,240)
				Assert.Equal(new byte[] { 77, 149, 29, 255, 0, 101 }, Bytes(grey));
			}
		}

		[Fact]
		public void YuvRoundTripsKeepThePictureAndTheLutMapsChannels()
		{
			using (var bmp = Picture())
			using (var img = new ImageDescriptor(bmp))
			{
				var rgb = Bytes(img);
				foreach (var type in new[] { ImageType.YUV32, ImageType.YUV8planar })
					using (var yuv = ImageDescriptor.CreateCopy(type, img))
					using (var back = ImageDescriptor.CreateCopy(ImageType.RGB32, yuv))
						Assert.All(Bytes(back).Zip(rgb, (a, b) => Math.Abs(a - b)), d => Assert.InRange(d, 0, 3));
				// the YUV types hold their rows top-down, as Y800 does
				using (var yuv = ImageDescriptor.CreateCopy(ImageType.YUV8planar, img))
				using (var grey = ImageDescriptor.CreateCopy(ImageType.Y800, yuv))
					Assert.Equal(new byte[] { 77, 149, 29, 255, 0, 101 }, Bytes(grey));
				// An identity table, so only the first and third tables change anything.
				var id = Enumerable.Range(0, 256).ToArray();
				using (var data = img.GetImageData(ImageLockMode.ReadWrite))
					Algorithm.ApplyLUT_RGB32_c(data, id.Select(v => 255 - v).ToArray(), id, id.Select(v => v / 2).ToArray());
				// Byte 0 of each pixel is blue and byte 2 red, so the first table inverted red,
				// the third halved blue, and green and the fourth byte are unchanged.
				Assert.Equal(rgb.Select((v, i) => (byte)(i % 4 == 0 ? v / 2 : i % 4 == 2 ? 255 - v : v)), Bytes(img));
			}
		}
	}
}
