using System.Drawing;
using UnitsNet.Units;

namespace PluginMeasurement
{
    /// <summary>
    /// Multiline object that measures the length of the line
    /// </summary>
    public class MultilineObject : VertexListObject, ILengthMeasurand
    {
        /// <summary>
        /// Constructor with a collection of vertices
        /// </summary>
        /// <param name="vertices">Vertices</param>
        public MultilineObject(params PointF[] vertices)
            : base("Multiline", vertices)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MultilineObject()
            : base("Multiline")
        {
        }

        #region Measurement

        /// <summary>
        /// Length of the whole line
        /// </summary>
        public float Length
        {
            get
            {
                float length = 0f;
                if (_vertices == null)
                {
                    return length;
                }

                // Length is the sum of the distances between consecutive vertices. Zero or one
                // vertex gives 0.
                for (int i = 0; i < _vertices.Count - 1; ++i)
                {
                    length += _vertices[i].Distance(_vertices[i + 1]);
                }

                // Dividing the summed pixel distance by Dpi converts it to the selected unit. For
                // example, 300 pixels at 100 pixels per unit gives 3.
                return Measurement.Round(length / Measurement.Dpi);
            }
        }

        #endregion Measurement

        #region Overrides

        /// <summary>
        /// Description of the measurement tool
        /// </summary>
        /// <returns>Description with measurement</returns>
        public override string ToString()
        {
            string s;
            // If computing Length throws, the text falls back to a length of 0, still shown in the
            // selected unit.
            try { s = "Length: " + Length.ToString() + " " + Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString(); }
            catch { s = "Length: 0 " + Measurement.Config.SelectedConfiguration.Unit.ToFriendlyString(); }
            return s;
        }

        #endregion Overrides
    }
}
