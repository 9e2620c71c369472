/*
 * Maps a row of LengthUnits holding an id, a resource name, an export name and a display order.
 * Nothing here sorts by DisplayOrder, so callers must do it.
 */
using SQLite.Net.Attributes;

namespace DiverField.Core.Domain
{
    [Table("LengthUnits")]
    public class LengthUnit : Entity<int>
    {
        [Column("unit_id")]
        public override int Id { get; set; }

        [Column("resource_name")]
        public string ResourceName { get; set; }

        [Column("export_name")]
        public string ExportName { get; set; }

        [Column("display_order")]
        public int DisplayOrder { get; set; }
    }
}
