// Stand-in for SQLiteNetExtensions' SQLiteNetExtensions.Extensions (not served): the WithChildren operations over
// relationships whose foreign key is on the other table ([OneToMany] lists, [OneToOne] inverse), on sqlite-net-pcl.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteConnection = SQLite.Net.SQLiteConnection;
using AttributeMappings = SQLite.Net.AttributeMappings;

namespace SQLiteNetExtensions.Extensions
{
    /// <summary>
    /// Saves a row by inserting it when its auto-increment key still has its default value and
    /// replacing it otherwise. For each relationship, it sets the foreign key on the children,
    /// clears that key on child-table rows that held it but are no longer children, and points the
    /// listed children at the row, 500 ids per statement. DeleteAll groups the objects by type,
    /// deletes CascadeDelete children first when recursive, then deletes by primary key in chunks.
    /// A relationship whose child type has no [ForeignKey] back to the declaring type throws
    /// NotSupportedException, so this stub, unlike SQLiteNetExtensions, cannot handle [ManyToOne],
    /// [ManyToMany] or a [OneToOne] keyed on this side.
    /// </summary>
    public static class WriteOperations
    {
        // Largest number of ids bound in one statement.
        private const int IdsPerStatement = 500;

        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            var map = AttributeMappings.Map(element);
            var pk = map.PK.GetValue(element);
            // A row that has no id yet is inserted and gets one; a row with an id is replaced.
            if (map.HasAutoIncPK && Equals(pk, Activator.CreateInstance(map.PK.ColumnType)))
            {
                conn.Insert(element);
                pk = map.PK.GetValue(element);
            }
            else
            {
                conn.InsertOrReplace(element);
            }

            foreach (var relationship in Relationship.Of(element.GetType()))
            {
                var children = relationship.GetChildren(element);
                foreach (var child in children)
                {
                    relationship.ForeignKey.SetValue(child, Convert.ChangeType(pk, relationship.ForeignKey.PropertyType));
                    if (recursive && relationship.Attribute.CascadeOperations.HasFlag(CascadeOperation.CascadeInsert))
                    {
                        conn.InsertOrReplaceWithChildren(child, true);
                    }
                }

                // Rows that pointed at this row and are no longer its children lose the link; the children point at it.
                var childMap = AttributeMappings.Map(relationship.ChildType);
                var foreignKeyColumn = childMap.FindColumnWithPropertyName(relationship.ForeignKey.Name).Name;
                var childIds = children.Select(c => childMap.PK.GetValue(c)).ToList();
                var notAmongChildren = childIds.Count > 0
                    ? string.Format(" and \"{0}\" not in ({1})", childMap.PK.Name, string.Join(",", childIds.Select(id => "?")))
                    : string.Empty;
                conn.Execute(string.Format("update \"{0}\" set \"{1}\" = NULL where \"{1}\" = ?{2}", childMap.TableName, foreignKeyColumn, notAmongChildren),
                    new[] { pk }.Concat(childIds).ToArray());
                ForEachChunk(childIds, ids => conn.Execute(
                    string.Format("update \"{0}\" set \"{1}\" = ? where \"{2}\" in ({3})", childMap.TableName, foreignKeyColumn, childMap.PK.Name, Placeholders(ids)),
                    new[] { pk }.Concat(ids).ToArray()));
            }
        }

        public static void DeleteAll(this SQLiteConnection conn, IEnumerable objects, bool recursive = false)
        {
            foreach (var group in objects.Cast<object>().GroupBy(o => o.GetType()))
            {
                if (recursive)
                {
                    foreach (var relationship in Relationship.Of(group.Key)
                        .Where(r => r.Attribute.CascadeOperations.HasFlag(CascadeOperation.CascadeDelete)))
                    {
                        conn.DeleteAll(group.SelectMany(relationship.GetChildren).ToList(), true);
                    }
                }

                var map = AttributeMappings.Map(group.Key);
                ForEachChunk(group.Select(o => map.PK.GetValue(o)).ToList(), ids => conn.Execute(
                    string.Format("delete from \"{0}\" where \"{1}\" in ({2})", map.TableName, map.PK.Name, Placeholders(ids)),
                    ids.ToArray()));
            }
        }

        private static void ForEachChunk(List<object> ids, Action<List<object>> action)
        {
            for (var i = 0; i < ids.Count; i += IdsPerStatement)
            {
                action(ids.Skip(i).Take(IdsPerStatement).ToList());
            }
        }

        private static string Placeholders(List<object> ids)
        {
            return string.Join(",", ids.Select(id => "?"));
        }
    }

    public static class ReadOperations
    {
        // Loads the element's relationships; with recursive, also those of the children read through a CascadeRead one.
        internal static void GetChildren(this SQLiteConnection conn, object element, bool recursive)
        {
            var pk = AttributeMappings.Map(element).PK.GetValue(element);
            foreach (var relationship in Relationship.Of(element.GetType()))
            {
                var childMap = AttributeMappings.Map(relationship.ChildType);
                var children = conn.Query(childMap, string.Format("select * from \"{0}\" where \"{1}\" = ?",
                    childMap.TableName, childMap.FindColumnWithPropertyName(relationship.ForeignKey.Name).Name), pk);
                relationship.SetChildren(element, children);
                if (recursive && relationship.Attribute.CascadeOperations.HasFlag(CascadeOperation.CascadeRead))
                {
                    foreach (var child in children)
                    {
                        conn.GetChildren(child, true);
                    }
                }
            }
        }
    }

    internal class Relationship
    {
        private Relationship(PropertyInfo property, RelationshipAttribute attribute)
        {
            Property = property;
            Attribute = attribute;
            IsList = attribute is OneToManyAttribute;
            ChildType = IsList ? property.PropertyType.GetGenericArguments()[0] : property.PropertyType;
            ForeignKey = ChildType.GetProperties().FirstOrDefault(p =>
            {
                var foreignKey = (ForeignKeyAttribute)System.Attribute.GetCustomAttribute(p, typeof(ForeignKeyAttribute), true);
                return foreignKey != null && foreignKey.ForeignType.IsAssignableFrom(property.DeclaringType);
            });
            if (ForeignKey == null)
            {
                throw new NotSupportedException(string.Format("{0}.{1}: {2} has no foreign key to {3}",
                    property.DeclaringType.Name, property.Name, ChildType.Name, property.DeclaringType.Name));
            }
        }

        public PropertyInfo Property { get; private set; }

        public RelationshipAttribute Attribute { get; private set; }

        public Type ChildType { get; private set; }

        public PropertyInfo ForeignKey { get; private set; }

        private bool IsList { get; set; }

        public static IEnumerable<Relationship> Of(Type type)
        {
            return type.GetProperties()
                .Select(p => new { Property = p, Attribute = (RelationshipAttribute)System.Attribute.GetCustomAttribute(p, typeof(RelationshipAttribute), true) })
                .Where(p => p.Attribute != null)
                .Select(p => new Relationship(p.Property, p.Attribute))
                .ToList();
        }

        public List<object> GetChildren(object element)
        {
            var value = Property.GetValue(element);
            if (value == null)
            {
                return new List<object>();
            }
            return IsList ? ((IEnumerable)value).Cast<object>().ToList() : new List<object> { value };
        }

        public void SetChildren(object element, List<object> children)
        {
            if (IsList)
            {
                var list = (IList)Activator.CreateInstance(Property.PropertyType);
                foreach (var child in children)
                {
                    list.Add(child);
                }
                Property.SetValue(element, list);
            }
            else
            {
                Property.SetValue(element, children.FirstOrDefault());
            }
        }
    }
}
