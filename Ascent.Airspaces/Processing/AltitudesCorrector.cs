using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Ascent.Airspaces.OpenAir;
using Ascent.Airspaces.Precise;
using Ascent.Airspaces.Simplification;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ascent.Airspaces.Processing
{
	/// <summary>
	/// Corrects altitude Agl by offseting it by terrain heigth at a given location
	/// </summary>
	internal static class AltitudesCorrector
	{
		/// <summary>
		/// Should we use Maps API service to detrmine elevation
		/// </summary>
		private const bool ENABLE_ELEVATION_API = true;

		/// <summary>
		/// Api key for accessing Google Maps service
		/// </summary>
		private const string API_KEY = "YOUR_API_KEY";

		/// <summary>
		/// Base URL of the elevation service: the ELEVATION_API_URL environment variable when set,
		/// else Google's
		/// </summary>
		private static string BaseUrl => Environment.GetEnvironmentVariable("ELEVATION_API_URL") ?? "https://maps.googleapis.com/maps/api/elevation/";

		/// <summary>
		/// Format string for Google elevation API request
		/// </summary>
		private const string queryTemplate = "{4}{0}?{1}={2}&key={3}";
			//0 output format (json), 1 parameter name (locations), 2 request body, 3 api key, 4 base URL
	
		/// <summary>
		/// FEET to Meters conversion factor
		/// </summary>
		private const float FEET_TO_METERS = 0.3048f;

		/// <summary>
		/// Corrects Ceilings and Floors specified in AGL
		/// </summary>
		/// <param name="segment">Segment to correct</param>
		/// <returns>Status message</returns>
		public static string Correct(OpenAir.OpenAir.AirspaceSegment segment)
		{
			return ProcessSegment(segment);
		}

		/// <summary>
		/// Returns an empty string for anything but a polygon, which the caller reports as an
		/// error. Coordinates are joined with "|" as the service expects, e.g. "46.1,7.2|46.3,7.4".
		/// </summary>
		private static string GetQuery(Segment segment)
		{
			if ((segment == null) || (segment.Type != Ascent.Airspaces.Structures.SegmentType.Polygon))  /* Supporting polygons only */
					 return string.Empty;

			var simplification = new DouglasPeuckerSimplification(100d);

				// 100 meters seems to produce a rather nice result
			var simplifiedPolygon = simplification.SimplifyPolyline((segment as Polygon).Points);
			var sb = new StringBuilder();
			foreach (LatLong point in simplifiedPolygon)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0},{1}|", point.Latitude, point.Longitude);
			}

			// Drops the trailing "|"; an empty point list would make the length -1 and throw.
			return string.Format(queryTemplate, "json", "locations", sb.ToString(0, sb.Length - 1), API_KEY, BaseUrl);
		}

		private static string ProcessSegment(OpenAir.OpenAir.AirspaceSegment segment)
		{
			try
			{
				string result = "OK";

					//We need to unify all altitude to MSL Meters, So unreal altitude isn't possible
				if (segment.CeilingType.HasFlag(OpenAir.OpenAir.AltitudeAttributes.FlightLevel))
				{
					// Flight levels are hundreds of feet: FL95 gives 95 * 100 * 0.3048 = 2895.6 m,
					// always above sea level.
					segment.Ceiling = segment.Ceiling * 100 * FEET_TO_METERS;
					segment.CeilingType = OpenAir.OpenAir.AltitudeAttributes.AboveSeaLevel | OpenAir.OpenAir.AltitudeAttributes.Meters;
				}
				else if (!segment.CeilingType.HasFlag(OpenAir.OpenAir.AltitudeAttributes.Meters))
				{
						//Feet in any case
					segment.Ceiling = segment.Ceiling * FEET_TO_METERS;
					// Anything not in meters is treated as feet, and its reference (ground or sea)
					// is kept.
					segment.CeilingType &= ~OpenAir.OpenAir.AltitudeAttributes.Feet;
					segment.CeilingType |= OpenAir.OpenAir.AltitudeAttributes.Meters;
				}

				if (segment.FloorType.HasFlag(OpenAir.OpenAir.AltitudeAttributes.FlightLevel))
				{
					segment.Floor = segment.Floor * 100 * FEET_TO_METERS;
					segment.FloorType = OpenAir.OpenAir.AltitudeAttributes.AboveSeaLevel | OpenAir.OpenAir.AltitudeAttributes.Meters;
				}
				else if (!segment.FloorType.HasFlag(OpenAir.OpenAir.AltitudeAttributes.Meters))
				{
						//Feet in any case
					segment.Floor = segment.Floor * FEET_TO_METERS;
					segment.FloorType &= ~OpenAir.OpenAir.AltitudeAttributes.Feet;
					segment.FloorType |= OpenAir.OpenAir.AltitudeAttributes.Meters;
				}

					//if segment is floored on ground and height is 0, it is replaced with floor of 0 to MSL
				if (segment.FloorType.HasFlag(OpenAir.OpenAir.AltitudeAttributes.AboveGroudLevel) && segment.Floor == 0)
				{
					segment.FloorType &= ~OpenAir.OpenAir.AltitudeAttributes.AboveGroudLevel;
					segment.FloorType |= OpenAir.OpenAir.AltitudeAttributes.AboveSeaLevel;
				}

				if (segment.CeilingType.HasFlag(OpenAir.OpenAir.AltitudeAttributes.AboveGroudLevel) ||
				    segment.FloorType.HasFlag(OpenAir.OpenAir.AltitudeAttributes.AboveGroudLevel))
				{
					// A request is made only when a limit is still above ground after the
					// conversions above.
					var query = GetQuery(PreciseAlgorithm.FromOpenAir(segment));
					if (String.IsNullOrEmpty(query))
						return "Segment is not polygon";

					var request = WebRequest.Create(query) as HttpWebRequest;
					request.Timeout = 20000;
					request.Method = "GET";

					try
					{
						using (Stream stream = request.GetResponse().GetResponseStream())
						using (StreamReader reader = new StreamReader(stream))
						{
							var jsonValue = JObject.Parse(reader.ReadToEnd());
							var elevations = jsonValue.ToObject<APIResultObject.RootObject>();

							result = elevations.status;
							// Any non-OK status from the service is returned as the message and
							// the altitudes stay as converted so far.
							if (!result.Equals("OK")) return result;

							// The ceiling uses the highest terrain and the floor the lowest, so
							// the resulting sea-level volume covers the whole area: a 500 m
							// ceiling over terrain from 300 to 900 m becomes 1400 m.
							float maxElevation = elevations.results.Max(r => r.elevation);
							float minElevation = elevations.results.Min(r => r.elevation);

							// Terrain below sea level is clamped to 0, so a floor is never lowered
							// under its stated height.
							if (minElevation < 0.0f) minElevation = 0.0f;

							if (segment.CeilingType.HasFlag(OpenAir.OpenAir.AltitudeAttributes.AboveGroudLevel))
							{
								segment.Ceiling += maxElevation;
								segment.CeilingType &= ~OpenAir.OpenAir.AltitudeAttributes.AboveGroudLevel;
									//clear agl
								segment.CeilingType |= OpenAir.OpenAir.AltitudeAttributes.AboveSeaLevel; //Setting to MSL
							}
							if (segment.FloorType.HasFlag(OpenAir.OpenAir.AltitudeAttributes.AboveGroudLevel))
							{
								segment.Floor += minElevation;
								segment.FloorType &= ~OpenAir.OpenAir.AltitudeAttributes.AboveGroudLevel;
								segment.FloorType |= OpenAir.OpenAir.AltitudeAttributes.AboveSeaLevel;
							}
						}
					}
					catch (System.Exception ex)
					{
						throw ex;
					}
				}
				else return "OK";

				return result;
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
		}
	}

	[Serializable]
	public class APIResultObject
	{
		public class RootObject
		{
			/// <summary>
			/// Property names match the service's JSON fields so the object maps without
			/// attributes.
			/// </summary>
			public Result[] results { get; set; }
			public string status { get; set; }
		}

		public class Result
		{
			public float elevation { get; set; }
			public Location location { get; set; }
			public float resolution { get; set; }
		}

		public class Location
		{
			public float lat { get; set; }
			public float lng { get; set; }
		}
	}
}
