/*
 * Maps one row of the SQLite table named after this class, as no Table attribute is given. The row
 * holds application-wide settings: unit choices, chart titles, display flags, language and device
 * communication values. ProjectRepository.GetAll reads the first row of this table and uses
 * LastProjectId from it to flag the selected project.
 */
using SQLite.Net.Attributes;

namespace DiverField.Core.Domain
{
    public class Application : Entity<int>
    {
        /// <summary>
        /// Unlike the other entities, Id is not marked AutoIncrement, so the key is whatever value
        /// the row already holds or the caller sets.
        /// </summary>
        [Column("application_id")]
        public override int Id { get; set; }

        /// <summary>
        /// Null means no project is remembered, and ProjectRepository.GetAll then marks no project
        /// as selected.
        /// </summary>
        [Column("last_project_id")]
        public int? LastProjectId { get; set; }

        [Column("database_version")]
        public string DatabaseVersion { get; set; }

        [Column("application_version")]
        public string ApplicationVersion { get; set; }

        [Column("length_unit_id")]
        public int LengthUnitId { get; set; }

        [Column("pressure_unit_id")]
        public int PressureUnitId { get; set; }

        [Column("temperature_unit_id")]
        public int TemperatureUnitId { get; set; }

        /// <summary>
        /// This unit id is nullable here, while ApplicationSettings.ConductivityUnitId is a plain
        /// int, so copying between them needs a choice for null.
        /// </summary>
        [Column("conductivity_unit_id")]
        public int? ConductivityUnitId { get; set; }

        [Column("flowman_unit_id")]
        public int FlowmanUnitId { get; set; }

        [Column("altitude_unit_id")]
        public int AltitudeUnitId { get; set; }

        [Column("show_three_dimension")]
        public bool ShowThreeDimension { get; set; }

        [Column("show_legend")]
        public bool ShowLegend { get; set; }

        [Column("language_id")]
        public int? LanguageId { get; set; }

        [Column("volumePerTime_unit_id")]
        public int VolumePerTimeUnitId { get; set; }

        [Column("velocity_unit_id")]
        public int VelocityUnitId { get; set; }

        [Column("density_unit_id")]
        public int DensityUnitId { get; set; }

        [Column("gravity_unit_id")]
        public int GravityUnitId { get; set; }

        [Column("latitude_unit_id")]
        public int LatitudeUnitId { get; set; }

        [Column("tds_unit_id")]
        public int TdsUnitId { get; set; }

        [Column("water_level_variation_unit_id")]
        public int WaterLevelVariationUnitId { get; set; }

        [Column("PressurePerTime_unit_id")]
        public int PressurePerTimeUnitId { get; set; }

        /// <summary>
        /// The three chart title ids have matching columns on DataSeries and matching properties on
        /// ApplicationSettings.
        /// </summary>
        [Column("chart_title_id1")]
        public int ChartTitleId1 { get; set; }

        [Column("chart_title_id2")]
        public int ChartTitleId2 { get; set; }

        [Column("chart_title_id3")]
        public int ChartTitleId3 { get; set; }

        [Column("dxt_network_id")]
        public int? DxtNetworkId { get; set; }

        [Column("dgs_WakeUpSession")]
        public int? DgsWakeUpSession { get; set; }

        [Column("dgs_CommunicationSession")]
        public int? DgsCommunicationSession { get; set; }

        [Column("baud_rate")]
        public int BaudRate { get; set; }
    }
}
