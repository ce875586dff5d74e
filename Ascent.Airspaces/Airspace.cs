/*
 * Converts an OpenAir airspace file into binary output. Service_ConvertToInternal hashes the
 * source with SHA-256 and writes only a metadata header to a file named after that hash.
 * ConvertToBin parses the file into precise segments held in alg, adapts polygons and circles into
 * the optimized model in oalg, and projects every shape into Web Mercator outlines kept in
 * graphicsPolygons. It then writes one length-prefixed record per optimized polygon to a temporary
 * file. The Adapt overloads, ToVector3 and CalculateNormals turn degree-based precise geometry
 * into radian or Cartesian values cast to Fixed24.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using Ascent.Airspaces.OpenAir;
using Ascent.Airspaces.Precise;
using Ascent.Airspaces.Optimized;
using Ascent.Airspaces.Structures;
using Ascent.Airspaces.Internal;
using Ascent.Airspaces.Simplification;
using Ascent.Airspaces.Processing;
using System.Security.Cryptography;
using Segment = Ascent.Airspaces.Precise.Segment;
using Polygon = Ascent.Airspaces.Precise.Polygon;
using Circle = Ascent.Airspaces.Precise.Circle;
using LatLong = Ascent.Airspaces.Precise.LatLong;
using Vector3 = Ascent.Airspaces.Optimized.Vector3;

namespace Ascent.Airspaces
{
    public class Airspace
    {
        public Airspace()
        {
        }
        /// <summary>
        /// Reads the whole file through SHA-256, opened with FileShare.ReadWrite so another process
        /// may still have it open for writing, then serializes only the metadata to a new file
        /// beside the source.
        /// </summary>
        public string Service_ConvertToInternal(string openAirFile, string comments)
        {
            string originalName = Path.GetFileName(openAirFile);
            using SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider();

            byte[] hash;
            using (var fs = new FileStream(openAirFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                hash = sha.ComputeHash(fs);
            }
            Metadata m = new Metadata();

            m.Version = 1;
            m.NumSegments = 1;
            m.OriginalName = originalName;
            m.Description = comments;
            m.Hash = hash;

            // BitConverter gives dash-separated uppercase pairs such as "0A-FF", so the name gains
            // "0AFF" and ".as", the pattern of Utils.GetBinaryFileName but prefixed with the whole
            // input path rather than only the file name.
            string localBinaryStoragePath = openAirFile + BitConverter.ToString(hash).Replace("-", string.Empty) + ".as";

            using (FileStream fs2 = new FileStream(localBinaryStoragePath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(fs2))
                {
                    m.Serialize(writer);
                }
            }

            return localBinaryStoragePath;
        }

        /// <summary>
        /// Set by ConvertToBin: alg holds the precise segments parsed from OpenAir and oalg the
        /// adapted polygons and circles; both are replaced on each call.
        /// </summary>
        private PreciseAlgorithm alg;
        private OptimizedAlgorithm oalg;

        /// <summary>
        /// ParseError comes only from a throwing OpenAir load; FileAccessError covers a missing
        /// input and any exception while writing the output.
        /// </summary>
        public enum Result
        {
            OK,
            FileAccessError,
            ParseError
        }

        private List<PointF[]> graphicsPolygons = new List<PointF[]>();

        /// <summary>
        /// Writes polygon records to a fresh temporary file whose path is returned in fileTo;
        /// numSegments becomes the polygon count and totalSegmentsSize the sum of record lengths
        /// without their 4-byte prefixes. Circles are projected but get no record, since the write
        /// loop runs only over oalg.Polygons. If writing fails, fileTo still names the partly
        /// written file.
        /// </summary>
        [Obsolete]
        public Result ConvertToBin(string fileFrom, ref int numSegments, ref int totalSegmentsSize, out string fileTo, out string descError)
        {
            fileTo = "";
            numSegments = 0;
            totalSegmentsSize = 0;

            if (!File.Exists(fileFrom))
            {
                descError = "File doesn't exist";
                return Result.FileAccessError;
            }

            OpenAir.OpenAir oa = new OpenAir.OpenAir();
            alg = new PreciseAlgorithm();
            oalg = new OptimizedAlgorithm();

            try
            {
                oa.LoadFromFile(fileFrom);
            }
            catch (Exception ex)
            {
                descError = string.Format("Error parsing file {0} :\n", Path.GetFileName(fileFrom));
                descError += ex.Message;
                return Result.ParseError;
            }

            foreach (OpenAir.OpenAir.AirspaceSegment seg in oa.Segments)
            {
                alg.AddSegment(seg);
                var points = from o in seg.Objects where o is OpenAir.OpenAir.PolygonPoint select o;
                if (points.Count() > 0)
                {
                    var minLatitude = points.Min(pp => (pp as OpenAir.OpenAir.PolygonPoint).Point.Latitude);
                    var minLongitude = points.Min(pp => (pp as OpenAir.OpenAir.PolygonPoint).Point.Longitude);
                    var maxLatitude = points.Max(pp => (pp as OpenAir.OpenAir.PolygonPoint).Point.Latitude);
                    var maxLongitude = points.Max(pp => (pp as OpenAir.OpenAir.PolygonPoint).Point.Longitude);
                }
            }

            // Orientation of each polygon and innerness of each arc edge are computed on the
            // precise segments before anything is adapted from them.
            foreach (Segment seg in alg.Segments)
            {
                if (seg is Polygon) (seg as Polygon).CalculateOrientation();
                if (seg.Type == SegmentType.ArcPolygon)
                {
                    foreach (ArcEdge a in (seg as ArcPolygon).Arcs)
                    {
                        a.CalculateInnerness();
                    }
                }
            }
            // Only segments whose Type is exactly Polygon or Circle are adapted; arc polygons and
            // other types are left out of oalg.
            oalg.Polygons = alg.Segments.Where(s=>s.Type == SegmentType.Polygon).Select(s => Adapt(s as Polygon)).ToArray();
            oalg.Circles = alg.Segments.Where(s => s.Type == SegmentType.Circle).Select(s => Adapt(s as Circle)).ToArray();

            numSegments = oalg.Polygons.Length;

            // Polygons go first, in segment order, and circles after them, so graphicsPolygons[i]
            // lines up with oalg.Polygons[i].
            graphicsPolygons.Clear();
            // Circles are appended with Add while polygons are inserted at numPolygons, so input
            // order circle, polygon still yields [polygon, circle].
            int numPolygons = 0;
            foreach (Segment seg in alg.Segments)
            {
                if (seg.Type == SegmentType.Polygon)
                {
                    Polygon p = (seg as Polygon);
                    graphicsPolygons.Insert(numPolygons++, p.Points.Select(point => WebMercatorProject(point)).ToArray());
                }
                else if (seg.Type == SegmentType.Circle)
                {
                    Circle c = (seg as Circle);
                    // The circle is traced by n points at equal bearing steps starting from 0; if
                    // n is 72 the step is 5 degrees.
                    int n = PreciseAlgorithm.NumArcApproximationPoints(360.0, c.Radius, 200.0);
                    double step = 360.0 / n;
                    double bearing = 0;
                    PointF[] poly = new PointF[n];
                    for (int i = 0; i < n; ++i)
                    {
                        LatLong point = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(c.Center, c.Radius, bearing);
                        poly[i] = WebMercatorProject(point);
                        bearing += step;
                    }
                    graphicsPolygons.Add(poly);
                }
            }

            fileTo = Path.GetTempFileName();
            try
            {
                using (FileStream  fs = new FileStream(fileTo, FileMode.Create))
                {
                    using (BinaryWriter writer = new BinaryWriter(fs))
                    {
                        // One index serves both oalg.Polygons and graphicsPolygons, relying on the
                        // polygons-first order built above.
                        for (int i = 0; i < oalg.Polygons.Length; i++)
                        {
                            // finding centroid of each polygon
                            // http://stackoverflow.com/questions/2792443/finding-the-centroid-of-a-polygon
                            double area = 0.0;
                            // Shoelace sums over the projected ring, wrapping from the last point
                            // to the first. For the square (0,0),(2,0),(2,2),(0,2) the cross terms
                            // are 0, 4, 4, 0, so area = 8/2 = 4 and Cx = (2*0 + 4*4 + 2*4 +
                            // 0*0)/(6*4) = 1, likewise Cy = 1. Opposite winding flips the signs of
                            // area and sums together, leaving the centroid unchanged.
                            double tmpCx = 0.0;
                            double tmpCy = 0.0;
                            double tmpArea = 0.0;

                            int j;
                            for (int i1 = 0; i1 < graphicsPolygons[i].Length; i1++)
                            {
                                j = (i1 == graphicsPolygons[i].Length - 1) ? 0 : i1 + 1;
                                tmpArea = (graphicsPolygons[i][i1].X * graphicsPolygons[i][j].Y) - (graphicsPolygons[i][j].X * graphicsPolygons[i][i1].Y);
                                tmpCx = tmpCx + (graphicsPolygons[i][i1].X + graphicsPolygons[i][j].X) * tmpArea;
                                tmpCy = tmpCy + (graphicsPolygons[i][i1].Y + graphicsPolygons[i][j].Y) * tmpArea;
                                area += tmpArea;
                            }
                            area /= 2.0;

                            tmpCx /= 6.0 * area;
                            tmpCy /= 6.0 * area;
                            
                            Optimized.Polygon poly = oalg.Polygons[i];


                            // Record size in bytes after the length field: 34 header bytes (type
                            // 4, four bounds 16, floor and ceiling 4, centroid 8, two counts 2),
                            // then 12 per point, 12 per normal and 8 per projected point.
                            // Example: 10 points, 10 normals and 10 projected points give
                            // 34 + 120 + 120 + 80 = 354.
                            int n = 34 + (poly.Points.Length * 12) + (poly.Normals.Length * 12) + (graphicsPolygons[i].Length * 8);
                            // The total leaves out the 4-byte length field written next.
                            totalSegmentsSize += n;
                            writer.Write(n);
                            // Field order must match InternalFormatReader.ReadOptimizedPolygons:
                            // type, four bounds as Int32, floor and ceiling as Int16, centroid as
                            // two Int32 values, then the two count bytes.
                            writer.Write((int)poly.Segment.Type);
                            writer.Write(poly.Segment.radMinLatitude.Value);
                            writer.Write(poly.Segment.radMinLongitude.Value);
                            writer.Write(poly.Segment.radMaxLatitude.Value);
                            writer.Write(poly.Segment.radMaxLongitude.Value);
                            writer.Write((Int16)poly.Segment.floor);
                            writer.Write((Int16)poly.Segment.ceiling);
                            writer.Write((int)tmpCx);
                            writer.Write((int)tmpCy);
                            // The counts are written as single bytes, so a ring with more than 255
                            // points cannot be written.
                            if (graphicsPolygons[i].Length > byte.MaxValue || poly.Points.Length > byte.MaxValue)
                                throw new InvalidDataException(string.Format("Segment {0} has more than {1} points", poly.Segment._Name, byte.MaxValue));
                            // The projected-point count comes before the 3D point count; normals
                            // get no count of their own, and CalculateNormals yields one per
                            // source point.
                            writer.Write((byte)graphicsPolygons[i].Length);
                            writer.Write((byte)poly.Points.Length);

                            for (int point = 0; point < poly.Points.Length; ++point)
                            {
                                writer.Write(poly.Points[point].X.Value);
                                writer.Write(poly.Points[point].Y.Value);
                                writer.Write(poly.Points[point].Z.Value);
                            }

                            for (int normal = 0; normal < poly.Normals.Length; ++normal)
                            {
                                writer.Write(poly.Normals[normal].X.Value);
                                writer.Write(poly.Normals[normal].Y.Value);
                                writer.Write(poly.Normals[normal].Z.Value); // X Y Z - 12
                            }
                            for (int point = 0; point < graphicsPolygons[i].Length; ++point)
                            {
                                // Projected coordinates are truncated to int, 8 bytes per point.
                                writer.Write((int)graphicsPolygons[i][point].X);
                                writer.Write((int)graphicsPolygons[i][point].Y); // X Y - 8
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The too-many-points InvalidDataException also ends up here and is reported as
                // FileAccessError.
                descError = e.Message;
                return Result.FileAccessError;
            }

            descError = "";
            return Result.OK;
        }

        /// <summary>
        /// Projects degrees onto a world 256 * 2^16 = 16777216 units square with y growing
        /// southward: longitude 0 gives x = 8388608, longitude 180 gives 16777216, latitude 0 gives
        /// y = 8388608. Clamping sin(latitude) to ±0.9999 keeps the logarithm finite, capping
        /// latitude near ±89.19 degrees.
        /// </summary>
        private PointF WebMercatorProject(LatLong point)
        {
            double xK = 256.0 * Math.Pow(2.0, 16);
            double yK = 256.0 * Math.Pow(2.0, 16);

            double sinLat = Math.Sin(point.Latitude * Math.PI / 180.0);
            if (sinLat > 0.9999)
                sinLat = 0.9999;
            else if (sinLat < -0.9999)
                sinLat = -0.9999;

            return new PointF((float)(xK * (0.5 + point.Longitude / 360.0)),
                (float)(yK * (0.5 - Math.Log((1.0 + sinLat) / (1.0 - sinLat)) / (4.0 * Math.PI))));
        }

        /// <summary>
        /// Each double component is cast to Fixed24 unchanged in units.
        /// </summary>
        private static Vector3 Adapt(Vector3d source)
        {
            return new Vector3((Fixed24)source.X, (Fixed24)source.Y, (Fixed24)source.Z);
        }

        /// <summary>
        /// Degrees become radians before the Fixed24 cast.
        /// </summary>
        private static Optimized.LatLong Adapt(LatLong source)
        {
            return new Optimized.LatLong((Fixed24)source.Latitude.DegToRad(), (Fixed24)source.Longitude.DegToRad());
        }

        /// <summary>
        /// Places the point on a sphere of OptimizedAlgorithm.EarthRadius in Cartesian coordinates,
        /// then casts them.
        /// </summary>
        private static Vector3 ToVector3(LatLong source)
        {
            return Adapt(source.SphericalToCartesian(OptimizedAlgorithm.EarthRadius));
        }

        /// <summary>
        /// One unit normal per edge, from point i to the next and from the last back to the first,
        /// is the cross product of the two positions on a 6371000 m sphere, perpendicular to that
        /// edge's great-circle plane; normalizing removes the radius. A ring of 10 points gives 10
        /// normals.
        /// </summary>
        private static List<Vector3> CalculateNormals(Polygon source)
        {
            List<Vector3> result = new List<Vector3>();
            for (int i = 0; i < source.Points.Count; ++i)
            {
                int j = (i == source.Points.Count - 1) ? 0 : i + 1;
                Vector3d xi = source.Points[i].SphericalToCartesian(6371000.0);
                Vector3d xj = source.Points[j].SphericalToCartesian(6371000.0);
                Vector3d nij = Vector3d.Cross(xi, xj);
                nij.Normalize();
                result.Add(Adapt(nij));
            }
            return result;
        }

        /// <summary>
        /// Bounds go in as radians and altitudes narrowed to short; the Cartesian points are paired
        /// with their edge normals.
        /// </summary>
        private static Optimized.Polygon Adapt(Polygon source)
        {
            SegmentInfo info = new SegmentInfo
            {
                _Name = source.Name,
                radMaxLatitude = (Fixed24)source.MaxLatitude.DegToRad(),
                radMinLatitude = (Fixed24)source.MinLatitude.DegToRad(),
                radMaxLongitude = (Fixed24)source.MaxLongitude.DegToRad(),
                radMinLongitude = (Fixed24)source.MinLongitude.DegToRad(),
                floor = (short)source.MinAltitude,
                ceiling = (short)source.MaxAltitude,
            };
            return new Optimized.Polygon(info,
                source.Points.Select(p=>ToVector3(p)),
                CalculateNormals(source));
        }

        /// <summary>
        /// The circle keeps its Cartesian centre and its radius cast to Fixed24 without conversion.
        /// </summary>
        private static Optimized.Circle Adapt(Circle source)
        {
            SegmentInfo info = new SegmentInfo
            {
                _Name = source.Name,
                radMaxLatitude = (Fixed24)source.MaxLatitude.DegToRad(),
                radMinLatitude = (Fixed24)source.MinLatitude.DegToRad(),
                radMaxLongitude = (Fixed24)source.MaxLongitude.DegToRad(),
                radMinLongitude = (Fixed24)source.MinLongitude.DegToRad(),
                floor = (short)source.MinAltitude,
                ceiling = (short)source.MaxAltitude,
            };
            return new Optimized.Circle(info, ToVector3(source.Center), (Fixed24)source.Radius);
        }
    }
}
