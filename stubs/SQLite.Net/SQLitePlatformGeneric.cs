// Stand-in for SQLite.Net-PCL's SQLite.Net.Platform.Generic (not served): the native SQLite is reached through
// sqlite-net-pcl's SQLitePCLRaw provider (under Mono mapped to the system libsqlite3 by its .dll.config).
namespace SQLite.Net.Platform.Generic
{
    public class SQLitePlatformGeneric
    {
    }
}
