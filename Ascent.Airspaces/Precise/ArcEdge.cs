/*
 * Models one circular arc of an arc polygon by its center, radius, end points and turning
 * direction. CalculateBoundingBox encloses the arc in a four-point polygon, CalculateInnerness
 * sets IsInner from the owning polygon's orientation, and IsPointInside combines a radius test
 * with that box, so the box must exist first.
 */
namespace Ascent.Airspaces.Precise
{
    public class ArcEdge
    {
        public LatLong Start;
        public LatLong End;
        public LatLong Center;
        public double Radius;
        public double StartAngle;
        public double EndAngle;
        public bool IsClockwise;
        public bool IsInner;
        public ArcPolygon Polygon;
        public Polygon BoundingBox = new Polygon();
        public int PointIndex;

        /// <summary>
        /// An arc is inner when its direction agrees with the polygon orientation: clockwise on a
        /// positive polygon or counterclockwise on a negative one. An unknown (null) orientation
        /// gives false.
        /// </summary>
        public void CalculateInnerness()
        {
            if (Polygon._IsOrientationPositive == null)
            {
                IsInner = false;
                return;
            }

            if (Polygon._IsOrientationPositive == false && IsClockwise == false || Polygon._IsOrientationPositive == true && IsClockwise == true) 
            {
                IsInner = true;
                return;
            }
            IsInner = false;
        }

        public void CalculateBoundingBox()
        {
            BoundingBox.Points.Clear();
            BoundingBox.Points.Add(Start);
            BoundingBox.Points.Add(End);

            // arcLength is the great-circle distance between the end points, not the length along
            // the arc. Half of it is the offset used for the two extra box points.
            double arcLength = PreciseAlgorithm.DistanceBetweenTwoPoints(Start, End);
            double angle1 = PreciseAlgorithm.InitialBearing(Center, Start);
            double angle2 = PreciseAlgorithm.InitialBearing(Center, End);
            double midAngle;
            double arcCenterAngle;
            // Bearings are unwrapped by 360 so the mid bearing lies inside the swept range.
            // Clockwise from 350 to 10 lifts angle2 to 370, giving a half-sweep of 10 and midAngle
            // 0. Counterclockwise from 10 to 350 lifts angle1 to 370, giving a half-sweep of -10
            // and again midAngle 0.
            if (IsClockwise)
            {
                if (angle2 < angle1)
                    angle2 += 360;
                arcCenterAngle = (angle2 - angle1) / 2;
                midAngle = (angle1 + arcCenterAngle) % 360;
            }
            else
            {
                if (angle1 < angle2)
                    angle1 += 360;
                arcCenterAngle = (angle2 - angle1) / 2;
                midAngle = (angle2 - arcCenterAngle) % 360;
            }

            LatLong arcMid = PreciseAlgorithm.PointFromDistanceAndBearingFromStart(Center, Radius, midAngle);

            if (IsClockwise)
            {
                BoundingBox.Points.Add(PreciseAlgorithm.PointFromDistanceAndBearingFromStart(arcMid, arcLength/2,midAngle+90));
                BoundingBox.Points.Add(PreciseAlgorithm.PointFromDistanceAndBearingFromStart(arcMid, arcLength/2,midAngle-90));
            }
            else
            {
                BoundingBox.Points.Add(PreciseAlgorithm.PointFromDistanceAndBearingFromStart(arcMid, arcLength/2,midAngle-90));
                BoundingBox.Points.Add(PreciseAlgorithm.PointFromDistanceAndBearingFromStart(arcMid, arcLength/2,midAngle+90));
            }
        }

        internal bool IsPointInside(LatLong point)
        {
            if (PreciseAlgorithm.DistanceBetweenTwoPoints(point, Center) > Radius)
                return false;

            if (BoundingBox.IsPointInside(point) == false)
                return false;

            return true;
        }
    }
}
