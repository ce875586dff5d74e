namespace Ascent.Airspaces.Optimized
{
    /// <summary>
    /// A point or a normal on the unit sphere, in Fixed24 components.
    /// </summary>
    public struct Vector3
    {
        public Fixed24 X;
        public Fixed24 Y;
        public Fixed24 Z;

        public Vector3(Fixed24 x, Fixed24 y, Fixed24 z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
