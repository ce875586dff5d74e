namespace Ascent.Airspaces.Precise
{
	/// <summary>
	/// Precise polygon with possible holes
	/// </summary>
	public class InternalPolygon : Polygon
	{
		/// <summary>
		/// Adds nothing to Polygon; the distinct type is what marks a polygon as inner.
		/// </summary>
		public InternalPolygon()
		{
		}
	}
}
