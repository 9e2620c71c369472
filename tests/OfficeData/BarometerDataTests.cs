/*
 * Checks two ways barometer data enters a project: the hourly download from the KNMI service, and
 * a user's table saved through ImportingController. The download tests start an HttpListener on
 * the scheme, host and port of the KnmiHourlyDataUrl app setting. KNMI.GetAndSaveKnmiData
 * therefore sends its request there and receives the prepared answer. Each test first loads a
 * fresh project through OfficeDataJobTests.LoadProject, then reads the stored data back through
 * LocationController and DataController.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DiverOffice.BL;
using Xunit;

namespace Tests.OfficeData
{
    /// <summary>External barometer data: a table of the user's, and the hourly data of a KNMI station from a stand-in of its service.</summary>
    public class BarometerDataTests
    {
        [Fact]
        public async Task KnmiHourlyDataIsDownloadedAndStoredAsABarometer()
        {
            OfficeDataJobTests.LoadProject("KNMI", "Auto", false);
            // The service's JSON: per hour P in 0.1 hPa and T in 0.1 °C; an hour without pressure is left out.
            string json = "[{\"station_code\":260,\"date\":\"2024-03-01T00:00:00.000Z\",\"hour\":1,\"P\":10132,\"T\":55},"
                + "{\"station_code\":260,\"date\":\"2024-03-01T00:00:00.000Z\",\"hour\":2,\"P\":10122,\"T\":50},"
                + "{\"station_code\":260,\"date\":\"2024-03-01T00:00:00.000Z\",\"hour\":3,\"P\":null,\"T\":48}]";
            // The listener takes only the authority part of the configured URL, and the path is
            // checked afterwards against the query the request carried.
            Uri service = new Uri(ConfigurationManager.AppSettings["KnmiHourlyDataUrl"]);
            // The listener task writes this value, and it is read only after that task is awaited.
            string query = null;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(service.GetLeftPart(UriPartial.Authority) + "/");
                listener.Start();
                // The task answers a single request, and closing the response ends the body that
                // the download reads.
                Task serve = Task.Run(async () =>
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    query = context.Request.Url.PathAndQuery;
                    byte[] body = Encoding.UTF8.GetBytes(json);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                // Both the download and the serving task are awaited inside the using block, so
                // the listener stays open until the response has been sent and read.
                var (result, points, _) = await KNMI.GetAndSaveKnmiData(KNMI.Station.DeBilt, new DateTime(2024, 3, 1), new DateTime(2024, 3, 1), 0m);
                await serve;

                Assert.Equal(KNMI.KnmiDownloadResult.OK, result);
                // Two points are stored because, of the three hours, the one with P null is
                // dropped.
                Assert.Equal(2, points);
            }
            // De Bilt goes out as station code 260 and the start day as yyyyMMdd, and only the
            // beginning of the query is compared.
            Assert.StartsWith(service.AbsolutePath + "?stns=260&vars=P:T&start=20240301", query);

            // The download created a barometer location named after the station code and name.
            Location station = LocationController.GetInstance().GetExistingLocation("KNMI 260 De Bilt");
            Assert.True(station.IsBaro);
            DataSeries series = DataController.GetInstance().GetDataSeries(DataController.GetInstance().GetDataSeriesIdsOnLocation(station.ID).Single());
            LoggerParameter pressure = series.ParameterList.GetParameterByType(ParameterType.DiverPressure);
            // The P values 10132 and 10122 come back as 1033.18 and 1032.16 after rounding, so the
            // pressure is converted before it is stored, and the keys come in time order.
            Assert.Equal(new[] { 1033.18, 1032.16 }, pressure.Records.Keys.Select(t => Math.Round(pressure.Records[t].CurrentValue, 2)));
            LoggerParameter temperature = series.ParameterList.GetParameterByType(ParameterType.Temperature);
            // T 55 becomes 5.5, stored at the timestamp of the first pressure record.
            Assert.Equal(5.5, temperature.Records[pressure.Records.FirstKey].CurrentValue, 3);
        }

        [Fact]
        public void ExternalBarometerTableIsStoredInItsUnits()
        {
            OfficeDataJobTests.LoadProject("External baro", "Auto", false);
            // Rows are added out of time order, with 01:00 before 00:00.
            DataTable table = new DataTable();
            table.Columns.Add("timestamp", typeof(DateTime));
            table.Columns.Add("pressure", typeof(double));
            table.Columns.Add("temperature", typeof(double));
            table.Rows.Add(new DateTime(2024, 4, 1, 1, 0, 0), 1013.0, 10.0);
            table.Rows.Add(new DateTime(2024, 4, 1, 0, 0, 0), 1012.0, 9.0);

            // The save returns the id of the new data series, and an empty name in the third
            // argument fails below.
            int dataSeriesId = ImportingController.Instance.SaveExternalBaroData(table, 1, "Ext baro", new BaroImportSetting { PressureType = "mbar", TemperatureType = "C" });

            DataSeries series = DataController.GetInstance().GetDataSeries(dataSeriesId);
            Assert.True(series.LocationInformation.IsBaro);
            // Only the pressure parameter is stored, although the table also has a temperature
            // column.
            Assert.Equal(1, series.ParameterList.Count);
            LoggerParameter pressure = series.ParameterList.GetParameterByType(ParameterType.DiverPressure);
            Assert.Equal("mbar", pressure.OriginalReference.ExportUnit);
            // Values are read back in time order, 1012 then 1013, not in the order the rows were
            // added.
            Assert.Equal(new[] { 1012.0, 1013.0 }, pressure.Records.Keys.Select(t => pressure.Records[t].CurrentValue));
            // -999 marks a failed save, here caused by an empty name with default settings.
            Assert.Equal(-999, ImportingController.Instance.SaveExternalBaroData(table, 1, "", new BaroImportSetting()));
            // Clone copies the columns but no rows, so an empty table also gives -999.
            Assert.Equal(-999, ImportingController.Instance.SaveExternalBaroData(table.Clone(), 1, "Ext baro", new BaroImportSetting { PressureType = "mbar", TemperatureType = "C" }));
            Assert.Equal("°F", new BaroImportSetting { TemperatureType = "F" }.TemperatureValue);
            // TemperatureValue maps F to °F and throws a plain Exception that names an empty type.
            Assert.Equal("Invalid temperature type '' found.", Assert.Throws<Exception>(() => new BaroImportSetting { TemperatureType = "" }.TemperatureValue).Message);
        }

        [Fact]
        public async Task KnmiAnswersWithoutDataOrWithAnErrorStoreNothing()
        {
            OfficeDataJobTests.LoadProject("KNMI errors", "Auto", false);
            // The count taken before and after shows that none of the failing downloads creates a
            // location.
            int before = LocationController.GetInstance().AllLocationsInCurrentProject.Length;
            // A 204 with an empty body and a 200 whose hours all have P null both give NoData,
            // while a 503 gives NoConnection.
            Assert.Equal(KNMI.KnmiDownloadResult.NoData, await Download(HttpStatusCode.NoContent, ""));
            Assert.Equal(KNMI.KnmiDownloadResult.NoData, await Download(HttpStatusCode.OK, "[{\"station_code\":260,\"date\":\"2024-03-01T00:00:00.000Z\",\"hour\":1,\"P\":null,\"T\":48}]"));
            Assert.Equal(KNMI.KnmiDownloadResult.NoConnection, await Download(HttpStatusCode.ServiceUnavailable, ""));
            Assert.Equal(before, LocationController.GetInstance().AllLocationsInCurrentProject.Length);
        }

        /// <summary>
        /// Serves one answer with the given status and body to a download for Eelde, then returns
        /// the download's result, after asserting that the download reported -1 points.
        /// </summary>
        private static async Task<KNMI.KnmiDownloadResult> Download(HttpStatusCode status, string json)
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(new Uri(ConfigurationManager.AppSettings["KnmiHourlyDataUrl"]).GetLeftPart(UriPartial.Authority) + "/");
                listener.Start();
                Task serve = Task.Run(async () =>
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    context.Response.StatusCode = (int)status;
                    byte[] body = Encoding.UTF8.GetBytes(json);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                var (result, points, _) = await KNMI.GetAndSaveKnmiData(KNMI.Station.Eelde, new DateTime(2024, 3, 1), new DateTime(2024, 3, 1), 5m);
                await serve;
                Assert.Equal(-1, points);
                return result;
            }
        }
    }
}
