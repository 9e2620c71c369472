// Stand-in for SQLite.Net-PCL's SQLite.Net.SQLiteConnection, SQLiteConnectionWithLock and SQLiteConnectionString (not served):
// a sqlite-net-pcl connection whose table mappings follow the SQLite.Net attributes (AttributeMappings).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite.Net.Platform.Generic;

namespace SQLite.Net
{
    // Inside the namespace: SQLite.Net's attributes, not sqlite-net-pcl's of the enclosing namespace SQLite.
    using SQLite.Net.Attributes;

    public class SQLiteConnectionString
    {
        public SQLiteConnectionString(string databasePath, bool storeDateTimeAsTicks)
        {
            DatabasePath = databasePath;
            StoreDateTimeAsTicks = storeDateTimeAsTicks;
        }

        public string DatabasePath { get; private set; }

        public bool StoreDateTimeAsTicks { get; private set; }

        // Dates as text are written the way the data layer's System.Data.SQLite writes them (ISO 8601 with a space).
        internal SQLite.SQLiteConnectionString ToSqliteNet()
        {
            return new SQLite.SQLiteConnectionString(DatabasePath,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, StoreDateTimeAsTicks,
                null, null, null, null, "yyyy-MM-dd HH:mm:ss.FFFFFFF", true);
        }
    }

    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        public SQLiteConnection(SQLiteConnectionString connectionString)
            : base(connectionString.ToSqliteNet())
        {
        }

        public new int Insert(object obj)
        {
            AttributeMappings.Map(obj);
            return base.Insert(obj);
        }

        public new int InsertOrReplace(object obj)
        {
            AttributeMappings.Map(obj);
            return base.InsertOrReplace(obj);
        }

        public new int InsertAll(IEnumerable objects, bool runInTransaction = true)
        {
            AttributeMappings.MapAll(objects);
            return base.InsertAll(objects, runInTransaction);
        }

        public new int Update(object obj)
        {
            AttributeMappings.Map(obj);
            return base.Update(obj);
        }

        public new int UpdateAll(IEnumerable objects, bool runInTransaction = true)
        {
            AttributeMappings.MapAll(objects);
            return base.UpdateAll(objects, runInTransaction);
        }

        public new int Delete(object objectToDelete)
        {
            AttributeMappings.Map(objectToDelete);
            return base.Delete(objectToDelete);
        }

        public new List<T> Query<T>(string query, params object[] args) where T : class
        {
            return Query(AttributeMappings.Map(typeof(T)), query, args).Cast<T>().ToList();
        }

        public new TableQuery<T> Table<T>() where T : class
        {
            AttributeMappings.Map(typeof(T));
            return new TableQuery<T>(this);
        }
    }

    /// <summary>
    /// Unlike SQLite.Net-PCL's class of this name, this one has no Lock method and ignores the
    /// platform argument.
    /// </summary>
    public class SQLiteConnectionWithLock : SQLiteConnection
    {
        public SQLiteConnectionWithLock(SQLitePlatformGeneric sqlitePlatform, SQLiteConnectionString connectionString)
            : base(connectionString)
        {
        }
    }

    // sqlite-net-pcl reads only its own attribute types, declared on the member itself. The old library read the
    // SQLite.Net attributes through the inheritance chain; each mapped type's sqlite-net mapping is set to that meaning
    // before sqlite-net uses it (its mappings are shared by all connections, keyed by the type's full name).
    internal static class AttributeMappings
    {
        private static readonly Dictionary<string, TableMapping> SqliteNetMappings = (Dictionary<string, TableMapping>)typeof(SQLite.SQLiteConnection)
            .GetField("_mappings", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private static readonly HashSet<Type> Mapped = new HashSet<Type>();

        internal static TableMapping Map(object obj)
        {
            return Map(obj.GetType());
        }

        internal static void MapAll(IEnumerable objects)
        {
            foreach (var type in objects.Cast<object>().Select(o => o.GetType()).Distinct())
            {
                Map(type);
            }
        }

        internal static TableMapping Map(Type type)
        {
            lock (SqliteNetMappings)
            {
                if (Mapped.Contains(type))
                {
                    return SqliteNetMappings[type.FullName];
                }

                var map = new TableMapping(type);
                var table = (TableAttribute)Attribute.GetCustomAttribute(type, typeof(TableAttribute), true);
                Set(map, "TableName", table != null ? table.Name : type.Name);
                foreach (var column in map.Columns)
                {
                    var property = column.PropertyInfo;
                    var columnAttribute = (ColumnAttribute)Attribute.GetCustomAttribute(property, typeof(ColumnAttribute), true);
                    var maxLength = (MaxLengthAttribute)Attribute.GetCustomAttribute(property, typeof(MaxLengthAttribute), true);
                    var isPk = Attribute.IsDefined(property, typeof(PrimaryKeyAttribute), true);
                    Set(column, "Name", columnAttribute != null ? columnAttribute.Name : property.Name);
                    Set(column, "IsPK", isPk);
                    Set(column, "IsAutoInc", Attribute.IsDefined(property, typeof(AutoIncrementAttribute), true));
                    // Every column that is not the key is nullable. SQLite.Net-PCL also let a
                    // NotNull attribute make a column non-null, but this stub has no such
                    // attribute.
                    Set(column, "IsNullable", !isPk);
                    Set(column, "MaxStringLength", maxLength != null ? maxLength.Value : (int?)null);
                }

                var pk = map.Columns.FirstOrDefault(c => c.IsPK);
                var autoPk = map.Columns.FirstOrDefault(c => c.IsPK && c.IsAutoInc);
                Set(map, "PK", pk);
                Set(map, "HasAutoIncPK", autoPk != null);
                Set(map, "GetByPrimaryKeySql", pk != null
                    ? string.Format("select * from \"{0}\" where \"{1}\" = ?", map.TableName, pk.Name)
                    : string.Format("select * from \"{0}\" limit 1", map.TableName));
                SetField(map, "_autoPk", autoPk);
                SetField(map, "_insertColumns", map.Columns.Where(c => !c.IsAutoInc).ToArray());
                SetField(map, "_insertOrReplaceColumns", map.Columns.ToArray());

                SqliteNetMappings[type.FullName] = map;
                Mapped.Add(type);
                return map;
            }
        }

        private static void Set(object target, string property, object value)
        {
            target.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        private static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }
    }
}
