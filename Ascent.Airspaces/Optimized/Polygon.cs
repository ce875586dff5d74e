using System.Collections.Generic;
using System.Linq;

namespace Ascent.Airspaces.Optimized
{
    /// <summary>
    /// Holds a SegmentInfo, the outline points and one normal per edge; the given sequences are
    /// enumerated once into arrays at construction, and null stays null.
    /// </summary>
    public class Polygon
    {
        public SegmentInfo Segment;
        public Vector3[] Points;
        public Vector3[] Normals;

        public Polygon(SegmentInfo segment, IEnumerable<Vector3> points, IEnumerable<Vector3> normals)
        {
            Segment = segment;
            Points = points?.ToArray();
            Normals = normals?.ToArray();
        }
    }
}
