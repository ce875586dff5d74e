/*
 * Defines the shared base for airspace shapes: name, ids, cached latitude, longitude and altitude
 * limits, and the three abstract operations each shape supplies. It also holds one static pilot
 * bounding box shared by every segment, which _CalculatePilotBBox fills once and CleanPilotBBox
 * resets. Callers must clean it before testing a new point, or the previous point's box is reused.
 */
using System.Linq;
using Ascent.Airspaces.Structures;

namespace Ascent.Airspaces.Precise
{
    /// <summary>
    /// Flayer and AUA Stuff
    /// </summary>
    public abstract class Segment
    {
        public string Name;
        public short Id;                        // Each segment has unique ID for faster search from geometry.
        /// <summary>
        /// Holds -1 until a parent id is assigned.
        /// </summary>
        public short ParentId = -1;             // For exclusions (remote polygons) - polygon ID they belong to

        public double MaxLatitude, MaxLongitude, MinLatitude, MinLongitude, MinAltitude, MaxAltitude;

        public SegmentType Type { get; protected set; }
        public LatLong LabelLocation;
        
        public abstract bool IsPointInside(LatLong point);
        public abstract bool IsPointCloserThan(LatLong point, double distance);
        public abstract void CalculateBoundingBox();

        // Bounding box of pilot location. Calculated once for given message and used by every polygon to check
        // if it is inside it or not.
        public static Vector3d[] _PilotBBox = new Vector3d[4];
        public static LatLong[] _PilotBBoxLatLong = new LatLong[4];

        public static void CleanPilotBBox()
        {
            _PilotBBox[0] = Vector3d.Zero;
            _PilotBBox[1] = Vector3d.Zero;
            _PilotBBox[2] = Vector3d.Zero;
            _PilotBBox[3] = Vector3d.Zero;
        }

        public static void _CalculatePilotBBox(LatLong point, double distance)
        {
            // A non-zero first corner is the only check that the box is already built; the point
            // and distance passed in are not compared with the cached ones.
            if (_PilotBBox[0].Equals(Vector3d.Zero) == false)
                return;

            // Each corner is offset 200 along the four cardinal bearings from the point. Corners
            // are stored NW, NE, SE, SW, so consecutive entries form the box sides.
            LatLong n = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(point, 200, 0));
            LatLong e = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(point, 200, 90));
            LatLong s = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(point, 200, 180));
            LatLong w = (PreciseAlgorithm.PointFromDistanceAndBearingFromStart(point, 200, 270));

            var bb1 = new LatLong() { Latitude = n.Latitude, Longitude = w.Longitude };
            var bb2 = new LatLong() { Latitude = n.Latitude, Longitude = e.Longitude };
            var bb3 = new LatLong() { Latitude = s.Latitude, Longitude = e.Longitude };
            var bb4 = new LatLong() { Latitude = s.Latitude, Longitude = w.Longitude };

            _PilotBBoxLatLong[0] = bb1;
            _PilotBBoxLatLong[1] = bb2;
            _PilotBBoxLatLong[2] = bb3;
            _PilotBBoxLatLong[3] = bb4;

            _PilotBBox[0] = bb1.SphericalToCartesian(PreciseAlgorithm.EarthRadius);
            _PilotBBox[1] = bb2.SphericalToCartesian(PreciseAlgorithm.EarthRadius);
            _PilotBBox[2] = bb3.SphericalToCartesian(PreciseAlgorithm.EarthRadius);
            _PilotBBox[3] = bb4.SphericalToCartesian(PreciseAlgorithm.EarthRadius);
        }
    }
}
