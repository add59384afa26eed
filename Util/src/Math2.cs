using System;
using System.Linq;

namespace Util
{
    public static class Math2
    {
        const float RAD_TO_DEG = (180.0f / (float)System.Math.PI);
        const float DEG_TO_RAD = (float)System.Math.PI / 180.0f;

        /// <summary>
        /// This functions calculates angle between 2 points. The angle is the
        /// direction from source to target in degrees, shifted by 90 degrees
        /// against the horizontal axis from the source point to the right.
        /// </summary>
        /// <param name="x1">
        /// X position of the source point
        /// </param>
        /// <param name="y1">
        /// Y position of the source point
        /// </param>
        /// <param name="x2">
        /// X position of the target point.
        /// </param>
        /// <param name="y2">
        /// Y position of the target point
        /// </param>
        /// <returns>
        /// Angle in between 0 to 360 degrees.
        /// </returns>
        public static float Angle(float x1, float y1, float x2, float y2)
        {
            // Adding 450 = 360 + 90 makes the sum positive before the modulo and shifts zero by 90
            // degrees. For example, a target straight to the right gives atan2 = 0, so (0 + 450) %
            // 360 = 90.
            return (ATan2((y2 - y1), (x2 - x1)) + 450f) % 360f;
        }

        /// <summary>
        /// Sin and Cos take degrees; ATan2 returns degrees in the range -180 to 180.
        /// </summary>
        public static float Sin(float x)
        {
            return (float)System.Math.Sin(x * DEG_TO_RAD);
        }

        public static float Cos(float x)
        {
            return (float)System.Math.Cos(x * DEG_TO_RAD);
        }

        public static float ATan2(float y, float x)
        {
            return (float)System.Math.Atan2(y, x) * RAD_TO_DEG;
        }
    }
}
