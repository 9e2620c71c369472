/*
 * Maps one download of logger data for a location: its times, sampling settings, reference level,
 * altitude, raw logger bytes and chart options. The table name comes from the class name. Its
 * Parameters are handled by SQLiteNetExtensions with every cascade operation. Logger and DataFile
 * are ignored by SQLite and exist only in memory. ProjectRepository.SetFieldWorkIsDone sets
 * FieldWorkIsDone on each location's last series and writes it back with UpdateAll.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace DiverField.Core.Domain
{
    public class DataSeries : Entity<int>
    {
        [AutoIncrement]
        [Column("data_series_id")]
        public override int Id { get; set; }

        [Column("logger_id")]
        public int LoggerId { get; set; }

        /// <summary>
        /// The ForeignKey attribute lets SQLiteNetExtensions relate this series to its Location.
        /// </summary>
        [Column("location_id")]
        [ForeignKey(typeof(Location))]
        public int LocationId { get; set; }

        [Column("compensation_status_id")]
        public int CompensationStatusId { get; set; }

        [Column("download_time")]
        public DateTime DownloadTime { get; set; }

        [Column("start_time")]
        public DateTime StartTime { get; set; }

        [Column("end_time")]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// The sample rate is stored three ways: as text and as a separate value and unit. Nothing
        /// in this class keeps them consistent, so code that changes one must update the others.
        /// </summary>
        [Column("sample_mode")]
        [MaxLength(4)]
        public string SampleMode { get; set; }

        [Column("sample_rate")]
        [MaxLength(13)]
        public string SampleRate { get; set; }

        [Column("sample_rate_value")]
        public int SampleRateValue { get; set; }

        [Column("sample_rate_unit")]
        public string SampleRateUnit { get; set; }

        [Column("serial_information")]
        [MaxLength(16)]
        public string SerialInformation { get; set; }

        [Column("instrument_number")]
        [MaxLength(20)]
        public string InstrumentNumber { get; set; }

        [Column("master_level")]
        public double MasterLevel { get; set; }

        [Column("master_unit")]
        [MaxLength(6)]
        public string MasterUnit { get; set; }

        [Column("altitude")]
        public int Altitude { get; set; }

        [Column("altitude_unit")]
        [MaxLength(6)]
        public string AltitudeUnit { get; set; }

        [Column("show_three_dimension")]
        public bool ShowThreeDimension { get; set; }

        [Column("show_legend")]
        public bool ShowLegend { get; set; }

        /// <summary>
        /// DataLength is a separate column, and nothing here ties it to the length of this byte
        /// array.
        /// </summary>
        [Column("logger_data")]
        public byte[] LoggerData { get; set; }

        [Column("data_length")]
        public int DataLength { get; set; }

        [Column("compensation_type")]
        public int CompensationType { get; set; }

        [Column("chart_title_id1")]
        public int ChartTitleId1 { get; set; }

        [Column("chart_title_id2")]
        public int ChartTitleId2 { get; set; }

        [Column("chart_title_id3")]
        public int ChartTitleId3 { get; set; }

        /// <summary>
        /// Nullable, so existing rows can hold NULL. SetFieldWorkIsDone sets it to true and never
        /// clears it.
        /// </summary>
        [Column("fieldWorkIsDone")]
        public bool? FieldWorkIsDone { get; set; }

        [Column("baro_location_id")]
        public int BaroLocationId { get; set; }

        [Column("time_first_sample_last_download")]
        public DateTime TimeFirstSampleLastDownload { get; set; }

        /// <summary>
        /// CascadeOperation.All makes SQLiteNetExtensions' children-aware reads, inserts and
        /// deletes act on these parameters together with the series.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Parameter> Parameters { get; set; }

        /// <summary>
        /// Both references are ignored by SQLite, so they are null after a load until code attaches
        /// them.
        /// </summary>
        [Ignore]
        public Logger Logger { get; set; }

        [Ignore]
        public DataFile DataFile { get; set; }
    }
}
