/*
 * Takes one data series through the data layer from start to end. Parameters and points are added,
 * and the compensated parameter is then removed only from this series. Dat file bytes are
 * attached, and the final delete must leave no parameter, point or file rows behind. All calls go
 * through the shared Db, while the last counts read the database file directly through Scalar.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using static Tests.DB.TestDatabase;

namespace Tests.DB
{
    public class DataSeriesTests
    {
        [Fact]
        public void DataSeriesKeepsParametersPointsAndDatFiles()
        {
            int locationId = NewLocation(NewProject("Series"), "MP-D");
            Db.AddLogger(out int loggerId, 17, "SER01");
            DateTime start = new DateTime(2024, 6, 1, 0, 0, 0);
            // AddDataSeriesSettings reports success as a bool and gives the new id through out;
            // the remaining ids in this test depend on it.
            Assert.True(Db.AddDataSeriesSettings(out int seriesId, loggerId, locationId, 1, 0, start.AddDays(2), start, start.AddHours(1),
                "T", "01M", 1, "M", "info", "17", 10.5, "cm", 5, "m", true, false, 0, 1, 2));

            // A null first argument makes SaveParameter insert a new row and return its id. Here
            // parameter type 1 is pressure and type 5 is the compensated water level.
            int pressureId = Db.SaveParameter(null, seriesId, 1, "Pressure", "cmH2O", 1000m, 1000m, 0, 0, false, true, 255, 1100m, 900m);
            int compensatedId = Db.SaveParameter(null, seriesId, 5, "Water level", "cm", 0m, 0m, 0, 0, false, true, 128, 100m, 0m);
            DataTable parameters = new DataTable();
            Db.GetParameterList(seriesId, parameters);
            Assert.Equal(2, parameters.Rows.Count);
            // Picks the pressure row by its id, because the order of the rows in the parameter
            // list is not asserted.
            Assert.Equal(1000m, (decimal)parameters.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["parameter_id"]) == pressureId)["range"]);

            // Rows.Add below fills the columns by position, so the order in which they are added
            // here must match the order of the values in each row.
            DataTable points = new DataTable();
            points.Columns.Add("TSDataPoint_id", typeof(long));
            points.Columns.Add("parameterID", typeof(int));
            points.Columns.Add("recordValue", typeof(double));
            points.Columns.Add("recordTime", typeof(DateTime));
            foreach (string column in new[] { "isDeleted", "isResampled", "isQAQCd" })
                points.Columns.Add(column, typeof(bool));
            foreach (string column in new[] { "comments", "commentsForApprove" })
                points.Columns.Add(column, typeof(string));
            points.Columns.Add("correctionFactor", typeof(double));
            points.Columns.Add("serialNumber", typeof(string));
            // A DBNull point id marks both rows as new points, one for each parameter, at the same
            // time.
            points.Rows.Add(DBNull.Value, pressureId, 1012.5, start, false, false, false, "", "", 0, "SER01");
            points.Rows.Add(DBNull.Value, compensatedId, 2.5, start, false, false, false, "", "", 0, "SER01");
            Db.UpdateDataSeriesInDataPoints(seriesId, points, 2, 2, 1, 0);
            // Both points are returned, which is under the limit of 10 passed as the second
            // argument.
            Assert.Equal(2, Db.GetTimeSeriesData(seriesId, 10).Rows.Count);
            Assert.True(Db.AnyCompensatedDataSeries(new[] { seriesId }));
            Assert.Equal(1, Db.GetBarometricCompensationMethod(seriesId));

            Assert.True(Db.AddDatFileBytes(out int fileId, new byte[] { 1, 2, 3 }, "SER01.DAT", seriesId));
            Assert.Equal("SER01.DAT", (string)Db.GetDatFiles(seriesId).Rows[0]["dat_filename"]);
            Assert.True(Db.IsDataSerieSuitableForUpload(seriesId));

            DataTable onLocation = new DataTable();
            Db.GetDataSeriesListOnLocation(locationId, onLocation);
            Assert.Equal(seriesId, Convert.ToInt32(onLocation.Rows[0]["data_series_id"]));
            Assert.Equal(1, Db.CountDataSeriesForLocation(locationId));

            // Removing the compensated values of this series leaves its other parameter and points, and other series alone.
            Db.AddDataSeriesSettings(out int otherSeriesId, loggerId, locationId, 1, 0, start, start, start,
                "T", "01M", 1, "M", "", "", 0, "cm", 0, "m", true, true, 0, 1, 2);
            Db.SaveParameter(null, otherSeriesId, 5, "Water level", "cm", 0m, 0m, 0, 0, false, true, 0, 0m, 0m);
            Db.DeleteCompensatedDataPontsAndParameter(seriesId, 5);
            // Reuses the table, and Single only holds if GetParameterList replaces the rows rather
            // than adding to them.
            Db.GetParameterList(seriesId, parameters);
            Assert.Equal(pressureId, Convert.ToInt32(parameters.Rows.Cast<DataRow>().Single()["parameter_id"]));
            Assert.Single(Db.GetTimeSeriesData(seriesId, 10).Rows);
            Db.GetParameterList(otherSeriesId, parameters);
            Assert.Single(parameters.Rows);

            Assert.True(Db.DeleteDataSeries(seriesId));
            // SQLite returns COUNT(*) as a 64-bit integer, hence 0L.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Parameters WHERE data_series_id=" + seriesId));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM DataPoints WHERE data_series_id=" + seriesId));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM DataFiles WHERE data_series_id=" + seriesId));
        }
    }
}
