// Stand-in for GMap.NET's Windows Forms map control (not served here): it loads no tiles and
// reaches no server, and paints what it is handed (EmptyTileColor, the overlays' polygons and
// routes) in Web Mercator around Position at Zoom. Only what AirspacesForm uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GMap.NET.WindowsForms
{
    public enum HelperLineOptions
    {
        DontShow,
    }

    public enum ScaleModes
    {
        Integer,
    }

    public class GMapControl : UserControl
    {
        private PointLatLng position;
        private double zoom;

        public float Bearing { get; set; }
        public bool CanDragMap { get; set; }
        public Color EmptyTileColor { get; set; }
        public bool GrayScaleMode { get; set; }
        public HelperLineOptions HelperLineOption { get; set; }
        public int LevelsKeepInMemmory { get; set; }
        public bool MarkersEnabled { get; set; }
        public int MaxZoom { get; set; }
        public int MinZoom { get; set; }
        public MouseWheelZoomType MouseWheelZoomType { get; set; }
        public bool NegativeMode { get; set; }
        public bool PolygonsEnabled { get; set; }
        public int RetryLoadTile { get; set; }
        public bool RoutesEnabled { get; set; }
        public ScaleModes ScaleMode { get; set; }
        public Color SelectedAreaFillColor { get; set; }
        public bool ShowTileGridLines { get; set; }
        public MapProviders.GMapProvider MapProvider { get; set; }
        public MouseButtons DragButton { get; set; }
        public GMaps Manager { get; } = new GMaps();
        public ObservableCollection<GMapOverlay> Overlays { get; } = new ObservableCollection<GMapOverlay>();

        public GMapControl()
        {
            DoubleBuffered = true;
            Overlays.CollectionChanged += (sender, e) =>
            {
                foreach (GMapOverlay overlay in e.NewItems ?? new GMapOverlay[0])
                {
                    overlay.Polygons.CollectionChanged += (s, a) => Invalidate();
                    overlay.Routes.CollectionChanged += (s, a) => Invalidate();
                }
                Invalidate();
            };
        }

        /// <summary>
        /// The map's centre.
        /// </summary>
        public PointLatLng Position
        {
            get { return position; }
            set { position = value; Invalidate(); }
        }

        /// <summary>
        /// One more step doubles the scale: the world is 256 * 2^Zoom pixels wide.
        /// </summary>
        public double Zoom
        {
            get { return zoom; }
            // Zoom is stored as given in this stub, unlike GMap.NET, whose setter keeps it between
            // MinZoom and MaxZoom.
            set { zoom = value; Invalidate(); }
        }

        /// <summary>
        /// Web Mercator pixel of a point in the world at the current zoom.
        /// </summary>
        private PointF Project(PointLatLng point, PointLatLng centre)
        {
            double size = 256 * Math.Pow(2, zoom);
            double sinLat = Math.Sin(point.Lat * Math.PI / 180);
            double sinCentre = Math.Sin(centre.Lat * Math.PI / 180);
            double x = (point.Lng - centre.Lng) / 360;
            double y = -(Math.Log((1 + sinLat) / (1 - sinLat)) - Math.Log((1 + sinCentre) / (1 - sinCentre))) / (4 * Math.PI);
            return new PointF((float)(ClientSize.Width / 2.0 + size * x), (float)(ClientSize.Height / 2.0 + size * y));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(EmptyTileColor);
            // This stub draws only polygons and routes and ignores PolygonsEnabled, RoutesEnabled
            // and markers. GMap.NET also draws tiles and markers and honours those switches.
            foreach (GMapOverlay overlay in Overlays)
            {
                foreach (GMapPolygon polygon in overlay.Polygons.Where(p => p.Points.Count > 2))
                {
                    PointF[] points = polygon.Points.Select(p => Project(p, position)).ToArray();
                    e.Graphics.FillPolygon(polygon.Fill, points);
                    e.Graphics.DrawPolygon(polygon.Stroke, points);
                }
                foreach (GMapRoute route in overlay.Routes.Where(r => r.Points.Count > 1))
                {
                    e.Graphics.DrawLines(route.Stroke, route.Points.Select(p => Project(p, position)).ToArray());
                }
            }
            base.OnPaint(e);
        }
    }

    public class GMapOverlay
    {
        public ObservableCollection<GMapPolygon> Polygons { get; } = new ObservableCollection<GMapPolygon>();
        public ObservableCollection<GMapRoute> Routes { get; } = new ObservableCollection<GMapRoute>();
        public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();

        /// <summary>
        /// The id is dropped in this stub; GMap.NET keeps it as the overlay's Id.
        /// </summary>
        public GMapOverlay(string id)
        {
        }
    }

    public class GMapPolygon
    {
        public List<PointLatLng> Points { get; }
        public Brush Fill { get; set; }
        public Pen Stroke { get; set; }

        public GMapPolygon(List<PointLatLng> points, string name)
        {
            Points = points;
        }
    }

    public class GMapRoute
    {
        public List<PointLatLng> Points { get; }
        public Pen Stroke { get; set; }

        public GMapRoute(List<PointLatLng> points, string name)
        {
            Points = points;
        }
    }

    public abstract class GMapMarker
    {
    }
}
