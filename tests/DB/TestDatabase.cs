/*
 * Gives tests the data layer that the program uses, plus a direct connection to the same SQLite
 * file for checks and for edits made outside that layer. The NewProject and NewLocation helpers
 * create a project or a point with fixed options and return its id.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using DiverOffice.DB;

namespace Tests.DB
{
    /// <summary>The data layer as the program joins it, and a plain look into the file it keeps (tests/App.config: TestDatabase/DRARETOR.db).</summary>
    internal static class TestDatabase
    {
        public static IDataDB Db
        {
            // Fetched again on every access, so tests still reach the controller's current
            // instance after a Dispose and reconnect.
            get { return DataDBController.GetInstance().IDataDB; }
        }

        public static object Scalar(string sql)
        {
            // Opens its own connection for each call, apart from the data layer's, so only
            // committed data is seen.
            using (var cnn = new SQLiteConnection("Data Source=" + SQLiteDB.SqliteFilePath()))
            {
                cnn.Open();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    // Returns the first column of the first row; COUNT(*) comes back as a long.
                    return cmd.ExecuteScalar();
                }
            }
        }

        public static int NewProject(string name)
        {
            // The folder is "/tmp/" plus the name; 5100 is the vertical reference datum id that
            // SettingsTests expects in the catalogue.
            Db.SaveNewProject(out int projectId, name, "/tmp/" + name, 0, 1, 2, false, false, true, true, false, false,
                new List<string>(), 5100, 0, "Auto");
            return projectId;
        }

        public static int NewLocation(int projectId, string name)
        {
            Db.AddLocation(out int locationId, projectId, name, false, null, 1, 12.5m, 30m, null);
            return locationId;
        }
    }
}
