/*
 * Defines a polygon segment that pairs a fixed-point optimized polygon with a precise polygon. The
 * constructor that takes both projects the precise points through Web Mercator into integer
 * graphics points, either all of them or only the index ranges that are listed. Serialization
 * writes the segment counts, the range end indexes, the optimized points and the normals.
 * Deserialization relies on the base class setting SegmentInfo first, because the setter creates
 * optPolygon when the parameterless constructor left it null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ascent.Airspaces.Optimized;
using Ascent.Airspaces.Precise;
using System.Drawing;

namespace Ascent.Airspaces.Internal
{
    public class Polygon : Segment
    {
        public Optimized.Polygon optPolygon;
        public Precise.Polygon prsPolygon;        
        public short NumGraphicsSegments;
        public short[] GraphicsSegmentsIndexes;

        public Polygon()
        {
            this.prsPolygon = new Precise.Polygon();
        }

        public Polygon(Optimized.Polygon optPolygon, Precise.Polygon prsPolygon)
        {
            this.optPolygon = optPolygon;
            this.prsPolygon = prsPolygon;
            CalculateGraphicsPoints();
        }

        protected override void SerializeSegmentData(BinaryWriter writer)
        {
            writer.Write((short)NumGraphicsSegments);
            writer.Write((short)optPolygon.Points.Length);

            for (int i = 0; i < GraphicsSegmentsIndexes.Length; i++)            
                writer.Write(GraphicsSegmentsIndexes[i]);

            for (int i = 0; i < optPolygon.Points.Length; i++)
            {
                writer.Write(optPolygon.Points[i].X.Value);
                writer.Write(optPolygon.Points[i].Y.Value);
                writer.Write(optPolygon.Points[i].Z.Value);
            }

            // The reader reads as many normals as there are points, so Normals must have the same
            // length as Points for the data to round-trip.
            for (int i = 0; i < optPolygon.Normals.Length; i++)
            {
                writer.Write(optPolygon.Normals[i].X.Value);
                writer.Write(optPolygon.Normals[i].Y.Value);
                writer.Write(optPolygon.Normals[i].Z.Value);
            }
        }        

        protected override void DeserializeSegmentData(BinaryReader reader)
        {
            // Field order must match SerializeSegmentData: the two counts, then the indexes, then
            // the points, then the normals.
            NumGraphicsSegments = reader.ReadInt16();
            int numPoints = reader.ReadInt16();
            List<Optimized.Vector3> pts = new List<Optimized.Vector3>();
            List<Optimized.Vector3> normals = new List<Optimized.Vector3>();
            List<short> idxs = new List<short>();

            for (int i = 0; i < NumGraphicsSegments; i++)
                idxs.Add(reader.ReadInt16());

            for (int i = 0; i < numPoints; i++)
                pts.Add(new Optimized.Vector3(new Fixed24(reader.ReadInt32()), new Fixed24(reader.ReadInt32()), new Fixed24(reader.ReadInt32())));

            for (int i = 0; i < numPoints; i++)
                normals.Add(new Optimized.Vector3(new Fixed24(reader.ReadInt32()), new Fixed24(reader.ReadInt32()), new Fixed24(reader.ReadInt32())));

            GraphicsSegmentsIndexes = idxs.ToArray();
            // optPolygon is non-null here only because DeserializeSegmentInfo assigned SegmentInfo
            // before this method runs.
            optPolygon.Points = pts.ToArray();
            optPolygon.Normals = normals.ToArray();
        }

        public override SegmentInfo SegmentInfo
        {
            get
            {
                return optPolygon.Segment;
            }
            protected set
            {
                // With the parameterless constructor there is no optPolygon yet, so it is created
                // with empty point and normal arrays.
                if (optPolygon == null)
                    optPolygon = new Ascent.Airspaces.Optimized.Polygon(value, new Ascent.Airspaces.Optimized.Vector3[0], new Ascent.Airspaces.Optimized.Vector3[0]);
                else
                    optPolygon.Segment = value;
            }
        }

        public override int Size
        {
            get
            {
                // Example: 3 segments and 10 points with 10 normals add 2+2+6+120+120 = 250 bytes
                // to the base size. This assumes NumGraphicsSegments matches
                // GraphicsSegmentsIndexes.Length, which CalculateGraphicsPoints keeps in step.
                return base.Size + sizeof(short) + sizeof(short) + NumGraphicsSegments * sizeof(short) + optPolygon.Points.Length * 4 * 3 + optPolygon.Normals.Length * 4 * 3;
            }
        }

        protected GraphicsPoint CalculateLabelPosition()
        {
            var pt = PreciseAlgorithm.WebMercatorProject(prsPolygon.LabelLocation);
            // Projected coordinates are truncated to int.
            return new GraphicsPoint((int)pt.X, (int)pt.Y);
        }

        protected override void CalculateGraphicsPoints()
        {            
            if (graphicsPoints == null)
                graphicsPoints = new List<GraphicsPoint>();

            // An InternalPolygon gets no graphics points or segments, only a label, and its
            // optimization hint is reset to 0.
            if (prsPolygon is InternalPolygon)
            {
                NumGraphicsSegments = 0;
                NumGraphicPoints = 0;
                GraphicsSegmentsIndexes = new short[0];
                optPolygon.Segment.optimizationHint = 0;
                Label = CalculateLabelPosition();
                return;
            }

            // Points are built only once, so a repeat call, such as the one Serialize makes, does
            // not append duplicates.
            if (graphicsPoints.Count == 0)
            {
                if (prsPolygon.GraphicsPointsIndexes.Count > 0)
                {
                    // GraphicsPointsIndexes holds inclusive start/end pairs of precise point
                    // indexes.
                    if (prsPolygon.GraphicsPointsIndexes.Count % 2 != 0)
                        throw new ArgumentException("GraphicsPointsIndexes should contain even number of items", "GraphicsPointsIndexes");
                    
                    List<short> segIdxs = new List<short>();

                    int h = 0, i = 1;
                    while (true)
                    {
                        if (h >= prsPolygon.GraphicsPointsIndexes.Count)
                            break;

                        for (int gpIdx = prsPolygon.GraphicsPointsIndexes[h]; gpIdx <= prsPolygon.GraphicsPointsIndexes[i]; gpIdx++)
                        {
                            PointF pt = PreciseAlgorithm.WebMercatorProject(prsPolygon.Points[gpIdx]);
                            graphicsPoints.Add(new GraphicsPoint((int)pt.X, (int)pt.Y));
                        }

                        // Records the index of the last graphics point of each range. Example:
                        // pairs [0,3,5,6] add points 0–3 and 5–6, which gives end indexes [3,5].
                        segIdxs.Add((short)(graphicsPoints.Count - 1));

                        h += 2;
                        i += 2;
                    }

                    GraphicsSegmentsIndexes = segIdxs.ToArray();
                    NumGraphicsSegments = (short)segIdxs.Count;
                }
                else
                {
                    // With no ranges listed, every precise point is projected and no segment
                    // indexes are stored.
                    for (int i = 0; i < prsPolygon.Points.Count; i++)
                    {
                        PointF pt = PreciseAlgorithm.WebMercatorProject(prsPolygon.Points[i]);
                        graphicsPoints.Add(new GraphicsPoint((int)pt.X, (int)pt.Y));
                    }

                    NumGraphicsSegments = 0;
                    GraphicsSegmentsIndexes = new short[0];
                }

                Label = CalculateLabelPosition();
            }
        }
    }
}
