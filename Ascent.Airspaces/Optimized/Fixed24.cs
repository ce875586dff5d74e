using System;

namespace Ascent.Airspaces.Optimized
{
    /// <summary>
    /// Fixed-point number with 24 fraction bits in an Int32, so values from -128 to just under 128
    /// fit: radians and unit-vector components. Value is the Int32 written to the file.
    /// </summary>
    public struct Fixed24
    {
        public int Value;

        public Fixed24(int value)
        {
            Value = value;
        }

        /// <summary>
        /// Rounds to the nearest step of 2^-24, e.g. 0.5 gives Value 8388608.
        /// </summary>
        public static explicit operator Fixed24(double value)
        {
            return new Fixed24((int)Math.Round(value * (1 << 24)));
        }
    }
}
