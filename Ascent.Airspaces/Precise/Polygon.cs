/*
 * Holds a closed ring of latitude/longitude vertices and answers geometric questions about it on a
 * sphere by converting the vertices to Cartesian vectors. Initialising from lat/long points fixes
 * the orientation first, reversing the ring if needed, then builds the cached unit vectors and
 * normals, then the padded bounding box; initialising from vectors skips the orientation step.
 * Containment casts a great-circle ray from the point toward the north pole and counts edge
 * crossings, and proximity checks whether any side of the shared pilot box crosses an edge. Every
 * crossing test compares signs of dot products with great-circle plane normals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ascent.Airspaces.Structures;

namespace Ascent.Airspaces.Precise
{
    /// <summary>
    /// The polygon defined by vertexes that are positioned consecutively on the sphere surface.
    /// </summary>
    public class Polygon : Segment
    {
        public List<LatLong> Points;
        /// <summary>
        /// Null when there are fewer than three points or orientation was never computed. After
        /// CalculateOrientation on three or more points it is true, because a negative result
        /// reverses the ring and flips the flag.
        /// </summary>
        public bool? _IsOrientationPositive;
        public List<int> GraphicsPointsIndexes;

        /// <summary>
        /// Unit-sphere vectors of Points, built lazily on first read and not rebuilt if Points
        /// changes afterwards.
        /// </summary>
        private List<Vector3d> _vpoints;

        public IEnumerable<Vector3d> VPoints
        {
            get
            {
                if (_vpoints == null)
                {
                    _vpoints = Points.Select(p => p.SphericalToCartesian(1)).ToList();
                    CalculateNormals();
                }
                return _vpoints;
            }
        }

        private List<Vector3d> _vnormals;

        /// <summary>
        /// Stays null until VPoints is first read or vector initialisation runs, since only
        /// CalculateNormals fills it.
        /// </summary>
        public IEnumerable<Vector3d> VNormals
        {
            get { return _vnormals; }
        }

        public Polygon()
        {
            Type = SegmentType.Polygon;
            Points = new List<LatLong>();
            GraphicsPointsIndexes = new List<int>();
        }

        public static Polygon FromLatLongPoints(IEnumerable<LatLong> points)
        {
            Polygon p = new Polygon();
            p.InitializeFromLatLongPoints(points);
            return p;
        }

        public void InitializeFromLatLongPoints(IEnumerable<LatLong> points)
        {
            Points.AddRange(points);
            CalculateOrientation();
            // Orientation runs before this, so the cached vectors and normals match the possibly
            // reversed order. First throws on an empty point list.
            Vector3d v = VPoints.First(); //calculate v-points
            CalculateBoundingBox();
        }

        public static Polygon FromVector3dPoints(IEnumerable<Vector3d> points)
        {
            Polygon p = new Polygon();
            p.InitializeFromVector3dPoints(points);
            return p;
        }

        public void InitializeFromVector3dPoints(IEnumerable<Vector3d> points)
        {
            _vpoints = points.ToList();
            CalculateNormals();
            // Points are derived from the given vectors and orientation is not computed, so the
            // given order is kept and _IsOrientationPositive is left unchanged.
            Points = _vpoints.Select(v3 => v3.CartesianToSpherical()).ToList();
            CalculateBoundingBox();
        }

        private void CalculateNormals()
        {
            _vnormals = new List<Vector3d>();
            for (int i = 0; i < _vpoints.Count; i++)
            {
                int ni = i == _vpoints.Count - 1 ? 0 : i + 1;
                Vector3d v1 = _vpoints[i];
                Vector3d v2 = _vpoints[ni];
                // Normal i is the pole of the great circle through vertex i and the next vertex,
                // with the last vertex wrapping to the first. Equal or antipodal neighbours give a
                // zero vector, and normalising it yields NaN components.
                Vector3d normal = Vector3d.Cross(v1, v2);
                normal.Normalize();
                _vnormals.Add(normal);
            }
        }

        public void CalculateOrientation()
        {
            if (Points.Count < 3)
            {
                _IsOrientationPositive = null;
                return;
            }

            // Find the most western point
            double min = 181;
            int min_index = -1;
            // Ties keep the first vertex found, and the starting value of 181 lets any longitude
            // up to 180 replace it.
            for (int i = 0; i < Points.Count; i++)
            {
                if (Points[i].Longitude < min)
                {
                    min = Points[i].Longitude;
                    min_index = i;
                }
            }

            var p2 = Points[min_index].SphericalToCartesian(PreciseAlgorithm.EarthRadius);
            // Neighbours wrap around the ring, so the westernmost vertex always has both a
            // previous and a next point.
            var p1 = Points.PreviousOrLast(min_index).SphericalToCartesian(PreciseAlgorithm.EarthRadius);
            var p3 = Points.NextOrFirst(min_index).SphericalToCartesian(PreciseAlgorithm.EarthRadius);

            // Calculate cross products on cartesian coordinates
            Vector3d p1p2;
            Vector3d.Cross(ref p1, ref p2, out p1p2);
            Vector3d p2p3;
            Vector3d.Cross(ref p2, ref p3, out p2p3);
            Vector3d crossp1p2p3;
            Vector3d.Cross(ref p1p2, ref p2p3, out crossp1p2p3);
            
            // The sign of (p1 cross p2) cross (p2 cross p3), dotted with p2, tells which way the
            // ring turns at that vertex. A positive value is taken as positive orientation.
            _IsOrientationPositive = Vector3d.Dot(crossp1p2p3, p2) > 0;
            // Reverse orientation of points when needed
            if (_IsOrientationPositive == false)
                ChangeOrientation();
        }

        protected virtual void ChangeOrientation()
        {
            Points.Reverse();
            _IsOrientationPositive = !_IsOrientationPositive;
        }

        // Project arcs onto the plane of one of them and check for
        // crossing.
        // arc1Start, arc1End - cartesian coordinates of the first arc
        // arc2Starrt, arc2End - cartesian coordinates of the second arc
        protected bool DoArcsCross(ref Vector3d arc1Start, ref Vector3d arc1End, ref Vector3d arc2Start, ref Vector3d arc2End,
            ref Vector3d arc1N, ref Vector3d arc2N)
        {
            // Example: if arc1's ends give 3 and -2 against arc2's normal, their product is -6, so
            // they lie on opposite sides of arc2's plane. A zero product means an end lies on the
            // plane, and that also counts as a crossing.
            double arc1Start_arc2N;
            Vector3d.Dot(ref arc1Start, ref arc2N, out arc1Start_arc2N);
            double arc1End_arc2N;
            Vector3d.Dot(ref arc1End, ref arc2N, out arc1End_arc2N);
            double arc2Start_arc1N;
            Vector3d.Dot(ref arc2Start, ref arc1N, out arc2Start_arc1N);
            double arc2End_arc1N;
            Vector3d.Dot(ref arc2End, ref arc1N, out arc2End_arc1N);
            // Arcs cross when sign of this dot products are different
           return arc1End_arc2N * arc1Start_arc2N <= 0 && arc2End_arc1N * arc2Start_arc1N <= 0;
        }

        protected bool DoArcsCross(ref Vector3d arc1Start, ref Vector3d arc1End, ref Vector3d arc2Start, ref Vector3d arc2End)
        {
            // The normals are left unnormalised because only the signs of the dot products matter.
            Vector3d normal1;
            Vector3d.Cross(ref arc1Start, ref arc1End, out normal1);
            Vector3d normal2;
            Vector3d.Cross(ref arc2Start, ref arc2End, out normal2);

            return DoArcsCross(ref arc1Start, ref arc1End, ref arc2Start, ref arc2End, ref normal1, ref normal2);
        }

        public bool IsPointInside(Vector3d point)
        {
            // Counter of arcs cross
            int arcsCross = 0;

            Vector3d rayStart = point;
            // The pole is a unit vector while the vertices are scaled by EarthRadius; scaling by a
            // positive factor does not change any dot-product sign the test relies on.
            Vector3d polarPoint = new Vector3d(0, 0, 1);
            Vector3d northEdge;
            // northEdge is the normal of the plane that holds the ray from the point to the pole.
            Vector3d.Cross(ref rayStart, ref polarPoint, out northEdge);
            northEdge.Normalize();

            for (int i = 0; i < Points.Count; i++)
            {
                Vector3d vertex1 = Points[i].SphericalToCartesian(PreciseAlgorithm.EarthRadius);
                Vector3d vertex2 = Points.NextOrFirst(i).SphericalToCartesian(PreciseAlgorithm.EarthRadius);

                // Calculate normal to arc
                Vector3d normalArc;
                Vector3d.Cross(ref vertex1, ref vertex2, out normalArc);
                normalArc.Normalize();

                double v = Vector3d.Dot(rayStart, normalArc);
                double n = Vector3d.Dot(polarPoint, normalArc);
                double v1 = Vector3d.Dot(vertex1, northEdge);
                double v2 = Vector3d.Dot(vertex2, northEdge);
                if (DoArcsCross(ref rayStart, ref polarPoint, ref vertex1, ref vertex2, ref northEdge, ref normalArc))
                {
                    arcsCross++;
                }
            }
            // An odd number of crossings means inside: one crossing gives true, two give false.
            return arcsCross % 2 != 0;
        }

        public override bool IsPointInside(LatLong point)
        {
            // Counter of arcs cross
            int arcsCross = 0;

            Vector3d rayStart = point.SphericalToCartesian(PreciseAlgorithm.EarthRadius);
            const double polarLongitude = 90;
            // The pole is built at latitude 90 with the point's own longitude, and is scaled by
            // EarthRadius like the vertices.
            Vector3d polarPoint =
                new LatLong() { Latitude = polarLongitude, Longitude = point.Longitude }.SphericalToCartesian(
                    PreciseAlgorithm.EarthRadius);
            Vector3d northEdge = Vector3d.Cross(left: rayStart, right: polarPoint);
            northEdge.Normalize();

            Vector3d vertex1;
            Vector3d vertex2;
            for (int i = 0; i < Points.Count; i++)
            {
                vertex1 = Points[i].SphericalToCartesian(PreciseAlgorithm.EarthRadius);
                vertex2 = Points.NextOrFirst(i).SphericalToCartesian(PreciseAlgorithm.EarthRadius);
                
                // Calculate normal to arc
                Vector3d normalArc = Vector3d.Cross(left: vertex1, right: vertex2);
                normalArc.Normalize();

                // An edge that only touches the ray still counts, because DoArcsCross accepts zero
                // products.
                if (DoArcsCross(ref rayStart, ref polarPoint, ref vertex1, ref vertex2, ref northEdge, ref normalArc))
                {
                    arcsCross++;
                }
            }
            return arcsCross % 2 != 0;
        }

        protected void CalculatePilotBBox(LatLong point, double distance)
        {
            // Calculate message bounding box
            _CalculatePilotBBox(point, distance);
        }

        public override bool IsPointCloserThan(LatLong point, double distance)
        {
            // Call CalculatePilotBBox for this message
            CalculatePilotBBox(point, distance);

            // Each of the four box sides, including the closing side from corner 3 back to corner
            // 0, is tested against every edge. The first crossing returns true.
            for (int i = 0; i < _PilotBBox.Length; i++)
            {
                Vector3d v1 = _PilotBBox[i];
                Vector3d v2 = i == _PilotBBox.Length - 1 ? _PilotBBox[0] : _PilotBBox[i + 1];
                for (int j = 0; j < Points.Count; j++)
                {
                    Vector3d e1 = Points[j].SphericalToCartesian(PreciseAlgorithm.EarthRadius);
                    Vector3d e2 = Points.NextOrFirst(j).SphericalToCartesian(PreciseAlgorithm.EarthRadius);
                    if (DoArcsCross(ref v1, ref v2, ref e1, ref e2))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Approximately calculates bbox for given polygon
        /// </summary>
        public override void CalculateBoundingBox()
        {
            double maxNorth = -90;
            double maxEast = -180;
            double maxSouth = 90;
            double maxWest = 180;
            for (int i = 0; i < Points.Count; i++)
            {
                // Calculate midpoint
                var p1 = Points[i];
                var p2 = Points.NextOrFirst(i);
                // Both helper points sit at the higher of the edge's two latitudes, and their
                // great-circle midpoint serves as an estimate of how far north the edge reaches
                // between them.
                var intp1 = new LatLong() { Latitude = Math.Max(p1.Latitude, p2.Latitude), Longitude = p1.Longitude };
                var intp2 = new LatLong() { Latitude = Math.Max(p1.Latitude, p2.Latitude), Longitude = p2.Longitude };
                LatLong midPoint = PreciseAlgorithm.Midpoint(intp1, intp2);
                // Only p1 and the midpoint feed the latitude limits; p2 is covered when it becomes
                // p1 of the next edge. Example: edge (10,20) to (12,25) gives helper points
                // (12,20) and (12,25) and longitude limits 20 and 25.
                double localMaxNorth = Math.Max(p1.Latitude, midPoint.Latitude);
                double localMaxSouth = Math.Min(p1.Latitude, midPoint.Latitude);
                double localMaxEast = Math.Max(p1.Longitude, p2.Longitude);
                double localMaxWest = Math.Min(p1.Longitude, p2.Longitude);
                if (localMaxNorth > maxNorth) maxNorth = localMaxNorth;
                if (localMaxSouth < maxSouth) maxSouth = localMaxSouth;
                if (localMaxEast > maxEast) maxEast = localMaxEast;
                if (localMaxWest < maxWest) maxWest = localMaxWest;
            }
            // Padding comes from moving 250 north and 250 east from the north-east extreme and
            // taking the resulting latitude and longitude changes. Those changes are then applied
            // on all four sides.
            LatLong b1 = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(new LatLong(maxNorth, maxEast), 250, 0);
            LatLong b2 = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(new LatLong(maxNorth, maxEast), 250, 90);
            double dLat = Math.Abs(b1.Latitude - maxNorth);
            double dLon = Math.Abs(b2.Longitude - maxEast);
            MinLatitude = maxSouth - dLat;
            MaxLatitude = maxNorth + dLat;
            MinLongitude = maxWest - dLon;
            MaxLongitude = maxEast + dLon;
        }

        public List<int> GetEdgesVisibleInBBox(LatLong[] bbox)
        {
            var v = new List<int>();
            var bboxpoints = bbox.ToList();
            for (int i = 0; i < bboxpoints.Count; i++)
            {
                var edge1 = bboxpoints[i].SphericalToCartesian(PreciseAlgorithm.EarthRadius);
                var edge2 = bboxpoints.NextOrFirst(i).SphericalToCartesian(PreciseAlgorithm.EarthRadius);
                for (int j = 0; j < Points.Count; j++)
                {
                    var p1 = Points[j].SphericalToCartesian(PreciseAlgorithm.EarthRadius);
                    var p2 = Points.NextOrFirst(j).SphericalToCartesian(PreciseAlgorithm.EarthRadius);
                    // An edge is listed once for each box side it crosses, so the same index can
                    // appear more than once. Edges that cross no side are not listed.
                    if (DoArcsCross(ref edge1, ref edge2, ref p1, ref p2))
                    {
                        v.Add(j);
                    }
                }
            }
            return v;
        }
    }
}
