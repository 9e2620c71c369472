/*
 * Covers the life of the SQLite file. A missing file is created at version 7.10, and an up-to-date
 * file reopens without patches. A file rewound to version 7.0 is patched back up. Transactions
 * commit and roll back, and a failed BeginTransaction leaves the connection usable. The tests
 * close the controller's and the SQLiteDB instance's handles before touching the file, and
 * GetInstance opens it again.
 */
using System;
using System.Data;
using System.Linq;
using System.IO;
using DiverOffice.DB;
using Xunit;
using static Tests.DB.TestDatabase;

namespace Tests.DB
{
    public class DatabaseFileTests
    {
        [Fact]
        public void NewDatabaseIsCreatedAtTheFinalVersionAndReopensWithoutPatches()
        {
            // The controller's connection is closed first so the folder below can be deleted.
            Db.Dispose();
            // The folder path is read while the instance is still open, because it is needed after
            // Dispose.
            string folder = SQLiteDB.GetInstance().GetDBPath();
            SQLiteDB.GetInstance().Dispose();
            Directory.Delete(folder, true);

            // With the folder gone, GetInstance has to create a new file, so UpgradedDatabase is
            // true even though nothing older existed.
            SQLiteDB created = SQLiteDB.GetInstance();
            Assert.True(File.Exists(SQLiteDB.SqliteFilePath()));
            Assert.True(created.UpgradedDatabase);
            Assert.Equal("7.10", Scalar("SELECT database_version FROM Application WHERE application_id=1"));
            // ExecuteScalar gives the first row's version; Version compares it by number, so a
            // later "7.10"-style value still passes.
            Assert.True(new Version((string)Scalar("SELECT database_version FROM Application")) >= new Version("7.10"));

            created.Dispose();
            SQLiteDB reopened = SQLiteDB.GetInstance();
            // A file that is already at the final version is opened without setting
            // UpgradedDatabase.
            Assert.False(reopened.UpgradedDatabase);

            // The controller's instance reconnects to the new file.
            DataTable languages = new DataTable();
            Db.GetLanguageList(languages);
            Assert.Contains(languages.Rows.Cast<DataRow>(), r => (string)r["extension"] == "en" && (int)r["language_id"] == 1);
        }

        [Fact]
        public void DatabaseAtVersion70IsPatchedToTheFinalVersion()
        {
            Db.Dispose();
            // Scalar writes through its own connection, rewinding the stored version so that the
            // next GetInstance runs the patches from 7.0.
            Scalar("UPDATE Application SET database_version='7.0' WHERE application_id=1");

            SQLiteDB upgraded = SQLiteDB.GetInstance();

            Assert.True(upgraded.UpgradedDatabase);
            Assert.Equal("7.10", Scalar("SELECT database_version FROM Application WHERE application_id=1"));
        }

        [Fact]
        public void TransactionCommitsAndRollsBack()
        {
            int projectId = NewProject("Transactions");
            if (!Db.IsConnectedToDB())
                Db.ConnectToDB();

            Db.BeginTransaction();
            Db.SaveDiverHubProjectName(projectId, "kept");
            Db.Commit();

            Db.BeginTransaction();
            Db.SaveDiverHubProjectName(projectId, "dropped");
            // The rolled-back name must not replace "kept", which is checked on the project row
            // below.
            Db.RollBack();

            DataTable project = new DataTable();
            Db.GetProject(projectId, project);
            Assert.Equal("kept", project.Rows[0][DataDBConsts.strProjectTable_diver_hub_project_name]);
        }

        [Fact]
        public void DatabaseStaysUsableWhenATransactionCouldNotStart()
        {
            int projectId = NewProject("Unreachable");
            if (!Db.IsConnectedToDB())
                Db.ConnectToDB();

            string folder = Path.GetDirectoryName(SQLiteDB.SqliteFilePath());
            // Moving the folder away makes the file unreachable when BeginTransaction needs it;
            // the finally block moves it back so later tests find the file again.
            Directory.Move(folder, folder + "-away");
            try
            {
                Assert.Throws<DataDBException>(() => Db.BeginTransaction());
            }
            finally
            {
                Directory.Move(folder + "-away", folder);
            }

            // After the failed start, a plain write still lands in the file.
            Db.SaveDiverHubProjectName(projectId, "saved");
            DataTable project = new DataTable();
            Db.GetProject(projectId, project);
            Assert.Equal("saved", project.Rows[0][DataDBConsts.strProjectTable_diver_hub_project_name]);
        }
    }
}
