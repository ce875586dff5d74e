/*
 * Contract for turning a sequence of LatLong points into a simplified sequence.
 */
using System.Collections.Generic;
using Ascent.Airspaces.Precise;

namespace Ascent.Airspaces.Simplification
{
    public interface ISimplificationAlgorithm
    {
        IEnumerable<LatLong> SimplifyPolyline(IEnumerable<LatLong> points);
    }
}
