/*
 * Base for every stored row. Id carries the primary key, and subclasses override it to give its
 * column name.
 */
using SQLite.Net.Attributes;

namespace DiverField.Core.Domain
{
    public class Entity<T>
    {
        [PrimaryKey]
        public virtual T Id { get; set; }
    }
}
