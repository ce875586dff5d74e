using System;

namespace Ascent.Airspaces.Precise
{
    #region Vector3d

    /// <summary>
    /// Represents a 3D vector using three double-precision floating-point numbers.
    /// </summary>
    public struct Vector3d
    {
        #region Fields

        /// <summary>
        /// Defines a zero-length Vector3d.
        /// </summary>
        public static readonly Vector3d Zero = new Vector3d(0, 0, 0);
        #endregion Fields

        #region Public Members

        #region Instance

        #region public double X

        /// <summary>
        /// The X component of the Vector3d.
        /// </summary>
        public double X;

        #endregion

        #region public double Y

        /// <summary>
        /// The Y component of the Vector3d.
        /// </summary>
        public double Y;

        #endregion

        #region public double Z

        /// <summary>
        /// The Z component of the Vector3d.
        /// </summary>
        public double Z;
        #endregion
        
        /// <summary>
        /// A value type: assignment copies it, so Normalize on a copy leaves the original
        /// unchanged. The ref overloads avoid copying.
        /// </summary>
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        #region public double Magnitude

        /// <summary>
        /// Gets the length (magnitude) of the Vector3d.
        /// </summary>
        public double Magnitude
        {
            get
            {
                // Example: (3, 4, 0) has magnitude 5.
                return Math.Sqrt(X * X + Y * Y + Z * Z);
            }
        }

        #endregion

        #endregion

        #region Static

        #region public static Vector3d Cross(Vector3d left, Vector3d right)

        /// <summary>
        /// Calculate the cross (vector) product of two vectors
        /// </summary>
        /// <param name="left">Left operand</param>
        /// <param name="right">Right operand</param>
        /// <returns>Result of operation</returns>
        public static Vector3d Cross(Vector3d left, Vector3d right)
        {
            // Right-handed and order sensitive: Cross(a, b) = -Cross(b, a), and (1,0,0)×(0,1,0) =
            // (0,0,1). Swapping the operands flips every normal and orientation sign built from
            // it.
            Vector3d result;
            Cross(ref left, ref right, out result);
            return result;
        }

        /// <summary>
        /// Calculate the cross (vector) product of two vectors
        /// </summary>
        /// <param name="left">Left operand</param>
        /// <param name="right">Right operand</param>
        /// <param name="result">Result of operation</param>
        public static void Cross(ref Vector3d left, ref Vector3d right, out Vector3d result)
        {
            // All components are read before result is written, so result may be the same variable
            // as an operand.
            result = new Vector3d(left.Y * right.Z - left.Z * right.Y,
                left.Z * right.X - left.X * right.Z,
                left.X * right.Y - left.Y * right.X);
        }
        #endregion

        #region Add

        /// <summary>
        /// Component-wise sum; this overload takes the operands by reference instead of copying
        /// them.
        /// </summary>
        public static Vector3d Add(ref Vector3d v1, ref Vector3d v2)
        {
            return new Vector3d(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
        }

        public static Vector3d Add(Vector3d v1, Vector3d v2)
        {
            return new Vector3d(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
        }

        #endregion

        #region public static double Dot(Vector3d left, Vector3d right)

        /// <summary>
        /// Calculate the dot (scalar) product of two vectors
        /// </summary>
        /// <param name="vector1">Left operand</param>
        /// <param name="vector2">Right operand</param>
        /// <returns>Result of operation</returns>
        public static double Dot(Vector3d vector1, Vector3d vector2)
        {
            double result;
            Dot(ref vector1, ref vector2, out result);
            return result;
        }

        /// <summary>
        /// Calculate the dot (scalar) product of two vectors
        /// </summary>
        /// <param name="vector1">Left operand</param>
        /// <param name="vector2">Right operand</param>
        /// <param name="result">Result of operation</param>
        public static void Dot(ref Vector3d vector1, ref Vector3d vector2, out double result)
        {
            // Example: (1,2,3)·(4,5,6) = 32. Zero means the vectors are perpendicular.
            result = vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
        }

        #endregion public static double Dot(Vector3d left, Vector3d right)

        #region public static Vector3d Normalize()

        /// <summary>
        /// Scales the Vector3d to unit length.
        /// </summary>
        public void Normalize()
        {
            // Changes this vector in place. A zero vector gives 0/0, so every component becomes
            // NaN.
            double length = Math.Sqrt(X*X + Y*Y + Z*Z);
            X = X / length;
            Y = Y / length;
            Z = Z / length;
        }

        #endregion

        #endregion Static

        #endregion Public Members
    }
    #endregion Vector3d
}
