/*
 * Maps one stored reading in DataPoints: a parameter's value and time within a data series, plus
 * flag, comment and correction columns. Its key is a long that SQLite assigns on insert.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;

namespace DiverField.Core.Domain
{
    [Table("DataPoints")]
    public class DataPoint : Entity<long>
    {
        [AutoIncrement]
        [Column("ts_data_point_id")]
        public override long Id { get; set; }

        [Column("parameter_id")]
        [ForeignKey(typeof(Parameter))]
        public int ParameterId { get; set; }

        [Column("data_series_id")]
        [ForeignKey(typeof(DataSeries))]
        public int DataSeriesId { get; set; }

        /// <summary>
        /// Value and time are both nullable, so a row can exist without a reading or a timestamp.
        /// </summary>
        [Column("parameter_value")]
        public float? ParameterValue { get; set; }

        [Column("parameter_time")]
        public DateTime? ParameterTime { get; set; }

        [Column("is_deleted")]
        public bool? IsDeleted { get; set; }

        [Column("is_resampled")]
        public bool? IsResampled { get; set; }

        [Column("is_qaqcd")]
        public bool? IsQaqCd { get; set; }

        [Column("comments")]
        [MaxLength(256)]
        public string Comments { get; set; }

        [Column("comments_for_approve")]
        [MaxLength(256)]
        public string CommentsForApprove { get; set; }

        [Column("correction_value")]
        public float? CorrectionValue { get; set; }

        [Column("serialnumber")]
        [MaxLength(5)]
        public string Serialnumber { get; set; }

        /// <summary>
        /// Ignore makes SQLite skip this property, so its Column name has no effect and the value
        /// is neither saved nor loaded; code must fill it in memory.
        /// </summary>
        [Ignore]
        [Column("parameter_unit")]
        public string ParameterUnit { get; set; }

        /// <summary>
        /// This property is likewise ignored by SQLite and is always 0 after a load until code sets
        /// it.
        /// </summary>
        [Ignore]
        [Column("parameter_type_id")]
        public int ParameterTypeId { get; set; }
    }
}
