/*
 * Maps the time comparison recorded for a manual measurement to SQLite. It stores project time,
 * diver UTC offset, their difference, and processing status and error. The unique foreign key
 * means one row per measurement. ILocationRepository.UpdateProcessingError targets rows by this
 * Id.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;

namespace DiverField.Core.Domain
{
    public class RealTimeTime : Entity<int>
    {
        [AutoIncrement]
        [Column("rt_time_id")]
        public override int Id { get; set; }

        [Column("manual_measurement_id")]
        [ForeignKey(typeof(ManualMeasurement), Unique = true)]
        public int ManualMeasurementId { get; set; }

        [Column("project_time")]
        public DateTime? ProjectTime { get; set; }

        [Column("project_time_settings")]
        public int? ProjectTimeSettings { get; set; }

        [Column("diver_utc")]
        public float? DiverUtc { get; set; }

        [Column("diff_diver_project_time")]
        public long? DiffDiverProjectTime { get; set; }

        [Column("serialnumber")]
        [MaxLength(5)]
        public string Serialnumber { get; set; }

        [Column("is_processed")]
        public bool? IsProcessed { get; set; }

        /// <summary>
        /// Capped at 256 characters by MaxLength.
        /// </summary>
        [Column("processing_error")]
        [MaxLength(256)]
        public string ProcessingError { get; set; }
    }
}
