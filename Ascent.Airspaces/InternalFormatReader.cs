/*
 * Reads binary airspace files that begin with a serialized Metadata header: the full segment list,
 * the header alone, or a single polygon record in the layout Airspace.ConvertToBin writes. Each
 * method opens its own stream and reads fields in the order they were written.
 */
using System;
using System.Collections.Generic;
using Ascent.Airspaces.Internal;
using System.IO;
using Ascent.Airspaces.Structures;
using Ascent.Airspaces.Optimized;

namespace Ascent.Airspaces
{
    public class InternalFormatReader
    {
        /// <summary>
        /// Exactly metadata.NumSegments records are read through Internal.Segment.FromStream after
        /// the header; metadata is filled through the out parameter.
        /// </summary>
        public static IEnumerable<Internal.Segment> ReadInternalFormat(string binaryFilePath, out Metadata metadata)
        {
            List<Internal.Segment> segments = new List<Internal.Segment>();
            metadata = new Metadata();

            using (FileStream fs = new FileStream(binaryFilePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    metadata.Deserialize(reader);
                    for (int i = 0; i < metadata.NumSegments; ++i)
                    {
                        segments.Add(Internal.Segment.FromStream(reader));
                    }
                }
            }

            return segments;
        }

        /// <summary>
        /// Returns null for a missing or zero-length file; otherwise only the header is
        /// deserialized and the rest is left unread.
        /// </summary>
        public static Metadata ReadInternalFormatMetadata(string binaryFilePath)
        {
            if (!File.Exists(binaryFilePath)) return null;
            if (new FileInfo(binaryFilePath).Length == 0) return null;

            Metadata meta = new Metadata();
            using (FileStream fs = new FileStream(binaryFilePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    meta.Deserialize(reader);
                }
            }

            return meta;
        }

        /// <summary>
        /// After the header it reads one record: skips the length, keeps type, bounds and
        /// altitudes, skips the centroid, then seeks past 12 bytes per point twice, for the points
        /// and for the normals, whose count equals the point count in this layout. With 10 points
        /// the seeks move 240 bytes. Only projected points are kept, as GraphicsPoints.
        /// </summary>
        [Obsolete]
        public IEnumerable<Internal.Polygon> ReadOptimizedPolygons(string binaryFilePath)
        {
            List<Internal.Polygon> segments = new List<Internal.Polygon>();
            using (FileStream fs = new FileStream(binaryFilePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    int n;
                    Internal.Polygon p = new Internal.Polygon();
                    Metadata md = new Metadata();
                    md.Deserialize(reader);
                    reader.ReadInt32();
                    SegmentInfo info = new SegmentInfo((SegmentType)reader.ReadInt32());
                    info.radMinLatitude = new Fixed24(reader.ReadInt32());
                    info.radMinLongitude = new Fixed24(reader.ReadInt32());
                    info.radMaxLatitude = new Fixed24(reader.ReadInt32());
                    info.radMaxLongitude = new Fixed24(reader.ReadInt32());
                    info.floor = reader.ReadInt16();
                    info.ceiling = reader.ReadInt16();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    // The first count byte is the number of projected points, the second the
                    // number of 3D points.
                    int pointsNum = reader.ReadByte();
                    n = reader.ReadByte();
                    reader.BaseStream.Seek(12 * n, SeekOrigin.Current);
                    reader.BaseStream.Seek(12 * n, SeekOrigin.Current);
                    p.optPolygon = new Optimized.Polygon(info, null, null);

                    for (int i = 0; i < pointsNum; ++i)
                    {
                        GraphicsPoint point = new GraphicsPoint();
                        point.Deserialize(reader);
                        p.graphicsPoints.Add(point);
                    }
                    segments.Add(p);
                }
            }

            return segments;
        }
    }
}
