/*
 * Writes a Metadata header followed by serialized Internal segments, built either from precise
 * segments or from an OpenAir file. Each polygon is adapted by OptimizedAlgorithm.Adapt with a 500
 * m Douglas-Peucker simplification and paired with its precise shape in an Internal.Polygon or
 * Internal.Container. NumSegments is settled before anything is written, and the header always
 * precedes the segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ascent.Airspaces.OpenAir;
using System.IO;
using Ascent.Airspaces.Precise;
using Ascent.Airspaces.Internal;
using Ascent.Airspaces.Simplification;

namespace Ascent.Airspaces
{
    public class InternalFormatWriter
    {
        /// <summary>
        /// Tolerance in meters for approximating circles and arc polygons with straight edges.
        /// </summary>
        public static readonly double PolylineSimplificationToleranceMeters = 50;
        /// <summary>
        /// Tolerance handed, through DouglasPeuckerSimplification, to OptimizedAlgorithm.Adapt.
        /// </summary>
        public static readonly double HintPolylineSimplificationToleranceMeters = 500;

        /// <summary>
        /// Only Polygon and Complex segments are written; other kinds are skipped. A Complex
        /// becomes one Container but adds its ContainingSegments count to NumSegments, so one
        /// polygon and two complexes of 3 each give NumSegments 7 from three Internal objects.
        /// </summary>
        public static void WritePreciseToInternalFormat(IEnumerable<Precise.Segment> segments, string originalFileName,
            string outputPath, string description, DateTime unxDate, byte[] hash)
        {
            List<Internal.Segment> optSegments = new List<Internal.Segment>();

            Internal.Metadata meta = new Metadata();
            meta.Version = 1;
            meta.NumSegments = 0;
            meta.OriginalName = originalFileName;
            meta.Description = description;
            meta.UploadDate = unxDate;
            meta.Hash = hash;

            DouglasPeuckerSimplification simplification = new DouglasPeuckerSimplification(HintPolylineSimplificationToleranceMeters);

            foreach (Precise.Segment seg in segments)
            {
                if (seg is Precise.Polygon)
                {
                    Optimized.Polygon optPoly = Optimized.OptimizedAlgorithm.Adapt(seg as Precise.Polygon, simplification);
                    optSegments.Add(new Internal.Polygon(optPoly, seg as Precise.Polygon));
                    meta.NumSegments += 1;
                }
                else if (seg is Precise.Complex)
                {
                    optSegments.Add(new Internal.Container(seg as Precise.Complex, Optimized.OptimizedAlgorithm.Adapt(seg as Precise.Complex, simplification)));
                    meta.NumSegments += (seg as Precise.Complex).ContainingSegments.Count;
                }
            }

            using (FileStream fs = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(fs))
                {
                    meta.Serialize(writer);
                    optSegments.ForEach(s => s.Serialize(writer));
                }
            }
        }

        /// <summary>
        /// A null simplification algorithm means points reach Adapt exactly as parsed or
        /// approximated.
        /// </summary>
        public static void WriteOpenAirToInternalFormat(string openAirFilePath, string originalFileName, string outputPath, string description, out byte[] hash)
        {
            WriteOpenAirToInternalFormat(openAirFilePath, originalFileName, outputPath, description, null, out hash);
        }

        /// <summary>
        /// Parses the file, corrects altitudes and converts each segment to precise geometry.
        /// Polygons keep their points, while circles and arc polygons are approximated within 50 m;
        /// other kinds are dropped. The optional simplificationAlgorithm runs on polygons and
        /// arc-polygon approximations, not on circles. The hash is taken from the loaded OpenAir
        /// object.
        /// </summary>
        public static void WriteOpenAirToInternalFormat(string openAirFilePath, string originalFileName, 
            string outputPath, string description,
            ISimplificationAlgorithm simplificationAlgorithm, out byte[] hash)
        {
            OpenAir.OpenAir OA = new OpenAir.OpenAir();
            List<Internal.Segment> optSegments = new List<Internal.Segment>();
            // A null originalFileName falls back to the file name of the input path.
            if (originalFileName == null)
            {
                originalFileName = Path.GetFileName(openAirFilePath);
            }

            Internal.Metadata meta = new Metadata();
            meta.Version = 1;
            meta.NumSegments = 0;
            meta.UploadDate = DateTime.UtcNow;
            meta.OriginalName = originalFileName;
            meta.Description = description;

            // Must run before the hash is read, since OA.Hash comes from the loaded object.
            OA.LoadFromFile(openAirFilePath);

            meta.Hash = hash = OA.Hash;

            DouglasPeuckerSimplification simplification = new DouglasPeuckerSimplification(HintPolylineSimplificationToleranceMeters);

            // Only plain polygons receive an Id, counted from 0 in input order; for polygon,
            // circle, polygon the ids are 0 and 1 and the circle's approximation is given none
            // here.
            short id = 0;
            foreach (OpenAir.OpenAir.AirspaceSegment seg in OA.Segments)
            {
                // Altitude correction runs on each OpenAir segment before it is converted.
                Processing.AltitudesCorrector.Correct(seg);
                Precise.Segment segment = PreciseAlgorithm.FromOpenAir(seg);
                if (segment.Type == Structures.SegmentType.Polygon)
                {
                    if (simplificationAlgorithm != null)
                    {
                        List<LatLong> initial = (segment as Precise.Polygon).Points;
                        (segment as Precise.Polygon).Points = simplificationAlgorithm.SimplifyPolyline(initial).ToList();
                    }
                    segment.Id = id;
                    Optimized.Polygon optPoly = Optimized.OptimizedAlgorithm.Adapt(segment as Precise.Polygon, simplification);
                    optSegments.Add(new Internal.Polygon(optPoly, segment as Precise.Polygon));
                    id++;
                }
                else if (segment is Precise.Circle)
                {
                    Precise.Polygon approximation = PreciseAlgorithm.ApproximateCircle(segment as Precise.Circle, PolylineSimplificationToleranceMeters);
                    Optimized.Polygon optPoly = Optimized.OptimizedAlgorithm.Adapt(approximation, simplification);
                    optSegments.Add(new Internal.Polygon(optPoly, approximation));

                }
                else if (segment is Precise.ArcPolygon)
                {
                    Precise.Polygon approximation = PreciseAlgorithm.ApproximateArcPolygon(segment as Precise.ArcPolygon, PolylineSimplificationToleranceMeters);
                    if (simplificationAlgorithm!=null)
                    {
                        List<LatLong> initial = approximation.Points;
                        approximation.Points = simplificationAlgorithm.SimplifyPolyline(initial).ToList();
                    }
                    Optimized.Polygon optPoly = Optimized.OptimizedAlgorithm.Adapt(approximation, simplification);
                    optSegments.Add(new Internal.Polygon(optPoly, approximation));
                }
            }

            // The header count becomes the number of built segments, one per polygon, circle or
            // arc polygon.
            meta.NumSegments = optSegments.Count;

            using (FileStream fs = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(fs))
                {
                    meta.Serialize(writer);
                    optSegments.ForEach(s => s.Serialize(writer));
                }
            }
        }
    }
}
