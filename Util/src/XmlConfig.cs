/*
 * Keeps settings in one XML file, read by XPath and written two levels below the root as parent
 * and property elements. The constructor loads the file, or if loading fails for any reason,
 * starts a document with a config root and saves it at once. Reads return the element text as
 * found, and every SetValue saves the whole document back to the same file.
 */
using System;
using System.Xml;

namespace Util
{
    public class XmlConfig
    {
        //
        // XmlDocument
        XmlDocument _Doc;

        //
        // FileName
        string _FileName;

        /// <summary>
        /// Construtcor.
        /// </summary>
        /// <param name="filename">Filename </param>
        public XmlConfig(string filename)
        {
            _Doc = new System.Xml.XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            _Doc.XmlResolver = null;
            _FileName = filename;

            try
            {
                _Doc.Load(filename);
            }
            catch (Exception e)
            {
                // Missing and malformed files both end up here; a malformed file is overwritten by
                // the new empty document, and a failing Save is not caught, so the constructor
                // throws.
                Console.WriteLine("Xmlconfig contructor : " + e.Message);
                _Doc.AppendChild(_Doc.CreateXmlDeclaration("1.0", "utf-8", "yes"));
                _Doc.AppendChild(_Doc.CreateElement("config"));
                _Doc.Save(filename);
            }
        }

        //
        // Methods
        public object GetValue(string Path, object Default)
        {
            // Path is an XPath expression such as /config/Camera/Exposure; the text comes back as
            // a string, so only Default keeps its own type.
            XmlNode el = _Doc.SelectSingleNode(Path);
            if (el != null)
            {
                return el.InnerText;
            }

            return Default;
        }

        public int GetValueInt(string Path, int Default)
        {
            XmlNode el = _Doc.SelectSingleNode(Path);
            if (el != null)
            {
                try
                {
                    // Empty, non-numeric or out-of-range text, such as "abc" or "9999999999",
                    // falls back to Default.
                    return Convert.ToInt32(el.InnerText);
                }
                catch
                {
                }
            }

            return Default;
        }

        public object GetValue(string Parent, string Child, object Default)
        {
            XmlNode root = _Doc.DocumentElement;
            XmlNodeList list = root.SelectNodes(Parent);

            foreach (XmlNode node in list)
            {
                if (node.Name == Child)
                {
                    return node.InnerText;
                }
            }

            return Default;
        }

        public void SetValue(
            string ParentName,
            string PropertyName,
            object Value)
        {
            XmlNode root = _Doc.DocumentElement;
            XmlNode parent = null;
            bool exists_property = false;

            // The loop does not stop at a match, so with duplicate parents the last one is used.
            foreach (XmlNode child in root.ChildNodes)
            {
                if (child.Name == ParentName)
                {
                    parent = child;
                }
            }

            if (parent == null)
            {
                parent = _Doc.CreateElement(ParentName);
                root.AppendChild(parent);
            }

            // Every child with that name is updated, so duplicate properties all get the value;
            // the text comes from Value.ToString, and a null Value throws NullReferenceException.
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.Name == PropertyName)
                {
                    child.InnerText = Value.ToString();
                    exists_property = true;
                }
            }

            if (!exists_property)
            {
                XmlElement property = _Doc.CreateElement(PropertyName);
                property.InnerText = Value.ToString();
                parent.AppendChild(property);
            }

            // Each call writes the full document, so setting several values in a row saves the
            // file once per value.
            _Doc.Save(_FileName);
        }
    }
}
