/*
 * Checks that OpenAir text is parsed into segments, including airspace class, name, altitude
 * values with their unit and reference flags, points, circles, arcs by angles and by end points,
 * and the file's hash. Header comments are read separately, and bad input fails with an exact
 * message. Most cases write their lines to a temporary file through Load, because LoadFromFile
 * reads only from a path.
 */
using System;
using System.IO;
using System.Linq;
using Ascent.Airspaces.OpenAir;
using Xunit;
using static Ascent.Airspaces.OpenAir.OpenAir;

namespace Ascent.Tests
{
    public class OpenAirTests
    {
        [Fact]
        public void LoadFromFileReadsEveryRecord()
        {
            var oa = new OpenAir();
            // The path is resolved from the checkout's root, not the working directory.
            oa.LoadFromFile(Repo.Path("tests/data/alps.txt"));

            Assert.Equal(3, oa.Segments.Count);
            var polygon = oa.Segments[0];
            Assert.Equal(AirspaceClass.Restricted, polygon.Class);
            Assert.Equal("Polygon Zone", polygon.Name);
            Assert.Equal(1000f, polygon.Ceiling);
            Assert.Equal(AltitudeAttributes.AboveGroudLevel, polygon.CeilingType);
            Assert.Equal(AltitudeAttributes.AboveGroudLevel, polygon.FloorType);
            // The corners keep the file's order and are compared as float pairs.
            var corners = polygon.Objects.Cast<PolygonPoint>().Select(p => (p.Point.Latitude, p.Point.Longitude)).ToArray();
            Assert.Equal(new[] { (46f, 7f), (46f, 7.5f), (46.5f, 7.5f), (46.5f, 7f) }, corners);

            var circle = oa.Segments[1];
            Assert.Equal(AirspaceClass.CTR, circle.Class);
            Assert.Equal(AltitudeAttributes.Feet, circle.CeilingType);
            var dc = Assert.IsType<Circle>(Assert.Single(circle.Objects));
            // The DC radius is kept as written, with no unit conversion.
            Assert.Equal(5f, dc.Radius);
            // V X in the DD:MM.MMM form.
            Assert.Equal(45.5f, dc.Center.Latitude, 4);
            Assert.Equal(9.25f, dc.Center.Longitude, 4);

            var arc = oa.Segments[2];
            Assert.Equal(AirspaceClass.Danger, arc.Class);
            Assert.Equal(95f, arc.Ceiling);
            Assert.Equal(AltitudeAttributes.FlightLevel, arc.CeilingType);
            Assert.Equal(AltitudeAttributes.Meters, arc.FloorType);
            var da = Assert.IsType<ArcA>(arc.Objects[1]);
            Assert.True(da.IsClockwise);
            // The radius and both angles of DA are kept as written.
            Assert.Equal((5f, 0f, 90f), (da.Radius, da.StartAngle, da.EndAngle));
            Assert.Equal((47f, 8f), (da.Center.Latitude, da.Center.Longitude));

            // The hash has 32 entries.
            Assert.Equal(32, oa.Hash.Length);
        }

        [Fact]
        public void LoadFromFileReadsArcsByEndPointsAndCounterClockwise()
        {
            // V D=- makes the following arc counterclockwise, and DB gives its start and end
            // separated by a comma.
            var oa = Load("AC P", "AN B", "AH UNLIM", "AL SFC",
                "V X=45:00:00 N 007:00:00 E", "V D=-",
                "DB 45:05:00 N 007:00:00 E, 45:00:00 N 007:05:00 E");

            Assert.Equal(AltitudeAttributes.Unlimited, oa.Segments[0].CeilingType);
            var db = Assert.IsType<ArcB>(Assert.Single(oa.Segments[0].Objects));
            Assert.False(db.IsClockwise);
            // 45:05:00 is 45 degrees and 5 minutes, so 45 + 5/60, compared to four decimal places.
            Assert.Equal(45f + 5f / 60, db.Start.Latitude, 4);
            Assert.Equal(7f + 5f / 60, db.End.Longitude, 4);
        }

        [Fact]
        public void AltitudeKeepsItsUnitAndItsReference()
        {
            // AltitudeAttributes combine as flags: one for the unit and one for the reference.
            var segment = Load("AC R", "AH 1000 FT AGL", "AL 500 M MSL", "DP 46:00:00 N 007:00:00 E").Segments[0];

            Assert.Equal(AltitudeAttributes.Feet | AltitudeAttributes.AboveGroudLevel, segment.CeilingType);
            Assert.Equal(AltitudeAttributes.Meters | AltitudeAttributes.AboveSeaLevel, segment.FloorType);
        }

        [Fact]
        public void LoadHeaderCommentsStopsAtTheFirstOtherLine()
        {
            // Each header line keeps its leading "*" and ends with the platform's line ending.
            Assert.Equal("* Three test airspaces in the Alps" + Environment.NewLine + "* Made for the conversion tests" + Environment.NewLine,
                OpenAir.LoadHeaderComments(Repo.Path("tests/data/alps.txt")));
        }

        /// <summary>
        /// In order, the cases are: a field before any AC; a coordinate without seconds; DA without
        /// a V X centre; an AC that closes a segment with no objects; an unknown record; and MSL
        /// with AGL.
        /// </summary>
        [Theory]
        [InlineData("Segment not started", "AN Before AC")]
        [InlineData("Invalid coordinate format", "AC R", "DP 46:00 N 007:00 E")]
        [InlineData("Center is not defined", "AC R", "DA 5,0,90")]
        [InlineData("Empty segment detected", "AC R", "AC Q", "DP 46:00:00 N 007:00:00 E")]
        [InlineData("Unexpected object detected", "AC R", "XX 1")]
        [InlineData("Invalid AH or AL. Both 'AboveSeaLevel' and 'AboveGroudLevel' attributes specified.", "AC R", "AL 100 MSL AGL")]
        public void LoadFromFileRejectsBadInput(string message, params string[] lines)
        {
            // Assert.Throws needs the exact type Exception, so a subclass thrown by the parser
            // would fail.
            var ex = Assert.Throws<Exception>(() => Load(lines));
            Assert.Equal(message, ex.Message);
        }

        static OpenAir Load(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            var oa = new OpenAir();
            oa.LoadFromFile(path);
            return oa;
        }
    }
}
