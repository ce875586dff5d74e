using System.IO;

namespace Ascent.Airspaces.Internal
{
    /// <summary>
    /// A Web Mercator point in whole map units, stored as two Int32 (8 bytes, as Segment.Size
    /// counts).
    /// </summary>
    public struct GraphicsPoint : ISerializeableInternal
    {
        public int X;
        public int Y;

        public GraphicsPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(X);
            writer.Write(Y);
        }

        public void Deserialize(BinaryReader reader)
        {
            X = reader.ReadInt32();
            Y = reader.ReadInt32();
        }
    }
}
