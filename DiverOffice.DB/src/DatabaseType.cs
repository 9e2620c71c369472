/*
 * Lists the database kinds: SQLite, or NULL for none.
 */
using System.Data.SQLite;
using System.Data.SqlServerCe;

using System.Security.Principal;

using NLog;

using Microsoft.Win32;

namespace DiverOffice.DB
{
    public enum DatabaseType
    {
        SQLITE,
        NULL
    }
}
