/*
 * Pairs a SegmentInfo with the polygons given as containing it, copying the sequence into an array
 * when the object is constructed.
 */
using System.Collections.Generic;
using System.Linq;
using Ascent.Airspaces.Precise;

namespace Ascent.Airspaces.Optimized
{
    public class Complex
    {
        public SegmentInfo Segment;
        public Polygon[] ContainingPolygon;

        public Complex(SegmentInfo segment, IEnumerable<Polygon> containingPolygons)
        {
            Segment = segment;
            ContainingPolygon = containingPolygons.ToArray();
        }
    }
}
