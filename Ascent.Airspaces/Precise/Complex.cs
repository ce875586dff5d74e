using System.Collections.Generic;
using Ascent.Airspaces.Structures;

namespace Ascent.Airspaces.Precise
{
	/// <summary>
	/// Complex type of airspace
	/// </summary>
	public class Complex : Segment
	{
		/// <summary>
		/// List of segments inside complex segment
		/// </summary>
		public List<Segment> ContainingSegments;

		/// <summary>
		/// Original polygonal segment, if known
		/// </summary>
		public Segment Original;

		/// <summary>
		/// Creates empty precise Complex object
		/// </summary>
		public Complex()
		{
			Type = SegmentType.Complex;
			ContainingSegments = new List<Segment>();
		}

		/// <summary>
		/// Bounds come from Original only; ContainingSegments are not used, and Original must be
		/// set before this is called.
		/// </summary>
		public override void CalculateBoundingBox()
		{
			Original.CalculateBoundingBox();
		}

		/// <summary>
		/// Like the bounds, follows Original.
		/// </summary>
		public override bool IsPointInside(LatLong point)
		{
			return Original.IsPointInside(point);
		}

		public override bool IsPointCloserThan(LatLong point, double distance)
		{
			return Original.IsPointCloserThan(point, distance);
		}
	}
}
