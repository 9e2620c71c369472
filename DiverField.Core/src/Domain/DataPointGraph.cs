/*
 * A plain in-memory copy of a DataPoint's charting fields, with no mapping attributes.
 * ParameterGraph.DataPoints holds lists of it.
 */
using System;

namespace DiverField.Core.Domain
{
    public class DataPointGraph
    {
        public long Id { get; set; }

        public int ParameterId { get; set; }

        public int DataSeriesId { get; set; }

        public float? ParameterValue { get; set; }

        public DateTime? ParameterTime { get; set; }

        public string ParameterUnit { get; set; }

        public int ParameterTypeId { get; set; }
    }
}
