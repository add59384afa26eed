/*
 * Exercises the Util helpers: logging, XML config, XML serialization, file-name rules, language
 * selection, form localization, and turning, cropping and copying bitmaps. File tests work in
 * fresh folders from TempDir, localization reads from Strings, and image tests use a 4x2 bitmap
 * read back by CornerColors as a four-letter code. Some tests change process-wide state (Log's
 * _initialized flag, the current directory, the UI culture, LocalizationManager.Resource);
 * directory and culture are put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using Util;
using Xunit;

namespace Tests
{
	public class UtilTests
	{
		/// <summary>
		/// GetString answers only from Values and returns null for any other name, so the test
		/// decides every string LocalizationManager sees.
		/// </summary>
		class Strings : ResourceManager
		{
			public Dictionary<string, string> Values = new Dictionary<string, string>();
			public override string GetString(string name) { string s; return Values.TryGetValue(name, out s) ? s : null; }
		}

		/// <summary>
		/// Keys are the form's Name, an underscore, then a name: Dialog__ok uses the button's Name,
		/// while _item has no Name and is not in Controls, so Dialog__item can match only its field
		/// name.
		/// </summary>
		class Dialog : Form
		{
			Button _ok = new Button { Name = "_ok" };
			ToolStripMenuItem _item = new ToolStripMenuItem();
			public Dialog() { Name = "Dialog"; Controls.Add(_ok); }
			public string OkText { get { return _ok.Text; } }
			public string ItemText { get { return _item.Text; } }
		}

		/// <summary>
		/// A GUID in N format gives a new folder on each call, so tests never see each other's
		/// files.
		/// </summary>
		static string TempDir()
		{
			var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void LogWritesTheLogFile()
		{
			var dir = TempDir();
			// Init works once a process; a test that opened the program's window has done it
			typeof(Log).GetField("_initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
			Log.Init(dir);
			Log.WriteLine("hello {0}", 42);
			var text = File.ReadAllText(Path.Combine(dir, "log.txt"));
			Assert.Contains("--- Session Started ---", text);
			Assert.Contains("hello 42", text);
		}

		[Fact]
		public void XmlConfigRoundTripsThroughTheFile()
		{
			var file = Path.Combine(TempDir(), "config.xml");
			// Each XmlConfig is a separate instance on one file, so reading 3 through a third
			// shows the second write replaced 2.5 on disk.
			new XmlConfig(file).SetValue("View", "Zoom", 2.5);
			new XmlConfig(file).SetValue("View", "Zoom", 3);
			var config = new XmlConfig(file);
			Assert.Equal("3", config.GetValue("/config/View/Zoom", "none"));
			Assert.Equal(3, config.GetValueInt("/config/View/Zoom", 0));
			Assert.Equal("none", config.GetValue("/config/View/Angle", "none"));
			Assert.Equal(7, config.GetValueInt("/config/View/Angle", 7));
		}

		public class Item { public string Name; public int Count; }

		[Fact]
		public void SerializationRoundTripAndFileNames()
		{
			var dir = TempDir();
			var file = Path.Combine(dir, "a.xml");
			Serialization.SerializeToXML(typeof(Item), new Item { Name = "x", Count = 3 }, file);
			var item = (Item)Serialization.DeserializeFromXML(typeof(Item), file);
			Assert.Equal("x", item.Name);
			Assert.Equal(3, item.Count);

			Assert.Equal(Path.Combine(dir, "b.png"), Serialization.UpdateFilename(Path.Combine(dir, "b.png")));
			File.WriteAllText(Path.Combine(dir, "a (1).csv"), "");
			// a.xml from above takes the name a and a (1).csv takes a (1), so the expected first
			// free name for a.png is a (2).png.
			Assert.Equal(Path.Combine(dir, "a (2).png"), Serialization.UpdateFilename(Path.Combine(dir, "a.png")));
			// a bare name is in the current folder
			var cwd = Environment.CurrentDirectory;
			Environment.CurrentDirectory = dir;
			try { Assert.Equal("a (2).png", Serialization.UpdateFilename("a.png")); }
			finally { Environment.CurrentDirectory = cwd; }

			Assert.True(Serialization.IsValidFilename("image 1.png"));
			Assert.False(Serialization.IsValidFilename(""));
			Assert.False(Serialization.IsValidFilename("..\\x.png"));
			Assert.False(Serialization.IsValidFilename("a/b.png"));
		}

		[Fact]
		public void SelectLanguageFallsBackToEnglishForAnUnknownName()
		{
			var ui = System.Threading.Thread.CurrentThread.CurrentUICulture;
			try
			{
				Assert.True(LocalizationManager.SelectLanguage("de-DE"));
				Assert.Equal("de-DE", LocalizationManager.SelectedLanguage);
				// A Windows Forms Timer ticks through the message loop the modal message runs, so
				// it closes the message while SelectLanguage still waits.
				using (var t = new Timer { Interval = 50 })
				{
					// closes the "not supported" message
					t.Tick += (s, e) => { var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"); if (box != null) box.DialogResult = DialogResult.OK; };
					t.Start();
					Assert.False(LocalizationManager.SelectLanguage("xx-Unknown"));
				}
				Assert.Equal("en-US", LocalizationManager.SelectedLanguage);
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentUICulture = ui;
			}
		}

		[Fact]
		public void LocalizationSetsControlsAndFields()
		{
			var strings = new Strings();
			strings.Values["Dialog_Dialog"] = "Title";
			strings.Values["Dialog__ok"] = "OK!";
			strings.Values["Dialog__item"] = "Item";
			strings.Values["Key"] = "Value";
			LocalizationManager.Resource = strings;
			Assert.Equal("Value", LocalizationManager.GetString("Key"));
			using (var dialog = new Dialog())
			{
				LocalizationManager.UpdateControl(dialog);
				Assert.Equal("Title", dialog.Text);
				Assert.Equal("OK!", dialog.OkText);
				Assert.Equal("Item", dialog.ItemText);
			}
		}

		static Bitmap Corners()
		{
			// 4x2: red top-left, green top-right, blue bottom-left, white bottom-right
			var bmp = new Bitmap(4, 2, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Black);
			bmp.SetPixel(0, 0, Color.Red);
			bmp.SetPixel(3, 0, Color.Lime);
			bmp.SetPixel(0, 1, Color.Blue);
			bmp.SetPixel(3, 1, Color.White);
			return bmp;
		}

		static string CornerColors(Bitmap bmp)
		{
			// W is checked first because white also has R above 128; black or dim pixels give a
			// dot.
			Func<int, int, string> c = (x, y) => { var p = bmp.GetPixel(x, y); return p.R > 128 && p.G > 128 ? "W" : p.R > 128 ? "R" : p.G > 128 ? "G" : p.B > 128 ? "B" : "."; };
			return c(0, 0) + c(bmp.Width - 1, 0) + c(0, bmp.Height - 1) + c(bmp.Width - 1, bmp.Height - 1);
		}

		[Theory]
		// the callers pass !VFlip, so vFlip = true keeps the picture upright
		[InlineData(0, true, false, 4, "RGBW")]
		[InlineData(0, false, false, 4, "BWRG")]
		[InlineData(0, true, true, 4, "GRWB")]
		[InlineData(180, true, false, 4, "WBGR")]
		[InlineData(90, true, false, 2, "BRWG")]
		[InlineData(270, true, false, 2, "GWRB")]
		public void TransformBitmapTurnsAndFlips(float angle, bool vFlip, bool hFlip, int width, string corners)
		{
			using (var src = Corners())
			using (var r = ImageUtil.TransformBitmap(src, angle, vFlip, hFlip))
			{
				// At 90 and 270 the 4x2 picture becomes 2x4; at 90 bottom-left blue moves to
				// top-left and red to top-right, a clockwise turn, and 270 turns the other way.
				Assert.Equal(width, r.Width);
				Assert.Equal(corners, CornerColors(r));
			}
		}

		[Fact]
		public void CropImageCopiesTheRegion()
		{
			using (var src = Corners())
			using (var r = ImageUtil.CropImage(src, new Rectangle(2, 1, 2, 1)))
			{
				Assert.Equal(new Size(2, 1), r.Size);
				// The region is source x 2..3 on row 1, so result (1, 0) is the white corner (3,
				// 1) and (0, 0) is black (2, 1).
				Assert.Equal(Color.White.ToArgb(), r.GetPixel(1, 0).ToArgb());
				Assert.Equal(Color.Black.ToArgb(), r.GetPixel(0, 0).ToArgb());
			}
			Assert.ThrowsAny<Exception>(() => ImageUtil.CropImage(new Bitmap(2, 2), Rectangle.Empty));
		}

		[Fact]
		public void CopyBitmapOwnsItsPixelsAndKeepsFormatAndResolution()
		{
			var inMemory = new Bitmap(4, 2);
			var scanned = new Bitmap(4, 2, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			scanned.SetResolution(300, 300);
			foreach (var src in new[] { inMemory, scanned })
			{
				src.SetPixel(1, 1, Color.Red);
				// Turning the source pixel blue after copying must leave the copy red; the 24bpp
				// bitmap at 300 dpi checks format and resolution carry over.
				var copy = ImageUtil.CopyBitmap(src);
				src.SetPixel(1, 1, Color.Blue);
				Assert.Equal(Color.Red.ToArgb(), copy.GetPixel(1, 1).ToArgb());
				Assert.Equal(new object[] { src.Size, src.PixelFormat, src.HorizontalResolution }, new object[] { copy.Size, copy.PixelFormat, copy.HorizontalResolution });
			}
		}
	}
}
