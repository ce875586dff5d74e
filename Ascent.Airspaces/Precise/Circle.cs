/*
 * Represents a circular segment by center and radius, with containment and proximity decided
 * purely by great-circle distance to the center. CalculateBoundingBox sets the inherited latitude
 * and longitude limits with a margin of 250 beyond the radius, while _CalculateBoundingBox fills a
 * separate four-corner polygon at the radius itself.
 */
using System;
using Ascent.Airspaces.Structures;

namespace Ascent.Airspaces.Precise
{
    public class Circle : Segment
    {
        public LatLong Center;
        public double Radius;
        public double _RadiusNM;
        public Polygon _BoundingBox = new Polygon();

        public Circle()
        {
            Type = SegmentType.Circle;
        }

        public void _CalculateBoundingBox()
        {
            _BoundingBox.Points.Clear();
            LatLong n = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(Center, Radius, 0));
            LatLong e = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(Center, Radius, 90));
            LatLong s = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(Center, Radius, 180));
            LatLong w = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(Center, Radius, 270));

            // Corners take their latitudes from the north and south points and their longitudes
            // from the west and east points, and are added in the order NW, NE, SE, SW.
            var bb1 = new LatLong() {Latitude = n.Latitude, Longitude = w.Longitude};
            var bb2 = new LatLong() {Latitude = n.Latitude, Longitude = e.Longitude};
            var bb3 = new LatLong() {Latitude = s.Latitude, Longitude = e.Longitude};
            var bb4 = new LatLong() {Latitude = s.Latitude, Longitude = w.Longitude};

            _BoundingBox.Points.Add(bb1);
            _BoundingBox.Points.Add(bb2);
            _BoundingBox.Points.Add(bb3);
            _BoundingBox.Points.Add(bb4);
        }

        public override bool IsPointInside(LatLong point)
        {
            double r = PreciseAlgorithm.DistanceBetweenTwoPoints(point, Center);
            // Points exactly on the boundary count as inside because the comparison is inclusive.
            return r <= Radius;
        }

        public override bool IsPointCloserThan(LatLong point, double distance)
        {
            double r = PreciseAlgorithm.DistanceBetweenTwoPoints(point, Center);
            // Points inside the circle also pass whenever distance is zero or more.
            return r <= Radius + distance;
        }

        public override void CalculateBoundingBox()
        {
            // Example: with Radius 1000, the four cardinal points are placed 1250 from the center.
            LatLong n = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(Center, Radius + 250, 0));
            LatLong e = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(Center, Radius + 250, 90));
            LatLong s = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(Center, Radius + 250, 180));
            LatLong w = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(Center, Radius + 250, 270));

            MinLatitude = Math.Min(n.Latitude, s.Latitude);
            MaxLatitude = Math.Max(n.Latitude, s.Latitude);
            MinLongitude = Math.Min(w.Longitude, e.Longitude);
            MaxLongitude = Math.Max(w.Longitude, e.Longitude);
        }
    }
}
