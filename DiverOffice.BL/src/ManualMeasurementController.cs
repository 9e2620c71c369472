/*
 * Manages a location's manual measurements: it reads, adds, updates and deletes them through the
 * IDataDB from DataDBController, chooses which one is the default reference, and reads live values
 * from the connected logger. It is a shared instance created on the first GetInstance call,
 * holding the logger, unit and database controllers it obtains at construction. Choosing a default
 * is gated by a license flag, except while DeleteManualMeasurement moves the default away from a
 * measurement it is about to delete, which it signals through m_isDeletingMM. Dispose also
 * disposes those controllers and clears the shared instance.
 */
using System;
using System.Data;
using DiverOffice.DB;

namespace DiverOffice.BL
{
    public class ManualMeasurementController : IDisposable
    {
        #region Attributes

        private static ManualMeasurementController manualMeasurementController;

        /// <summary>
        /// Set by ReadActualValues or ClearActualValues; ActualValues dereferences it, so one of
        /// them must run first.
        /// </summary>
        private ActualValueCollection actualValueCollection;

        private ApplicationUnitController applicationUnitController;

        private IDataDB db;

        private LoggerController loggerController;

        /// <summary>
        /// True only between DeleteManualMeasurement picking a new default and
        /// SetDefaultManualMeasurement clearing it, which lets the default move without the license
        /// feature.
        /// </summary>
        private bool m_isDeletingMM;

        #endregion

        #region Constructors

        protected ManualMeasurementController()
        {
            loggerController = LoggerController.GetInstance();
            applicationUnitController = ApplicationUnitController.GetInstance();
            db = DataDBController.GetInstance().IDataDB;
        }

        #endregion

        #region Properties

        public DataTable ActualValues => actualValueCollection.DTActualData;

        public ApplicationUnit LengthUnit => applicationUnitController.CurrentApplicationUnits.LengthUnit;

        #endregion

        #region Functions

        public static void DisposeInstanceIfExists()
        {
            if (manualMeasurementController != null)
            {
                manualMeasurementController.Dispose();
                manualMeasurementController = null;
            }
        }

        public static ManualMeasurementController GetInstance()
        {
            if (manualMeasurementController == null)
            {
                manualMeasurementController = new ManualMeasurementController();
            }

            // Fetches the unit controller again from ApplicationUnitController.GetInstance when
            // its LengthUnits is null.
            if (manualMeasurementController.applicationUnitController.LengthUnits == null)
            {
                manualMeasurementController.applicationUnitController = ApplicationUnitController.GetInstance();
            }

            return manualMeasurementController;
        }

        public void ClearActualValues()
        {
            actualValueCollection = new ActualValueCollection(0);
        }

        /// <summary>
        /// Converts each row's measurement_value, in place, from the unit given by length_unit_id
        /// to the application length unit. Rows whose value does not parse as a double under the
        /// current culture are deleted from the table.
        /// </summary>
        public void ConvertValuesToApplicationUnits(DataTable dataTableManualMeasurement)
        {
            if (dataTableManualMeasurement != null)
            {
                var numberOfRows = dataTableManualMeasurement.Rows.Count;
                var applicationUnitController = ApplicationUnitController.GetInstance();
                for (var i = 0; i < numberOfRows; i++)
                {
                    if (double.TryParse(dataTableManualMeasurement.Rows[i]["measurement_value"].ToString(),
                        out var value))
                    {
                        var idAppUnit = int.Parse(dataTableManualMeasurement.Rows[i]["length_unit_id"].ToString());
                        using (var appUnit = applicationUnitController.LengthUnits.GetApplicationUnit(idAppUnit))
                        {
                            var valueUnit = UnitConvertWrapper.ConvertValueUnitToApplicationUnit(value,
                                appUnit.ExportName, ParameterType.Length);
                            dataTableManualMeasurement.Rows[i]["measurement_value"] = valueUnit.Value;
                        }
                    }
                    else
                    {
                        dataTableManualMeasurement.Rows[i].Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Before the database delete, it checks whether the location has more than one measurement
        /// and the one being deleted is marked use_to_reference. If so, the default moves to the
        /// table's last row, or to the second-to-last row when the deleted row is itself last. For
        /// example, with IDs 4, 7 and 9, deleting default 9 makes 7 the default, while deleting
        /// default 4 makes 9 the default. A sole or non-default measurement is simply deleted.
        /// </summary>
        public bool DeleteManualMeasurement(int measurementID, int locationId)
        {
            var localDataTable = GetManualMeasurement(locationId);
            var count = localDataTable.Rows.Count;

            if (count > 1)
            {
                foreach (DataRow item in localDataTable.Rows)
                {
                    var measurementIdOfDtRow = Convert.ToInt32(item["measurement_id"]);
                    if (measurementIdOfDtRow == measurementID)
                    {
                        var isBaroSwitchChosen = (bool) item["use_to_reference"];
                        if (!isBaroSwitchChosen)
                        {
                            break;
                        }

                        m_isDeletingMM = true;
                        if (localDataTable.Rows[count - 1] != item)
                        {
                            SetDefaultManualMeasurement(Convert.ToInt32(
                                localDataTable.Rows[count - 1]["measurement_id"]), locationId);
                        }
                        else
                        {
                            SetDefaultManualMeasurement(
                                Convert.ToInt32(localDataTable.Rows[count - 2]["measurement_id"]), locationId);
                        }

                        break;
                    }
                }
            }

            return db.DeleteManualMeasurement(measurementID);
        }

        /// <summary>
        /// Disposes the controllers this instance obtained, which are shared instances used by
        /// other code, and clears the static field so the next GetInstance builds a new controller.
        /// </summary>
        public void Dispose()
        {
            if (applicationUnitController != null)
            {
                applicationUnitController.Dispose();
                applicationUnitController = null;
            }

            if (loggerController != null)
            {
                loggerController.Dispose();
                loggerController = null;
            }

            if (db != null)
            {
                db.Dispose();
                db = null;
            }

            actualValueCollection = null;
            manualMeasurementController = null;
        }

        public int ExistsManualMeasurement(DateTime dateTime, int locationID)
        {
            return db.ExistsManualMeasurement(dateTime, locationID);
        }

        /// <summary>
        /// With the license feature it uses the database's marked default, otherwise the row from
        /// GetLastManualMeasurement. With no rows the result is a fresh ManualMeasurement whose
        /// MeasurementID is -1, which HasManualMeasurement relies on.
        /// </summary>
        public ManualMeasurement GetDefaultManualMeasurement(int locationId)
        {
            DataTable dataTable;
            if (ApplicationController.License?.EnableUserSelectableManualMeasurementForBaroComp ?? false)
            {
                dataTable = db.GetDefaultManualMeasurement(locationId);
            }
            else
            {
                dataTable = db.GetLastManualMeasurement(locationId);
            }

            ManualMeasurement manualMeasurement;

            if (dataTable.Rows.Count > 0)
            {
                manualMeasurement = new ManualMeasurement(dataTable.Rows[0]);
            }
            else
            {
                manualMeasurement = new ManualMeasurement();
            }

            return manualMeasurement;
        }

        public DataTable GetManualMeasurement(int locationID)
        {
            var dataTable = new DataTable();
            db.GetManualMeasurement(locationID, dataTable);
            return dataTable;
        }

        /// <summary>
        /// Returns null when nothing is stored at the timestamp. Date and Time are set to the
        /// requested timestamp rather than read from the row, and approved counts only when the
        /// column holds boolean true.
        /// </summary>
        public ManualMeasurement GetManualMeasurementAtTimeStamp(int locationID, DateTime timestamp)
        {
            var datatable = new DataTable();
            db.GetManualMeasurement(locationID, timestamp, datatable);
            var manualMeasurement = new ManualMeasurement();
            if (datatable.Rows.Count <= 0)
            {
                return null;
            }

            manualMeasurement.LocationID = locationID;
            manualMeasurement.Date = timestamp;
            manualMeasurement.Time = timestamp;
            int.TryParse(datatable.Rows[0]["measurement_id"].ToString(), out var measurementId);
            manualMeasurement.MeasurementID = measurementId;
            manualMeasurement.Value = (decimal) datatable.Rows[0]["measurement_value"];
            manualMeasurement.LengthUnitID = (int) datatable.Rows[0]["length_unit_id"];
            manualMeasurement.Approved = datatable.Rows[0]["approved"] is bool approved && approved;
            return manualMeasurement;
        }

        public int GetNumberOfManualMeasurements(int locationId)
        {
            return db.GetNumberOfManualMeasurements(locationId);
        }

        public bool HasManualMeasurement(int locationId)
        {
            if (GetDefaultManualMeasurement(locationId).MeasurementID == -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the logger connection before downloading. The first channel-count values take
        /// their parameter type from the logger type and get even Sequence numbers; the rest keep
        /// their own type and get odd numbers. For example, with 3 channels and 5 values, indices
        /// 0-2 get 0, 2, 4 and indices 3-4 get 1, 3. All values are converted to application units.
        /// </summary>
        public void ReadActualValues()
        {
            loggerController.GetTypeIDLoggerUnchangableInfoAndInitialLoggerConnection();
            actualValueCollection = loggerController.DownloadActualData();
            for (var i = 0; i < actualValueCollection.Count; i++)
            {
                if (i < loggerController.GetLoggerNumberOfChannels())
                {
                    var parameterType = Logger.GetParameterType(loggerController.TypeID, i);
                    actualValueCollection[i].ParameterValueUnit =
                        UnitConvertWrapper.ConvertValueUnitToApplicationUnit(
                            actualValueCollection[i].ParameterValueUnit, parameterType);
                    actualValueCollection[i].ParameterType = parameterType;
                    actualValueCollection[i].Sequence = i * 2;
                }
                else
                {
                    actualValueCollection[i].ParameterValueUnit =
                        UnitConvertWrapper.ConvertValueUnitToApplicationUnit(
                            actualValueCollection[i].ParameterValueUnit, actualValueCollection[i].ParameterType);
                    actualValueCollection[i].Sequence =
                        (i - loggerController.GetLoggerNumberOfChannels()) * 2 + 1;
                }
            }
        }

        /// <summary>
        /// Combines the calendar date of Date with the clock time of Time, to whole seconds. A
        /// MeasurementID of 0 or more means an existing row, which is updated unless Approved; an
        /// approved one returns false without touching the database. Any other ID adds a new row.
        /// </summary>
        public bool SaveAndEditManualMeasurement(ManualMeasurement manualMeasurement)
        {
            var measurementId = manualMeasurement.MeasurementID;
            var dateTime = new DateTime(
                manualMeasurement.Date.Year, manualMeasurement.Date.Month, manualMeasurement.Date.Day,
                manualMeasurement.Time.Hour, manualMeasurement.Time.Minute, manualMeasurement.Time.Second);
            var value = manualMeasurement.Value;
            var lengthUnitId = manualMeasurement.LengthUnitID;
            if (manualMeasurement.MeasurementID >= 0)
            {
                if (manualMeasurement.Approved)
                {
                    return false;
                }

                return db.UpdateManualMeasurement(measurementId, value, dateTime, lengthUnitId);
            }

            try
            {
                return db.AddManualMeasurement(manualMeasurement.LocationID, value, dateTime, lengthUnitId);
            }
            catch (DataBaseFullDBException ex)
            {
                // A full database surfaces as DataBLException with the localized message, and the
                // original exception is kept as the inner exception.
                throw new DataBLException(AppStrings.appMsgDatabaseFullMessage, ex);
            }
        }

        /// <summary>
        /// IDs of 0 or less are ignored. The flag is cleared on every call, so it covers only the
        /// single call that DeleteManualMeasurement makes.
        /// </summary>
        public void SetDefaultManualMeasurement(int manualMeasurementId, int locationId)
        {
            if (manualMeasurementId > 0)
            {
                var hasProFeature = ApplicationController.License?.EnableUserSelectableManualMeasurementForBaroComp ?? false;
                if (m_isDeletingMM || hasProFeature)
                {
                    db.SetDefaultManualMeasurement(manualMeasurementId, locationId);
                }
                else
                {
                    throw new CustomBLException(AppStrings.appErrMsgFunctionNotAvaliableOnThisVersion);
                }
            }

            m_isDeletingMM = false;
        }

        /// <summary>
        /// Unlike SaveAndEditManualMeasurement, this passes Date unchanged, skips the Approved
        /// check and ignores the database result.
        /// </summary>
        public void UpdateManualMeasurements(ManualMeasurement manualMeasurement)
        {
            db.UpdateManualMeasurement(manualMeasurement.MeasurementID, manualMeasurement.Value,
                manualMeasurement.Date, manualMeasurement.LengthUnitID);
        }

        #endregion
    }
}
