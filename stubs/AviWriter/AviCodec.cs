// Stand-in for the AviWriter library (a Video-for-Windows wrapper, not to be had here): the codecs
// PluginAviCapture picks from. Three uncompressed DIB formats come first, then Motion JPEG through
// System.Drawing's JPEG encoder, whose one setting (quality) is shown in a dialog and kept in a file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace AviWriter
{
	public class AviCodec : IDisposable
	{
		static readonly string[] _names = { "Uncompressed RGB32", "Uncompressed RGB24", "Uncompressed Y800", "Motion JPEG" };

		public static IEnumerable<string> AvailableCodecs => _names;

		public AviCodec(string name)
		{
			if (Array.IndexOf(_names, name) < 0)
				throw new ArgumentException("Unknown codec: " + name);
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>JPEG quality 1..100, the Motion JPEG codec's setting.</summary>
		public int Quality { get; set; } = 75;

		public bool HasDialog => IsCompressed;

		internal bool IsCompressed => Name == _names[3];

		internal int BitCount => Name == _names[0] ? 32 : Name == _names[2] ? 8 : 24;

		public bool ShowDialog(IntPtr owner)
		{
			if (!HasDialog)
				return false;
			using (Form f = new Form { Text = Name, FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new Size(240, 80), StartPosition = FormStartPosition.CenterScreen })
			{
				NumericUpDown quality = new NumericUpDown { Minimum = 1, Maximum = 100, Value = Quality, Location = new Point(110, 12), Width = 60 };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(70, 45) };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(155, 45) };
				f.Controls.AddRange(new Control[] { new Label { Text = "Quality", Location = new Point(12, 14), Width = 90 }, quality, ok, cancel });
				f.AcceptButton = ok;
				f.CancelButton = cancel;
				if (f.ShowDialog(new Owner { Handle = owner }) != DialogResult.OK)
					return false;
				Quality = (int)quality.Value;
				return true;
			}
		}

		public void Save(string path)
		{
			File.WriteAllText(path, Quality.ToString(CultureInfo.InvariantCulture));
		}

		public void Load(string path)
		{
			int q = int.Parse(File.ReadAllText(path).Trim(), CultureInfo.InvariantCulture);
			if (q < 1 || q > 100)
				throw new InvalidDataException("Quality out of range: " + q);
			Quality = q;
		}

		/// <summary>The frame as a DIB's pixel data: the bitmap's rows in memory order (a DIB
		/// stores the bottom line first) at BitCount bits, rows padded to 4 bytes; compressed, the
		/// JPEG of the picture that DIB stands for.</summary>
		internal byte[] Encode(Bitmap bmp)
		{
			int w = bmp.Width, h = bmp.Height, bpp = BitCount / 8, stride = (w * bpp + 3) & ~3;
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			byte[] src = new byte[data.Stride * h], dib = new byte[stride * h];
			System.Runtime.InteropServices.Marshal.Copy(data.Scan0, src, 0, src.Length);
			int srcStride = data.Stride;
			bmp.UnlockBits(data);
			for (int y = 0; y < h; y++)
			{
				if (bpp == 4)
					Buffer.BlockCopy(src, y * srcStride, dib, y * stride, stride);
				else
					for (int x = 0, s = y * srcStride, d = y * stride; x < w; x++, s += 4, d += bpp)
					{
						if (bpp == 1)
							dib[d] = (byte)((src[s] * 29 + src[s + 1] * 150 + src[s + 2] * 77) >> 8);
						else
						{
							dib[d] = src[s];
							dib[d + 1] = src[s + 1];
							dib[d + 2] = src[s + 2];
						}
					}
			}
			return IsCompressed ? Jpeg(dib, w, h, stride) : dib;
		}

		byte[] Jpeg(byte[] dib, int w, int h, int stride)
		{
			using (Bitmap pic = new Bitmap(w, h, PixelFormat.Format24bppRgb))
			using (MemoryStream ms = new MemoryStream())
			{
				BitmapData data = pic.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
				for (int y = 0; y < h; y++)
					System.Runtime.InteropServices.Marshal.Copy(dib, (h - 1 - y) * stride, data.Scan0 + y * data.Stride, w * 3);
				pic.UnlockBits(data);
				EncoderParameters p = new EncoderParameters(1);
				p.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Quality);
				pic.Save(ms, Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid), p);
				return ms.ToArray();
			}
		}

		public void Dispose() { }

		class Owner : IWin32Window
		{
			public IntPtr Handle { get; set; }
		}
	}
}
