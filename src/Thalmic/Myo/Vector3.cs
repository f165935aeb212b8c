namespace Thalmic.Myo
{
    /// <summary>
    /// A reading along the Myo's three axes.
    /// </summary>
    public class Vector3
    {
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }
}
