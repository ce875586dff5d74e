// Stand-in for GMap.NET's core types (not served here): only what AirspacesForm uses.
namespace GMap.NET
{
    public struct PointLatLng
    {
        public double Lat;
        public double Lng;

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }
    }

    public enum MouseWheelZoomType
    {
        MousePositionAndCenter,
    }

    public enum AccessMode
    {
        ServerAndCache,
    }

    /// <summary>
    /// The map's tile cache and server settings; this stand-in loads no tiles.
    /// </summary>
    public class GMaps
    {
        public AccessMode Mode { get; set; }
    }
}

namespace GMap.NET.MapProviders
{
    /// <summary>
    /// A tile source; this stand-in reaches no server.
    /// </summary>
    public class GMapProvider
    {
    }

    public static class GMapProviders
    {
        public static readonly GMapProvider ArcGIS_World_Topo_Map = new GMapProvider();
    }
}
