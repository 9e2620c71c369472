/*
 * Maps a manual measurement taken at a location. It links through ForeignKey attributes to stored
 * real-time data points and to at most one real-time time record.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DiverField.Core.Domain
{
    [Table("ManualMeasurements")]
    public class ManualMeasurement : Entity<int>
    {
        [AutoIncrement]
        [Column("measurement_id")]
        public override int Id { get; set; }

        [Column("location_id")]
        [ForeignKey(typeof(Location))]
        public int LocationId { get; set; }

        [Column("length_unit_id")]
        public int? LengthUnitId { get; set; }

        [Column("measurement_value")]
        public double? MeasurementValue { get; set; }

        [Column("date_time")]
        public DateTime? DateTime { get; set; }

        [Column("use_to_reference")]
        public bool? UseToReference { get; set; }

        [Column("approved")]
        public bool? Approved { get; set; }

        [Column("fieldWorkIsDone")]
        public bool? FieldWorkIsDone { get; set; }

        /// <summary>
        /// Child rows are RealTimeDataPoint rows whose ManualMeasurementId points here.
        /// CascadeOperation.All makes the extension library's relationship-aware reads, inserts and
        /// deletes include them.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<RealTimeDataPoint> RealTimeDataPoints { get; set; }

        /// <summary>
        /// Not a column, and cascades do not touch it.
        /// </summary>
        [Ignore]
        public List<RealTimeDataPoint> NewRealTimeDataPoints { get; set; }

        /// <summary>
        /// RealTimeTime declares a unique foreign key back to this row, so each measurement has at
        /// most one.
        /// </summary>
        [OneToOne(CascadeOperations = CascadeOperation.All)]
        public RealTimeTime RealTimeTime { get; set; }
    }
}
