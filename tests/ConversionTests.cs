/*
 * Checks the writer and reader of the internal airspace format. Convert writes alps.txt to a
 * temporary file, optionally simplified, and reads back its segments and metadata. The tests
 * compare the metadata and each segment's limits, bounds and outline, the outline being turned
 * back from stored Web Mercator points into latitude and longitude. Other tests cover how
 * simplification changes point counts, how metadata alone is read from empty, missing,
 * long-described or shared-open files, and how precise polygons and complexes are written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Security.Cryptography;
using Ascent.Airspaces;
using Ascent.Airspaces.Precise;
using Ascent.Airspaces.Simplification;
using Ascent.Airspaces.Structures;
using Xunit;
using Internal = Ascent.Airspaces.Internal;

namespace Ascent.Tests
{
    public class ConversionTests : IClassFixture<WebStandIn>
    {
        static readonly string Alps = Repo.Path("tests/data/alps.txt");

        /// <summary>
        /// A null original name is passed here, so the name stored in the metadata comes from the
        /// source path, "alps.txt". MetadataIsReadAloneAndMissingOrEmptyFilesGiveNull passes one
        /// explicitly.
        /// </summary>
        static List<Internal.Segment> Convert(ISimplificationAlgorithm simplification, out Internal.Metadata metadata, out byte[] hash)
        {
            string output = Path.GetTempFileName();
            InternalFormatWriter.WriteOpenAirToInternalFormat(Alps, null, output, "the comments", simplification, out hash);
            return InternalFormatReader.ReadInternalFormat(output, out metadata).ToList();
        }

        static double Rad(Ascent.Airspaces.Optimized.Fixed24 value)
        {
            // The value is read as a fixed-point number with 24 fractional bits, in radians, and
            // turned into degrees. For example, 46 degrees is 0.80285 rad, stored as about 13.47
            // million.
            return value.Value / (double)(1 << 24) * 180 / Math.PI;
        }

        static LatLong[] Outline(Internal.Segment segment)
        {
            // Segments store their outline as Web Mercator points, so each point is projected back
            // to latitude and longitude before being compared with the source.
            return segment.graphicsPoints.Select(p => PreciseAlgorithm.WebMercatorInverseProject(new PointF(p.X, p.Y))).ToArray();
        }

        [Fact]
        public void OpenAirFileConvertsAndReadsBack()
        {
            var segments = Convert(null, out var metadata, out var hash);

            Assert.Equal(1, metadata.Version);
            Assert.Equal("alps.txt", metadata.OriginalName);
            Assert.Equal("the comments", metadata.Description);
            // The stored hash is the SHA-256 of the source file's bytes and equals the hash the
            // writer hands back.
            Assert.Equal(SHA256.Create().ComputeHash(File.ReadAllBytes(Alps)), metadata.Hash);
            Assert.Equal(hash, metadata.Hash);
            Assert.InRange(metadata.UploadDate, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
            Assert.Equal(3, metadata.NumSegments);
            Assert.All(segments, s => Assert.Equal(SegmentType.Polygon, s.SegmentInfo.Type));

            // Polygon: ceiling 1000 ft above the highest terrain sample under it (3120 m).
            var polygon = (Internal.Polygon)segments[0];
            Assert.Equal(0, polygon.SegmentInfo.Id);
            Assert.Equal(0, polygon.SegmentInfo.floor);
            // Limits are stored in whole meters: 3120 + 304.8 (1000 ft) = 3424.8, kept as 3424.
            Assert.Equal(3424, polygon.SegmentInfo.ceiling);
            Assert.InRange(Rad(polygon.SegmentInfo.radMinLatitude), 45.99, 46.0);
            Assert.InRange(Rad(polygon.SegmentInfo.radMaxLatitude), 46.5, 46.51);
            Assert.InRange(Rad(polygon.SegmentInfo.radMinLongitude), 6.99, 7.0);
            Assert.InRange(Rad(polygon.SegmentInfo.radMaxLongitude), 7.5, 7.51);
            var outline = Outline(polygon);
            Assert.Equal(4, outline.Length);
            Assert.Contains(outline, p => p.Equals(new LatLong(46.5, 7.5), 1e-4));
            Assert.Equal(4, polygon.optPolygon.Points.Length);
            Assert.Equal(4, polygon.optPolygon.Normals.Length);
            var label = PreciseAlgorithm.WebMercatorInverseProject(new PointF(polygon.Label.X, polygon.Label.Y));
            // The label sits at the middle of the 46 to 46.5 by 7 to 7.5 degree box.
            Assert.True(label.Equals(new LatLong(46.25, 7.25), 0.01), label.ToString());

            // Circle: 5 NM in 31 points, limits in feet turned into meters.
            var circle = (Internal.Polygon)segments[1];
            Assert.Equal(31, circle.graphicsPoints.Count);
            // 1000 ft is 304.8 m, kept as 304, and 4500 ft is 1371.6 m, kept as 1371.
            Assert.Equal(304, circle.SegmentInfo.floor);
            Assert.Equal(1371, circle.SegmentInfo.ceiling);
            // 5 NM is 9260 m, so every outline point must lie between 9200 and 9300 m from the
            // centre. The circle's label lies within 50 m of that centre.
            Assert.All(Outline(circle), p => Assert.InRange(PreciseAlgorithm.DistanceBetweenTwoPoints(p, new LatLong(45.5, 9.25)), 9200, 9300));
            var circleLabel = PreciseAlgorithm.WebMercatorInverseProject(new PointF(circle.Label.X, circle.Label.Y));
            Assert.InRange(PreciseAlgorithm.DistanceBetweenTwoPoints(circleLabel, new LatLong(45.5, 9.25)), 0, 50);

            // Arc: a quarter of a 5 NM circle north-east of its centre, FL95 and 500 m.
            var arc = (Internal.Polygon)segments[2];
            Assert.Equal(500, arc.SegmentInfo.floor);
            // FL95 is 9500 ft, or 2895.6 m, kept as 2895.
            Assert.Equal(2895, arc.SegmentInfo.ceiling);
            Assert.True(arc.graphicsPoints.Count > 5);
            var arcOutline = Ascent.Airspaces.Precise.Polygon.FromLatLongPoints(Outline(arc));
            // These two points share a longitude and lie 0.04 degree north and south of latitude
            // 47. Only the northern one lies inside the quarter circle.
            Assert.True(arcOutline.IsPointInside(new LatLong(47.04, 8.06)));
            Assert.False(arcOutline.IsPointInside(new LatLong(46.96, 8.06)));
            Assert.Equal(arc.optPolygon.Points.Length, arc.optPolygon.Normals.Length);
        }

        [Fact]
        public void SimplificationThinsPolygonsAndArcsButNotCircles()
        {
            var plain = Convert(null, out _, out _);
            // Only the circle and the arc are compared: the circle keeps all its points, while the
            // arc loses some.
            var thinned = Convert(new DouglasPeuckerSimplification(1000), out _, out _);

            Assert.Equal(plain[1].graphicsPoints.Count, thinned[1].graphicsPoints.Count);
            Assert.True(thinned[2].graphicsPoints.Count < plain[2].graphicsPoints.Count);
        }

        [Fact]
        public void MetadataIsReadAloneAndMissingOrEmptyFilesGiveNull()
        {
            string output = Path.GetTempFileName();
            // An empty file, which GetTempFileName creates, and a path that does not exist both
            // give null rather than throwing.
            Assert.Null(InternalFormatReader.ReadInternalFormatMetadata(output));
            Assert.Null(InternalFormatReader.ReadInternalFormatMetadata(output + ".missing"));

            // 700 characters of three UTF-8 bytes each: the 2000-byte field holds the first 666.
            InternalFormatWriter.WriteOpenAirToInternalFormat(Alps, "original.txt", output, new string('\u4e2d', 700), out _);
            var metadata = InternalFormatReader.ReadInternalFormatMetadata(output);
            Assert.Equal("original.txt", metadata.OriginalName);
            Assert.Equal(3, metadata.NumSegments);
            // 666 characters take 1998 bytes. The two bytes left of the 667th character do not
            // make a whole one and are dropped.
            Assert.Equal(new string('\u4e2d', 666), metadata.Description);

            // Open elsewhere for reading alone, the file is still read.
            using (new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Equal(3, InternalFormatReader.ReadInternalFormat(output, out _).Count());
        }

        [Fact]
        public void PreciseSegmentsAndComplexesAreWritten()
        {
            // The square's MaxAltitude of 1000 reappears as the first segment's ceiling.
            var square = Ascent.Airspaces.Precise.Polygon.FromLatLongPoints(new[] { new LatLong(46, 7), new LatLong(46, 7.1), new LatLong(46.1, 7.1), new LatLong(46.1, 7) });
            square.MaxAltitude = 1000;
            var complex = new Complex { Original = square };
            complex.ContainingSegments.Add(Ascent.Airspaces.Precise.Polygon.FromLatLongPoints(new[] { new LatLong(45, 7), new LatLong(45, 7.1), new LatLong(45.1, 7) }));
            complex.ContainingSegments.Add(Ascent.Airspaces.Precise.Polygon.FromLatLongPoints(new[] { new LatLong(44, 7), new LatLong(44, 7.1), new LatLong(44.1, 7.1), new LatLong(44.1, 7), new LatLong(44.05, 6.9) }));
            // This point lies only in the square, the complex's Original, and in neither of the
            // two segments it contains, yet the complex counts it as inside.
            Assert.True(complex.IsPointInside(new LatLong(46.05, 7.05)));

            string output = Path.GetTempFileName();
            var hash = Utils.GetAirspaceHash();
            // The upload date and hash are stored as given, not taken from the clock or from a
            // source file.
            InternalFormatWriter.WritePreciseToInternalFormat(new Segment[] { square, complex }, "precise", output, "d", new DateTime(2020, 1, 2), hash);

            var segments = InternalFormatReader.ReadInternalFormat(output, out var metadata).ToList();
            Assert.Equal(3, metadata.NumSegments);
            Assert.Equal(new DateTime(2020, 1, 2), metadata.UploadDate);
            Assert.Equal(hash, metadata.Hash);
            // Three segments come back: the square (4 points), then the complex's two contained
            // segments (3 and 5 points). The complex's Original is not written a second time.
            Assert.Equal(new[] { 4, 3, 5 }, segments.Select(s => s.graphicsPoints.Count));
            Assert.Equal(1000, segments[0].SegmentInfo.ceiling);
        }
    }
}
