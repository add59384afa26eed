/*
 * Holds the default colours, sizes and font used to draw measurement overlays, and saves them to
 * or loads them from XML through IXmlSerializable. WriteXml emits one element per setting in a
 * fixed order, and ReadXml reads them back by position with ReadElementString, so both methods
 * must keep the same element order. Colours are stored as their Name strings and the font as one
 * slash-separated string.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PluginMeasurement
{
    public class OverlayAppearance : IXmlSerializable
    {
        // Settings used to draw overlay on the screen.
        public int LineWidth { get; set; }
        public float EdgeSize { get; set; }
        public Color LineColor { get; set; }
        public Color EdgeColor { get; set; }
        public Color EdgeOverColor { get; set; }
        public Font AnnotationFont { get; set; }
        public Color AnnotationTextColor { get; set; }
        public Color AnnotationBackColor { get; set; }
        public Color AnnotationBorderColor { get; set; }
        public bool AnnotationBorderEnabled { get; set; }

        /// <summary>
        /// A new instance starts with these values, and they remain for any setting that ReadXml
        /// does not reach.
        /// </summary>
        public OverlayAppearance()
        {
            // Sensible defaults
            LineWidth = 2;
            EdgeSize = 10.0f;
            LineColor = Color.White;
            EdgeColor = Color.Green;
            EdgeOverColor = Color.Red;
            AnnotationFont = new Font("arial", 10, FontStyle.Regular);
            AnnotationTextColor = Color.White;
            AnnotationBackColor = Color.Black;
            AnnotationBorderColor = Color.White;
            AnnotationBorderEnabled = true;
        }


        #region Implements IXmlSerializable
        /// <summary>
        /// Returns null because no schema is supplied; the format is defined only by ReadXml and
        /// WriteXml.
        /// </summary>
        public XmlSchema GetSchema() { return null; }

        /// <summary>
        /// Elements are consumed in sequence whatever their names, so reordering WriteXml breaks
        /// reading. Any exception ends reading silently: settings read before the failure keep
        /// their new values and the rest keep their current ones.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                LineWidth = Convert.ToInt32(reader.ReadElementString());
                EdgeSize = Convert.ToSingle(reader.ReadElementString());
                LineColor = Color.FromName(reader.ReadElementString());
                EdgeColor = Color.FromName(reader.ReadElementString());
                EdgeOverColor = Color.FromName(reader.ReadElementString());
                AnnotationTextColor = Color.FromName(reader.ReadElementString());
                AnnotationBackColor = Color.FromName(reader.ReadElementString());
                AnnotationBorderColor = Color.FromName(reader.ReadElementString());
                AnnotationBorderEnabled = Convert.ToBoolean(reader.ReadElementString());
                string fontStr = reader.ReadElementString();
                // The font string has the form name/size/bold/italic, so "arial/10/False/False"
                // splits into "arial", "10", "False" and "False".
                string[] parts = fontStr.Split('/');
                string name = (parts[0]);
                float size = Convert.ToSingle(parts[1]);
                bool bold = Convert.ToBoolean(parts[2]);
                bool italic = Convert.ToBoolean(parts[3]);

                FontStyle fs = FontStyle.Regular;

                // Combines the two flags into one FontStyle; for example, bold True and italic
                // False gives FontStyle.Bold.
                if(bold != false && italic != false)
                {
                    fs = FontStyle.Bold | FontStyle.Italic;
                }
                else if(bold != false)
                {
                    fs = FontStyle.Bold;
                }
                else if(italic != false)
                {
                    fs = FontStyle.Italic;
                }
                AnnotationFont = new Font(name, size, fs);
            }
            catch { }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("LineWidth", LineWidth.ToString());
            writer.WriteElementString("EdgeSize", EdgeSize.ToString());
            writer.WriteElementString("LineColor", LineColor.Name.ToString());
            writer.WriteElementString("EdgeColor", EdgeColor.Name.ToString());
            writer.WriteElementString("EdgeOverColor", EdgeOverColor.Name.ToString());
            writer.WriteElementString("AnnotationTextColor", AnnotationTextColor.Name.ToString());
            writer.WriteElementString("AnnotationBackColor", AnnotationBackColor.Name.ToString());
            writer.WriteElementString("AnnotationBorderColor", AnnotationBorderColor.Name.ToString());
            writer.WriteElementString("AnnotationBorderEnabled", AnnotationBorderEnabled.ToString());
            // Name, size and the Bold and Italic flags are joined with '/' so that ReadXml can
            // split them; underline and strikeout are not stored.
            writer.WriteElementString("AnnotationFont", AnnotationFont.Name + "/" +
                AnnotationFont.Size.ToString() + "/" +
                AnnotationFont.Bold.ToString() + "/" +
                AnnotationFont.Italic.ToString());
        }
        #endregion
    }
}
