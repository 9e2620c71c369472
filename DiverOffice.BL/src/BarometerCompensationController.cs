/*
 * Turns raw diver pressure series into barometrically compensated water levels using the barometer
 * series of each series' assigned baro location. ValidateAndCompensateDataSeries runs once per
 * series: location checks, loading data points, merging and caching the baro series in cmH2O,
 * overlap and manual-measurement checks, then DoCompensation. DoCompensation converts to cmH2O,
 * computes a level per timestamp with the formula chosen by BaroCompensationMethod and saves
 * inside one BLTransaction. The merged-baro cache, the failed baro locations and the per-parameter
 * point counts persist across series for the life of one instance. Each series ends either in
 * BaroCompDoneDataSeriesList or, with a reason, in InvalidDataSeriesList, and BuildBaroCompLog
 * reports both.
 */
namespace DiverOffice.BL
{
    using DiverOffice.DB;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;

    public class BarometerCompensationController : IDisposable
    {
        /// <summary>
        /// Name of the output parameter that CreateNewCompensatedParameter adds when a series lacks
        /// one.
        /// </summary>
        private const string COMPENSATED_PRESSURE_PARAMETER_NAME = "Compensated Pressure";

        /// <summary>
        /// Fetched once at construction; CreateNewCompensatedParameter uses it to read chart
        /// defaults.
        /// </summary>
        private readonly IDataDB m_db = DataDBController.GetInstance().IDataDB;
        private readonly IList<DateTime> m_intersectionBegins = new List<DateTime>();
        private readonly IList<DateTime> m_intersectionEnds = new List<DateTime>();
        /// <summary>
        /// Maps a baro location id to the message of its failed merge; later series pointing at
        /// that location are rejected with the same message, without merging again.
        /// </summary>
        private readonly IDictionary<int, string> m_invalidBaroLocationsAssignnedToDataSeries = new Dictionary<int, string>();
        /// <summary>
        /// Maps a parameter id to its record count, stored the first time the id is seen and never
        /// updated; SaveCompensatedDataToDatabase sums these counts.
        /// </summary>
        private readonly IDictionary<int, int> m_numberOfDataPointsInParameter = new Dictionary<int, int>();
        /// <summary>
        /// Merged baro records in cmH2O per baro location id, built once by
        /// GetMergedBaroDataSeriesInCmH2O and read by the overlap check and by DoCompensation.
        /// </summary>
        private readonly Dictionary<int, LoggerRecordCollection> m_mergedBaroDataSeriesInCMH2OByLocation = new Dictionary<int, LoggerRecordCollection>();
        private readonly ApplicationUnitController m_applicationUnitController = ApplicationUnitController.GetInstance();
        private readonly ManualMeasurementController m_manualMeasurementController = ManualMeasurementController.GetInstance();

        public Stopwatch StopwatchBaroComp = new Stopwatch();

        /// <summary>
        /// Must be set before compensating, because validation, the cable-length step, the
        /// per-point formula and the log all read it; a value outside the five handled methods
        /// falls back to water column above the diver.
        /// </summary>
        public BarometricCompensationMethod BaroCompensationMethod { get; set; }

        /// <summary>
        /// Series that were not compensated, each with its reason; it is a plain Dictionary keyed
        /// by series, so adding the same series twice throws ArgumentException.
        /// </summary>
        public IDictionary<DataSeries, string> InvalidDataSeriesList = new Dictionary<DataSeries, string>();
        /// <summary>
        /// Series that finished DoCompensation, whether fully or partially compensated;
        /// BuildBaroCompLog splits them by status.
        /// </summary>
        public IList<DataSeries> BaroCompDoneDataSeriesList { get; set; } = new List<DataSeries>();

        public bool AnyCompensatedDataSeries(IList<int> dataSeriesIds)
        {
            return DataController.GetInstance().AnyCompensatedDataSeries(dataSeriesIds);
        }

        /// <summary>
        /// The inverse of CompensateToToC, where waterLevelAtTimeT receives the diver pressure in
        /// cmH2O. With a manual measurement of 150 cm, factor 1, diver 1300 and baro 1030 cmH2O,
        /// the result is 150 + 270 = 420 cm.
        /// </summary>
        public double CalculateCableLength(double gravity, double baroPressureAtTimeT, double waterLevelAtTimeT,
                                                           double manualMeasurmentAtTimeT)
        {
            // d = m - g(P-L)
            //executes the formula: CableLength = ManualMeasurment + gravity(WaterLevel - BaroPressure)
            var cableLenght = manualMeasurmentAtTimeT + (gravity * (waterLevelAtTimeT - baroPressureAtTimeT));
            return cableLenght;
        }

        /// <summary>
        /// An exact timestamp match returns its value directly. Otherwise the neighbours found by
        /// GetPreviousAndNextDateTimeFromAList are passed, as OLE Automation dates with their
        /// values, to Utility.LinearInterpolation. jPreviousMatch is updated to the neighbour index
        /// found, so a caller stepping forward through times can pass it back as a search start. An
        /// empty collection makes the neighbour search throw.
        /// </summary>
        public double CalculateValueAtSpecificDateTime(DateTime specificDateTime, LoggerRecordCollection records, ref int jPreviousMatch)
        {
            var valueAtSpecificDateTime = default(double);
            if (records.Contains(specificDateTime))
            {
                valueAtSpecificDateTime = records[specificDateTime].CurrentValue;
            }
            else
            {
                DateTime previousDateTime;
                DateTime nextDateTime;
                this.GetPreviousAndNextDateTimeFromAList(
                    specificDateTime, records, out previousDateTime, out nextDateTime, ref jPreviousMatch);
                var dt1 = specificDateTime.ToOADate();
                var dt1DateTime1 = previousDateTime.ToOADate();
                var dt1DateTime2 = nextDateTime.ToOADate();
                // y is the value at the earlier neighbour and x12 the value at the later one.
                var y = records[previousDateTime].CurrentValue;
                var x12 = records[nextDateTime].CurrentValue;
                valueAtSpecificDateTime = Utility.LinearInterpolation(
                    dt1, dt1DateTime2, dt1DateTime1, x12, y);
            }

            return valueAtSpecificDateTime;
        }

        /// <summary>
        /// Depth of the water below the top of casing, where a null cable length counts as 0. With
        /// cable 420 cm, factor 1, diver 1300 and baro 1030 cmH2O: 420 − 270 = 150 cm.
        /// </summary>
        public double CompensateToToC(double gravity, double pdiver, double pbaro, double? cableLength)
        {
            //Z cm = Lcalc cm - 98.066*(Pdiver cmH2O - Pbaro cmH2O).
            //Note that (Pdiver cmH2O - Pbaro cmH2O)) in this case refers to the new column added
            //where in manual measurements with VRD is:
            //(Pdiver cmH2O - Pbaro cmH2O) ^*98.066) cm H2O = (m – t) cm
            //Z - water level relative top casing
            //Lcalc cm - cable length or a manually measured cable length
            //gravity * (pdiver - pbaro) - relative water column above the diver
            return cableLength.GetValueOrDefault() - (gravity * (pdiver - pbaro));
        }

        /// <summary>
        /// Level above the vertical reference datum, where a null cable length counts as 0. With
        /// the same numbers and a top of casing of 500 cm: 270 + 500 − 420 = 350 cm.
        /// </summary>
        public double CompensateToVRD(double gravity, double pdiver, double pbaro, double topOfCasing, double? cableLength)
        {
            //Z = ((Pdiver cmH2O – Pbaro cmH2O ) * 98.066) + t - Lcalc cm
            //Z - water level relative vrd
            //Lcalc cm - cable length calculated or a manually measured cable length
            //gravity * (pdiver - pbaro) - is just a relative water column above the diver or a density corrected one
            return (gravity * (pdiver - pbaro)) + topOfCasing - cableLength.GetValueOrDefault();
        }

        /// <summary>
        /// Water column above the sensor, as the pressure difference scaled by the gravity/density
        /// factor, e.g. 1 × (1300 − 1030) = 270 cm.
        /// </summary>
        public double CompensateWaterLevel(double gravity, double pdiver, double pbaro)
        {
            return gravity * (pdiver - pbaro);
        }

        /// <summary>
        /// Clears the per-instance caches and disposes the unit and manual-measurement controllers;
        /// any exception is caught, so Dispose itself does not throw.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.m_invalidBaroLocationsAssignnedToDataSeries.Clear();
                this.InvalidDataSeriesList.Clear();
                this.m_intersectionBegins.Clear();
                this.m_intersectionEnds.Clear();
                this.m_mergedBaroDataSeriesInCMH2OByLocation.Clear();
                this.m_applicationUnitController.Dispose();
                this.m_manualMeasurementController.Dispose();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Checks run from cheapest to costliest: location settings need no data, so data points
        /// are loaded and the baro merge done only for series that pass them. A validation failure
        /// is recorded in InvalidDataSeriesList and the series is returned as is. A merge error
        /// other than ArgumentException, or any failure inside DoCompensation, reaches the caller
        /// as an exception. The same instance passed in is returned.
        /// </summary>
        public DataSeries ValidateAndCompensateDataSeries(
            DataSeries dataSeries, LocationController locationController, DataController dataController)
        {
            if (this.ValidateDataSeriesLocationInfoForCompensation(dataSeries))
            {
                dataController.GetDataPointsFromDataSeries(dataSeries);

                // If this merge fails with ArgumentException, the location is marked invalid but
                // this series goes on. The overlap check then finds no cached baro records and
                // rejects it as not overlapping, while later series with the same baro location
                // are rejected earlier with the merge message.
                this.GetMergedBaroDataSeriesInCmH2O(dataSeries, dataController);

                DateTime intersectionBeginsAt;
                DateTime intersectionEndsAt;
                CompensationStatus newBaroCompStatus;
                if (this.ValidateDataSeriesParametersBeforCompensation(
                        dataSeries, out intersectionBeginsAt, out intersectionEndsAt, out newBaroCompStatus))
                {
                    this.DoCompensation(
                        dataSeries, intersectionBeginsAt, intersectionEndsAt, newBaroCompStatus, locationController,
                        dataController);
                }
            }

            return dataSeries;
        }

        public void DoCompensation(
            DataSeries dataSeries, DateTime intersectionBeginsAt, DateTime intersectionEndsAt,
            CompensationStatus newBaroCompStatus, LocationController locationController, DataController dataController)
        {
            // Read before the try block, so a failure here is neither rolled back nor added to
            // InvalidDataSeriesList; it simply propagates.
            var baroCompensationParameters = locationController.GetBaroCompensationParameters(
                dataSeries.LocationInformation.ID);

            try
            {
                // numberOfParameters holds the baro location id used as the key into the
                // merged-baro cache; it could stay -1 only without a baro location, which
                // validation has already rejected.
                var numberOfParameters = -1;
                BLTransaction.GetInstance().StartTransaction();

                if (dataSeries.LocationInformation.BaroLocationID != null)
                {
                    numberOfParameters = dataSeries.LocationInformation.BaroLocationID.Value;
                }

                var mergedBaroRecordsInCmH2O =
                    this.m_mergedBaroDataSeriesInCMH2OByLocation[numberOfParameters];
                var dataSerieRecordsInCmH2O = this.ConvertDataSerieToCmH2O(dataSeries);

                LoggerRecordCollection dataSeriesRecordsTemperature = null;
                // Temperature-corrected density needs per-point temperatures; for the other
                // density types, and for logger TypeID 7 and 1, the collection stays null and
                // every point uses 4.0 °C.
                if (baroCompensationParameters.DensityType == DensityType.TEMPERATURECORRECTED
                    && (dataSeries.LoggerBasic.TypeID != 7)
                    && (dataSeries.LoggerBasic.TypeID != 1))
                {
                    dataSeriesRecordsTemperature = this.GetTemperatureFromDataSerie(dataSeries);
                }

                // The parameter is created only once, so compensating the same series again writes
                // into the existing one through AddOrReplace.
                if (!dataSeries.ParameterList.HasCompensatedPressureParameter())
                {
                    dataSeries.ParameterList.Add(this.CreateNewCompensatedParameter(dataSeries));
                }

                // Both lengths are in cm and are 0 when the location has no value; validation has
                // already required them for the methods that use them.
                var cableLengthInCm = GetCableLenghtInCm(dataSeries);

                var topOfCasingInCm = GetTopOfCasingInCm(dataSeries);

                // Needs the cmH2O collections built above, and must come before
                // CompensateDataPoints, which uses the result for the two manual-measurement
                // methods.
                var calculatedCableLengthInCm = this.GetCalculatedCableLengthInCm(dataSeries, baroCompensationParameters, mergedBaroRecordsInCmH2O, 
                                                                                  dataSerieRecordsInCmH2O, dataSeriesRecordsTemperature);

                this.CompensateDataPoints(
                    dataSeries, intersectionBeginsAt, intersectionEndsAt, newBaroCompStatus, 
                    baroCompensationParameters, calculatedCableLengthInCm,
                    mergedBaroRecordsInCmH2O, dataSerieRecordsInCmH2O, dataSeriesRecordsTemperature, cableLengthInCm, topOfCasingInCm);

                // Saving, storing the cable length and committing happen in this order inside the
                // try, so a failure in any of them reaches RollBack instead of Commit.
                this.SaveCompensatedDataToDatabase(dataSeries, dataController);

                this.UpdateCalculatedCableLength(dataSeries, calculatedCableLengthInCm);

                BLTransaction.GetInstance().Commit();

                // After the commit the series no longer carries its loaded parameters and records,
                // and it is kept in BaroCompDoneDataSeriesList.
                dataSeries.ParameterList = null;
                this.BaroCompDoneDataSeriesList.Add(dataSeries);
            }
            catch (Exception ex)
            {
                // The series is rolled back, recorded with the exception message and the exception
                // rethrown; the finally block disposes the transaction instance in both outcomes.
                BLTransaction.GetInstance().RollBack();

                this.AddDataSeriesToInvalidList(dataSeries, ex.Message);

                throw ex;
            }
            finally
            {
                BLTransaction.DisposeInstanceIfExists();
            }
        }

        #region Private methods

        /// <summary>
        /// Also drops the loaded parameters from the series; a series that is already in the list
        /// makes Add throw.
        /// </summary>
        private void AddDataSeriesToInvalidList(DataSeries dataSeries, string message)
        {
            dataSeries.ParameterList = null;
            this.InvalidDataSeriesList.Add(dataSeries, message);
        }

        /// <summary>
        /// Sums the stored record counts of every parameter except the compensated pressure one,
        /// where a parameter without a stored count adds 0; pressure and temperature with 1000
        /// records each give 2000.
        /// </summary>
        private void SaveCompensatedDataToDatabase(DataSeries dataSeries, DataController dataController)
        {
            var numberOfDataPoints = 0;
            foreach (var loggerParameter in dataSeries.ParameterList)
            {
                var numberOfDataPointsPerParam = 0;
                if ((loggerParameter.ParameterType != ParameterType.CompensatedPressure)
                    && this.m_numberOfDataPointsInParameter.TryGetValue(
                        loggerParameter.ParameterID, out numberOfDataPointsPerParam))
                {
                    numberOfDataPoints += numberOfDataPointsPerParam;
                }
            }

            dataController.UpdateCompensatedDataSeries(dataSeries, numberOfDataPoints);
        }

        private double? GetCalculatedCableLengthInCm(DataSeries dataSeries,
                                                     BaroCompensationParameters baroCompensationParameters,
                                                     LoggerRecordCollection mergedBaroRecordsInCmH2O, 
                                                     LoggerRecordCollection dataSerieRecordsInCmH2O,
                                                     LoggerRecordCollection dataSeriesRecordsTemperature)
        {
            // Stays null for the three methods that do not use a manual measurement, and
            // UpdateCalculatedCableLength then leaves the location unchanged.
            double? calculatedCableLengthInCm = null;
            if ((this.BaroCompensationMethod == BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement)
                || (this.BaroCompensationMethod == BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement))
            {
                calculatedCableLengthInCm = this.CalculateCableLengthFromManualMeasurement(
                    dataSeries, baroCompensationParameters, mergedBaroRecordsInCmH2O, 
                    dataSerieRecordsInCmH2O, dataSeriesRecordsTemperature);
            }
            return calculatedCableLengthInCm;
        }

        private static double GetTopOfCasingInCm(DataSeries dataSeries)
        {
            var topOfCasingInCm = 0.0;
            if (dataSeries.LocationInformation.TopOfCasing != null)
            {
                var topOfCasing = dataSeries.LocationInformation.TopOfCasing;
                // Converted from the unit stored with the value, so the formulas work in cm
                // whatever unit the location uses.
                topOfCasingInCm = UnitConvertWrapper.ConvertLengthToCM(topOfCasing.Value, topOfCasing.ExportUnit);
            }
            return topOfCasingInCm;
        }

        private static double GetCableLenghtInCm(DataSeries dataSeries)
        {
            var cableLengthInCm = 0.0;
            if (dataSeries.LocationInformation.TheCableLength != null)
            {
                var cableLength = dataSeries.LocationInformation.TheCableLength;
                cableLengthInCm = UnitConvertWrapper.ConvertLengthToCM(cableLength.Value, cableLength.ExportUnit);
            }
            return cableLengthInCm;
        }

        private void UpdateCalculatedCableLength(DataSeries series, double? calculatedCableLengthInCm)
        {
            // Nothing is stored when no cable length was calculated.
            if (calculatedCableLengthInCm != null)
            {
                string lengthUnit;
                // The location's own length unit wins; without one, the application's current
                // length unit is used.
                if (series.LocationInformation.LengthUnitID.HasValue)
                {
                    var appUnit =
                        this.m_applicationUnitController.LengthUnits.GetApplicationUnit(
                            series.LocationInformation.LengthUnitID.Value);
                    lengthUnit = appUnit.ExportName;
                    appUnit.Dispose();
                }
                else
                {
                    lengthUnit = this.m_applicationUnitController.CurrentApplicationUnits.LengthUnit.ExportName;
                }

                //calculatedCableLength is always in centimeters (CM) so first we need to convert to the appropiate unit
                calculatedCableLengthInCm = Math.Round(calculatedCableLengthInCm.Value, 4);
                // Rounded to 4 decimals in cm before converting, so 420.123456 cm becomes 420.1235
                // cm.
                calculatedCableLengthInCm = UnitConvertWrapper.ConvertLengthFromCM(
                    calculatedCableLengthInCm.Value, lengthUnit);
                series.LocationInformation.CalculatedCableLength = new ValueUnit(calculatedCableLengthInCm.Value,
                                                                                 lengthUnit);
                // Persists the updated location through the LocationController singleton, before
                // DoCompensation commits.
                LocationController.GetInstance().ModifyLocation(series.LocationInformation);
            }
        }

        /// <summary>
        /// Writes one compensated value for each diver record whose time lies within the
        /// intersection, bounds included. Records outside it are not written, so compensated
        /// records already stored there are left as they were. The series status and method are set
        /// at the end even if no record fell inside.
        /// </summary>
        private void CompensateDataPoints(DataSeries series, DateTime intersectionBeginsAt, DateTime intersectionEndsAt,
                                          CompensationStatus newBaroCompStatus, BaroCompensationParameters baroCompensationParameters,
                                          double? calculatedCableLengthInCm, 
                                          LoggerRecordCollection mergedBaroRecordsInCmH2O, 
                                          LoggerRecordCollection dataSerieRecordsInCmH2O,
                                          LoggerRecordCollection dataSeriesRecordsTemperature,
                                          double cableLengthInCm,
                                          double topOfCasingInCm)
        {
            //The jsaved is used to optimize a bit the search. instead of always start from 0 to find a match, 
            //we remember the last index used in the search array (ref value by the CalculateValueAtSpecificDateTime method)
            //and we pass as an start point for the next search.
            var jsaved = -1;

            // Walks the diver records in collection order, which lets jsaved carry the baro search
            // position forward from one point to the next.
            foreach (var loggerRecordDataSerie in dataSerieRecordsInCmH2O)
            {
                if ((loggerRecordDataSerie.DateTime >= intersectionBeginsAt) 
                    && (loggerRecordDataSerie.DateTime <= intersectionEndsAt))
                {
                    var diverPressure = loggerRecordDataSerie.CurrentValue;

                    // BARO
                    // Value in the time stamp coming from the Diver
                    // if not found in the Merged Baro for the timestamp from the Diver
                    // then we try to approximate the value by linear interpolation.
                    // We just pass the Y2 and Y1 in this case and get the Y3 from the TimeStamps

                    // Merged Baro should be in cmH2O when this code executes
                    var baroPressure = this.CalculateValueAtSpecificDateTime(
                        loggerRecordDataSerie.DateTime, mergedBaroRecordsInCmH2O, ref jsaved);

                    // Temperature is looked up at the exact diver timestamp rather than
                    // interpolated; without a temperature collection, 4.0 °C is used.
                    var diverTemperature = dataSeriesRecordsTemperature?[loggerRecordDataSerie.DateTime].CurrentValue ?? 4.0;

                    // Recomputed for every point, because with temperature-corrected density the
                    // factor changes with temperature.
                    var relativeGravityDensity = CalculateRelativeGravityDensity(baroCompensationParameters, diverTemperature);

                    double waterLevel;

                    // The two cable-length methods use the stored cable length and the two
                    // manual-measurement methods use the calculated one; an unknown method falls
                    // back to water column above the diver.
                    switch (this.BaroCompensationMethod)
                    {
                        case BarometricCompensationMethod.WaterColumnAboveDiver:
                            waterLevel = this.CompensateWaterLevel(relativeGravityDensity, diverPressure, baroPressure);
                            break;

                        case BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnCableLength:
                            waterLevel = this.CompensateToToC(
                                relativeGravityDensity, diverPressure, baroPressure, 
                                cableLengthInCm);
                            break;

                        case BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement:
                            waterLevel = this.CompensateToToC(
                                relativeGravityDensity, diverPressure, baroPressure, 
                                calculatedCableLengthInCm);
                            break;

                        case BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnCableLength:
                            waterLevel = this.CompensateToVRD(
                                relativeGravityDensity, diverPressure, baroPressure, 
                                topOfCasingInCm, cableLengthInCm);
                            break;

                        case BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement:
                            waterLevel = this.CompensateToVRD(
                                relativeGravityDensity, diverPressure, baroPressure, 
                                topOfCasingInCm, calculatedCableLengthInCm);
                            break;

                        default:
                            waterLevel = this.CompensateWaterLevel(relativeGravityDensity, diverPressure, baroPressure);
                            break;
                    }

                    // AddOrReplace keyed on the timestamp keeps one compensated value per time;
                    // the diver record's Deleted flag is carried over and the serial number is
                    // left empty.
                    series.ParameterList.GetParameterByType(ParameterType.CompensatedPressure).Records.AddOrReplace(
                        new LoggerRecord(loggerRecordDataSerie.DateTime, waterLevel, "", loggerRecordDataSerie.Deleted));
                }
            }

            // The status comes from the overlap and manual-measurement checks, which pass only
            // Compensated or PartiallyCompensated through to here.
            series.Settings.CompensationStatusID = newBaroCompStatus;
            series.Settings.BarometricCompensationMethod = this.BaroCompensationMethod;
        }

        private void CompensateDataPointsAdvanced(DataSeries series, DateTime intersectionBeginsAt, DateTime intersectionEndsAt,
                  CompensationStatus newBaroCompStatus, BaroCompensationParameters baroCompensationParameters,
                  double? calculatedCableLengthInCm,
                  LoggerRecordCollection mergedBaroRecordsInCmH2O,
                  LoggerRecordCollection dataSerieRecordsInCmH2O,
                  LoggerRecordCollection dataSeriesRecordsTemperature,
                  double cableLengthInCm,
                  double topOfCasingInCm)
        {
            //The jsaved is used to optimize a bit the search. instead of always start from 0 to find a match, 
            //we remember the last index used in the search array (ref value by the CalculateValueAtSpecificDateTime method)
            //and we pass as an start point for the next search.
            var jsaved = -1;

            foreach (var loggerRecordDataSerie in dataSerieRecordsInCmH2O)
            {
                if ((loggerRecordDataSerie.DateTime >= intersectionBeginsAt)
                    && (loggerRecordDataSerie.DateTime <= intersectionEndsAt))
                {
                    var diverPressure = loggerRecordDataSerie.CurrentValue;

                    // BARO
                    // Value in the time stamp coming from the Diver
                    // if not found in the Merged Baro for the timestamp from the Diver
                    // then we try to approximate the value by linear interpolation.
                    // We just pass the Y2 and Y1 in this case and get the Y3 from the TimeStamps

                    // Merged Baro should be in cmH2O when this code executes
                    var baroPressure = this.CalculateValueAtSpecificDateTime(
                        loggerRecordDataSerie.DateTime, mergedBaroRecordsInCmH2O, ref jsaved);

                    var diverTemperature = dataSeriesRecordsTemperature?[loggerRecordDataSerie.DateTime].CurrentValue ?? 4.0;

                    var relativeGravityDensity = CalculateRelativeGravityDensity(baroCompensationParameters, diverTemperature);

                    double waterLevel;

                    switch (this.BaroCompensationMethod)
                    {
                        case BarometricCompensationMethod.WaterColumnAboveDiver:
                            waterLevel = this.CompensateWaterLevel(relativeGravityDensity, diverPressure, baroPressure);
                            break;

                        case BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnCableLength:
                            waterLevel = this.CompensateToToC(
                                relativeGravityDensity, diverPressure, baroPressure,
                                cableLengthInCm);
                            break;

                        case BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement:
                            waterLevel = this.CompensateToToC(
                                relativeGravityDensity, diverPressure, baroPressure,
                                calculatedCableLengthInCm);
                            break;

                        case BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnCableLength:
                            waterLevel = this.CompensateToVRD(
                                relativeGravityDensity, diverPressure, baroPressure,
                                topOfCasingInCm, cableLengthInCm);
                            break;

                        case BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement:
                            waterLevel = this.CompensateToVRD(
                                relativeGravityDensity, diverPressure, baroPressure,
                                topOfCasingInCm, calculatedCableLengthInCm);
                            break;

                        default:
                            waterLevel = this.CompensateWaterLevel(relativeGravityDensity, diverPressure, baroPressure);
                            break;
                    }

                    series.ParameterList.GetParameterByType(ParameterType.CompensatedPressure).Records.AddOrReplace(
                        new LoggerRecord(loggerRecordDataSerie.DateTime, waterLevel, "", loggerRecordDataSerie.Deleted));
                }
            }

            series.Settings.CompensationStatusID = newBaroCompStatus;
            series.Settings.BarometricCompensationMethod = this.BaroCompensationMethod;
        }

        /// <summary>
        /// Derives the cable length from the location's default manual measurement. Diver pressure,
        /// baro pressure and, if available, temperature are each interpolated at the measurement
        /// time, then CalculateCableLength applies the gravity/density factor.
        /// ManualMeasurementInsideLoggerAndBaroDataSeries has already ensured that this time lies
        /// inside the diver/baro intersection.
        /// </summary>
        private double? CalculateCableLengthFromManualMeasurement(
            DataSeries series, BaroCompensationParameters baroCompensationParameters,
            LoggerRecordCollection mergedBaroRecordsInCmH2O, 
            LoggerRecordCollection dataSerieRecordsInCmH2O,
            LoggerRecordCollection dataSeriesRecordsTemperature)
        {
            var defaultManualMeasurement = this.m_manualMeasurementController.GetDefaultManualMeasurement(
                series.LocationInformation.ID);
            // Date and time come from separate fields, and only whole seconds are kept.
            var manualMeasurementDateTime = new DateTime(
                defaultManualMeasurement.Date.Year, defaultManualMeasurement.Date.Month,
                defaultManualMeasurement.Date.Day, defaultManualMeasurement.Time.Hour,
                defaultManualMeasurement.Time.Minute, defaultManualMeasurement.Time.Second);

            var manualMeasurementLengthUnit = this.m_applicationUnitController.LengthUnits.GetApplicationUnit(
                defaultManualMeasurement.LengthUnitID);

            var lastManualMeasurementInCm = UnitConvertWrapper.ConvertPressureToCMH2O(
                Convert.ToDouble(defaultManualMeasurement.Value), manualMeasurementLengthUnit.ExportName);

            var jsaved = -1;
            var diverPressureAtTmanualMeasurment = this.CalculateValueAtSpecificDateTime(
                manualMeasurementDateTime, dataSerieRecordsInCmH2O, ref jsaved);

            // Each collection gets its own search start, because a saved index belongs to the
            // collection it was found in.
            jsaved = -1;
            var baroAtTManualMeasurment = this.CalculateValueAtSpecificDateTime(
                manualMeasurementDateTime, mergedBaroRecordsInCmH2O, ref jsaved);

            // 4.0 °C when there is no temperature collection, the same default that
            // CompensateDataPoints uses.
            var diverTemperature = 4.0;
            if (dataSeriesRecordsTemperature != null)
            {
                jsaved = -1;
                diverTemperature = this.CalculateValueAtSpecificDateTime(
                    manualMeasurementDateTime, dataSeriesRecordsTemperature, ref jsaved);
            }

            var databasedRelativeGravityDensity = CalculateRelativeGravityDensity(baroCompensationParameters, diverTemperature);

            var cableLengthCalculation = (double?)this.CalculateCableLength(
                databasedRelativeGravityDensity, baroAtTManualMeasurment, diverPressureAtTmanualMeasurment,
                lastManualMeasurementInCm);

            manualMeasurementLengthUnit.Dispose();

            return cableLengthCalculation;
        }

        /// <summary>
        /// Returns the factor that turns a pressure difference in cmH2O into cm of water column
        /// under the configured gravity and density. 9806.65 is standard gravity 9.80665 m/s² times
        /// 1000 kg/m³, so the reference case gives 1, while gravity 9.81 with density 1000 gives
        /// 9806.65 / 9810 ≈ 0.99966. If only one of the two types is NO_COMPENSATION, GravityValue
        /// is still used as given and the density defaults to 1000.
        /// </summary>
        private static double CalculateRelativeGravityDensity(BaroCompensationParameters baroCompensationParameters, double diverTemperature)
        {
            if ((baroCompensationParameters.DensityType == DensityType.NO_COMPENSATION) && 
                (baroCompensationParameters.GravityType == GravityType.NO_COMPENSATION))
            {
                // 1cmh2o*1km/m/s2 / 1cmh2o*1km/m/s2 = 1
                return 1;
            }

            var originalGravity = baroCompensationParameters.GravityValue;
            double originalDensity = 1000;

            if (baroCompensationParameters.DensityType == DensityType.CONSTANT)
            {
                originalDensity = baroCompensationParameters.DensityValue;
            }
            else if (baroCompensationParameters.DensityType == DensityType.TEMPERATURECORRECTED)
            {
                // The density from the water temperature is scaled by DensityValue / 1000, so a
                // DensityValue of 1000 keeps the purely temperature-based density.
                originalDensity = (Formulas.GetWaterDensity(diverTemperature) * baroCompensationParameters.DensityValue) / 1000;
            }

            // This is double arithmetic, so a gravity or density of 0 gives infinity rather than
            // an exception.
            return 9806.65 / (originalGravity * originalDensity);
        }

        /// <summary>
        /// Builds a text log of the run so far. A summary section holds a time stamp, the method
        /// name and the counts, and a details section repeats each non-empty count with its series
        /// and, for uncompensated ones, each reason. Any status other than Compensated is counted
        /// as partially compensated.
        /// </summary>
        public StringBuilder BuildBaroCompLog()
        {
            var sb = new StringBuilder();

            // Building string for text log
            IList<DataSeries> successfullyCompensatedDataSeries = new List<DataSeries>();
            IList<DataSeries> partiallyCompensatedDataSeries = new List<DataSeries>();

            //we split the data series into compensated and partially compensated ones
            foreach (var item in this.BaroCompDoneDataSeriesList)
            {
                //compensated series
                if (item.Settings.CompensationStatusID == CompensationStatus.Compensated)
                {
                    successfullyCompensatedDataSeries.Add(item);
                }
                else
                {
                    //partially compensated
                    partiallyCompensatedDataSeries.Add(item);
                }
            }

            LogBuilder.AddSummarySectionTitleToLog(ref sb);
            LogBuilder.AddTimeStampToLog(ref sb);
            // GetMethodName maps an unknown method to the water-column text, matching the formula
            // fallback.
            sb.AppendLine("*" + this.GetMethodName(this.BaroCompensationMethod));

            if (successfullyCompensatedDataSeries.Count > 0)
            {
                LogBuilder.AddSummaryLineToLog(
                    AppStrings.appBuildLogCompensated, successfullyCompensatedDataSeries.Count,
                    AppStrings.appBuildLogTimeSeries, ref sb);
            }

            if (partiallyCompensatedDataSeries.Count > 0)
            {
                LogBuilder.AddSummaryLineToLog(
                    AppStrings.appBuildLogPartlyCompensated, partiallyCompensatedDataSeries.Count,
                    AppStrings.appBuildLogTimeSeries, ref sb);
            }

            if (this.InvalidDataSeriesList.Count > 0)
            {
                LogBuilder.AddSummaryLineToLog(
                    AppStrings.appBuildLogUncompensated, this.InvalidDataSeriesList.Count,
                    AppStrings.appBuildLogTimeSeries, ref sb);
            }

            LogBuilder.AddDetailsSectionTitleToLog(ref sb);

            if (successfullyCompensatedDataSeries.Count > 0)
            {
                LogBuilder.AddSummaryLineToLog(
                    AppStrings.appBuildLogCompensated, successfullyCompensatedDataSeries.Count,
                    AppStrings.appBuildLogTimeSeries, ref sb);
                LogBuilder.AddDataSeriesListToLog(successfullyCompensatedDataSeries, string.Empty, ref sb);
                sb.AppendLine();
            }

            if (partiallyCompensatedDataSeries.Count > 0)
            {
                LogBuilder.AddSummaryLineToLog(
                    AppStrings.appBuildLogPartlyCompensated, partiallyCompensatedDataSeries.Count,
                    AppStrings.appBuildLogTimeSeries, ref sb);
                LogBuilder.AddDataSeriesListToLog(partiallyCompensatedDataSeries, string.Empty, ref sb);
                sb.AppendLine();
            }

            if (this.InvalidDataSeriesList.Count > 0)
            {
                LogBuilder.AddSummaryLineToLog(
                    AppStrings.appBuildLogUncompensated, this.InvalidDataSeriesList.Count,
                    AppStrings.appBuildLogTimeSeries, ref sb);

                foreach (var invalidDataSeries in this.InvalidDataSeriesList.Keys)
                {
                    LogBuilder.AddTimeSeriesItemToLog(invalidDataSeries, this.InvalidDataSeriesList[invalidDataSeries], ref sb);
                }
            }
            
            return sb;
        }

        /// <summary>
        /// Copies the diver pressure records into a new collection converted to cmH2O from the
        /// parameter's original unit, leaving the series' own records unchanged; a blank serial
        /// number is replaced by the logger's.
        /// </summary>
        private LoggerRecordCollection ConvertDataSerieToCmH2O(DataSeries dataSeries)
        {
            var coll = new LoggerRecordCollection();
            var diverPressureParameter = dataSeries.ParameterList.GetParameterByType((ParameterType.DiverPressure));

            var originalUnit = diverPressureParameter.OriginalReference.ExportUnit;
            for (var i = 0; i < diverPressureParameter.Records.Count; i++)
            {
                var dt = diverPressureParameter.Records[i].DateTime;
                var value = UnitConvertWrapper.ConvertPressureToCMH2O(
                                     diverPressureParameter.Records[i].CurrentValue, originalUnit);
                var serialnumber = diverPressureParameter.Records[i].SerialNumber;
                var deleted = diverPressureParameter.Records[i].Deleted;

                if (serialnumber.Trim().Equals(""))
                {
                    serialnumber = dataSeries.LoggerBasic.SerialNumber;
                }

                var rec = new LoggerRecord(dt, value, serialnumber, deleted);
                coll.Add(rec);
            }

            return coll;
        }

        /// <summary>
        /// Builds the compensated-pressure parameter in cmH2O. Its reference and range are those of
        /// the diver pressure parameter, converted to cmH2O and written with a dot as decimal
        /// separator whatever the current culture. Its chart settings come from the database
        /// defaults.
        /// </summary>
        private LoggerParameter CreateNewCompensatedParameter(DataSeries series)
        {
            int chartTypeId;
            double maxValue;
            double minValue;
            int seriesColor;
            bool isAutoscale;
            bool isInverted;
            this.m_db.GetChartDefatultSettingsByParameterType(
                    5,
                    out _, out chartTypeId, out _, out maxValue, out minValue, out seriesColor, 
                    out isAutoscale, out isInverted);

            var originalRange = series.ParameterList.GetParameterByType(ParameterType.DiverPressure).OriginalRange;
            var newRange = UnitConvertWrapper.ConvertPressureToCMH2O(originalRange.Value, originalRange.ExportUnit);

            var originalReference =
                series.ParameterList.GetParameterByType(ParameterType.DiverPressure).OriginalReference;
            var newValue = Convert.ToString(
                UnitConvertWrapper.ConvertPressureToCMH2O(
                    originalReference.Value, originalReference.ExportUnit),
                CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);
            var newRangeString = Convert.ToString(newRange, CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);
            var newParameter = new LoggerParameter(
                COMPENSATED_PRESSURE_PARAMETER_NAME,
                ParameterType.CompensatedPressure, newValue, newRangeString, UnitConvertWrapper.CMH2O)
            { AxisAutoscale = isAutoscale, AxisInverted = isInverted };
            newParameter.ChartMaxValueRaw.Value = maxValue;
            newParameter.ChartMinValueRaw.Value = minValue;
            newParameter.ChartSeriesColor = seriesColor;
            // A chart type id of 0 means a line chart, and every other id becomes a bar chart.
            if (chartTypeId == 0)
            {
                newParameter.ChartTypeID = ChartType.Line;
            }
            else
            {
                newParameter.ChartTypeID = ChartType.Bar;
            }

            return newParameter;
        }

        /// <summary>
        /// The first failing check records its reason and returns false, so a series gets exactly
        /// one entry. In order: the series is a baro series, it has no pressure parameter, the
        /// chosen method lacks a top of casing, cable length or manual measurement, no baro
        /// location is assigned, or that baro location already failed to merge. Water column above
        /// the diver needs none of the method-specific values.
        /// </summary>
        private bool ValidateDataSeriesLocationInfoForCompensation(DataSeries dataSeries)
        {
            if (dataSeries.LocationInformation.IsBaro)
            {
                this.InvalidDataSeriesList.Add(dataSeries, AppStrings.appMsgItsABaroSerie);
            }
            else if (!dataSeries.ParameterList.HasPressureParameter())
            {
                this.InvalidDataSeriesList.Add(dataSeries, AppStrings.appMsgSerieHasNoPressureParameter);
            }
            else if ((this.BaroCompensationMethod == BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnCableLength) && (dataSeries.LocationInformation.TopOfCasing == null))
            {
                this.InvalidDataSeriesList.Add(dataSeries, AppStrings.appMsgSerieHasNoTopOfCasingDefined);
            }
            else if ((this.BaroCompensationMethod == BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnCableLength) && (dataSeries.LocationInformation.TheCableLength == null))
            {
                this.InvalidDataSeriesList.Add(dataSeries, AppStrings.appMsgSerieHasNoCableLength);
            }
            else if ((this.BaroCompensationMethod == BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement) && (dataSeries.LocationInformation.TopOfCasing == null))
            {
                this.InvalidDataSeriesList.Add(dataSeries, AppStrings.appMsgSerieHasNoTopOfCasingDefined);
            }
            else if ((this.BaroCompensationMethod == BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement) && (!this.m_manualMeasurementController.HasManualMeasurement(dataSeries.LocationInformation.ID)))
            {
                this.InvalidDataSeriesList.Add(dataSeries, AppStrings.appMsgSerieHasNoManualMeasurement);
            }
            else if ((this.BaroCompensationMethod == BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnCableLength) && (dataSeries.LocationInformation.TheCableLength == null))
            {
                this.InvalidDataSeriesList.Add(dataSeries, AppStrings.appMsgSerieHasNoCableLength);
            }
            else if ((this.BaroCompensationMethod == BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement) && (!this.m_manualMeasurementController.HasManualMeasurement(dataSeries.LocationInformation.ID)))
            {
                this.InvalidDataSeriesList.Add(dataSeries, AppStrings.appMsgSerieHasNoManualMeasurement);
            }
            else if (dataSeries.LocationInformation.BaroLocationID == null)
            {
                this.InvalidDataSeriesList.Add(dataSeries, AppStrings.appMsgSerieHasNoBaroLocationAssociated);
            }
            else if (this.m_invalidBaroLocationsAssignnedToDataSeries.ContainsKey(
                            dataSeries.LocationInformation.BaroLocationID.Value))
            {
                this.InvalidDataSeriesList.Add(
                    dataSeries, this.m_invalidBaroLocationsAssignnedToDataSeries[
                                    dataSeries.LocationInformation.BaroLocationID.Value]);
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Point counts are stored first, so SaveCompensatedDataToDatabase can sum them later. An
        /// empty diver pressure parameter, no diver/baro overlap, or a manual measurement outside
        /// the overlap then each reject the series. On success the out values carry the
        /// intersection and a status of Compensated or PartiallyCompensated.
        /// </summary>
        private bool ValidateDataSeriesParametersBeforCompensation(
            DataSeries dataSeries, out DateTime intersectionBeginsAt, out DateTime intersectionEndsAt,
            out CompensationStatus newBaroCompStatus)
        {
            newBaroCompStatus = CompensationStatus.Compensated;
            intersectionBeginsAt = DateTime.MinValue;
            intersectionEndsAt = DateTime.MinValue;

            this.AddDataPointsCountForParametersToList(dataSeries);
            if (this.CountDataPointsInParameter(dataSeries, ParameterType.DiverPressure) <= 0)
            {
                this.AddDataSeriesToInvalidList(dataSeries, AppStrings.appMsgErrTimeSeriesWithoutRecords);
                return false;
            }

            if (!this.LoggerAndBaroDataSeriesOverlap(
                    dataSeries, out intersectionBeginsAt, out intersectionEndsAt, out newBaroCompStatus))
            {
                this.AddDataSeriesToInvalidList(dataSeries, AppStrings.appMsgSeriesDoesNotOverlap);
                return false;
            }

            if (!this.ManualMeasurementInsideLoggerAndBaroDataSeries(
                    dataSeries.LocationInformation.ID, intersectionBeginsAt, intersectionEndsAt,
                    ref newBaroCompStatus))
            {
                this.AddDataSeriesToInvalidList(dataSeries, AppStrings.appMsgManualMeasurementDoesNotOverlap);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A successful merge is cached per baro location, so each location is merged once for all
        /// its series. ArgumentException from the merge marks the location invalid with its message
        /// and is not rethrown, while any other error is wrapped in CustomBLException. A missing
        /// baro location id (-1) does nothing.
        /// </summary>
        private void GetMergedBaroDataSeriesInCmH2O(DataSeries dataSeries, DataController dataController)
        {
            var locationId = dataSeries.LocationInformation.BaroLocationID ?? -1;
            if (locationId != -1 && !this.m_mergedBaroDataSeriesInCMH2OByLocation.ContainsKey(locationId))
            {
                try
                {
                    LoggerRecordCollection baroRecords = dataController.MergeDataSeriesByLocationInCmH2O(locationId);
                    this.m_mergedBaroDataSeriesInCMH2OByLocation.Add(locationId, baroRecords);
                }
                catch (ArgumentException ex)
                {
                    if (!this.m_invalidBaroLocationsAssignnedToDataSeries.ContainsKey(locationId))
                    {
                        this.m_invalidBaroLocationsAssignnedToDataSeries.Add(locationId, ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    throw new CustomBLException(AppStrings.appErrMergingDataSeries, ex);
                }
            }
        }

        private string GetMethodName(BarometricCompensationMethod barometricCompensationMethod)
        {
            string method;
            switch (barometricCompensationMethod)
            {
                case BarometricCompensationMethod.WaterColumnAboveDiver:
                    method = AppStrings.appWaterColumnAboveDiver;
                    break;
                case BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnCableLength:
                    method = AppStrings.appWaterLevelWithRespectToTopOfCasingBasedOnCableLength;
                    break;
                case BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement:
                    method = AppStrings.appWaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement;
                    break;
                case BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnCableLength:
                    method = AppStrings.appWaterLevelWithRespectToVerticalReferenceDatumBasedOnCableLength;
                    break;
                case BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement:
                    method = AppStrings.appWaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement;
                    break;
                default:
                    method = AppStrings.appWaterColumnAboveDiver;
                    break;
            }

            return method;
        }

        /// <summary>
        /// Copies the keys to an array on every call and finds the index with Utility.SearchArray,
        /// starting from jsaved. It returns the records at that position and the next one as the
        /// bounding timestamps, and sets jsaved to the found index.
        /// </summary>
        private void GetPreviousAndNextDateTimeFromAList(DateTime dateTimeLookUpValue, LoggerRecordCollection records,
                                                         out DateTime previousDateTime, out DateTime nextDateTime, ref int jsaved)
        {
            if (records.Count <= 0)
            {
                // An empty collection is rejected before any search.
                throw new ArgumentNullException("# records <= 0; private void GetPreviousAndNextDateTimeFromAList(\r\n" +
                                                "                     DateTime dateTime, LoggerRecordCollection records, out DateTime previousDateTime, out DateTime nextDateTime, ref int jsaved)");
            }

            var key = new DateTime[records.Count];
            records.Keys.CopyTo(key, 0);
            var index = Utility.SearchArray(dateTimeLookUpValue, key, jsaved);

            previousDateTime = records[index].DateTime;
            nextDateTime = records[index + 1].DateTime;
            jsaved = index;
        }

        /// <summary>
        /// Copies temperatures into a new collection in °C, converting only when the original unit
        /// is not Celsius; the copies keep only timestamps and values.
        /// </summary>
        private LoggerRecordCollection GetTemperatureFromDataSerie(DataSeries dataSeries)
        {
            var coll = new LoggerRecordCollection();

            var temperatureParameter = dataSeries.ParameterList.GetParameterByType(ParameterType.Temperature);
            var originalUnit = temperatureParameter.OriginalReference.ExportUnit;
            var originalIsCelsius = UnitConvertWrapper.UnitIsCelsius(originalUnit);
            for (var i = 0; i < temperatureParameter.Records.Count; i++)
            {
                var dt = temperatureParameter.Records[i].DateTime;
                double value;
                if (originalIsCelsius)
                {
                    value = temperatureParameter.Records[i].CurrentValue;
                }
                else
                {
                    value = UnitConvertWrapper.ConvertTemperatureToCelsius(
                           temperatureParameter.Records[i].CurrentValue, originalUnit);
                }

                var rec = new LoggerRecord(dt, value);
                coll.Add(rec);
            }

            return coll;
        }

        /// <summary>
        /// Stores counts only for parameter ids not seen yet, so the first count wins; it runs
        /// before DoCompensation adds any compensated parameter.
        /// </summary>
        private void AddDataPointsCountForParametersToList(DataSeries dataSeries)
        {
            foreach (
                var loggerParameter in
                    dataSeries.ParameterList.Where(
                        loggerParameter =>
                            !this.m_numberOfDataPointsInParameter.ContainsKey(
                                loggerParameter.ParameterID)))
            {
                this.m_numberOfDataPointsInParameter.Add(loggerParameter.ParameterID, loggerParameter.Records.Count);
            }
        }

        private int CountDataPointsInParameter(DataSeries dataSeries, ParameterType parameterType)
        {
            var parameterId = dataSeries.ParameterList.GetParameterByType(parameterType).ParameterID;
            // TryGetValue leaves 0 for an id without a stored count, which the caller treats as no
            // records.
            this.m_numberOfDataPointsInParameter.TryGetValue(parameterId, out var pointCount);
            return pointCount;
        }

        /// <summary>
        /// Intersects the diver pressure range (first and last key) with the cached baro range
        /// (first and last record): the start is the later of the two starts and the end the
        /// earlier of the two ends. For example, diver days 1–10 and baro days 3–20 give days 3–10
        /// and PartiallyCompensated, since diver data before day 3 is left out. Missing baro
        /// records, or disjoint ranges that leave a bound at MinValue, return false with
        /// Uncompensated.
        /// </summary>
        private bool LoggerAndBaroDataSeriesOverlap(
            DataSeries regularDiverDataSeries, out DateTime intersectionBeginsAt, out DateTime intersectionEndsAt,
            out CompensationStatus newBaroCompStatus)
        {
            newBaroCompStatus = CompensationStatus.Compensated;
            intersectionBeginsAt = DateTime.MinValue;
            intersectionEndsAt = DateTime.MinValue;

            var dp = regularDiverDataSeries.ParameterList.GetParameterByType(ParameterType.DiverPressure);
            var firstRegularDiverDateTime = dp.Records.FirstKey;
            var lastRegularDiverDateTime = dp.Records.LastKey;
            DateTime firstBaroDateTime;
            DateTime lastBaroDateTime;
            var locationId = regularDiverDataSeries.LocationInformation.BaroLocationID.Value;
            LoggerRecordCollection barometerRecordsInCmH2O;
            try
            {
                if (this.m_mergedBaroDataSeriesInCMH2OByLocation.ContainsKey(
                        locationId))
                {
                    barometerRecordsInCmH2O = this.m_mergedBaroDataSeriesInCMH2OByLocation[locationId];
                }
                else
                {
                    // Thrown only to reach the catch below, which reports the missing cache entry
                    // as no overlap.
                    throw new ArgumentException();
                }
            }
            catch (ArgumentException)
            {
                newBaroCompStatus = CompensationStatus.Uncompensated;
                return false;
            }

            firstBaroDateTime = barometerRecordsInCmH2O[0].DateTime;
            lastBaroDateTime = barometerRecordsInCmH2O[barometerRecordsInCmH2O.Count - 1].DateTime;

            // we calculate the intersection
            if ((firstRegularDiverDateTime >= firstBaroDateTime) && (firstRegularDiverDateTime <= lastBaroDateTime))
            {
                // The first time stamp (DiverPressure'sFirstRecordsTimestamp) of the data
                // loaded into the application from the diver is within the range of the
                // downloaded barometric data entity representing the data
                // from the barometer that was downloaded into the database
                // with the same file.
                intersectionBeginsAt = firstRegularDiverDateTime;
            }
            else if ((firstBaroDateTime >= firstRegularDiverDateTime) && (firstBaroDateTime <= lastRegularDiverDateTime))
            {
                // The first time stamp of the downloaded barometric data is within
                // the start and end time stamps for the data loaded in from the logger.
                intersectionBeginsAt = firstBaroDateTime;
            }
            if ((lastRegularDiverDateTime >= firstBaroDateTime) && (lastRegularDiverDateTime <= lastBaroDateTime))
            {
                // The second time stamp (DiverPressure'sLastRecordsTimestamp) of the data
                // loaded into the application from the diver is within the range of the
                // downloaded barometric data entity representing the data
                // from the barometer that was downloaded into the database
                // with the same file.
                intersectionEndsAt = lastRegularDiverDateTime;
            }
            else if ((lastBaroDateTime >= firstRegularDiverDateTime) && (lastBaroDateTime <= lastRegularDiverDateTime))
            {
                // The second time stamp of the downloaded barometric data
                // is within the start and end time stamps for the data loaded in from the logger.
                intersectionEndsAt = lastBaroDateTime;
            }

            if ((intersectionBeginsAt == DateTime.MinValue) || (intersectionEndsAt == DateTime.MinValue))
            {
                newBaroCompStatus = CompensationStatus.Uncompensated;
                return false;
            }

            // Any diver data outside the intersection makes the result partial; baro data outside
            // it does not matter.
            if ((firstRegularDiverDateTime < intersectionBeginsAt) || (lastRegularDiverDateTime > intersectionEndsAt))
            {
                newBaroCompStatus = CompensationStatus.PartiallyCompensated;
            }

            return true;
        }
        
        /// <summary>
        /// Only the two manual-measurement methods check anything here. Their default manual
        /// measurement must fall within the intersection, bounds included, or the status becomes
        /// Uncompensated. Otherwise the status from the overlap check stays as it is.
        /// </summary>
        private bool ManualMeasurementInsideLoggerAndBaroDataSeries(
            int locationId, DateTime intersectionBeginsAt, DateTime intersectionEndsAt, ref CompensationStatus newBaroCompStatus)
        {
            if ((this.BaroCompensationMethod == BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement) || (this.BaroCompensationMethod == BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement))
            {
                var manual = this.m_manualMeasurementController.GetDefaultManualMeasurement(locationId);
                var manualMeasurementTime = new DateTime(
                    manual.Date.Year, manual.Date.Month,
                    manual.Date.Day, manual.Time.Hour, manual.Time.Minute, manual.Time.Second);
                if ((manualMeasurementTime < intersectionBeginsAt) || (manualMeasurementTime > intersectionEndsAt))
                {
                    // Compensation has failed (not merely partially).
                    newBaroCompStatus = CompensationStatus.Uncompensated;
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
