/*
 * Holds a latitude and longitude pair as doubles, and compares pairs either exactly or within a
 * per-coordinate tolerance.
 */
using System;

namespace Ascent.Airspaces.Precise
{
    public struct LatLong
	{
		public double Latitude;
		public double Longitude;
		
		public LatLong(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is LatLong)) {
				return false;
			}
			LatLong latLong = (LatLong)obj;
			// Exact `==` on doubles, so a NaN coordinate never equals itself.
			return (this.Latitude == latLong.Latitude) && (this.Longitude == latLong.Longitude);
		}
		
		public override string ToString()
		{
			return string.Format("{0}, {1}", this.Latitude, this.Longitude);
		}
		
		public bool Equals(ref LatLong other)
		{
			return (this.Latitude == other.Latitude) && (this.Longitude == other.Longitude);
		}
		public bool Equals(LatLong other, double epsilon)
		{
			// Strict less-than, so an epsilon of 0 never matches, and a difference of exactly
			// epsilon fails.
			return Math.Abs(this.Latitude - other.Latitude) < epsilon
				&& Math.Abs(this.Longitude - other.Longitude) < epsilon;
		}
		public override int GetHashCode() {
			// XOR gives (1, 2) and (2, 1) the same hash.
			return this.Latitude.GetHashCode() ^ this.Longitude.GetHashCode();
		}
	}
}
