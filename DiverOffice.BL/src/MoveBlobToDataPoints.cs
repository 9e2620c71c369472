/*
 * Moves each data series' packed logger blob out of the SQLite DataSeries table and into
 * individual rows of the DataPoints table. The series ids are read first. For each one, the blob
 * bytes are read and decoded through Blob into BlobRecord objects, the records are inserted in one
 * transaction, data_length is set to the record count, and logger_data is set to NULL. Every step
 * opens its own connection from the same file path and runs a command built by one of the Build*
 * helpers. Progress is reported to the BackgroundWorker in the 50–100 range, once per finished
 * series.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Data.SQLite;
using DiverOffice.DB;

namespace DiverOffice.BL
{
    // Uppgradering in di3: sqlite -> di3: sqlite
    public class MoveBlobToDataPoints
    {
        /***************************************/
        /* Flytta data från BLOB in i tabellen */
        /***************************************/
        public static void MoveBlobDataToDataPoints(BackgroundWorker bw)
        {
            // The path is read once and passed to every helper, so all steps of the migration work
            // on the same database file.
            string sqlitePath = SQLiteDB.SqliteFilePath();
            List<int> dataSeriesList = new List<int>();

            dataSeriesList = GetListOfDataSeriesId(sqlitePath);        
            int counter = 0;
            // With no rows in DataSeries the loop body never runs, so nothing is reported and the
            // progress formula never divides by zero.
            foreach (int dataSeriesID in dataSeriesList)
            {
                counter += 1;
                // The steps run in this order so that the blob is cleared only after its rows are
                // inserted and its count is stored. If any earlier step throws, the exception
                // leaves the method and this series keeps its blob.
                byte[] data = GetBlobFromDataSeries(dataSeriesID, sqlitePath);
                List<BlobRecord> blobRecords = GetRecordsFromBlob(dataSeriesID, data);
                CopyBlobRecordsToDataPointstable(dataSeriesID, blobRecords, sqlitePath);
                UpdateNumberOfDataPointsInDataSeriesTable(dataSeriesID, blobRecords.Count, sqlitePath);
                DeleteBlobFromDataSeries(dataSeriesID, sqlitePath);

                // Arithmetic is in double and then truncated: with 4 series, the first gives 50 +
                // 50*1/4 = 62.5, reported as 62, and the last gives exactly 100.
                var progress = (int)(50d + 50d * counter / dataSeriesList.Count);
                bw.ReportProgress(progress, "Data series " + counter + " of " + dataSeriesList.Count);
            }
        }

        /// <summary>
        /// Returns every data_series_id in the order SQLite yields them, since the query has no
        /// ORDER BY.
        /// </summary>
        private static List<int> GetListOfDataSeriesId(string sqlitePath)
        {         
            List<int> dataSeriesId = new List<int>();
            using (SQLiteConnection sqlite = new SQLiteConnection(CreateSQLiteConnectionString(sqlitePath)))
            {
                sqlite.Open();
                SQLiteCommand command = BuildSQLiteGetDataSeriesIds();
                command.Connection = sqlite;
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        dataSeriesId.Add(reader.GetInt32(0));
                    }
                }
            }
            return dataSeriesId;
        }

        // Places blob from one dataseries into a byte array
        private static byte[] GetBlobFromDataSeries(int dataSeriesId, string sqlitePath)
        {
            // Starts as an empty array, so the result stays empty when the id has no row or its
            // data_length is not positive.
            byte[] loggerData = new byte[0];
            using (SQLiteConnection sqlite = new SQLiteConnection(CreateSQLiteConnectionString(sqlitePath)))
            {
                sqlite.Open();
                SQLiteCommand command = BuildSQLiteGetBlobFromDataSeries(dataSeriesId);
                command.Connection = sqlite;
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // If more than one row matched, the last row with a positive length would be
                    // the one returned.
                    while (reader.Read())
                    {
                        // Column 1 (data_length) gives the number of bytes to copy from column 0
                        // (logger_data). After the migration the same column is overwritten with
                        // the record count.
                        int lengthOfBlob = reader.GetInt32(1);
                        if (lengthOfBlob > 0)
                        {
                            loggerData = new byte[lengthOfBlob];
                            reader.GetBytes(0, 0, loggerData, 0, lengthOfBlob);
                        }
                    }
                }
            }
            return loggerData;
        }

        private static List<BlobRecord> GetRecordsFromBlob(int nDataSeriesID, byte[] loggerData)
        {
                // Blob is built over the raw bytes; Reset and then Count drive a sequential read
                // of exactly Count records.
                Blob blob = new Blob(loggerData);
                List<BlobRecord> blobRecords = new List<BlobRecord>();
                long temp = 0;
                blob.Reset();
                for (int i = 0; i < blob.Count; i++) // # of records
                {
                    BlobRecord blobRecord = new BlobRecord();
                    // The fields of BlobRecord are plain public fields, which lets them be passed
                    // directly as out arguments. The time comes back separately as a long in temp.
                    blob.ReadRecord(out blobRecord.parameterID, out blobRecord.recordValue, out temp,
                                     out blobRecord.correctionFactor, out blobRecord.serialNumber,
                                     out blobRecord.isDeleted, out blobRecord.isResampled, out blobRecord.isQAQCd, out blobRecord.comment,
                                     out blobRecord.commentForApprove);
                    // new DateTime(long) reads the value as ticks (100 ns units since 0001-01-01)
                    // with an unspecified Kind, and throws ArgumentOutOfRangeException for values
                    // outside the DateTime range.
                    blobRecord.recordTime = new DateTime(temp);
                    blobRecords.Add(blobRecord);
                }
                return blobRecords;
        }

        private static void CopyBlobRecordsToDataPointstable(int dataSeriesId, List<BlobRecord> blobRecords, string sqlitePath)
        {
            // The insert command and its parameter set are built once and reused for every record;
            // only the parameter values change per row.
            SQLiteCommand command = BuildSQLiteCommandToInsertDataPoint();
                using (SQLiteConnection sqlite = new SQLiteConnection(CreateSQLiteConnectionString(sqlitePath)))
                {
                    sqlite.Open();
                    command.Connection = sqlite;
                    // All rows of one series are inserted under a single transaction, so they
                    // become visible together at Commit. An exception inside the loop skips
                    // Commit.
                    using (var transaction = sqlite.BeginTransaction())
                    {
                        using (command)
                        {
                            command.Transaction = transaction;
                            foreach (BlobRecord blobRecord in blobRecords)
                            {
                                command.Parameters["@parameter_id"].Value = blobRecord.parameterID;
                                command.Parameters["@data_series_id"].Value = dataSeriesId;
                                command.Parameters["@parameter_value"].Value = blobRecord.recordValue;
                                command.Parameters["@parameter_time"].Value = blobRecord.recordTime;
                                command.Parameters["@is_deleted"].Value = blobRecord.isDeleted;
                                command.Parameters["@is_resampled"].Value = blobRecord.isResampled;
                                command.Parameters["@is_qaqcd"].Value = blobRecord.isQAQCd;
                                command.Parameters["@comments"].Value = blobRecord.comment;
                                command.Parameters["@comments_for_approve"].Value = blobRecord.commentForApprove;
                                command.Parameters["@correction_value"].Value = blobRecord.correctionFactor;
                                command.Parameters["@serialnumber"].Value = blobRecord.serialNumber;
                                command.ExecuteNonQuery();
                            }
                        }
                        // Commit runs after the command's using block has disposed it, which is
                        // after all rows are executed.
                        transaction.Commit();
                    
                }
            }
        }

        private static void UpdateNumberOfDataPointsInDataSeriesTable(int dataSeriesId, int numberOfDataPoints, string sqlitePath)
        {
            // The count written here replaces the blob byte length that GetBlobFromDataSeries read
            // from the same column.
            SQLiteCommand command = BuildSQLiteSetDataLength(dataSeriesId, numberOfDataPoints);
            using (SQLiteConnection sqlite = new SQLiteConnection(CreateSQLiteConnectionString(sqlitePath)))
            {
                sqlite.Open();
                command.Connection = sqlite;
                command.ExecuteNonQuery();
            }
        }

        private static void DeleteBlobFromDataSeries(int dataSeriesId, string sqlitePath)
        {
            // Only logger_data is set to NULL; the DataSeries row and its other columns stay in
            // place.
            SQLiteCommand command = BuildSQLiteCommandToDeleteBlobFromDataSeries(dataSeriesId);
            using (SQLiteConnection sqlite = new SQLiteConnection(CreateSQLiteConnectionString(sqlitePath)))
            {
                sqlite.Open();
                command.Connection = sqlite;
                command.ExecuteNonQuery();
            }
        }

        private static string CreateSQLiteConnectionString(string sqlitePath)
        {
            // The connection string carries only the data source, so every connection uses the
            // provider's defaults for everything else.
            return new SQLiteConnectionStringBuilder { DataSource = sqlitePath }.ConnectionString;
        }

        private static SQLiteCommand BuildSQLiteGetDataSeriesIds() 
        {
            // The Build* helpers return commands with no connection; each caller attaches its own
            // opened connection before executing.
            var command = new SQLiteCommand();
            var sqlBuilder = new StringBuilder();
            sqlBuilder.Append("SELECT data_series_id FROM DataSeries;");
            command.CommandText = sqlBuilder.ToString();
            command.CommandType = System.Data.CommandType.Text;
            return command;
        }

        // sätter data_length till antal lästa datarecords från loggnings-blobben för vald dataserie
        private static SQLiteCommand BuildSQLiteSetDataLength(int dataSeriesId, int dataLength)
        {
            var command = new SQLiteCommand();
            var sqlBuilder = new StringBuilder();
            // Both values are ints written directly into the SQL text; for example, 250 records
            // for series 7 gives UPDATE DataSeries SET data_length=250 WHERE data_series_id=7.
            sqlBuilder.Append("UPDATE DataSeries SET data_length=");
            sqlBuilder.Append(dataLength.ToString());
            sqlBuilder.Append(" WHERE data_series_id=");
            sqlBuilder.Append(dataSeriesId.ToString());
            command.CommandText = sqlBuilder.ToString();
            command.CommandType = System.Data.CommandType.Text;
            return command;
        }

        private static SQLiteCommand BuildSQLiteGetBlobFromDataSeries(int dataSeriesId)
        {
            var command = new SQLiteCommand();
            var sqlBuilder = new StringBuilder();
            // The column order matters: GetBlobFromDataSeries reads the blob at index 0 and its
            // length at index 1.
            sqlBuilder.Append("SELECT logger_data, data_length FROM DataSeries WHERE data_series_id=");
            sqlBuilder.Append(dataSeriesId.ToString());
            command.CommandText = sqlBuilder.ToString();
            command.CommandType = System.Data.CommandType.Text;
            return command;
        }

        private static SQLiteCommand BuildSQLiteCommandToDeleteBlobFromDataSeries(int dataSeriesId)
        {
            var command = new SQLiteCommand();
            var sqlBuilder = new StringBuilder();
            sqlBuilder.Append("UPDATE DataSeries SET logger_data = NULL WHERE data_series_id=");
            sqlBuilder.Append(dataSeriesId.ToString());
            command.CommandText = sqlBuilder.ToString();
            command.CommandType = System.Data.CommandType.Text;
            return command;
        }

        private static SQLiteCommand BuildSQLiteCommandToInsertDataPoint()
        {
            // The parameter names declared below must match the names used to set values in
            // CopyBlobRecordsToDataPointstable.
            var command = new SQLiteCommand();

            var sqlBuilder = new StringBuilder();
            sqlBuilder.Append("INSERT INTO DataPoints(parameter_id, data_series_id, parameter_value, parameter_time, is_deleted, is_resampled, ");
            sqlBuilder.Append("is_qaqcd, comments, comments_for_approve, correction_value, serialnumber) ");
            sqlBuilder.Append("VALUES (@parameter_id, @data_series_id, @parameter_value, @parameter_time, @is_deleted, @is_resampled, @is_qaqcd, ");
            sqlBuilder.Append("@comments, @comments_for_approve, @correction_value, @serialnumber);");
            
            command.Parameters.Add(new SQLiteParameter("@parameter_id", SqlDbType.Int));
            command.Parameters.Add(new SQLiteParameter("@data_series_id", SqlDbType.Int));          
            command.Parameters.Add(new SQLiteParameter("@parameter_value", System.Data.DbType.Double));
            command.Parameters.Add(new SQLiteParameter("@parameter_time", System.Data.DbType.DateTime));
            command.Parameters.Add(new SQLiteParameter("@is_deleted", SqlDbType.Bit));
            command.Parameters.Add(new SQLiteParameter("@is_resampled", SqlDbType.Bit));
            command.Parameters.Add(new SQLiteParameter("@is_qaqcd", SqlDbType.Bit));
            command.Parameters.Add(new SQLiteParameter("@comments", System.Data.DbType.StringFixedLength));
            command.Parameters.Add(new SQLiteParameter("@comments_for_approve", System.Data.DbType.StringFixedLength));
            command.Parameters.Add(new SQLiteParameter("@correction_value", System.Data.DbType.Double));
            command.Parameters.Add(new SQLiteParameter("@serialnumber", System.Data.DbType.StringFixedLength));

            command.CommandText = sqlBuilder.ToString();
            command.CommandType = System.Data.CommandType.Text;
            return command;
        }
    }

    /// <summary>
    /// One decoded record from a logger blob, holding the values that become a single DataPoints
    /// row. recordTime is set from the decoded tick count after ReadRecord returns.
    /// </summary>
    public class BlobRecord
    {
        public double recordValue;
        public string serialNumber;
        public bool isDeleted;
        public bool isResampled;
        public bool isQAQCd;
        public string comment;
        public int parameterID;
        public double correctionFactor;
        public string commentForApprove;
        public DateTime recordTime;
    }
}
