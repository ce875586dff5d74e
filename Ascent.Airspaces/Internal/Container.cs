using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Ascent.Airspaces.Internal
{
    /// <summary>
    /// Extension class of Airspaces.Container in Internal namespace to support binary serialization
    /// </summary>
    public class Container : Segment, ISerializeableInternal
    {
        /// <summary>
        /// Airspaces.Precise.Complex segment
        /// </summary>
        Precise.Complex prsComplexSegment;
        /// <summary>
        /// Airspaces.Optimized.Complex segment
        /// </summary>
        Optimized.Complex optComplexSegment;
        /// <summary>
        /// Internal object to Airspaces.Precise.Segment polygon list of a custom type with ToInternal serialization method
        /// </summary>
        private List<Polygon> _intPolygonsList;

        /// <summary>
        /// Internal polygons created during serialization
        /// </summary>
        public IEnumerable<Polygon> InternalPolygons
        {
            get
            {
                return _intPolygonsList;
            }
        }

        /// <summary>
        /// for deserialization
        /// </summary>
        public Container() { }

        /// <summary>
        /// Public constructor to create a class out of two segments - Polygon and Optimized
        /// </summary>
        /// <param name="prsComplexSegment">Precise segment </param>
        /// <param name="optComplexSegment">Optimized segment</param>
        public Container(Precise.Complex prsComplexSegment, Optimized.Complex optComplexSegment)
        {
            this.prsComplexSegment = prsComplexSegment;
            this.optComplexSegment = optComplexSegment;
        }

        /// <summary>
        /// Serializes the Container using provided writer
        /// </summary>
        /// <param name="writer">desired writer</param>
        public override void Serialize(BinaryWriter writer)
        {
            // The polygon list is rebuilt on each Serialize and Size reads it, so Size throws
            // before the first Serialize call.
            _intPolygonsList = new List<Polygon>();

            // Precise polygons and optimized polygons are paired by position; if the counts
            // differ, the surplus on the longer side is silently dropped.
            int len = Math.Min(prsComplexSegment.ContainingSegments.Count(s => s is Precise.Polygon),optComplexSegment.ContainingPolygon.Length);
            
            var degSegments = prsComplexSegment.ContainingSegments.Where(s => s is Precise.Polygon);

            for(int i = 0; i < len; i++)
            {
                var itrSegment = new Polygon(optComplexSegment.ContainingPolygon[i], (Precise.Polygon)degSegments.ElementAt(i));
                _intPolygonsList.Add(itrSegment);
            }

            _intPolygonsList.ForEach(p => p.Serialize(writer));
        }

        /// <summary>
        /// Does nothing. No definition for Complex segment
        /// </summary>
        /// <param name="reader">desired reader</param>
        public override void Deserialize(BinaryReader reader)
        {
        }

        /// <summary>
        /// Size of the Container
        /// </summary>
        public override int Size
        {
            get
            {
                // The 4 bytes are counted here but Serialize writes only the polygons; base.Size
                // and this count must stay in step with what the writer produces elsewhere.
                return base.Size +
                    4 +
                    _intPolygonsList.Sum(p => p.Size);
            }
        }
        /// <summary>
        /// SegmentInfo of the respective Complex segment
        /// </summary>
        public override Optimized.SegmentInfo SegmentInfo { 
            get 
            { 
                return optComplexSegment.Segment; 
            } 
            // On a Container built with the parameterless constructor, setting SegmentInfo creates
            // an optimized segment with no polygons, so the getter then works.
            protected set 
            {
                if (optComplexSegment == null)
                {
                    optComplexSegment = new Optimized.Complex(value, new Optimized.Polygon[0]);
                    return;
                }
                optComplexSegment.Segment = value;
            }
        }


        protected override void SerializeSegmentData(BinaryWriter writer)
        {
        }

        protected override void DeserializeSegmentData(BinaryReader reader)
        {
        }

        protected override void CalculateGraphicsPoints()
        {
        }
    }
}
