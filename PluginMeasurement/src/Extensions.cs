// Helpers: point distance and the localized unit name.
using System;
using System.Drawing;
using UnitsNet.Units;

namespace PluginMeasurement
{
    public static class Extensions
    {
        public static float Distance(this PointF a, PointF b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        /// <summary>The "Unit_" + name string of the resources, else the enum name.</summary>
        public static string ToFriendlyString(this LengthUnit unit)
        {
            string s = Localization.ResourceManager.GetString("Unit_" + unit);
            return string.IsNullOrEmpty(s) ? unit.ToString() : s;
        }
    }
}
