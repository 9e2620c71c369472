/*
 * Builds a Location from a LocationSaveContext and persists it through IDbService. Save converts
 * the model to a Location and sets its cable length in the location's length unit. It then fills
 * the last manual measurement, its real-time time record and two real-time pressure points. When
 * the context carries a series with parameters, that series replaces the location's last one and
 * keeps the old Id. Program-diver settings are copied last, and the result of the database save is
 * returned.
 */
using System;
using System.Threading.Tasks;
using DiverField.Core.Domain;
using DiverField.Core.Extensions;
using DiverField.Core.Services;
using DiverOffice.BL;
using DataFile = DiverField.Core.Domain.DataFile;
using Location = DiverField.Core.Domain.Location;
using ParameterType = DiverOffice.BL.ParameterType;

namespace DiverField.WpfClient.Services
{
    public class LocationSaver : ILocationSaver
    {
        private readonly ApplicationContext _applicationContext;
        private readonly IDbService _dbService;

        public LocationSaver(ApplicationContext applicationContext, IDbService dbService)
        {
            _applicationContext = applicationContext;
            _dbService = dbService;
        }

        /// <summary>
        /// Order matters here: SetRealTimeTime reads the instrument number from the model's last
        /// series before SetDataSeries may replace it. downloadDataDiverLink is passed unchanged to
        /// SaveLocation.
        /// </summary>
        public async Task<int> Save(LocationSaveContext context, bool downloadDataDiverLink)
        {
            var location = GetLocation(context);
            SetLastManualMeasurement(context, location);
            SetRealTimeTime(context, location);
            SetRealTimeDataPoints(context, location);

            // Only a series with at least one parameter is applied; otherwise LastDataSeries stays
            // as converted from the model.
            if (context?.DataSeries != null)
                if (context?.DataSeries?.Parameters?.Count > 0)
                    SetDataSeries(context, location);

            SetProgramDiverSettings(context, location);

            return await _dbService.SaveLocation(location, downloadDataDiverLink);
        }

        /// <summary>
        /// Notes, ActionDiverCompleted and CompareDiverToBarometricPressure prefer the context
        /// value and fall back to the model's location. The other fields come from the model, with
        /// null strings turned into empty strings, except FieldActionDiverStatus, which is taken
        /// from the context.
        /// </summary>
        private static void SetProgramDiverSettings(LocationSaveContext context, Location location)
        {
            location.Notes = context.Notes ?? context.Model.Location.Notes ?? string.Empty;
            location.ActionDiverCompleted = context.ActionDiverCompleted ?? context.Model.Location.ActionDiverCompleted;
            location.CompareDiverToBarometricPressure = context.CompareDiverToBarometricPressure ?? context.Model.Location.CompareDiverToBarometricPressure;
            location.FieldSampleRate = context.Model.Location.FieldSampleRate ?? string.Empty;
            location.MaxProjectTimeAndDiverTimeDifference = context.Model.Location.MaxProjectTimeAndDiverTimeDifference;
            location.FieldActionDiver = context.Model.Location.FieldActionDiver ?? string.Empty;
            location.Instructions = context.Model.Location.Instructions ?? string.Empty;
            location.SequenceNumber = context.Model.Location.SequenceNumber;
            location.FieldActionDiverStatus = context.FieldActionDiverStatus;
        }

        /// <summary>
        /// Takes the trailing digits of the last series' instrument number and parses them as a
        /// float, so "AB12" gives 12. With no series, no trailing digits or a failed parse,
        /// TryParse leaves 0, so the result is never null.
        /// </summary>
        private float? GetDiverUtcFromLocation(Location location)
        {
            var diverUtcstr = System.Text.RegularExpressions.Regex.Match(
                location?.LastDataSeries?.InstrumentNumber?.Trim() ?? "0", @"\d+$").Value;
            float.TryParse(diverUtcstr, out var diverUtc);
            return diverUtc;
        }
        /// <summary>
        /// The context cable length is converted from the export length unit in settings to the
        /// location's length unit. It goes into CalculatedCableLength or CableLength depending on
        /// UseCalculatedCableLength, and the other field keeps its value from ToLocation.
        /// </summary>
        private Location GetLocation(LocationSaveContext context)
        {
            var location = context.Model.ToLocation();
            var cableLength = context.CableLength.GetConvertedUnit(
                _applicationContext.Settings.LengthUnitExportName, context.Model.LocationLengthUnit,
                ParameterType.L_ReferenceMarkBelowSurface);
            if (location.UseCalculatedCableLength)
            {
                location.CalculatedCableLength = cableLength;
            }
            else
            {
                location.CableLength = cableLength;
            }
            return location;
        }

        /// <summary>
        /// The raw diver bytes and DAT file name are wrapped in a DataFile that is attached to the
        /// incoming series.
        /// </summary>
        private void SetDataSeries(LocationSaveContext context, Location location)
        {
            var dataFile = new DataFile
            {
                Dat = context.RawDiverData,
                DatFilename = context.DatFileName
            };
            if (location.LastDataSeries == null)
            {
                location.LastDataSeries = context.DataSeries;
            }
            else
            {
                // The incoming series takes the Id of the series it replaces.
                context.DataSeries.Id = location.LastDataSeries.Id;
                location.LastDataSeries = context.DataSeries;
            }

            location.LastDataSeries.DataFile = dataFile;
            // A new Logger is built on each save. When the context has no TypeId, the logger type
            // comes from the model's last series, which must then exist.
            location.LastDataSeries.Logger = new DiverField.Core.Domain.Logger()
            {
                LoggerTypeId = context.TypeId ?? context.Model.Location.LastDataSeries.Logger.LoggerTypeId,
                SerialNumber = context.SerialNumber
            };
            // Chart titles and display flags come from the current application settings, not from
            // the downloaded series.
            location.LastDataSeries.ChartTitleId1 = _applicationContext.Settings.ChartTitleId1;
            location.LastDataSeries.ChartTitleId2 = _applicationContext.Settings.ChartTitleId2;
            location.LastDataSeries.ChartTitleId3 = _applicationContext.Settings.ChartTitleId3;
            location.LastDataSeries.ShowThreeDimension = _applicationContext.Settings.ShowThreeDimension;
            location.LastDataSeries.ShowLegend = _applicationContext.Settings.ShowLegend;
        }
        /// <summary>
        /// Converts the manual reading from the context unit to the location's unit, or keeps the
        /// context unit when the location has none; a null reading stays null. The measurement is
        /// always reset to not approved and not done.
        /// </summary>
        private void SetLastManualMeasurement(LocationSaveContext context, Location location)
        {
            double? measurementValue = context.ManualMeasurementValue?.GetConvertedUnit(context.LengthUnit, context.Model.LocationLengthUnit ?? context.LengthUnit, ParameterType.L_ReferenceMarkBelowSurface);
            location.LastManualMeasurement.LocationId = context.Model.Id;
            location.LastManualMeasurement.LengthUnitId = context.Model.LocationLengthUnitId;
            location.LastManualMeasurement.MeasurementValue = measurementValue;
            location.LastManualMeasurement.DateTime = context.ManualMeasurementTime;
            location.LastManualMeasurement.Approved = false;
            location.LastManualMeasurement.FieldWorkIsDone = false;
        }

        /// <summary>
        /// Replaces any pending real-time points with exactly two, diver pressure and barometric
        /// pressure. Each is converted from the context PressureUnit to the unit stored with its
        /// point.
        /// </summary>
        private void SetRealTimeDataPoints(LocationSaveContext context, Location location)
        {
            var diverPressure = context.DiverPressure.GetConvertedUnit(context.PressureUnit, context.ActualPressureUnit, ParameterType.Pressure);
            location.LastManualMeasurement.NewRealTimeDataPoints = new System.Collections.Generic.List<RealTimeDataPoint>();
            location.LastManualMeasurement.NewRealTimeDataPoints.Add(new RealTimeDataPoint
            {
                ManualMeasurementId = location.LastManualMeasurement.Id,
                ParameterTime = context.DiverPressureTime,
                ParameterValue = (float?)diverPressure,
                Serialnumber = context.SerialNumber,
                ParameterTypeId = (int)ParameterType.Pressure,
                ParameterUnit = context.ActualPressureUnit
            });

            // When no barometric unit is given, the barometric reading is stored in the diver
            // pressure's unit.
            var actualBarometricUnit = string.IsNullOrWhiteSpace(context.ActualBarometricPressureUnit)
                ? context.ActualPressureUnit
                : context.ActualBarometricPressureUnit;
            var barometricPressure = context.BarometricPressure.GetConvertedUnit(context.PressureUnit, actualBarometricUnit, ParameterType.BarometricPressure);
            location.LastManualMeasurement.NewRealTimeDataPoints.Add(new RealTimeDataPoint
            {
                ManualMeasurementId = location.LastManualMeasurement.Id,
                ParameterTime = context.BarometricPressureTime,
                ParameterValue = (float?)barometricPressure,
                Serialnumber = context.SerialNumber,
                ParameterTypeId = (int)ParameterType.BarometricPressure,
                ParameterUnit = actualBarometricUnit
            });
        }

        /// <summary>
        /// Reuses the existing RealTimeTime or creates one, then marks it processed and copies the
        /// context's processing error.
        /// </summary>
        private void SetRealTimeTime(LocationSaveContext context, Location location)
        {
            location.LastManualMeasurement.RealTimeTime = location.LastManualMeasurement.RealTimeTime ?? new RealTimeTime();
            location.LastManualMeasurement.RealTimeTime.ProjectTime = context.ProjectTime;
            location.LastManualMeasurement.RealTimeTime.ProjectTimeSettings = _applicationContext.CurrentProject.ProjectTimeType;
            location.LastManualMeasurement.RealTimeTime.DiverUtc = GetDiverUtcFromLocation(location);
            // TimeDifference is parsed as a TimeSpan and stored as whole seconds, so "01:30:00"
            // gives 5400. An empty or whitespace value gives null, and an unparsable string
            // throws.
            location.LastManualMeasurement.RealTimeTime.DiffDiverProjectTime = string.IsNullOrWhiteSpace(context.TimeDifference) ? (long?) null : (long)TimeSpan.Parse(context.TimeDifference).TotalSeconds;
            location.LastManualMeasurement.RealTimeTime.Serialnumber = context.SerialNumber;
            location.LastManualMeasurement.RealTimeTime.IsProcessed = true;
            location.LastManualMeasurement.RealTimeTime.ProcessingError = context.ProcessingError;
        }
    }
}
