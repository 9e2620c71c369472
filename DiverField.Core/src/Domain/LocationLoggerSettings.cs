/*
 * Maps the logger settings recorded for one location and one logger to SQLite. It holds the
 * firmware, start time, sampling, ranges and device status, stored as plain columns with no
 * relationship attributes.
 */
using SQLite.Net.Attributes;
using System;

namespace DiverField.Core.Domain
{
    /// <summary>
    /// There is no Table attribute, so SQLite.Net names the table after the class.
    /// </summary>
    public class LocationLoggerSettings : Entity<int>
    {
        [AutoIncrement]
        [Column("location_logger_settings_id")]
        public override int Id { get; set; }

        /// <summary>
        /// LocationId and LoggerId are plain ids without ForeignKey attributes, so the related
        /// Location and Logger objects are never attached automatically.
        /// </summary>
        [Column("location_id")]
        public int LocationId { get; set; }

        [Column("logger_id")]
        public int LoggerId { get; set; }

        [Column("firmware_version")]
        [MaxLength(5)]
        public string FirmwareVersion { get; set; }

        [Column("start_time")]
        public DateTime? StartTime { get; set; }

        [Column("sample_mode")]
        [MaxLength(4)]
        public string SampleMode { get; set; }

        [Column("sample_rate")]
        [MaxLength(5)]
        public string SampleRate { get; set; }

        [Column("altitude")]
        public int? Altitude { get; set; }

        [Column("altitude_unit")]
        [MaxLength(6)]
        public string AltitudeUnit { get; set; }

        [Column("pressure_range_value")]
        [MaxLength(10)]
        public double? PressureRangeValue { get; set; }

        [Column("pressure_range_unit")]
        [MaxLength(6)]
        public string PressureRangeUnit { get; set; }

        [Column("conductivity_range_value")]
        [MaxLength(10)]
        public double? ConductivityRangeValue { get; set; }

        [Column("conductivity_range_unit")]
        [MaxLength(6)]
        public string ConductivityRangeUnit { get; set; }

        [Column("conductivity_type")]
        [MaxLength(1)]
        public string ConductivityType { get; set; }

        /// <summary>
        /// This value is non-nullable, unlike StartTime. If it is never set, it is stored as
        /// DateTime.MinValue, and the same holds for DateTimeLastDataDownload.
        /// </summary>
        [Column("date_time_last_update")]
        public DateTime DateTimeLastUpdate { get; set; }

        [Column("capacity")]
        public int Capacity { get; set; }

        [Column("samples_taken")]
        public int SamplesTaken { get; set; }

        [Column("battery_left")]
        public int BatteryLeft { get; set; }

        [Column("status")]
        [MaxLength(16)]
        public string Status { get; set; }

        [Column("date_time_last_data_download")]
        public DateTime DateTimeLastDataDownload { get; set; }
        
    }
}
