/*
 * Maps a logger row, identified by its type id and serial number, to SQLite.
 */
using SQLite.Net.Attributes;

namespace DiverField.Core.Domain
{
    [Table("Loggers")]
    public class Logger : Entity<int>
    {
        [AutoIncrement]
        [Column("logger_id")]
        public override int Id { get; set; }

        [Column("logger_type_id")]
        public int LoggerTypeId { get; set; }

        [Column("serial_number")]
        public string SerialNumber { get; set; }
    }
}
