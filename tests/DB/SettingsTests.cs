/*
 * Checks the logger registry, the Diver type catalogue, barometric compensation options,
 * application settings and quick program settings through the shared Db. Each test writes values
 * and then reads them back through the matching getter. Several of the tests refill one DataTable
 * with several calls, so they rely on each getter replacing the table's rows. Other tests read
 * catalogue rows that the test itself never writes, such as units, logger ranges and vertical
 * reference datums.
 */
using System.Data;
using System.Linq;
using DiverOffice.DB;
using Xunit;
using static Tests.DB.TestDatabase;

namespace Tests.DB
{
    public class SettingsTests
    {
        [Fact]
        public void LoggersAreRegisteredAndTheDiverCatalogueAnswers()
        {
            Assert.True(Db.AddLogger(out int loggerId, 17, "CAT01"));
            // DoesLoggerExist finds the logger by serial number and gives back the same id that
            // AddLogger returned.
            Assert.True(Db.DoesLoggerExist("CAT01", out int foundId));
            Assert.Equal(loggerId, foundId);
            Assert.Equal(17, Db.GetLoggerTypeIdWithSerialNumber("CAT01"));
            Assert.Equal("CAT01", Db.GetLoggerSerialNumberById(loggerId));
            DataTable logger = new DataTable();
            Db.GetLogger(loggerId, logger);
            // AddLogger was given only the type and the serial number, so the parameter count of 3
            // comes from the data layer's catalogue for type 17.
            Assert.Equal(3, (int)logger.Rows[0]["number_of_parameters"]);

            Assert.NotEqual("none", Db.GetLoggerNameByType(17, "none"));
            // For a type the catalogue does not know (99), the second argument is handed back as
            // the name.
            Assert.Equal("none", Db.GetLoggerNameByType(99, "none"));
            Assert.NotEqual("", Db.GetLoggerProductIdByTypeAndRange(17, 1000));
            Assert.NotEmpty(Db.GetRangeWithTypeIdAndParameterType(17, 1).Rows);
            // The catalogue holds exactly one reference row for type 17 and parameter type 1, but
            // may hold several ranges.
            Assert.Single(Db.GetReferenceWithTypdIdAndParameterType(17, 1).Rows);
            Assert.NotEmpty(Db.GetAllLoggerTypes(17).Rows);

            // Type 21 is only reported as supported while ActivateTDDiver21Special is on; it is
            // switched back off so later tests see the default.
            Assert.False(Db.IsLoggerTypeSupported(21));
            Db.ActivateTDDiver21Special(true);
            Assert.True(Db.IsLoggerTypeSupported(21));
            Db.ActivateTDDiver21Special(false);

            Assert.True(Db.DeleteLogger(loggerId));
            // After the delete, the serial number is no longer found.
            Assert.False(Db.DoesLoggerExist("CAT01", out _));
        }

        [Fact]
        public void BaroCompensationOptionsAreKeptPerLocationAndPerProject()
        {
            int projectId = NewProject("Baro");
            int locationId = NewLocation(projectId, "MP-B");
            Db.SaveBaroCompensationParameters(locationId, 1, 1, 9.81, 1, 52.1, 1, 3.5, true, 1, 1000.5, true);
            // Overwrites only altitude, its unit and gravity (4.25, 2, 9.8125), so density 1000.5
            // and both flags come from the save above.
            Db.UpdateAltitudeAndGravityBaroCompensation(locationId, 4.25, 2, 9.8125);

            DataTable options = new DataTable();
            Db.GetBaroCompensationParameters(locationId, options);
            DataRow row = options.Rows[0];
            // Each value is parsed from its text form, so the check does not depend on the CLR
            // type of the column.
            Assert.True(bool.Parse(row["altitude_use_toc"].ToString()));
            Assert.True(bool.Parse(row["use_diver_hub_barocomp"].ToString()));
            Assert.Equal(1000.5, double.Parse(row["density_value"].ToString()));
            Assert.Equal(4.25, double.Parse(row["altitude_value"].ToString()));
            Assert.Equal(2, int.Parse(row["altitude_unit_id"].ToString()));
            Assert.Equal(9.8125, double.Parse(row["gravity_value"].ToString()));

            // The project defaults point to this location as their barometer through
            // barolocation_id.
            Db.SaveDefaultBaroCompensationParameters(projectId, locationId, 0, 1, 9.81, 1, 52.1, 1, 0, false, 0, 999.9, false);
            DataTable defaults = new DataTable();
            Db.GetDefaultBaroCompensationParameters(projectId, defaults);
            Assert.Equal(locationId, int.Parse(defaults.Rows[0]["barolocation_id"].ToString()));
            Assert.False(bool.Parse(defaults.Rows[0]["altitude_use_toc"].ToString()));
            // Removing the barometer only sets barolocation_id to DBNull; the default row itself
            // stays until DeleteDefaultBaroCompensationParameters.
            Db.RemoveBaroLocationIdFromDefaultBaroCompOption(locationId);
            Db.GetDefaultBaroCompensationParameters(projectId, defaults);
            Assert.Equal(System.DBNull.Value, defaults.Rows[0]["barolocation_id"]);
            Db.DeleteDefaultBaroCompensationParameters(projectId);
            Db.GetDefaultBaroCompensationParameters(projectId, defaults);
            Assert.Empty(defaults.Rows);

            DataTable datums = Db.LoadAllVerticalReferenceDatum();
            // 5100 is the vertical reference datum id that NewProject stores, so the catalogue has
            // to contain it.
            Assert.Contains(datums.Rows.Cast<DataRow>(), r => (int)r["vertical_reference_datum_id"] == 5100);
        }

        [Fact]
        public void ApplicationSettingsAreReadAndStored()
        {
            Db.UpdateCurrentLanguage(3);
            Assert.Equal(3, Db.GetCurrentLanguage());

            // Six units are saved, while GetApplicationUnits returns ten by reference; only the
            // first six are compared.
            Db.SaveApplicationUnits(2, 3, 2, 2, 1, 4);
            int length = 0, pressure = 0, temperature = 0, conductivity = 0, flowman = 0, altitude = 0, latitude = 0, gravity = 0, density = 0, tds = 0;
            Assert.True(Db.GetApplicationUnits(ref length, ref pressure, ref temperature, ref conductivity, ref flowman, ref altitude,
                ref latitude, ref gravity, ref density, ref tds));
            Assert.Equal(new[] { 2, 3, 2, 2, 1, 4 }, new[] { length, pressure, temperature, conductivity, flowman, altitude });

            DataTable units = new DataTable();
            Db.GetAllDiverPressureUnits(units);
            // The pressure unit saved above (3) is looked up in the pressure unit catalogue, which
            // names it appUnitsPressureMeterH2O.
            DataRow unit = units.Rows.Cast<DataRow>().Single(r => (int)r["unit_id"] == pressure);
            Assert.Equal("appUnitsPressureMeterH2O", (string)unit["resource_name"]);
            Db.GetAllTemperatureUnits(units);
            Assert.Contains(units.Rows.Cast<DataRow>(), r => (int)r["unit_id"] == temperature);
            Db.GetAllDensityUnits(units);
            // The tds unit id returned by GetApplicationUnits is expected among the density units.
            Assert.Contains(units.Rows.Cast<DataRow>(), r => (int)r["unit_id"] == tds);

            Assert.True(Db.GetShowThreeDimensionAndShowLegend(out bool show3D, out bool legend, out int title1, out int title2, out int title3));
            // The three title indexes read back as 0, 1 and 2.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { title1, title2, title3 });
            Assert.True(Db.GetChartDefatultSettingsByParameterType(5, out _, out _, out int minMaxUnit, out double max, out double min, out _, out _, out _));
            Assert.True(max > min);
            // For parameter type 5, the unit of the default min/max must equal the unit of the
            // default plot settings.
            Assert.True(Db.GetUnitIdFromDefaultPlotSettingsByParameterType(5, out int plotUnit));
            Assert.Equal(minMaxUnit, plotUnit);

            Db.SetMaxBaudRateForDataDownload(9600);
            // The baud rate and the wake-up session are each written and read back as plain
            // integers.
            Assert.Equal(9600, Db.GetMaxBaudRateForDataDownload());
            Db.SetDgsWakeUpSession(45);
            Assert.Equal(45, Db.GetDgsWakeUpSession());
        }

        [Fact]
        public void QuickProgramSettingsAreKeptPerProject()
        {
            int projectId = NewProject("Quick");
            Db.SaveQuickProgramSettings(projectId, 10, 1, 1, 0, "T", true, 1, 1013.25, 2, "last.csv");
            // Updating the same project keeps a single row and replaces its values: the rate goes
            // from 10 to 15, sync from true to false and the pressure from 1013.25 to 1000.5.
            Db.UpdateQuickProgramSettings(projectId, 15, 1, 1, 0, "T", false, 1, 1000.5, 2, "next.csv");

            DataTable settings = new DataTable();
            Db.GetQuickProgramSettings(projectId, settings);
            Assert.Single(settings.Rows);
            Assert.Equal(15, int.Parse(settings.Rows[0]["samplemethodrate"].ToString()));
            Assert.False(bool.Parse(settings.Rows[0]["syncdivertime"].ToString()));
            Assert.Equal(1000.5, double.Parse(settings.Rows[0]["barometricpressure"].ToString()));

            Db.DeleteQuickProgramSettings(projectId);
            Db.GetQuickProgramSettings(projectId, settings);
            // Refilled after the delete, the table is empty, so no row of this project is left.
            Assert.Empty(settings.Rows);
        }
    }
}
