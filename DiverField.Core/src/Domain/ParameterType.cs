/*
 * Maps a parameter type lookup row to SQLite, with an id set by the inserter.
 */
using SQLite.Net.Attributes;

namespace DiverField.Core.Domain
{
    [Table("ParameterTypes")]
    public class ParameterType : Entity<int>
    {
        [Column("parameter_type_id")]
        public override int Id { get; set; }

        [Column("parameter_type_name")]
        [MaxLength(50)]
        public string ParameterTypeName { get; set; }
    }
}
