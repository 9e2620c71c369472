/*
 * Maps a row of DataFiles that holds a raw file's bytes and its name, at most 100 characters,
 * linked by DataSeriesId to a DataSeries. SQLite assigns the key on insert.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace DiverField.Core.Domain
{
    [Table("DataFiles")]
    public class DataFile : Entity<int>
    {
        [AutoIncrement]
        [Column("data_files_id")]
        public override int Id { get; set; }

        [Column("data_series_id")]
        [ForeignKey(typeof(DataSeries))]
        public int DataSeriesId { get; set; }

        [Column("dat")]
        public byte[] Dat { get; set; }

        [Column("dat_filename")]
        [MaxLength(100)]
        public string DatFilename { get; set; }
    }
}
