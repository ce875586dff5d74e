using System.Linq;
using Ascent.Airspaces.Precise;
using Ascent.Airspaces.Simplification;
using Ascent.Airspaces.Structures;

namespace Ascent.Airspaces.Optimized
{
    /// <summary>
    /// Turns precise segments into their fixed-point form for the Internal format.
    /// </summary>
    public class OptimizedAlgorithm
    {
        /// <summary>
        /// Points are the outline thinned by the given simplification, as unit vectors, with the
        /// precise polygon's normals of that outline, one per edge, so there are as many normals as
        /// points. The precise polygon's label is set to its centroid, which Internal.Polygon
        /// projects when it is written.
        /// </summary>
        public static Polygon Adapt(Precise.Polygon source, ISimplificationAlgorithm simplification)
        {
            source.LabelLocation = PreciseAlgorithm.PolygonMidpoint(source);

            Precise.Polygon outline = Precise.Polygon.FromVector3dPoints(simplification.SimplifyPolyline(source.Points).Select(p => p.SphericalToCartesian(1)));
            return new Polygon(ToSegmentInfo(SegmentType.Polygon, source), outline.VPoints.Select(ToVector3), outline.VNormals.Select(ToVector3));
        }

        /// <summary>
        /// Adapts each polygon the complex contains, in order; other contained segments are left
        /// out, as Internal.Container pairs polygons only.
        /// </summary>
        public static Complex Adapt(Precise.Complex source, ISimplificationAlgorithm simplification)
        {
            return new Complex(ToSegmentInfo(SegmentType.Complex, source),
                source.ContainingSegments.OfType<Precise.Polygon>().Select(p => Adapt(p, simplification)));
        }

        /// <summary>
        /// Bounds go in radians; altitudes are cast to short, so values outside -32768..32767 wrap.
        /// </summary>
        private static SegmentInfo ToSegmentInfo(SegmentType type, Segment source)
        {
            return new SegmentInfo(type)
            {
                _Name = source.Name,
                Id = source.Id,
                ParentId = source.ParentId,
                radMaxLatitude = (Fixed24)source.MaxLatitude.DegToRad(),
                radMinLatitude = (Fixed24)source.MinLatitude.DegToRad(),
                radMaxLongitude = (Fixed24)source.MaxLongitude.DegToRad(),
                radMinLongitude = (Fixed24)source.MinLongitude.DegToRad(),
                floor = (short)source.MinAltitude,
                ceiling = (short)source.MaxAltitude,
            };
        }

        private static Vector3 ToVector3(Vector3d source)
        {
            return new Vector3((Fixed24)source.X, (Fixed24)source.Y, (Fixed24)source.Z);
        }
    }
}
