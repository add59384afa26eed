/*
 * Creates BitmapImageSource instances for the one source it advertises, which is named by a
 * localized string. CreateSource opens the given name directly when it is an existing file.
 * Otherwise it asks the user for an image through an open-file dialog whose filter is built from
 * the installed GDI+ image encoders. The constructor points LocalizationManager at Localization's
 * resource manager before it reads that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing.Imaging;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using Util;

namespace ImageSource
{
    /// <summary>
    /// This class creates bitmap image sources from image files.
    /// </summary>
    public class BitmapImageSourceFactory : ImageSourceFactory
    {
        private string _deviceName = string.Empty;
        public  BitmapImageSourceFactory()
        {
            LocalizationManager.Resource = Localization.ResourceManager;
            _deviceName = LocalizationManager.GetString("Import_Image");
        }

        public string GetDeviceSerialNumber(string name)
        {
            return string.Empty;
        }

        private string FileFilter
        {
            get
            {
                // Builds a pipe-separated filter of description|pattern pairs, one pair per
                // encoder, plus a final entry that combines all the patterns.
                string filter = string.Empty;
                ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
                string sep = string.Empty;
                string ext = string.Empty;
                foreach (ImageCodecInfo c in codecs)
                {
                    // Drops the first eight characters and renames the codec; for example
                    // "Built-in JPEG Codec" becomes " JPEG Codec", then "JPEG Files" after Replace
                    // and Trim.
                    string codecName = c.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                    // sep is empty for the first pair, so the filter does not begin with '|'.
                    filter = String.Format("{0}{1}{2} ({3})|{3}", filter, sep, codecName, c.FilenameExtension);
                    // Each pattern is followed by ';', so the combined list ends with one too,
                    // e.g. "*.BMP;*.DIB;*.RLE;*.JPG;...;".
                    ext = ext + c.FilenameExtension + ";";
                    sep = "|";
                }
                filter = String.Format("{0}{1}{2} ({3})|{3}", filter, sep, "All Documents", ext);
                return filter;
            }
        }

        public ImageSource CreateSource(string name, ImageSourceEventContext context)
        {
            // An existing path skips the dialog entirely; any other name, including the advertised
            // source name unless such a file exists, opens the dialog.
            if (File.Exists(name))
            {
                return new BitmapImageSource(name, context);
            }
            else
            {
                OpenFileDialog fileDlg = new OpenFileDialog();
                fileDlg.Multiselect = true;
                fileDlg.DefaultExt = "jpg";
                fileDlg.Filter = FileFilter;
                fileDlg.FilterIndex = 0;
                fileDlg.AddExtension = true;
                fileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                fileDlg.RestoreDirectory = true;
                fileDlg.Title = _deviceName;
                if (fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return new BitmapImageSource(fileDlg.FileName, context);
                }
                else
                {
                    // Cancelling the dialog throws a plain Exception, so callers must treat an
                    // exception here as meaning no source was created.
                    throw new System.Exception();
                }
            }
        }

        public IEnumerable<string> Sources
        {
            get
            {
                // Exactly one entry: the localized name read in the constructor.
                return new List<string>()
                {
                    _deviceName,
                };
            }
        }
        public event System.EventHandler<DeviceListChangedEventArgs> DeviceListChanged;

    }
}
