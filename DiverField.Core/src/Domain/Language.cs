/*
 * Maps a language row with a name and extension. Its key column, language_id, has the same name as
 * the column behind Application.LanguageId.
 */
using SQLite.Net.Attributes;

namespace DiverField.Core.Domain
{
    public class Language : Entity<int>
    {
        [Column("language_id")]
        public override int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("extension")]
        public string Extension { get; set; }
    }
}
