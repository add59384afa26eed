/*
 * File helpers for XML persistence and file naming: an object is written to or read from an XML
 * file with XmlSerializer for a given type, and new file names are checked or made unique.
 * UpdateFilename relies on FileExists, which compares names without extensions, so uniqueness is
 * judged by base name alone.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;

namespace Util
{
    public static class Serialization
    {
        /// <summary>
        /// The file is created or overwritten, and obj is written as type t.
        /// </summary>
        public static void SerializeToXML(Type t, object obj, string filename)
        {
            XmlSerializer serializer = new XmlSerializer( t );
            using (TextWriter w = new StreamWriter( filename ))
                serializer.Serialize(w, obj);
        }

        /// <summary>
        /// Returns an untyped object that the caller casts to t; a missing file throws from the
        /// StreamReader constructor.
        /// </summary>
        public static object DeserializeFromXML(Type t, string filename)
        {
            XmlSerializer serializer = new XmlSerializer(t);
            using (TextReader reader = new StreamReader(filename))
                return serializer.Deserialize(reader);
        }

        /// <summary>
        /// Compares names with the extension removed, so "a.txt" matches an existing "a.jpg". The
        /// match follows string equality and ignores case rules, and only the top level of the
        /// directory is searched. An empty path, as a bare file name has, is the current folder.
        /// </summary>
        public static bool FileExists(string file, string path)
        {
            file = Path.GetFileNameWithoutExtension( file );

            string[] files = Directory.GetFiles( path == "" ? "." : path );

            return files.Select( str => Path.GetFileNameWithoutExtension( str ) ).Contains( file );
        }

        /// <summary>
        /// For img\a.png where a.jpg and a (1).bmp already exist, "a" matches, "a (1)" matches and
        /// "a (2)" does not, so img\a (2).png is returned. A name with no match comes back
        /// unchanged.
        /// </summary>
        public static string UpdateFilename(string filename)
        {
            string path = Path.GetDirectoryName( filename );
            string pure = Path.GetFileNameWithoutExtension( filename );
            string ext = Path.GetExtension( filename );

            if( FileExists( pure, path ) )
            {
                int counter = 1;
                while( FileExists( pure + " (" + counter + ")", path  ) )
                    counter++;

                // With an empty directory, as a bare name has, Path.Combine returns the new name
                // alone.
                pure = Path.Combine( path, pure + " (" + counter + ")" + ext );

            }
            else
            {
                pure = filename;
            }

            return pure;
        }

        public static bool IsValidFilename( string filename )
        {
            try
            {
                // Test if FileInfo works.
                var f = new FileInfo( filename );
                // The FileInfo constructor above throws for null and malformed paths, and the
                // catch turns that into false; after it, empty names and names over 255 characters
                // fail.
                if( String.IsNullOrEmpty( filename ) || filename.Length > 255)
                    return false;

                // A backslash or ".." fails, so the value must be a single file name and not a
                // path with folders; a double quote is refused as well.
                if( new string[] { "..", "\\", "\"" }.Any( s => filename.Contains( s ) ) )
                    return false;

                Path.GetInvalidFileNameChars();

                // Also refuses the platform's own invalid file name characters.
                if( Path.GetInvalidFileNameChars().Any( c => filename.Contains( c.ToString() ) ) )
                    return false;
            }
            catch 
            {
                return false;
            }

            return true;
        }
    }
}
