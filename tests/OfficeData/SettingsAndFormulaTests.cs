/*
 * Checks values that must reach the database or come out fixed. It covers plot settings saved
 * through PlotController and DXT networks and MAC filters handled through DxtNetworkController. It
 * also covers Formulas results and MoveBlobToDataPoints, which unpacks a series' BLOB into
 * DataPoints rows. Tests that change shared state (application units, default network, session
 * numbers, current directory) save it first and restore it in a finally block, since the
 * controllers are singletons read by other tests. The BLOB test runs on a stripped copy of the
 * database file, so the loaded project's database is not changed.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DiverOffice.BL;
using Xunit;

namespace Tests.OfficeData
{
    /// <summary>Plot settings of a series, DXT networks and filter, the water formulas, and the move of a series' BLOB into data-point rows.</summary>
    public class SettingsAndFormulaTests
    {
        [Fact]
        public void PlotSettingsOfASeriesAreSaved()
        {
            OfficeDataJobTests.LoadProject("Plot", "Auto", false);
            DataSeries series = OfficeDataJobTests.SaveSeries("Plot well", false, new DateTime(2024, 11, 1), 1100.0, 1120.0);
            ApplicationUnitSelections current = ApplicationUnitController.GetInstance().CurrentApplicationUnits;
            // Saves the unit ids in the order SaveApplicationUnits takes them, so the finally
            // block can restore them.
            int[] saved = { current.LengthUnit.UnitID, current.DiverPressureUnit.UnitID, current.TemperatureUnit.UnitID,
                            current.ConductivityUnit.UnitID, current.AltitudeUnit.UnitID };
            try
            {
                ApplicationUnitController.GetInstance().SaveApplicationUnits(1, 3, 1, 1, 1); // the plot shows m(H2O), the series holds cmH2O
                PlotController plot = PlotController.GetInstance();
                // Loads the series into CurrentDataSeries, which the SavePlotSettings calls below
                // write to.
                plot.FillCurrentDataSeries(series.DataSeriesID);
                // The first three arguments are read back below as ShowIn3D, ShowLegend and
                // ChartTitleID1.
                plot.SavePlotSettings(true, false, 2, 1, 0, false, false);
                LoggerParameter pressure = plot.CurrentDataSeries.ParameterList.GetParameterByType(ParameterType.DiverPressure);
                ApplicationUnit shown = ApplicationUnitController.GetInstance().CurrentApplicationUnits.DiverPressureUnit;
                // 13 and 11 are given in the shown m(H2O) and must be stored raw in the series'
                // cmH2O: 1300 and 1100, as asserted below.
                plot.SavePlotSettings4Parameters(pressure.ParameterID, ChartAxis.Right, ChartType.Bar, new ValueUnit(13.0, shown), new ValueUnit(11.0, shown),
                    true, false, 0x00FF00, false, false);
            }
            finally
            {
                // Restores the units even if a plot call above throws.
                ApplicationUnitController.GetInstance().SaveApplicationUnits(saved[0], saved[1], saved[2], saved[3], saved[4]);
            }

            // Reads the series again from DataController, so the assertions check what was stored
            // and not PlotController's copy.
            DataSeries stored = DataController.GetInstance().GetDataSeries(series.DataSeriesID);
            Assert.True(stored.Settings.ShowIn3D);
            Assert.False(stored.Settings.ShowLegend);
            Assert.Equal((ChartTitleOrder)2, stored.Settings.ChartTitleID1);
            LoggerParameter storedPressure = stored.ParameterList.GetParameterByType(ParameterType.DiverPressure);
            Assert.Equal(ChartType.Bar, storedPressure.ChartTypeID);
            Assert.Equal(ChartAxis.Right, storedPressure.ChartAxisID);
            Assert.True(storedPressure.AxisInverted);
            Assert.Equal(0x00FF00, storedPressure.ChartSeriesColor);
            Assert.Equal(1300.0, storedPressure.ChartMaxValueRaw.Value, 6);
            Assert.Equal(1100.0, storedPressure.ChartMinValueRaw.Value, 6);
        }

        [Fact]
        public void DxtNetworksAndFilterAreKept()
        {
            DxtNetworkController dxt = DxtNetworkController.GetInstance();
            int defaultNetwork = dxt.GetDefaultDxtNetwork();
            int wakeUp = dxt.GetDgsWakeUpSession(), communication = dxt.GetDgsCommunicationSession();
            // Low byte first: {0x34, 0x7E} is the network id 0x7E34 used in every check below.
            byte[] networkId = { 0x34, 0x7E };
            // Removes any leftover from an earlier run and reloads the list, so the test starts
            // without this network.
            dxt.DeleteSelectedNetwork(0x7E34);
            dxt.LoadNetworkList();
            try
            {
                dxt.CheckNetworkIdAndSaveIfNetworkIdDoesNotExist("Gate", networkId);
                // A second save with the same id under another name must not add a row; the name
                // stays "Gate".
                dxt.CheckNetworkIdAndSaveIfNetworkIdDoesNotExist("Gate again", networkId);
                Assert.Single(dxt.GetDxtNetworkList().Rows.Cast<DataRow>(), r => Convert.ToInt32(r["network_id"]) == 0x7E34);
                // The name is returned with the id in hexadecimal in parentheses.
                Assert.Equal("Gate (7E34)", dxt.GetNetworkName(0x7E34));
                Assert.True(dxt.DxtNetworkIdUsed(0x7E34, "other"));
                Assert.True(dxt.SetSelectedNetworkAsDefault(0x7E34));
                Assert.Equal("Gate (7E34)", dxt.GetDefaultDxtNetworkname());
                Assert.True(dxt.SetDgsWakeUpSession(12) && dxt.SetCommunicationSession(34));
                Assert.Equal(12, dxt.GetDgsWakeUpSession());
                Assert.Equal(34, dxt.GetDgsCommunicationSession());

                // Both MAC addresses are cleared first, so creating, renaming and deleting start
                // from a known state.
                dxt.DeleteDxtFilter("00:11:22:33:44:55");
                dxt.DeleteDxtFilter("00:11:22:33:44:66");
                Assert.True(dxt.CreateDxtFilterIfNotExist("00:11:22:33:44:55"));
                // The inclusion list is reloaded after each change before it is read again.
                dxt.LoadDxtInclusionList();
                Assert.True(dxt.DxtFilterExists("00:11:22:33:44:55"));
                // Renames the filter from the first address to the second.
                Assert.True(dxt.UpdateDxtFilter("00:11:22:33:44:55", "00:11:22:33:44:66"));
                dxt.LoadDxtInclusionList();
                Assert.Contains(dxt.GetDxtInclusionList().Rows.Cast<DataRow>(), r => r["mac_address"].ToString() == "00:11:22:33:44:66");
                Assert.True(dxt.DeleteDxtFilter("00:11:22:33:44:66"));
                dxt.LoadDxtInclusionList();
                Assert.False(dxt.DxtFilterExists("00:11:22:33:44:66"));
            }
            finally
            {
                // Restores the saved default network and session numbers, then drops the test
                // network.
                dxt.SetSelectedNetworkAsDefault(defaultNetwork);
                dxt.SetDgsWakeUpSession(wakeUp);
                dxt.SetCommunicationSession(communication);
                dxt.DeleteSelectedNetwork(0x7E34);
            }
            // Once deleted, the id gives an empty name.
            Assert.Equal("", dxt.GetNetworkName(0x7E34));
        }

        [Fact]
        public void FormulasGiveGravityDensityAndSalinity()
        {
            // With the first argument 0, raising the second from 0 to 1000 lowers the result by
            // 0.003085.
            Assert.Equal(9.780318, Formulas.GetGravity(0, 0), 6);
            Assert.Equal(9.780318 - 0.003085, Formulas.GetGravity(0, 1000), 6);
            Assert.Equal(9.8322, Formulas.GetGravity(90, 0), 3);
            Assert.Equal(999.975, Formulas.GetWaterDensity(4.0), 3);
            Assert.Equal(1027.79, Formulas.GetWaterDensity(4.0, 35.0), 2);
            // The result must be exactly 0.9 times the given pressure at this altitude.
            Assert.Equal(0.9 * 1013.25, Formulas.GetPressureAtAltitude(1013.25, 0.1 / 0.00011857591), 6);
            // Converting to conductivity and back with the same temperature, reference 25 and
            // coefficient 1.91 must return 10 to nine decimals.
            Assert.Equal(10.0, Formulas.GetSpecificConductivityFromConductivity(Formulas.GetConductivityFromSpecificConductivity(10.0, 12.0, 25, 1.91), 12.0, 25, 1.91), 9);
            Assert.Equal(32.722, Formulas.GetSalinity(50.0), 3);
            // 51.5 must give the mean of two fixed results, and 100 must lie 35/235 of the way
            // from 44.016 to 295.718, as linear interpolation between points would.
            Assert.Equal((32.722 + 34.935) / 2, Formulas.GetSalinity(51.5), 3);
            Assert.Equal(295.718, Formulas.GetSalinity(400.0), 3);
            Assert.Equal(44.016 + 35 * (295.718 - 44.016) / 235, Formulas.GetSalinity(100.0), 3);
            // A small negative input gives a small negative salinity rather than zero.
            Assert.Equal(-0.0046, Formulas.GetSalinity(-0.01), 4);
        }

        [Fact]
        public void SeriesBlobIsMovedIntoDataPointRows()
        {
            OfficeDataJobTests.LoadProject("Blob", "Auto", false);
            DateTime start = new DateTime(2024, 12, 1, 6, 0, 0);
            DataSeries series = OfficeDataJobTests.SaveSeries("Blob well", false, start, 1000.0);
            // The pressure parameter id is written into every packed record, so the rows created
            // later can be matched to it.
            int parameterId = series.ParameterList.GetParameterByType(ParameterType.DiverPressure).ParameterID;
            // Records as the older database kept them: parameter id, value, time in ticks (20 bytes each).
            byte[] blob = new[] { 1000.25, 1001.75 }.SelectMany((v, i) => BitConverter.GetBytes(parameterId)
                .Concat(BitConverter.GetBytes(v)).Concat(BitConverter.GetBytes(start.AddHours(i).Ticks))).ToArray();

            // The upgrade works on the database file the settings name (a folder relative to the current one): a copy with this series alone.
            Assert.False(Path.IsPathRooted(DiverOffice.DB.SQLiteDB.SqliteFilePath()));
            string folder = Path.Combine(Path.GetTempPath(), "OfficeData", "Blob");
            // TrimStart removes a leading separator, so Combine places the relative database path
            // under the temp folder rather than treating it as rooted.
            string copy = Path.Combine(folder, DiverOffice.DB.SQLiteDB.SqliteFilePath().TrimStart(Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(DiverOffice.DB.SQLiteDB.SqliteFilePath(), copy, true);
            // In the copy, only this series is kept, every DataPoints row is removed, and the
            // packed records with their byte length are written to the series.
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + copy))
            {
                connection.Open();
                var command = new System.Data.SQLite.SQLiteCommand("DELETE FROM DataSeries WHERE data_series_id <> @id; DELETE FROM DataPoints; " +
                    "UPDATE DataSeries SET logger_data = @blob, data_length = @length WHERE data_series_id = @id", connection);
                command.Parameters.AddWithValue("@id", series.DataSeriesID);
                command.Parameters.AddWithValue("@blob", blob);
                command.Parameters.AddWithValue("@length", blob.Length);
                command.ExecuteNonQuery();
            }
            string current = Environment.CurrentDirectory;
            try
            {
                // The current directory is switched to the temp folder, so the relative database
                // path resolves to the copy; it is restored in finally.
                Environment.CurrentDirectory = folder;
                MoveBlobToDataPoints.MoveBlobDataToDataPoints(new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true });
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }

            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + copy))
            {
                connection.Open();
                // One query returns the row count, the value sum, whether every row has the
                // pressure parameter id, and data_length with logger_data of the single remaining
                // series.
                var command = new System.Data.SQLite.SQLiteCommand("SELECT COUNT(*), SUM(parameter_value), MIN(parameter_id) = MAX(parameter_id) AND MIN(parameter_id) = @parameter, " +
                    "(SELECT data_length || '/' || IFNULL(logger_data, 'none') FROM DataSeries) FROM DataPoints WHERE data_series_id = @id", connection);
                command.Parameters.AddWithValue("@id", series.DataSeriesID);
                command.Parameters.AddWithValue("@parameter", parameterId);
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(2L, reader.GetInt64(0));
                    // 1000.25 plus 1001.75 gives 2002.
                    Assert.Equal(2002.0, reader.GetDouble(1), 6);
                    Assert.Equal(1L, reader.GetInt64(2));
                    // After the move, data_length holds the record count 2 and logger_data is
                    // NULL, shown as 'none' by IFNULL.
                    Assert.Equal("2/none", reader.GetString(3));
                }
            }
            // Cleanup runs only when every assertion above has passed.
            Directory.Delete(folder, true);
        }
    }
}
