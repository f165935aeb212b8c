using System;

namespace Thalmic.Myo
{
    /// <summary>
    /// An orientation as a unit quaternion.
    /// </summary>
    public class Quaternion
    {
        public Quaternion(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public double W { get; private set; }

        /// <summary>
        /// The rotation about the X axis in radians.
        /// </summary>
        public static double Roll(Quaternion q)
        {
            return Math.Atan2(2 * (q.W * q.X + q.Y * q.Z), 1 - 2 * (q.X * q.X + q.Y * q.Y));
        }

        /// <summary>
        /// The rotation about the Y axis in radians.
        /// </summary>
        public static double Pitch(Quaternion q)
        {
            return Math.Asin(2 * (q.W * q.Y - q.Z * q.X));
        }

        /// <summary>
        /// The rotation about the Z axis in radians.
        /// </summary>
        public static double Yaw(Quaternion q)
        {
            return Math.Atan2(2 * (q.W * q.Z + q.X * q.Y), 1 - 2 * (q.Y * q.Y + q.Z * q.Z));
        }
    }
}
