using System;
using System.Collections.Generic;
using System.Linq;
using Ascent.Airspaces.Precise;


namespace Ascent.Airspaces.Simplification
{
	/// <summary>
	/// Implementation of the Douglas-Peucker polyline simplification algorithm.
	/// </summary>
	public class DouglasPeuckerSimplification : ISimplificationAlgorithm
	{
		/// <summary>
		/// Tolerance of simplification algorithm in Meters
		/// </summary>
		private double _tolerance;
		private List<LatLong> _polyline;
		private List<int> _markedPoints;

		public DouglasPeuckerSimplification(double tolerance)
		{
			_tolerance = tolerance;
		}

		/// <summary>
		/// Computes and returns simplified polyline
		/// </summary>
		/// <param name="points">Polyline to simplify</param>
		/// <returns>Simplified polyline</returns>
		public IEnumerable<LatLong> SimplifyPolyline(IEnumerable<LatLong> points)
		{
			// The input is copied into a list, so removing the closing point below leaves the
			// caller's sequence untouched.
			_polyline = points.ToList<LatLong>();
			_markedPoints = new List<int>();
			// Index 0 and the last index are always kept; Simplify only ever adds points strictly
			// between its two ends.
			_markedPoints.Add(0);
			// A closed ring must be opened first: with equal endpoints the cross product of start
			// and end is zero and every distance becomes meaningless.
			BreakCircuit(_polyline);
			Simplify(0, _polyline.Count - 1);
			// Added after BreakCircuit, so this is the last remaining point, not the original
			// closing duplicate.
			_markedPoints.Add(_polyline.Count - 1);
			return WritePointArray();
		}

		/// <summary>
		///  if line starting point coincedes with final point, one of
		///  them is removed to avoid zero distance
		/// </summary>
		/// <param name="line">Polyline to check</param>
		private void BreakCircuit(List<LatLong> line)
		{
			if (line.Count == 0)
			{
				return;
			}

			LatLong endPoint = line.Last();
			if (line[0].Equals(endPoint))
			{
				line.RemoveAt(line.Count - 1);
			}
		}

		/// <summary>
		/// Writes the point array.
		/// </summary>
		private List<LatLong> WritePointArray()
		{
			if (_polyline.Count == 0)
			{
				return new List<LatLong>();
			}

			var indexes = new int[_markedPoints.Count()];
			// Recursion adds breakpoints in depth order, not along the line, so sorting restores
			// the original point order.
			_markedPoints.Sort();
			indexes = _markedPoints.ToArray();
			var tmpList = new LatLong[indexes.Length];

				//set endpoints of each spike segment
			for (int i = 0; i < tmpList.Length; i++)
			{
				tmpList[i] = _polyline[indexes[i]];
			}
			return tmpList.ToList();
		}

		/// TOP DOWN
		/// recursive implementation, marks points between indexes j and k
		private void Simplify(int j, int k)
		{
			// Check for adjacent end points first
			if (k == j + 1)  //points are adjecend
				return;

			// Starting below zero means the first interior point is always chosen, even when every
			// distance is 0.
			double maxDist = -1;
			int breakpoint = j;

			// use all the points - no optimization
			for (int i = j + 1; i < k; i++)
			{
				// define a line and get distance of point from it
				double dist = PerpendicularDistance(_polyline[i], _polyline[j], _polyline[k]);
				// Strict comparison keeps the earliest point when several share the largest
				// distance.
				if (dist > maxDist)  // largest so's keep track of it
				{
					breakpoint = i;  // notice the break point is where dist > maxdist, not new maxdist
					maxDist = dist;
				}
			}

			// if max distance is greater than our tollerance... 
			if (maxDist > _tolerance)
			{
				_markedPoints.Add(breakpoint);
				// split the line at the breakpoint and deal with the two halves
				// this is the recursive bit that makes sure we pick up any remaining bits that are out of tollerance
				Simplify(j, breakpoint);
				Simplify(breakpoint, k);
			}
		}

		/// <summary>
		/// Finds the distance from a point to a line passing by two points
		/// </summary>
		/// <param name="point">Point to measure</param>
		/// <param name="pointStart">Start point of the line</param>
		/// <param name="pointEnd">End point of the line</param>
		/// <returns>Distance in meters</returns>
		private double PerpendicularDistance(LatLong point, LatLong pointStart, LatLong pointEnd)
		{
			/**
			* Using 3d dot product with vectors from center pointo to the points given
			*/
			var R = PreciseAlgorithm.EarthRadius;
			Vector3d pointStartVector = pointStart.SphericalToCartesian(R);
			Vector3d pointEndVector = pointEnd.SphericalToCartesian(R);
			// find the cross product for start and end point, then normalize
			Vector3d gct = Vector3d.Cross(pointStartVector, pointEndVector);
			gct.Normalize();
			Vector3d u = point.SphericalToCartesian(R);
			u.Normalize();

			// project the u vector onto gct
			Vector3d v = Vector3d.Cross(gct, u);
			// v and z are built from u and the pole, so z is u moved onto the great circle; the
			// angle between u and z is the cross-track distance.
			v.Normalize();

			// normalize the projected u vector
			Vector3d z = Vector3d.Cross(v, gct);
			z.Normalize();

			// calculate the angle with acos and multiply by R
			double angle = Math.Acos(Vector3d.Dot(u, z));
			return R * angle;
		}

	}

}
