/*
 * Describes one script entry: FileName and Enabled are XML-serialized, while Source and Error are
 * ignored and kept only in memory.
 */
using PluginInterface;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PluginDrawing {
    public class ScriptItem {
        public string FileName { get; set; }
        [XmlIgnore]
        public string Source { get; set; }
        public bool Enabled { get; set; }
        [XmlIgnore]
        public string Error { get; set; }
        /// <summary>
        /// Returns FileName, which ribbon item matching depends on.
        /// </summary>
        public override string ToString() {
            return this.FileName;
        }

    }

}
