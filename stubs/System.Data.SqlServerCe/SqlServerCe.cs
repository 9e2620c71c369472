/*
 * Stand-in for Microsoft SQL Server Compact 4.0 (System.Data.SqlServerCe), which is not served by any
 * package registry. It holds only the SqlCe* members that DiverOffice.DB (SSCEDataDB, SqlCeUpgrade)
 * calls, and hands the work on to System.Data.SQLite: a ".sdf" file opened through it is a SQLite
 * database file. Of a SQL CE connection string only "Data Source" is used; the password and size
 * settings are ignored (SQLite files here are not encrypted).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    /// <summary>A connection to a SQL CE file, kept as a SQLite connection.</summary>
    public sealed class SqlCeConnection : IDisposable
    {
        private SQLiteConnection connection;

        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return connection == null ? ConnectionState.Closed : connection.State; }
        }

        /// <summary>Opens the file; as with SQL CE, a missing file is an error and is not created.</summary>
        public void Open()
        {
            SqlCeException.Wrap(() =>
            {
                connection = new SQLiteConnection(SqlCeEngine.ToSQLite(ConnectionString, true));
                connection.Open();
            });
        }

        public void Close()
        {
            if (connection != null) connection.Close();
        }

        public void Dispose()
        {
            if (connection != null) connection.Dispose();
            connection = null;
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(connection.CreateCommand());
        }
    }

    /// <summary>A command on a SqlCeConnection.</summary>
    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SQLiteCommand command;

        internal SqlCeCommand(SQLiteCommand command)
        {
            this.command = command;
        }

        public DbParameterCollection Parameters
        {
            get { return command.Parameters; }
        }

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }

        public SqlCeDataReader ExecuteReader()
        {
            SQLiteDataReader reader = null;
            SqlCeException.Wrap(() => reader = command.ExecuteReader());
            return new SqlCeDataReader(reader);
        }

        public int ExecuteNonQuery()
        {
            int rows = 0;
            SqlCeException.Wrap(() => rows = command.ExecuteNonQuery());
            return rows;
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    /// <summary>A forward-only reader over a command's result.</summary>
    public sealed class SqlCeDataReader
    {
        private readonly SQLiteDataReader reader;

        internal SqlCeDataReader(SQLiteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            bool result = false;
            SqlCeException.Wrap(() => result = reader.Read());
            return result;
        }

        public string GetString(int ordinal)
        {
            return reader.GetString(ordinal);
        }

        public void Close()
        {
            reader.Close();
        }
    }

    /// <summary>Creates, checks and upgrades a SQL CE file (here: a SQLite file).</summary>
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>Creates an empty database file; fails when the file already exists, as SQL CE does.</summary>
        public void CreateDatabase()
        {
            string file = DataSource(connectionString);
            if (System.IO.File.Exists(file))
            {
                throw new SqlCeException("The database file already exists: " + file);
            }
            SqlCeException.Wrap(() => SQLiteConnection.CreateFile(file));
        }

        /// <summary>Checks the file: false when it is damaged; a file that is not in the current format throws SqlCeInvalidDatabaseFormatException.</summary>
        public bool Verify()
        {
            try
            {
                using (SQLiteConnection cnn = new SQLiteConnection(ToSQLite(connectionString, true)))
                {
                    cnn.Open();
                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA quick_check";
                        return "ok".Equals(cmd.ExecuteScalar() as string);
                    }
                }
            }
            catch (SQLiteException ex)
            {
                throw new SqlCeInvalidDatabaseFormatException(ex.Message, ex);
            }
        }

        /// <summary>Rewrites the file in the current format.</summary>
        public void Upgrade()
        {
            SqlCeException.Wrap(() =>
            {
                using (SQLiteConnection cnn = new SQLiteConnection(ToSQLite(connectionString, true)))
                {
                    cnn.Open();
                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = "VACUUM";
                        cmd.ExecuteNonQuery();
                    }
                }
            });
        }

        public void Dispose()
        {
        }

        internal static string DataSource(string ceConnectionString)
        {
            DbConnectionStringBuilder ce = new DbConnectionStringBuilder { ConnectionString = ceConnectionString };
            object value;
            return ce.TryGetValue("Data Source", out value) ? value.ToString().Trim() : string.Empty;
        }

        internal static string ToSQLite(string ceConnectionString, bool failIfMissing)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder
            {
                DataSource = DataSource(ceConnectionString),
                FailIfMissing = failIfMissing
            };
            return builder.ToString();
        }
    }

    /// <summary>One error record of a SqlCeException.</summary>
    public sealed class SqlCeError
    {
        internal SqlCeError(string message, int hResult, int nativeError, string source)
        {
            Message = message;
            HResult = hResult;
            NativeError = nativeError;
            Source = source;
        }

        public int HResult { get; }

        public string Message { get; }

        public int NativeError { get; }

        public string Source { get; }

        public int[] NumericErrorParameters { get; } = new int[3];

        public string[] ErrorParameters { get; } = new string[] { string.Empty, string.Empty, string.Empty };
    }

    /// <summary>The error records of a SqlCeException.</summary>
    public sealed class SqlCeErrorCollection : IEnumerable
    {
        private readonly List<SqlCeError> errors = new List<SqlCeError>();

        internal void Add(SqlCeError error)
        {
            errors.Add(error);
        }

        public IEnumerator GetEnumerator()
        {
            return errors.GetEnumerator();
        }
    }

    /// <summary>A database error; carries the underlying SQLite error as its only record.</summary>
    public class SqlCeException : DbException
    {
        private readonly SqlCeErrorCollection errors = new SqlCeErrorCollection();

        public SqlCeException(string message)
            : this(message, null)
        {
        }

        public SqlCeException(string message, Exception inner)
            : base(message, inner)
        {
            SQLiteException sqlite = inner as SQLiteException;
            errors.Add(new SqlCeError(message, inner != null ? inner.HResult : HResult, sqlite != null ? sqlite.ErrorCode : 0, "SQL Server Compact stand-in (SQLite)"));
        }

        public SqlCeErrorCollection Errors
        {
            get { return errors; }
        }

        internal static void Wrap(Action action)
        {
            try
            {
                action();
            }
            catch (SQLiteException ex)
            {
                throw new SqlCeException(ex.Message, ex);
            }
        }
    }

    /// <summary>The file is not in the format of this SQL CE version.</summary>
    public class SqlCeInvalidDatabaseFormatException : SqlCeException
    {
        public SqlCeInvalidDatabaseFormatException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
