/*
 * Segment kinds, stored in streams as their Int32 enum values, so order matters.
 */
namespace Ascent.Airspaces.Structures
{
    public enum SegmentType
    {
        Polygon,
        ArcPolygon,
        Sector,
        Circle,
        Complex
    }
}
