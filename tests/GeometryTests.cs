/*
 * Checks the geometry behind airspace tests: inside and near-edge tests for polygons, circles and
 * arc polygons, building shapes from parsed OpenAir segments, bearing averaging, Douglas-Peucker
 * simplification, Web Mercator projection and binary file naming. Points are placed with
 * PointFromDistanceAndBearingFromStart, so each assertion sits a known number of metres from an
 * edge. Polygon and arc-polygon distance checks go through CloserThan, which clears the shared
 * pilot box first, so a box built for an earlier point is not reused.
 */
using System.Drawing;
using System.Linq;
using Ascent.Airspaces;
using Ascent.Airspaces.Precise;
using Ascent.Airspaces.Simplification;
using Xunit;
using Polygon = Ascent.Airspaces.Precise.Polygon;

namespace Ascent.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// One degree square with corners at 46 and 47 N and 7 and 8 E, listed in order around the
        /// ring.
        /// </summary>
        static readonly Polygon Square = Polygon.FromLatLongPoints(new[] { new LatLong(46, 7), new LatLong(46, 8), new LatLong(47, 8), new LatLong(47, 7) });

        /// <summary>
        /// Each call brings a new point, so the box is cleared before every distance check rather
        /// than once per test.
        /// </summary>
        static bool CloserThan(Segment segment, LatLong point, double distance)
        {
            // The pilot box is shared and built once a position.
            Segment.CleanPilotBBox();
            return segment.IsPointCloserThan(point, distance);
        }

        [Fact]
        public void PolygonInsideAndCloserThan()
        {
            // The centre (46.5, 7.5) is inside. Half a degree north of the top edge and a tenth of
            // a degree west of the west edge are both outside.
            Assert.True(Square.IsPointInside(new LatLong(46.5, 7.5)));
            Assert.False(Square.IsPointInside(new LatLong(47.5, 7.5)));
            Assert.False(Square.IsPointInside(new LatLong(46.5, 6.9)));

            // 100 m west of the west edge: within the 200 m box; 5 km away: not.
            var near = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(new LatLong(46.5, 7), 100, 270);
            var far = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(new LatLong(46.5, 7), 5000, 270);
            Assert.True(CloserThan(Square, near, 200));
            Assert.False(CloserThan(Square, far, 200));
        }

        [Fact]
        public void CircleInsideAndCloserThan()
        {
            // Points at bearing 45 sit a chosen distance from the centre, so each one's distance
            // to the rim is that distance minus 1000.
            var circle = new Circle { Center = new LatLong(46, 7), Radius = 1000 };
            var at = new System.Func<double, LatLong>(d => PreciseAlgorithm.PointFromDistanceAndBearingFromStart(circle.Center, d, 45));

            Assert.True(circle.IsPointInside(at(990)));
            Assert.False(circle.IsPointInside(at(1010)));
            // The distance is measured from the rim, not the centre: 1190 is 190 m outside the
            // rim, within 200, and 1210 is 210 m outside, beyond it.
            Assert.True(circle.IsPointCloserThan(at(1190), 200));
            Assert.False(circle.IsPointCloserThan(at(1210), 200));
        }

        [Fact]
        public void ArcPolygonCountsTheAreaOfItsArcs()
        {
            // A 2.7 NM (5000 m) arc from west to east over the north, closed by a point 3000 m south.
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllLines(path, new[] { "AC R", "AN Arc", "AH FL100", "AL GND", "V X=46:00:00 N 007:00:00 E", "V D=+", "DA 2.7,270,90", "DP 45:58:23 N 007:00:00 E" });
            var oa = new Ascent.Airspaces.OpenAir.OpenAir();
            oa.LoadFromFile(path);
            // An arc makes FromOpenAir return an ArcPolygon rather than a plain polygon.
            var arcPolygon = Assert.IsType<ArcPolygon>(PreciseAlgorithm.FromOpenAir(oa.Segments[0]));
            var centre = new LatLong(46, 7);
            System.Func<double, double, LatLong> at = (d, bearing) => PreciseAlgorithm.PointFromDistanceAndBearingFromStart(centre, d, bearing);

            // 4000 m north lies under the arc. 1000 m south lies in the triangle that the arc's
            // ends close with the south point.
            Assert.True(arcPolygon.IsPointInside(at(4000, 0)));
            Assert.True(arcPolygon.IsPointInside(at(1000, 180)));
            Assert.False(arcPolygon.IsPointInside(at(6000, 0)));
            // At bearing 150, 2900 m is about 1450 m east and 2510 m south of the centre. That is
            // within 5000 m of it but beyond the straight edge from the arc's east end to the
            // south point (1450/5000 + 2510/3000 ≈ 1.13 > 1), so only the arc's half of the circle
            // counts.
            Assert.False(arcPolygon.IsPointInside(at(2900, 150)));
            // 5150 m north is 150 m past the arc, within 200. 8000 m north is 3000 m past it.
            Assert.True(CloserThan(arcPolygon, at(5150, 0), 200));
            Assert.False(CloserThan(arcPolygon, at(8000, 0), 200));
        }

        [Fact]
        public void AddSegmentBuildsTheOutlineAndLimitsThatFromOpenAirBuilds()
        {
            // Plain points, arcs of both kinds and a circle, which an arc polygon leaves out.
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllLines(path, new[] { "AC R", "AN Mixed", "AH UNLIM", "AL GND", "V X=46:00:00 N 007:00:00 E",
                "DP 45:57:00 N 007:02:00 E", "DB 45:57:00 N 006:58:00 E, 46:00:00 N 006:56:00 E", "DP 46:01:00 N 006:55:00 E",
                "DA 2.7,315,90", "DC 1" });
            var oa = new Ascent.Airspaces.OpenAir.OpenAir();
            oa.LoadFromFile(path);
            var algorithm = new PreciseAlgorithm();
            // AddSegment keeps a single ArcPolygon for the whole segment.
            algorithm.AddSegment(oa.Segments[0]);

            var added = Assert.IsType<ArcPolygon>(algorithm.Segments.Single());
            var built = (ArcPolygon)PreciseAlgorithm.FromOpenAir(oa.Segments[0]);
            // AH UNLIM becomes an unbounded ceiling.
            Assert.Equal(double.PositiveInfinity, added.MaxAltitude);
            // The two outlines are compared after both are approximated with the same argument, so
            // they must agree point for point.
            Assert.Equal(PreciseAlgorithm.ApproximateArcPolygon(built, 50).Points, PreciseAlgorithm.ApproximateArcPolygon(added, 50).Points);
        }

        [Fact]
        public void AverageBearingOfNearAndOfOppositeBearings()
        {
            // 10 and 350 average across north to 0, within nine decimal places, not to their
            // arithmetic mean of 180.
            Assert.Equal(0, PreciseAlgorithm.AverageBearing(10, 350), 9);
            // For opposite bearings the result is 180, which here equals the plain mean.
            Assert.Equal(180, PreciseAlgorithm.AverageBearing(90, 270));
        }

        [Fact]
        public void DouglasPeuckerKeepsOnlyPointsBeyondItsTolerance()
        {
            var start = new LatLong(46, 7);
            var end = new LatLong(46, 7.2);
            // farOff is 2000 m north of the middle of start to end, far beyond the 100 tolerance,
            // so it is kept. slightlyOff is 50 m north of the midpoint of farOff to end, within
            // the tolerance, so it is dropped.
            var farOff = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(new LatLong(46, 7.1), 2000, 0);
            var slightlyOff = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(PreciseAlgorithm.Midpoint(farOff, end), 50, 0);
            var simplification = new DouglasPeuckerSimplification(100);

            Assert.Equal(new[] { start, farOff, end }, simplification.SimplifyPolyline(new[] { start, farOff, slightlyOff, end }));
            // A closed ring loses one of its two equal end points.
            Assert.Single(simplification.SimplifyPolyline(new[] { start, farOff, end, start }), p => p.Equals(start));
        }

        [Fact]
        public void WebMercatorProjectsAroundTheMapCentreAndBack()
        {
            // Latitude 0, longitude 0 lands on the same value on both axes, the map centre.
            Assert.Equal(new PointF(8388608, 8388608), PreciseAlgorithm.WebMercatorProject(new LatLong(0, 0)));
            var projected = PreciseAlgorithm.WebMercatorProject(new LatLong(46.5, 7.25));
            // A point north and east of (0, 0) gets a smaller Y and a larger X, so Y grows
            // southwards.
            Assert.True(projected.Y < 8388608 && projected.X > 8388608);
            // Projecting back gives the input within 1e-4.
            Assert.True(PreciseAlgorithm.WebMercatorInverseProject(projected).Equals(new LatLong(46.5, 7.25), 1e-4));
        }

        [Fact]
        public void BinaryFileNameIsNameAndUpperCaseHash()
        {
            // The name is followed by the hash bytes as two-digit uppercase hex (0x0a gives "0A")
            // and then ".as".
            Assert.Equal("alps.txt0A1BFF.as", Utils.GetBinaryFileName("alps.txt", new byte[] { 0x0a, 0x1b, 0xff }));
        }
    }
}
