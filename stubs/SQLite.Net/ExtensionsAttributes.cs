// Stand-in for SQLiteNetExtensions' SQLiteNetExtensions.Attributes (not served): relationship attributes, read by the
// stand-in's WithChildren operations. Relationship properties are no columns (the attributes are Ignore attributes).
using System;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1 << 1,
        CascadeInsert = 1 << 2,
        CascadeDelete = 1 << 3,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : SQLite.IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : SQLite.Net.Attributes.IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    // A list of the rows of another table whose foreign key points at this row.
    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    // The row of another table whose foreign key points at this row.
    public class OneToOneAttribute : RelationshipAttribute
    {
    }
}
