/*
 * Abstract base for segment records stored in a binary stream. Each record holds an Int32 size, a
 * header written from SegmentInfo and Label, data specific to the subclass, and then 8-byte
 * graphics points. Serialize first has the subclass compute its graphics points, so the header
 * count and Size match what follows. FromStream peeks at the size and type, picks Container or
 * Polygon, and rewinds so that Deserialize reads the whole record. Because of this the stream must
 * support seeking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ascent.Airspaces.Optimized;
using Ascent.Airspaces.Precise;
using Ascent.Airspaces.Structures;

namespace Ascent.Airspaces.Internal
{
    public abstract class Segment : ISerializeableInternal
    {
        public GraphicsPoint Label;
        public Int16 NumGraphicPoints;
        public List<GraphicsPoint> graphicsPoints;

        protected abstract void SerializeSegmentData(BinaryWriter writer);
        protected abstract void DeserializeSegmentData(BinaryReader reader);
        protected abstract void CalculateGraphicsPoints();
        public abstract SegmentInfo SegmentInfo { get; protected set; }

        public Segment()
        {
            graphicsPoints = new List<GraphicsPoint>();
        }

        public static Segment FromStream(BinaryReader reader)
        {
            // Read only to move ahead to the type field, and then rewound.
            int size = reader.ReadInt32();            
            Segment segment;
                    
            SegmentType segType = (SegmentType)reader.ReadInt32();
            
            if (segType == SegmentType.Complex)
                segment = new Container();
            else if (segType == SegmentType.Polygon)
                segment = new Polygon();
            else
                return null;

            reader.BaseStream.Seek(-8, SeekOrigin.Current);
            segment.Deserialize(reader);            
            return segment;
        }

        public virtual void Serialize(BinaryWriter writer)
        {
            CalculateGraphicsPoints();
            writer.Write(this.Size);
            SerializeSegmentInfo(writer);
            SerializeSegmentData(writer);
            SerializeGraphicsPoints(writer);            
        }

        public virtual void Deserialize(BinaryReader reader)
        {
            // The stored size is read past and not used when parsing.
            int size = reader.ReadInt32();
            DeserializeSegmentInfo(reader);
            DeserializeSegmentData(reader);
            DeserializeGraphicsPoints(reader);
        }

        public virtual int Size
        {
            // The 44 bytes are the size field plus the header written by SerializeSegmentInfo:
            // 4+4+2+2+16+2+2+8+2+2.
            get { return 11 * 4 + this.graphicsPoints.Count * 4 * 2; }
        }

        protected void SerializeGraphicsPoints(BinaryWriter writer)
        {
            this.graphicsPoints.ForEach(p => p.Serialize(writer));
        }

        protected void DeserializeGraphicsPoints(BinaryReader reader)
        {
            // Appends to the existing list and uses the count read from the header.
            for (int i = 0; i < NumGraphicPoints; i++)
            {
                GraphicsPoint p = new GraphicsPoint();
                p.Deserialize(reader);
                graphicsPoints.Add(p);
            }
        }

        protected void SerializeSegmentInfo(BinaryWriter writer)
        {            
            writer.Write((int)SegmentInfo.Type);
            writer.Write(SegmentInfo.Id);
            writer.Write(SegmentInfo.ParentId);            
            writer.Write(SegmentInfo.radMinLatitude.Value);
            writer.Write(SegmentInfo.radMinLongitude.Value);
            writer.Write(SegmentInfo.radMaxLatitude.Value);
            writer.Write(SegmentInfo.radMaxLongitude.Value);
            writer.Write(SegmentInfo.floor);
            writer.Write(SegmentInfo.ceiling);
            Label.Serialize(writer);
            writer.Write(SegmentInfo.optimizationHint);
            // Writes the real list count, which can differ from the NumGraphicPoints field.
            writer.Write((Int16)this.graphicsPoints.Count);
        }

        protected void DeserializeSegmentInfo(BinaryReader reader)
        {
            SegmentInfo segInfo = new SegmentInfo((SegmentType)reader.ReadInt32());
            segInfo.Id = reader.ReadInt16();
            segInfo.ParentId = reader.ReadInt16();
            segInfo.radMinLatitude = new Fixed24(reader.ReadInt32());
            segInfo.radMinLongitude = new Fixed24(reader.ReadInt32());
            segInfo.radMaxLatitude = new Fixed24(reader.ReadInt32());
            segInfo.radMaxLongitude = new Fixed24(reader.ReadInt32());
            segInfo.floor = reader.ReadInt16();
            segInfo.ceiling = reader.ReadInt16();
            Label = new GraphicsPoint();
            Label.X = reader.ReadInt32();
            Label.Y = reader.ReadInt32();
            segInfo.optimizationHint = reader.ReadInt16();
            NumGraphicPoints = reader.ReadInt16();
            // Assigned last, through the subclass setter, which may create subclass state that
            // DeserializeSegmentData then fills.
            SegmentInfo = segInfo;                      
        }
    }
}
