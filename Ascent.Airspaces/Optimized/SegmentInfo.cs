/*
 * Plain data holder for one segment: ids, minimum and maximum latitude and longitude as Fixed24
 * values, and floor and ceiling as shorts.
 */
using System;
using Ascent.Airspaces.Structures;

namespace Ascent.Airspaces.Optimized
{
    public class SegmentInfo
    {
        public SegmentType Type { get; protected set; }

        /// <summary>
        /// Name of this SegmentInfo
        /// </summary>
        public string _Name;

        /// <summary>
        /// ID of this SegmentInfo
        /// </summary>
        public short Id;

        public short ParentId;

        public Fixed24 radMaxLatitude;
        public Fixed24 radMaxLongitude;

        public Fixed24 radMinLatitude;
        public Fixed24 radMinLongitude;

        public short floor;
        public short ceiling;

        public short optimizationHint;

        /// <summary>
        /// Type keeps SegmentType's zero value here, and after construction only subclasses can
        /// change it.
        /// </summary>
        public SegmentInfo()
        {

        }

        public SegmentInfo(SegmentType type)
        {
            Type = type;
        }
    }
}
