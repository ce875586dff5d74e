/*
 * Extends the straight-edged polygon with circular arcs that either carve area out of it (inner
 * arcs) or add area to it (outer arcs). Point tests check inner arcs first, then outer arcs, then
 * fall back to the vertex ring, and the bounding box is widened by outer arcs only. When the ring
 * is reversed, every arc is flipped too, so its ends and direction keep matching the new vertex
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using Ascent.Airspaces.Structures;

namespace Ascent.Airspaces.Precise
{
    /// <summary>
    /// The polygon defined by vertexes that are positioned consecutively on the sphere surface.
    /// </summary>
    public class ArcPolygon : Polygon
    {
        public List<ArcEdge> Arcs;

        public ArcPolygon()
        {
            Type = SegmentType.ArcPolygon;
            Arcs = new List<ArcEdge>();
        }

        protected override void ChangeOrientation()
        {
            base.ChangeOrientation();

            // The base call runs first, so _IsOrientationPositive already holds its new value when
            // each arc's innerness is recomputed below.
            foreach (ArcEdge e in Arcs)
            {
                LatLong tmp = e.Start;
                e.Start = e.End;
                e.End = tmp;
                double tmpAngle = e.StartAngle;
                e.StartAngle = e.EndAngle;
                e.EndAngle = tmpAngle;
                e.IsClockwise = !e.IsClockwise;
                e.CalculateBoundingBox();
                e.CalculateInnerness();
            }
        }

        public override bool IsPointInside(LatLong point)
        {
            // Inner arcs are tested first, so a point lying in both an inner and an outer arc
            // region counts as outside.
            if (Arcs.Any(a => a.IsInner && a.IsPointInside(point)))
                return false;

            if (Arcs.Any(a => !a.IsInner && a.IsPointInside(point)))
                return true;

            if (base.IsPointInside(point))
                return true;

            return false;

        }

        public override bool IsPointCloserThan(LatLong point, double distance)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                LatLong cur = Points[i];
                LatLong next = Points.NextOrFirst(i);
                // Arcs are matched to the edge cur to next by exact equality of end coordinates,
                // so an arc's Start and End must hold the very same values as the vertices.
                ArcEdge e = Arcs.FirstOrDefault(a =>
                    a.Start.Latitude == cur.Latitude && a.Start.Longitude == cur.Longitude &&
                    a.End.Latitude == next.Latitude && a.End.Longitude == next.Longitude);

                if (e == null) // Arc polygon is a polygon
                {
                    // The pilot box is cached statically, so this call only builds it on the first
                    // pass; after that it does nothing until CleanPilotBBox clears the cache.
                    CalculatePilotBBox(point, distance);

                    // Check if the arc cross pilot bbox.
                    for (int j = 0; j < _PilotBBox.Length; j++)
                    {
                        Vector3d v1 = _PilotBBox[j];
                        Vector3d v2 = j == _PilotBBox.Length - 1 ? _PilotBBox[0] : _PilotBBox[j + 1];
                        Vector3d e1 = cur.SphericalToCartesian(PreciseAlgorithm.EarthRadius);
                        Vector3d e2 = next.SphericalToCartesian(PreciseAlgorithm.EarthRadius);
                        if (DoArcsCross(ref v1, ref v2, ref e1, ref e2))
                            return true;
                    }

                    continue;
                }

                if (e.BoundingBox.IsPointInside(point) ||
                    e.BoundingBox.IsPointCloserThan(point, distance))
                {
                    double cpDitstance = PreciseAlgorithm.DistanceBetweenTwoPoints(point, e.Center);
                    // Example with radius 5000 and distance 1000: an outer arc matches any point
                    // within 6000 of the center, and an inner arc matches any point at least 4000
                    // from it.
                    if (e.IsInner && cpDitstance >= e.Radius - distance ||
                        (e.IsInner == false && cpDitstance <= e.Radius + distance))
                        return true;
                }

            }

            return false;
        }

        public override void CalculateBoundingBox()
        {
            base.CalculateBoundingBox();

            foreach (var a in Arcs)
            {
                if (a.IsInner == false)
                {
                    a.BoundingBox.CalculateBoundingBox();
                    if (a.BoundingBox.MaxLatitude > MaxLatitude)
                        MaxLatitude = a.BoundingBox.MaxLatitude;
                    if (a.BoundingBox.MinLatitude < MinLatitude)
                        MinLatitude = a.BoundingBox.MinLatitude;
                    if (a.BoundingBox.MaxLongitude > MaxLongitude)
                        MaxLongitude = a.BoundingBox.MaxLongitude;
                    if (a.BoundingBox.MinLongitude < MinLongitude)
                        MinLongitude = a.BoundingBox.MinLongitude;
                }
            }
        }
    }
}
