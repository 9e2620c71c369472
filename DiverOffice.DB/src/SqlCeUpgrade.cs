/*
 * Makes sure a SQL Server Compact database file is in the 4.0 format before it is opened.
 */
using System.Data.SqlServerCe;
using System.IO;

using NLog;

namespace DiverOffice.DB
{
    public static class SqlCeUpgrade
    {
        private static readonly Logger nLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A file of an older SQL CE version (3.x) is upgraded in place; a missing file is left to the
        /// caller. The engine is disposed in all cases.
        /// </summary>
        public static void EnsureVersion40(SqlCeEngine engine, string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    try
                    {
                        engine.Verify();
                    }
                    catch (SqlCeInvalidDatabaseFormatException ex)
                    {
                        nLogger.Info(ex, "EnsureVersion40() upgrading " + fileName);
                        engine.Upgrade();
                    }
                }
            }
            finally
            {
                engine.Dispose();
            }
        }
    }
}
