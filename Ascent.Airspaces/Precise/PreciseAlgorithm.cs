/*
 * Turns parsed OpenAir airspace segments into geometric segments and supplies the spherical-Earth
 * and projection maths used to build and flatten them. FromOpenAir looks at the segment's objects
 * and builds an ArcPolygon if any arc is present, otherwise a Circle if a circle is present,
 * otherwise a plain Polygon. It then sets the bounding box, name, and floor and ceiling converted
 * to meters. The obsolete AddSegment follows the same path but appends the result to the instance
 * list exposed by Segments. The Approximate methods expand circles and arc edges into vertex
 * lists, with a point count set by a distance tolerance, and PolygonMidpoint finds a centroid in
 * Web Mercator space. The extension classes supply degree and unit conversions, Cartesian
 * conversion and wrap-around neighbour lookup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static Ascent.Airspaces.OpenAir.OpenAir;
using Ascent.Airspaces.Internal;

namespace Ascent.Airspaces.Precise
{
    public class PreciseAlgorithm
    {
        #region Constructor
        public PreciseAlgorithm() { }
        #endregion
        #region Fields
        /// <summary>
        /// Mean Earth radius in meters, the sphere used by every distance, destination and midpoint
        /// formula below.
        /// </summary>
        public static readonly Double EarthRadius = 6.371E+6;
        /// <summary>
        /// Side length of the square Web Mercator plane, 2^24 units; longitude -180..180 maps to
        /// 0..MapSize on X.
        /// </summary>
        private const double MapSize = 16777216d;
        /// <summary>
        /// Filled only by AddSegment; the static FromOpenAir path never touches it.
        /// </summary>
        private List<Segment> _segments = new List<Segment>();
        #endregion
        #region Properties
        public IEnumerable<Segment> Segments
        {
            get
            {
                return _segments;
            }
        }
        #endregion
        #region Static Transformations

        /// <summary>
        /// Altitudes end up in meters. Flight levels are hundreds of feet, so FL100 gives 100 * 100
        /// / 3.28 ≈ 3048.8 m. A floor or ceiling marked Feet, or carrying no Meters flag, is
        /// divided by 3.28. Only a Meters flag without Feet leaves the number unchanged.
        /// </summary>
        public static Segment FromOpenAir(AirspaceSegment segment)
        {
            Segment retval;
            // Test what sort of segment we have.
            if (segment.Objects.Any(o => o is ArcB || o is ArcA))
            {
                retval = ArcPolygonFromOpenAir(segment);
            }
            else if (segment.Objects.Any(o => o is OpenAir.OpenAir.Circle))
            {
                retval = CircleFromOpenAir(segment);
            }
            else
            {
                retval = PolygonFromOpenAir(segment);
            }
            // Runs after the shape is fully built, so the box covers every point, arc or circle
            // extent just added.
            retval.CalculateBoundingBox();
            
            retval.Name = segment.Name;
            retval.MinAltitude = 0;
            // FlightLevel is tested first, so it wins even when Feet or Meters flags are set as
            // well.
            if (segment.FloorType.HasFlag(AltitudeAttributes.FlightLevel))
            {
                retval.MinAltitude = segment.Floor * 100d / 3.28;
            }
            else if (segment.FloorType.HasFlag(AltitudeAttributes.Feet) || !segment.FloorType.HasFlag(AltitudeAttributes.Meters))
            {
                retval.MinAltitude = segment.Floor / 3.28;
            }
            else
            {
                retval.MinAltitude = segment.Floor;
            }
            
            retval.MaxAltitude = 0;
            // Unlimited is tested before any unit flag, so such a ceiling is always positive
            // infinity whatever the other flags say.
            if (segment.CeilingType.HasFlag(AltitudeAttributes.Unlimited))
            {
                retval.MaxAltitude = double.PositiveInfinity;
            }
            else if (segment.CeilingType.HasFlag(AltitudeAttributes.FlightLevel))
            {
                retval.MaxAltitude = segment.Ceiling * 100d / 3.28;
            }
            else if (segment.CeilingType.HasFlag(AltitudeAttributes.Feet) || !segment.CeilingType.HasFlag(AltitudeAttributes.Meters))
            {
                retval.MaxAltitude = segment.Ceiling / 3.28;
            }
            else
            {
                retval.MaxAltitude = segment.Ceiling;
            }

            return retval;

        }
        /// <summary>
        /// Only PolygonPoint objects are read; any other object kind in the segment is ignored.
        /// </summary>
        private static Polygon PolygonFromOpenAir(AirspaceSegment segment)
        {
            Polygon retval = new Polygon();

            for (int i = 0; i < segment.Objects.Count; i++)
            {
                OpenAirObject current = segment.Objects[i];
                OpenAirObject prev = segment.Objects.PreviousOrLast(i);
                OpenAirObject next = segment.Objects.NextOrFirst(i);
                if (current is PolygonPoint)
                {
                    // The neighbour lookup wraps, so the first point is compared with the last
                    // object. For [A, B, C, A], index 0 is skipped because its predecessor is the
                    // closing A, giving [B, C, A], the same ring. A segment holding a single point
                    // compares it with itself and yields no points.
                    if (!(prev is PolygonPoint) ||
                        (prev as PolygonPoint).Point.Latitude != (current as PolygonPoint).Point.Latitude ||
                        (prev as PolygonPoint).Point.Longitude != (current as PolygonPoint).Point.Longitude)
                    { 
                        retval.Points.Add((current as PolygonPoint).Point.ToLatLong());
                    }
                }
            }

            // Called once all vertices are present, since orientation depends on the whole ring.
            retval.CalculateOrientation();

            return retval;
        }
        /// <summary>
        /// Points and arc endpoints are added in object order with no duplicate removal. Each arc
        /// records in PointIndex where its Start sits, so ApproximateArcPolygon can insert the
        /// arc's samples between Start and the End that follows it.
        /// </summary>
        private static ArcPolygon ArcPolygonFromOpenAir(AirspaceSegment segment)
        {
            ArcPolygon retval = new ArcPolygon();

            for (int i = 0; i < segment.Objects.Count; i++)
            {
                OpenAirObject current = segment.Objects[i];
                OpenAirObject prev = segment.Objects.PreviousOrLast(i);
                OpenAirObject next = segment.Objects.NextOrFirst(i);
                if (current is PolygonPoint)
                {
                    retval.Points.Add((current as PolygonPoint).Point.ToLatLong());
                } 
                else if (current is ArcA)
                {
                    ArcA a = current as ArcA;
                    // ArcA gives a centre, a radius in nautical miles and two bearings. Start and
                    // End are found by stepping the radius in meters from the centre along each
                    // bearing.
                    ArcEdge arc = new ArcEdge()
                    {
                        Center = a.Center.ToLatLong(),
                        Radius = a.Radius.NauticalMilesToMeters(),
                        Start = PointFromDistanceAndBearingFromStart(a.Center.ToLatLong(), a.Radius.NauticalMilesToMeters(), a.StartAngle),
                        End = PointFromDistanceAndBearingFromStart(a.Center.ToLatLong(), a.Radius.NauticalMilesToMeters(), a.EndAngle),
                        StartAngle = a.StartAngle,
                        EndAngle = a.EndAngle,
                        IsClockwise = a.IsClockwise,
                        Polygon = retval
                    };
                    retval.Points.Add(arc.Start);
                    arc.PointIndex = retval.Points.Count - 1;
                    retval.Points.Add(arc.End);

                    arc.CalculateBoundingBox();
                    retval.Arcs.Add(arc);
                }
                else if (current is ArcB)
                {
                    ArcB a = current as ArcB;
                    ArcEdge arc = new ArcEdge()
                    {
                        Center = a.Center.ToLatLong(),
                        Radius = PreciseAlgorithm.DistanceBetweenTwoPoints(a.Center.ToLatLong(), a.Start.ToLatLong()),
                        Start = a.Start.ToLatLong(),
                        End = a.End.ToLatLong(),
                        StartAngle = PreciseAlgorithm.InitialBearing(a.Center.ToLatLong(), a.Start.ToLatLong()),
                        EndAngle = PreciseAlgorithm.InitialBearing(a.Center.ToLatLong(), a.End.ToLatLong()),
                        IsClockwise = a.IsClockwise,
                        Polygon = retval
                    };

                    retval.Points.Add(arc.Start);
                    arc.PointIndex = retval.Points.Count - 1;
                    retval.Points.Add(arc.End);

                    arc.CalculateBoundingBox();
                    retval.Arcs.Add(arc);
                }
            }

            // Innerness is computed only after the loop, so each arc sees the finished Points and
            // Arcs lists of its polygon.
            foreach (ArcEdge arc in retval.Arcs)
            {
                arc.CalculateInnerness();
            }

            return retval;
        }
        /// <summary>
        /// Each Circle object overwrites the previous values, so with several circles the last one
        /// wins. Other object kinds are ignored.
        /// </summary>
        private static Circle CircleFromOpenAir(AirspaceSegment segment)
        {
            Circle retval = new Circle();

            for (int i = 0; i < segment.Objects.Count; i++)
            {
                OpenAirObject current = segment.Objects[i];
                OpenAirObject prev = segment.Objects.PreviousOrLast(i);
                OpenAirObject next = segment.Objects.NextOrFirst(i);
                if (current is OpenAir.OpenAir.Circle)
                {
                    retval.Center = (current as OpenAir.OpenAir.Circle).Center.ToLatLong();
                    // Keeps the radius in nautical miles next to the meters value set on the
                    // following line.
                    retval._RadiusNM = (current as OpenAir.OpenAir.Circle).Radius;
                    retval.Radius = (current as OpenAir.OpenAir.Circle).Radius.NauticalMilesToMeters();
                    retval._CalculateBoundingBox();
                }
            }

            return retval;
        }
        #endregion

        [Obsolete]
        public void AddSegment(AirspaceSegment segment)
        {
            Segment current;
            // Test what sort of segment we have.
            if (segment.Objects.Any(o => o is ArcB || o is ArcA))
            {
                current = new ArcPolygon();
            }
            else if (segment.Objects.Any(o => o is OpenAir.OpenAir.Circle))
            {
                current = new Circle();
            }
            else
            {
                current = new Polygon(); ;
            }

            for (int i = 0; i < segment.Objects.Count; i++)
            {
                OpenAirObject currObj = segment.Objects[i];
                OpenAirObject prev = segment.Objects.PreviousOrLast(i);
                OpenAirObject next = segment.Objects.NextOrFirst(i); 
                // Points are added only when the built shape is a Polygon, with the same
                // wrap-around duplicate skip as PolygonFromOpenAir.
                if (currObj is PolygonPoint && current is Polygon)
                {
                    if (!(prev is PolygonPoint) ||
                        (prev as PolygonPoint).Point.Latitude != (currObj as PolygonPoint).Point.Latitude ||
                        (prev as PolygonPoint).Point.Longitude != (currObj as PolygonPoint).Point.Longitude)
                    {
                        (current as Polygon).Points.Add((currObj as PolygonPoint).Point.ToLatLong());
                    }
                }
                else if (currObj is OpenAir.OpenAir.Circle && current is Circle)
                {
                    (current as Circle).Center = (currObj as OpenAir.OpenAir.Circle).Center.ToLatLong();
                    (current as Circle)._RadiusNM = (currObj as OpenAir.OpenAir.Circle).Radius;
                    (current as Circle).Radius = (currObj as OpenAir.OpenAir.Circle).Radius.NauticalMilesToMeters();
                    (current as Circle)._CalculateBoundingBox();
                }
                else if (currObj is ArcA)
                {
                    ArcA oa = (currObj as ArcA);
                    ArcEdge ae = new ArcEdge()
                    {
                        Center = oa.Center.ToLatLong(),
                        Radius = oa.Radius.NauticalMilesToMeters(),
                        Start = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(oa.Center.ToLatLong(), oa.Radius.NauticalMilesToMeters(), oa.StartAngle),
                        End = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(oa.Center.ToLatLong(), oa.Radius.NauticalMilesToMeters(), oa.EndAngle),
                        StartAngle = oa.StartAngle,
                        EndAngle = oa.EndAngle,
                        IsClockwise = oa.IsClockwise,
                        Polygon = current as ArcPolygon
                    };
                    // As in ArcPolygonFromOpenAir, PointIndex marks where Start sits in Points.
                    (current as ArcPolygon).Points.Add(ae.Start);
                    ae.PointIndex = (current as ArcPolygon).Points.Count - 1;
                    (current as ArcPolygon).Points.Add(ae.End);
                    ae.CalculateBoundingBox();
                    (current as ArcPolygon).Arcs.Add(ae);
                }
                else if (currObj is ArcB)
                {
                    ArcB oa = (currObj as ArcB);
                    ArcEdge ae = new ArcEdge()
                    {
                        Center = oa.Center.ToLatLong(),
                        Radius = PreciseAlgorithm.DistanceBetweenTwoPoints(oa.Center.ToLatLong(), oa.Start.ToLatLong()),
                        Start = oa.Start.ToLatLong(),
                        End = oa.End.ToLatLong(),
                        StartAngle = PreciseAlgorithm.InitialBearing(oa.Center.ToLatLong(), oa.Start.ToLatLong()),
                        EndAngle = PreciseAlgorithm.InitialBearing(oa.Center.ToLatLong(), oa.End.ToLatLong()),
                        IsClockwise = oa.IsClockwise,
                        Polygon = current as ArcPolygon
                    };
                    ae.CalculateBoundingBox();
                    (current as ArcPolygon).Arcs.Add(ae);
                    // On this path ArcB adds its Start point only if the previous object is an
                    // arc, or a plain point at a different position. End is added only when the
                    // next plain point differs from it. PointIndex is the last point before End.
                    if (prev is ArcB)
                    {
                        (current as ArcPolygon).Points.Add(oa.Start.ToLatLong());
                    }
                    else if (prev is PolygonPoint)
                    {
                        if ((prev as PolygonPoint).Point.Latitude != oa.Start.Latitude ||
                            (prev as PolygonPoint).Point.Longitude != oa.Start.Longitude)
                        {
                            (current as ArcPolygon).Points.Add(oa.Start.ToLatLong());
                        }
                    }
                    ae.PointIndex = (current as ArcPolygon).Points.Count - 1;
                    // Only a following PolygonPoint can add End, and only when it sits elsewhere.
                    // If the next object is another arc, or a point equal to End, End is not added
                    // here.
                    if (next is PolygonPoint)
                    {
                        if ((next as PolygonPoint).Point.Latitude != oa.End.Latitude ||
                            (next as PolygonPoint).Point.Longitude != oa.End.Longitude)
                        {
                            (current as ArcPolygon).Points.Add(oa.End.ToLatLong());
                        }
                    }
                }
            }
            current.CalculateBoundingBox();
            
            current.Name = segment.Name;
            current.MinAltitude = 0;
            if (segment.FloorType.HasFlag(AltitudeAttributes.FlightLevel))
            {
                // Here the flight level is multiplied by a float 100 before the division by 3.28;
                // otherwise the conversions match FromOpenAir.
                current.MinAltitude = (segment.Floor * 100f) / 3.28;
            }
            else if (segment.FloorType.HasFlag(AltitudeAttributes.Feet) || !segment.FloorType.HasFlag(AltitudeAttributes.Meters))
            {
                current.MinAltitude = segment.Floor / 3.28;
            }
            else
            {
                current.MinAltitude = segment.Floor;
            }
            current.MaxAltitude = 0;
            if (segment.CeilingType.HasFlag(AltitudeAttributes.Unlimited))
            {
                current.MaxAltitude = double.PositiveInfinity;
            }
            else if (segment.CeilingType.HasFlag(AltitudeAttributes.FlightLevel))
            {
                current.MaxAltitude = (segment.Ceiling * 100f) / 3.28;
            }
            else if (segment.CeilingType.HasFlag(AltitudeAttributes.Feet) || !segment.CeilingType.HasFlag(AltitudeAttributes.Meters))
            {
                current.MaxAltitude = segment.Ceiling / 3.28;
            }
            else
            {
                current.MaxAltitude = segment.Ceiling;
            }

            _segments.Add(current);
        }

        #region Static Functions
        /// <summary>
        /// Haversine distance in meters. Here a is the squared half-chord between the points and c
        /// the central angle in radians. Two points one degree of latitude apart give c = π/180 ≈
        /// 0.017453 and about 111,195 m.
        /// </summary>
        public static Double DistanceBetweenTwoPoints(LatLong start, LatLong end)
        {
            Double R = EarthRadius;
            Double lat1 = start.Latitude.DegToRad();
            Double lat2 = end.Latitude.DegToRad();
            Double deltaLat = (end.Latitude - start.Latitude).DegToRad();
            Double deltaLong = (end.Longitude - start.Longitude).DegToRad();

            Double a = Math.Sin(deltaLat / 2) * Math.Sin(deltaLat / 2) +
                Math.Cos(lat1) * Math.Cos(lat2) *
                Math.Sin(deltaLong / 2) * Math.Sin(deltaLong / 2);
            Double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            return R * c;
        }
        /// <summary>
        /// Destination point on the sphere: distance / EarthRadius is the angular distance, a the
        /// new latitude and b the new longitude in radians. From (0, 0), 111,195 m at bearing 90
        /// gives a = 0 and b = 1°, i.e. (0, 1). The longitude is not wrapped and can fall outside
        /// -180..180.
        /// </summary>
        public static LatLong PointFromDistanceAndBearingFromStart(LatLong start, Double distance, Double startBearing)
        {
            LatLong coord;

            Double a = Math.Asin(Math.Sin(start.Latitude.DegToRad()) * Math.Cos(distance / EarthRadius) + Math.Cos(start.Latitude.DegToRad()) * Math.Sin(distance / EarthRadius) * Math.Cos(startBearing.DegToRad()));
            Double b = start.Longitude.DegToRad() + Math.Atan2(Math.Sin(startBearing.DegToRad()) * Math.Sin(distance / EarthRadius) * Math.Cos(start.Latitude.DegToRad()), Math.Cos(distance / EarthRadius) - Math.Sin(start.Latitude.DegToRad()) * Math.Sin(a));

            coord.Latitude = a.RadToDeg();
            coord.Longitude = b.RadToDeg();

            return coord;
        }
        /// <summary>
        /// Great-circle midpoint. Bx and By are the end point's position relative to the start
        /// meridian; the latitude comes from the summed vectors.
        /// </summary>
        public static LatLong Midpoint(LatLong start, LatLong end)
        {
            Double dLong = (end.Longitude - start.Longitude).DegToRad();

            Double Bx = Math.Cos(end.Latitude.DegToRad()) * Math.Cos(dLong);
            Double By = Math.Cos(end.Latitude.DegToRad()) * Math.Sin(dLong);

            Double latMid = Math.Atan2(Math.Sin(start.Latitude.DegToRad()) + Math.Sin(end.Latitude.DegToRad()), Math.Sqrt((Math.Cos(start.Latitude.DegToRad()) + Bx) * (Math.Cos(start.Latitude.DegToRad()) + Bx) + By * By));
            Double longMid = start.Longitude.DegToRad() + Math.Atan2(By, Math.Cos(start.Latitude.DegToRad()) + Bx);
            // Wraps longitude back into -180..180 degrees. For inputs within ±180 the value inside
            // the modulo stays positive, so C#'s sign-keeping % does no harm.
            longMid = ((longMid + 3 * Math.PI) % (2 * Math.PI)) - Math.PI;

            return new LatLong()
            {
                Latitude = latMid.RadToDeg(),
                Longitude = longMid.RadToDeg()
            };
        }
        /// <summary>
        /// Forward azimuth from start to end in degrees. From (0, 0) to (0, 1), x = sin 1° and y =
        /// 0, so Atan2 gives 90, due east.
        /// </summary>
        public static Double InitialBearing(LatLong start, LatLong end)
        {
            Double x = Math.Sin((end.Longitude - start.Longitude).DegToRad()) * Math.Cos(end.Latitude.DegToRad());
            Double y = Math.Cos(start.Latitude.DegToRad()) * Math.Sin(end.Latitude.DegToRad()) -
                           Math.Sin(start.Latitude.DegToRad()) * Math.Cos(end.Latitude.DegToRad()) * Math.Cos((end.Longitude - start.Longitude).DegToRad());

            Double retval = Math.Atan2(x, y).RadToDeg();
            // Atan2 returns values in -180..180; adding 360 to negatives puts every result in
            // 0..360.
            if (retval < 0)
            {
                retval += 360.0;
            }
            return retval;
        }
        public static Double AverageBearing(Double one, Double two)
        {
            // When the bearings are opposite, such as 90 and 270, the unit vectors cancel and
            // Atan2 has no direction. The plain mean is used instead, giving 180. Otherwise the
            // result lies in (-180, 180].
            if (Math.Abs(one - two) % 360 == 180)
            {
                return (one + two) / 2;
            }
            else
            {
                // Sums the two unit vectors, so 350 and 10 average to 0 rather than the plain mean
                // of 180.
                return Math.Atan2(Math.Sin(one.DegToRad()) + Math.Sin(two.DegToRad()), Math.Cos(one.DegToRad()) + Math.Cos(two.DegToRad())).RadToDeg();
            }
        }
        /// <summary>
        /// Each step may span 2·acos(r / (r + delta)) radians, the angle at which the arc between
        /// vertices bulges by delta beyond the chord's tangent circle. For radius 1852 m and delta
        /// 10 m a step is about 0.207 rad, so a full circle needs ceil(6.283 / 0.207) = 31 points.
        /// Small arcs are raised to at least 6 points.
        /// </summary>
        public static int NumArcApproximationPoints(double arcDegrees, double radius, double delta)
        {
            int retval = (int)Math.Ceiling(arcDegrees * Math.PI / 180 / (2 * Math.Acos(radius / (radius + delta))));
            if (retval < 6) retval = 6;
            return retval;
        }
        public static Polygon ApproximateCircle(Circle circle, double tolerance)
        {
            // Vertices start at bearing 0 and step evenly clockwise. The first point is not
            // repeated at the end, so the ring closes implicitly.
            int nPoints = NumArcApproximationPoints(360, circle.Radius, tolerance);
            double bearingStep = 360d / (double)nPoints;
            double currentBearing = 0d;

            List<LatLong> polyPoints = new List<LatLong>();
            for (int i = 0; i < nPoints; i++)
            {
                LatLong newPoint = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(circle.Center, circle.Radius, currentBearing);
                polyPoints.Add(newPoint);
                currentBearing += bearingStep;
            }

            Polygon newCircle = Polygon.FromLatLongPoints(polyPoints);
            newCircle.CalculateOrientation();
            CopyNameAndAltitudes(circle, newCircle);
            return newCircle;
        }
        public static List<LatLong> ApproximateArcEdge(ArcEdge arcEdge, double tolerance)
        {
            List<LatLong> retval = new List<LatLong>();

            // Clockwise sweep from StartAngle to EndAngle in 0..360; start 350 and end 10 give
            // -340 + 360 = 20 degrees.
            Double arcDegrees = arcEdge.EndAngle - arcEdge.StartAngle;
            if (arcDegrees < 0) arcDegrees += 360;

            // A counter-clockwise arc covers the other side, so the same start and end give 340
            // degrees, and the step is made negative below.
            if (!arcEdge.IsClockwise) arcDegrees = 360 - arcDegrees;

            // If start and end bearings are equal, a clockwise arc has 0 degrees and still gets 6
            // samples, all at the start. A counter-clockwise one covers a full 360.
            int nPoints = NumArcApproximationPoints(arcDegrees, arcEdge.Radius, tolerance);

            double bearingStep = arcDegrees / (double)nPoints;
            Double currentBearing = arcEdge.StartAngle;
            if (!arcEdge.IsClockwise) bearingStep = -bearingStep;

            // Samples begin exactly at StartAngle and stop one step short of the end bearing. The
            // End point itself comes from the polygon's Points list, not from here.
            for (int i = 0; i < nPoints; i++)
            {
                LatLong newPoint = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(arcEdge.Center, arcEdge.Radius, currentBearing);
                retval.Add(newPoint);
                currentBearing += bearingStep;
            }

            return retval;
        }
        public static Polygon ApproximateArcPolygon(ArcPolygon arcPoly, double tolerance)
        {
            List<LatLong> points = new List<LatLong>();

            // With no plain points, the arcs' samples are simply chained in list order.
            if (arcPoly.Points.Count == 0)
            {
                foreach (var arc in arcPoly.Arcs)
                {
                    var apm = ApproximateArcEdge(arc, tolerance);
                    if (apm.Count > 0)
                    {
                        points.AddRange(apm);
                    }
                }
            }
            else
            {
                for (int i = 0; i < arcPoly.Points.Count; i++)
                {
                    points.Add(arcPoly.Points[i]);

                    // Samples of an arc go right after its Start point, at PointIndex, and before
                    // the End point that was added next. A point with no arc keyed to it is copied
                    // alone.
                    foreach (var arc in from a in arcPoly.Arcs where a.PointIndex == i select a)
                    {
                        var apm = ApproximateArcEdge(arc, tolerance);
                        if (apm.Count > 0)
                        {
                            points.AddRange(apm);
                        }
                    }
                }
            }

            List<LatLong> newPoints = new List<LatLong>();
            foreach (LatLong p in points)
            {
                if (newPoints.Count != 0)
                {
                    // Drops a point that matches the previously kept one within the tolerance
                    // passed to LatLong.Equals. This removes the first sample of each arc, which
                    // lands on the Start point already present. Only neighbours are compared; the
                    // last point is not checked against the first.
                    if (newPoints.Last().Equals(p, 0.00000009 * 10))
                    {
                        continue;
                    }

                }
                newPoints.Add(p);
            }

            Polygon retval = Polygon.FromLatLongPoints(newPoints);
            retval.CalculateOrientation();
            CopyNameAndAltitudes(arcPoly, retval);

            return retval;
        }
        /// <summary>
        /// An approximation keeps the name and limits of the segment it stands for; its Id stays
        /// the default.
        /// </summary>
        private static void CopyNameAndAltitudes(Segment from, Segment to)
        {
            to.Name = from.Name;
            to.MinAltitude = from.MinAltitude;
            to.MaxAltitude = from.MaxAltitude;
        }
        public static PointF WebMercatorProject(LatLong point)
        {
            // Both axes use the same MapSize, giving a square plane.
            double x = (double)(MapSize);
            double y = (double)(MapSize);

            double lat = point.Latitude;
            double sinLat = Math.Sin(lat * Math.PI / 180);
            // Clamping sin(lat) to ±0.9999, about ±89.2°, keeps the log finite at the poles.
            if (sinLat > 0.9999) sinLat = 0.9999;
            else if (sinLat < -0.9999) sinLat = -0.9999;
            
            // X = MapSize·(0.5 + lon/360), so longitude 90 gives 12,582,912. Y is the Mercator
            // ordinate measured downward, with the equator at MapSize/2 and north at smaller Y.
            return new PointF((float)(x * (0.5 + point.Longitude / 360)),
                               (float)(y * (0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI))));
        }
        public static LatLong WebMercatorInverseProject(PointF point)
        {
            double x = MapSize;
            double y = MapSize;

            LatLong ret;
            ret.Longitude = 360 * ((point.X / x) - 0.5);
            // Asin(Tanh(·)) inverts the log formula above: Y = MapSize/2 gives 0° latitude.
            // Latitudes beyond the clamp do not round-trip.
            ret.Latitude = Math.Asin(Math.Tanh(2 * Math.PI * (0.5 - (point.Y / y)))) * 180 / Math.PI;

            return ret;
        }
        public static LatLong PolygonMidpoint(Polygon polygon)
        {
            // Vertices are projected and truncated to integer plane coordinates before the
            // centroid is computed.
            List<GraphicsPoint> verts = polygon.Points.Select(p => PreciseAlgorithm.WebMercatorProject(p)).Select(p => new GraphicsPoint((int)p.X, (int)p.Y)).ToList();
            
            double twiceArea = 0, x = 0, y = 0, f = 0;
            for (int i = 0; i < verts.Count; i++)
            {
                // j wraps to 0 on the last vertex, so the closing edge back to the first point is
                // included without storing it twice.
                int j = (i == verts.Count - 1) ? 0 : i + 1;
                f = ((double)verts[i].X * verts[j].Y - (double)verts[j].X * verts[i].Y);
                twiceArea += f;
                x += ((double)verts[i].X + verts[j].X) * f;
                y += ((double)verts[i].Y + verts[j].Y) * f;
            }

            // After halving, twiceArea holds the signed shoelace area A, and x/(6A), y/(6A) is the
            // centroid. Orientation does not matter, because the signs of the sums and of A
            // cancel. For an empty or zero-area ring the division yields NaN or infinity.
            twiceArea /= 2;
            x = x / (6 * twiceArea);
            y = y / (6 * twiceArea);

            return PreciseAlgorithm.WebMercatorInverseProject(new PointF((float)x, (float)y));
        }
        #endregion

    }

    /// <summary>
    /// Degree and radian conversions used by every trigonometric formula in this file; 180 degrees
    /// becomes π.
    /// </summary>
    public static class OpenTKExctensions
    {
        public static Double DegToRad(this Double degrees)
        {
            return (degrees * Math.PI) / 180;
        }
        public static Double RadToDeg(this Double radians)
        {
            return (radians * 180) / Math.PI;
        }
    }

    public static class OpenAirExctensions
    {
        public static LatLong ToLatLong(this OpenAir.OpenAir.Coordinate oaLatLong)
        {
            return new LatLong
            {
                Latitude = oaLatLong.Latitude,
                Longitude = oaLatLong.Longitude
            };
        }
        /// <summary>
        /// One nautical mile is 1852 m, so 5 NM becomes 9260 m.
        /// </summary>
        public static Double NauticalMilesToMeters(this float nauticalMiles)
        {
            return nauticalMiles * 1852d;
        }
        /// <summary>
        /// theta is colatitude, measured from the north pole, so Z points north and X points to
        /// latitude 0, longitude 0. (0, 0) with radius r gives (r, 0, 0).
        /// </summary>
        public static Vector3d SphericalToCartesian(this LatLong point, Double radius)
        {
            Double theta = (90 - point.Latitude).DegToRad();
            Double phi = point.Longitude.DegToRad();

            var retval = new Vector3d(radius * Math.Sin(theta) * Math.Cos(phi), radius * Math.Sin(theta) * Math.Sin(phi),
                    radius * Math.Cos(theta));
            
            return retval;
        }
        /// <summary>
        /// Here theta is the longitude from X and Y, and phi the colatitude from Z. The first
        /// constructor argument is 90 minus the colatitude in degrees and the second the longitude,
        /// so the radius drops out.
        /// </summary>
        public static LatLong CartesianToSpherical(this Vector3d vector)
        {
            double radius = vector.Magnitude;
            double theta = Math.Atan2(vector.Y, (double)vector.X);
            double phi = Math.Atan2(Math.Sqrt((double)vector.X * (double)vector.X + (double)vector.Y * (double)vector.Y), (double)vector.Z);

            return new LatLong(90 - phi.RadToDeg(), theta.RadToDeg());
        }
        /// <summary>
        /// Wrap-around neighbour: the last index returns the first item. On a one-item list both
        /// lookups return that item itself, and on an empty list both throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static LatLong NextOrFirst(this List<LatLong> list, int index)
        {
            if (index != (list.Count - 1))
            {
                return list[index + 1];
            }
            else
            {
                return list[0];
            }
        }
        public static LatLong PreviousOrLast(this List<LatLong> list, int index)
        {
            if (index != 0)
            {
                return list[index - 1];
            }
            else
            {
                return list[list.Count - 1];
            }
        }
    
        /// <summary>
        /// Same wrap-around as the LatLong overloads. The OpenAir builders use these to compare
        /// each object with its cyclic neighbours, so the first object's predecessor is the last.
        /// </summary>
        public static OpenAirObject NextOrFirst(this List<OpenAirObject> list, int index)
        {
            if (index != (list.Count - 1))
            {
                return list[index + 1];
            }
            else
            {
                return list[0];
            }
        }
        public static OpenAirObject PreviousOrLast(this List<OpenAirObject> list, int index)
        {
            if (index != 0)
            {
                return list[index - 1];
            }
            else
            {
                return list[list.Count - 1];
            }
        }
    }
}
