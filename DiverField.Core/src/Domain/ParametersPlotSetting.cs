/*
 * Maps chart plot settings for an application and a parameter type to SQLite. Apart from the ids,
 * axis and chart type, every field is nullable, so a row can leave any of them unset. No
 * relationship attributes are declared, and the Id is not auto-incremented.
 */
using SQLite.Net.Attributes;

namespace DiverField.Core.Domain
{
    [Table("ParametersPlotSettings")]
    public class ParametersPlotSetting : Entity<int>
    {
        [Column("plot_settings_id")]
        public override int Id { get; set; }

        [Column("application_id")]
        public int ApplicationId { get; set; }

        [Column("parameter_type_id")]
        public int ParameterTypeId { get; set; }

        [Column("axis_id")]
        public int AxisId { get; set; }

        [Column("chart_type_id")]
        public int ChartTypeId { get; set; }

        [Column("chart_min_max_unit")]
        public int? ChartMinMaxUnit { get; set; }

        [Column("chart_max")]
        public double? ChartMax { get; set; }

        [Column("chart_min")]
        public double? ChartMin { get; set; }

        [Column("chart_series_color")]
        public int? ChartSeriesColor { get; set; }

        [Column("chart_axis_autoscale")]
        public bool? ChartAxisAutoscale { get; set; }

        [Column("chart_axis_inverted")]
        public bool? ChartAxisInverted { get; set; }
    }
}
