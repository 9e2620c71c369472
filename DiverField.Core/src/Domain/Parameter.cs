/*
 * Maps one measured parameter of a data series, with its chart display settings, to SQLite. It
 * links by ForeignKey to its DataSeries and its ParameterType. It owns its DataPoints through a
 * cascading one-to-many relation, so relationship-aware saves and deletes carry the points along.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace DiverField.Core.Domain
{
    [Table("Parameters")]
    public class Parameter : Entity<int>
    {
        [AutoIncrement]
        [Column("parameter_id")]
        public override int Id { get; set; }

        [Column("data_series_id")]
        [ForeignKey(typeof(DataSeries))]
        public int DataSeriesId { get; set; }

        [Column("parameter_type_id")]
        [ForeignKey(typeof(ParameterType))]
        public int ParameterTypeId { get; set; }

        /// <summary>
        /// The name is capped at 20 characters and the unit at 6 by MaxLength.
        /// </summary>
        [Column("parameter_name")]
        [MaxLength(20)]
        public string Name { get; set; }

        [Column("parameter_unit")]
        [MaxLength(6)]
        public string ParameterUnit { get; set; }

        [Column("reference")]
        public double Reference { get; set; }

        [Column("range")]
        public double Range { get; set; }

        [Column("axis_id")]
        public int AxisId { get; set; }

        [Column("chart_type_id")]
        public int ChartTypeId { get; set; }

        /// <summary>
        /// The chart limits are nullable floats, whereas ParametersPlotSetting stores its limits as
        /// nullable doubles.
        /// </summary>
        [Column("chart_max_value")]
        public float? ChartMaxValue { get; set; }

        [Column("chart_min_value")]
        public float? ChartMinValue { get; set; }

        [Column("chart_series_color")]
        public int ChartSeriesColor { get; set; }

        [Column("chart_axis_autoscale")]
        public bool ChartAxisAutoscale { get; set; }

        [Column("chart_axis_inverted")]
        public bool ChartAxisInverted { get; set; }

        /// <summary>
        /// With CascadeOperation.All, reading, inserting or deleting a parameter with children also
        /// reads, inserts or deletes these DataPoints.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<DataPoint> DataPoints { get; set; }
    }
}
