/*
 * Maps one real-time reading taken during a manual measurement to SQLite. The foreign key to
 * ManualMeasurement makes it a cascading child there. There is no Table attribute, so the table
 * takes the class name.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;

namespace DiverField.Core.Domain
{
    public class RealTimeDataPoint : Entity<int>
    {
        [AutoIncrement]
        [Column("rt_data_point_id")]
        public override int Id { get; set; }

        [Column("manual_measurement_id")]
        [ForeignKey(typeof(ManualMeasurement))]
        public int ManualMeasurementId { get; set; }

        [Column("parameter_type_id")]
        public int ParameterTypeId { get; set; }

        /// <summary>
        /// MaxLength caps both the unit and the serial number at 5 characters.
        /// </summary>
        [Column("parameter_unit")]
        [MaxLength(5)]
        public string ParameterUnit { get; set; }

        [Column("parameter_value")]
        public float? ParameterValue { get; set; }

        [Column("parameter_time")]
        public DateTime? ParameterTime { get; set; }

        [Column("serialnumber")]
        [MaxLength(5)]
        public string Serialnumber { get; set; }
    }
}
