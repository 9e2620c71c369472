/*
 * Saves a monitoring point's visit through LocationSaver and reads it back through the same db
 * service. Each test makes its own project and location with the Client helpers, builds the
 * application context and turns the stored location into a LocationViewModel with FromLocation. A
 * LocationSaveContext built from that view model carries the values of the visit into Save. The
 * checks then read the location again with GetLocationDetails and, where the main screen is
 * involved, build a new view model from what was stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DiverField.WpfClient.Services;
using DiverField.WpfClient.ViewModels;
using Xunit;

namespace Tests.Wpf
{
    public class LocationSaverTests
    {
        [Fact]
        public async Task SaveStoresTheVisitOfAPointInTheDatabase()
        {
            var dbService = Client.NewDbService();
            int projectId = Client.NewProject("Save visit");
            int locationId = Client.NewLocation(projectId, "MP-Save");
            var context = await Client.NewContext(dbService, projectId);
            var point = LocationViewModel.FromLocation(await dbService.GetLocationDetails(locationId), context, null);
            string lengthUnit = context.Settings.LengthUnitExportName;
            string pressureUnit = context.Settings.PressureUnitExportName;
            var time = new DateTime(2024, 5, 6, 7, 8, 0);

            // Save returns the id of the location it saved, which must be the point's own.
            int savedId = await new LocationSaver(context, dbService).Save(new LocationSaveContext(point)
            {
                ManualMeasurementValue = 1.25,
                ManualMeasurementTime = time,
                LengthUnit = lengthUnit,
                DiverPressure = 1050.5,
                DiverPressureTime = time,
                BarometricPressure = 1013.25,
                BarometricPressureTime = time,
                PressureUnit = pressureUnit,
                ActualPressureUnit = pressureUnit,
                ProjectTime = time,
                TimeDifference = "00:01:05",
                SerialNumber = "AB123",
                Notes = "cap replaced",
                ActionDiverCompleted = true
            }, true);

            Assert.Equal(locationId, savedId);
            var stored = await dbService.GetLocationDetails(locationId);
            Assert.Equal("cap replaced", stored.Notes);
            Assert.True(stored.ActionDiverCompleted);
            Assert.Equal(1.25, stored.LastManualMeasurement.MeasurementValue);
            Assert.Equal(time, stored.LastManualMeasurement.DateTime);
            // A save creates the measurement's real-time record and marks it processed.
            Assert.True(stored.LastManualMeasurement.RealTimeTime.IsProcessed);
            Assert.Equal(65L, stored.LastManualMeasurement.RealTimeTime.DiffDiverProjectTime);
            Assert.Equal("AB123", stored.LastManualMeasurement.RealTimeTime.Serialnumber);
            // The pressures come back as floats; sorting by parameter type puts the Diver's
            // pressure before the barometric one.
            Assert.Equal(new[] { 1050.5f, 1013.25f },
                stored.LastManualMeasurement.RealTimeDataPoints.OrderBy(p => p.ParameterTypeId).Select(p => p.ParameterValue.Value));

            // The main screen shows the stored visit of the point.
            var shown = LocationViewModel.FromLocation(stored, context, null);
            Assert.True(shown.IsProcessed);
            Assert.Equal(1050.5, shown.DiverPressure);
            Assert.Equal(1013.25, shown.BarometricPressure);
        }

        [Fact]
        public async Task SaveStoresAnEditedCalculatedCableLengthInThePointsOwnUnit()
        {
            var dbService = Client.NewDbService();
            int projectId = Client.NewProject("Save cable length");
            int locationId = Client.NewLocation(projectId, "MP-Cable");
            // The point keeps its lengths in metres and uses its calculated cable length; the program shows centimetres.
            Client.Db.UpdateLocationProperty(locationId, false, null, 1, null, 30m, 12m, true, null);
            var context = await Client.NewContext(dbService, projectId);
            // Switching the length unit to centimetres makes the view model show lengths in cm.
            context.Settings.LengthUnitExportName = "cm";
            var point = LocationViewModel.FromLocation(await dbService.GetLocationDetails(locationId), context, null);
            // The 12 m calculated length shows as 1200 cm.
            Assert.Equal(1200, point.CableLength.Value, 6);

            // The user edits the length to 1250 cm.
            point.CableLength = 1250;
            await new LocationSaver(context, dbService).Save(new LocationSaveContext(point)
            {
                CableLength = point.CableLength,
                LengthUnit = "cm",
                ProjectTime = DateTime.Now
            }, true);

            var stored = await dbService.GetLocationDetails(locationId);
            // 1250 cm goes back into the point's own unit as 12.5 m, in the calculated length,
            // which the point uses.
            Assert.Equal(12.5, stored.CalculatedCableLength.Value, 6);
            // The uncalculated cable length stays at 30 m.
            Assert.Equal(30, stored.CableLength.Value, 6);
        }

        [Fact]
        public async Task APointWhoseLastMeasurementHasNoRealTimeRecordIsListedAndSaved()
        {
            var dbService = Client.NewDbService();
            int projectId = Client.NewProject("Save without real time");
            int locationId = Client.NewLocation(projectId, "MP-NoRT");
            // A manual measurement is written straight into the table with no real-time record to
            // match it.
            Tests.DB.TestDatabase.Scalar("INSERT INTO ManualMeasurements(location_id, measurement_value, date_time, length_unit_id, fieldWorkIsDone) " +
                "VALUES (" + locationId + ", 1.5, '2024-05-06 07:00:00', 1, 0)");
            var context = await Client.NewContext(dbService, projectId);

            // The point must still be listed for the project, and read back, even though its last
            // measurement has no real-time record.
            var listed = LocationViewModel.FromLocation((await dbService.GetAllLocationsByProjectId(projectId)).Single(), context, null);
            // With no real-time record, the listed point counts as not processed.
            Assert.False(listed.IsProcessed);
            var point = LocationViewModel.FromLocation(await dbService.GetLocationDetails(locationId), context, null);
            await new LocationSaver(context, dbService).Save(new LocationSaveContext(point)
            {
                LengthUnit = context.Settings.LengthUnitExportName,
                ProjectTime = new DateTime(2024, 5, 6, 7, 8, 0)
            }, true);

            // Saving the point creates the missing real-time record and marks it processed.
            Assert.True((await dbService.GetLocationDetails(locationId)).LastManualMeasurement.RealTimeTime.IsProcessed);
        }
    }
}
