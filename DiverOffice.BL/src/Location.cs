/*
 * Represents a location record: its ids, name, barometric role, length values, logger settings and
 * field-visit settings, plus the column names the data layer uses for location lists. Every
 * constructor except the parameterless one routes through SetUpLocation. SetUpLocation copies some
 * ValueUnit arguments into new instances and keeps other references as given. Derived getters
 * choose which cable length applies and map a ValueUnit's export unit to a unit id through the
 * ApplicationUnitController singleton. An actions table pairs localized labels with short names
 * for a combobox.
 */
using System;
using System.Data;
using DiverOffice.DB;

namespace DiverOffice.BL
{
    public class Location
    {
        /// <summary>
        /// Placeholder used for both ID and ProjectID by the parameterless and name-only
        /// constructors.
        /// </summary>
        private const int INVALIDLOCATIONID = -1;

        #region Column names of the location list (IDataDB.GetLocationList)
        public const string COL_LOCATION_ID = "location_id";
        public const string COL_LOCATION = "location";
        public const string COL_BARO_LOCATION_ID = "baro_location_id";
        public const string COL_LENGTH_UNIT_ID = "length_unit_id";
        public const string COL_IS_BARO = "is_baro";
        public const string COL_TOP_OF_CASING = "top_of_casing";
        public const string COL_CABLE_LENGTH = "cable_length";
        public const string COL_CALCULATED_CABLE_LENGTH = "calculated_cable_length";
        public const string COL_USE_CALCULATED_CABLE_LENGTH = "use_calculated_cable_length";
        public const string COL_DIVER_FIELD_MANUALMEASUREMENT_DIFFERENCE = "Diver_manualmeasurement_difference";
        public const string COL_DIVER_FIELD_SEQUENCE_NUMBER = "field_sequence_number";
        public const string COL_DIVER_FIELD_SAMPLE_RATE = "field_sample_rate";
        public const string COL_DIVER_FIELD_SAMPLE_MODE = "field_sample_mode";
        public const string COL_DIVER_FIELD_ACTION_DIVER = "field_action_diver";
        public const string COL_DIVER_FIELD_UNIT_ID = "field_length_unit_id";
        public const string COL_DIVER_FIELD_MAXIMUM_OFFSET_TIME = "field_max_project_time_and_diver_time_difference";
        public const string COL_DIVER_FIELD_INSTRUCTIONS = "field_instructions";
        public const string COL_DIVER_FIELD_NOTES = "field_notes";
        #endregion
        /// <summary>
        /// Backing field for BaroLocationID, whose getter enforces the barometric rule.
        /// </summary>
        private int? m_baroLocationID;
        private string m_name;
        /// <summary>
        /// Backing field for CalculatedCableLength; its setter also adjusts
        /// UseCalculatedCableLength.
        /// </summary>
        private ValueUnit m_calculated_cableLength = null;                

        #region Attributes
        /// <summary>
        /// Fetches the unit controller singleton on every access instead of holding a reference.
        /// </summary>
        private ApplicationUnitController applicationUnitController => ApplicationUnitController.GetInstance();
        #endregion

        #region init
        /// <summary>
        /// Builds an empty location. LoggerSettings stays null, CalculatedCableLength is null and
        /// DiverFieldSyncClockAndRestartAfterDownload is 0.
        /// </summary>
        public Location()
        {
            ID = INVALIDLOCATIONID;
            ProjectID = INVALIDLOCATIONID;
            m_baroLocationID = null;
            Name = "";
            IsBaro = false;
            TopOfCasing = null;
            CableLength = null;
            DiverFieldMaxManualMeasurementAndDiverDifference = null;
            DiverFieldSequenceNumber = null;
            DiverFieldActionDiver = "";
            DiverFieldSampleRate = "";
            DiverFieldSampleMethod = "";
            DiverFieldInstructions = "";
            DiverFieldNotes = "";
            DiverFieldMaxProjectTimeAndDiverTimeDifference = null;
        }
               
        /// <summary>
        /// All values go through SetUpLocation. DiverFieldSyncClockAndRestartAfterDownload has no
        /// parameter here and stays 0.
        /// </summary>
        public Location(int id, int projectID, string name, int? baroLocationID, 
            bool isBaro, 
            ValueUnit topOfCasing, ValueUnit cableLength, ValueUnit calculatedCableLength, bool useCalculatedCableLength,
            LocationLoggerSettings loggerSettings, ValueUnit diverManualmeasurementDifference, 
            int? fieldSequenceNumber, 
            double? maxProjectTimeAndDiverTimeDifference, string diverFieldActionDiver, string diverFieldSampleRate,
            string diverFieldSampleMethod, string diverFieldInstructions, string diverFieldNotes)
        {
            SetUpLocation(id, projectID, name, baroLocationID, 
                          isBaro, 
                          topOfCasing, cableLength, calculatedCableLength, useCalculatedCableLength,
                          loggerSettings, diverManualmeasurementDifference, 
                          fieldSequenceNumber, 
                          maxProjectTimeAndDiverTimeDifference, diverFieldActionDiver, 
                          diverFieldSampleRate, diverFieldSampleMethod, 
                          diverFieldInstructions, diverFieldNotes);
        }

        /// <summary>
        /// Top of casing, cable length and the manual-measurement difference get new ValueUnit
        /// objects, but LoggerSettings and CalculatedCableLength are the same references as in the
        /// source. Reading BaroLocationID from a source that is barometric and has a baro id throws
        /// here.
        /// </summary>
        public Location(Location location)
        {
            SetUpLocation(location.ID, location.ProjectID, location.Name, location.BaroLocationID,
                          location.IsBaro,
                          location.TopOfCasing, location.CableLength, location.CalculatedCableLength, location.UseCalculatedCableLength,
                          location.LoggerSettings, location.DiverFieldMaxManualMeasurementAndDiverDifference,                          
                          location.DiverFieldSequenceNumber,   
                          location.DiverFieldMaxProjectTimeAndDiverTimeDifference,
                          location.DiverFieldActionDiver,                                                   
                          location.DiverFieldSampleRate, location.DiverFieldSampleMethod,
                          location.DiverFieldInstructions, location.DiverFieldNotes);
            // Set separately because SetUpLocation has no parameter for it.
            DiverFieldSyncClockAndRestartAfterDownload = location.DiverFieldSyncClockAndRestartAfterDownload;
        }

        /// <summary>
        /// Creates a location from only a name and a barometric flag. The ids are placeholders, all
        /// lengths are null, LoggerSettings is a fresh default object and the field action is
        /// "None".
        /// </summary>
        public Location(string locationName, bool IsBaro)
        {
            SetUpLocation(INVALIDLOCATIONID, INVALIDLOCATIONID, locationName, null,
                          IsBaro, 
                          null, null, null, false, 
                          new LocationLoggerSettings(), null, null, null,                          
                          "None", 
                          "", "T   ", "", "");
        }
        /// <summary>
        /// Order matters here: UseCalculatedCableLength is assigned before CalculatedCableLength,
        /// so passing a null calculated length turns the flag off even when true was passed.
        /// </summary>
        private void SetUpLocation(int id, int projectID, string name, int? baroLocationID,
                          bool isBaro,
                          ValueUnit topOfCasing, ValueUnit cableLength, ValueUnit calculatedCableLength, bool useCalculatedCableLength,
                          LocationLoggerSettings loggerSettings, ValueUnit diverManualmeasurementDifference,
                          int? diverFieldSequenceNumber, double? maxProjectTimeAndDiverTimeDifference,
                          string diverFieldActionDiver,
                          string diverFieldSampleRate, string diverFieldSampleMethod,
                          string diverFieldInstructions, string diverFieldNotes)
        {
            ID = id;
            ProjectID = projectID;
            // Name goes through its trimming setter, so a null name throws here.
            Name = name;
            // The setter stores the baro id without checking IsBaro; the rule is enforced only
            // when the getter is read.
            BaroLocationID = baroLocationID;
            IsBaro = isBaro;

            if (topOfCasing != null)
                TopOfCasing = new ValueUnit(topOfCasing);
            else
                TopOfCasing = null;

            if (cableLength != null)
                CableLength = new ValueUnit(cableLength);
            else
                CableLength = null;

            LoggerSettings = loggerSettings;

            UseCalculatedCableLength = useCalculatedCableLength;

            CalculatedCableLength = calculatedCableLength;

            DiverFieldSequenceNumber = diverFieldSequenceNumber;
            DiverFieldActionDiver = diverFieldActionDiver;
            DiverFieldSampleRate = diverFieldSampleRate;
            DiverFieldSampleMethod = diverFieldSampleMethod;
            DiverFieldInstructions = diverFieldInstructions;
            DiverFieldNotes = diverFieldNotes;
            DiverFieldMaxProjectTimeAndDiverTimeDifference = maxProjectTimeAndDiverTimeDifference;
            if (diverManualmeasurementDifference != null)
                DiverFieldMaxManualMeasurementAndDiverDifference = new ValueUnit(diverManualmeasurementDifference);
            else
                DiverFieldMaxManualMeasurementAndDiverDifference = null;
        }
        #endregion
        
        /// <summary>
        /// Maximum name length of 20 characters. The Name setter does not check it, so callers must
        /// enforce it.
        /// </summary>
        public static int MaxLocationLength
        {
            get { return 20; }
        }

        public int ID { get; set; }

        public LocationLoggerSettings LoggerSettings { get; set; }

        public string Name
        {
            get { return m_name; }
            // Leading and trailing whitespace is removed; for example, " P1 " is stored as "P1". A
            // null value throws NullReferenceException.
            set { m_name = value.Trim(); }
        }

        public bool IsBaro { get; set; }

        public int ProjectID{ get; set; }

        /// <summary>
        /// A barometric location must not reference another barometric location. The getter throws
        /// a plain Exception when IsBaro is true and an id is stored; otherwise it returns null or
        /// the id.
        /// </summary>
        public int? BaroLocationID
        {
            get
            {
                if (IsBaro && m_baroLocationID.HasValue)
                    throw new Exception();
                else
                    return m_baroLocationID;
            }
            set { m_baroLocationID = value; }
        }

        public ValueUnit TopOfCasing { get; set; }

        public ValueUnit CableLength { get; set; }

        /// <summary>
        /// Effective cable length: the calculated value when it is enabled and present, otherwise
        /// the entered CableLength. For example, with the flag on but no calculated value,
        /// CableLength is returned.
        /// </summary>
        public ValueUnit TheCableLength
        {
            get
            {
                if (UseCalculatedCableLength && CalculatedCableLength != null)
                    return CalculatedCableLength;
                else
                    return CableLength;
            }
        }

        public ValueUnit CalculatedCableLength 
        { 
            get 
            {
                return m_calculated_cableLength;
            }         
            // Setting null also clears UseCalculatedCableLength, so this setter never leaves the
            // flag on without a value; setting a value does not turn the flag on.
            set 
            {
                if (value == null)
                {
                    UseCalculatedCableLength = false;
                }
                m_calculated_cableLength = value;
            }
        }

        public bool UseCalculatedCableLength { get; set; }

        /// <summary>
        /// Takes the first non-null of TopOfCasing, CableLength and CalculatedCableLength, in that
        /// order, and looks up its ExportUnit among the length units; returns null when all three
        /// are null. It reads CableLength directly, not TheCableLength.
        /// </summary>
        public int? LengthUnitID
        {
            get
            {
                if (TopOfCasing != null)
                    return applicationUnitController.LengthUnits.GetApplicationUnit(TopOfCasing.ExportUnit).UnitID;
                else
                    if (CableLength != null)
                        return applicationUnitController.LengthUnits.GetApplicationUnit(CableLength.ExportUnit).UnitID;
                    else
                        if (CalculatedCableLength != null)
                            return applicationUnitController.LengthUnits.GetApplicationUnit(CalculatedCableLength.ExportUnit).UnitID;
                        else
                            return null; // No unit found
            }
        }

        public int? DiverFieldSequenceNumber { get; set; }
        public string DiverFieldSampleRate { get; set; }
        public string DiverFieldSampleMethod { get; set; }
        /// <summary>
        /// Not set by SetUpLocation; only the copy constructor carries it over.
        /// </summary>
        public double DiverFieldSyncClockAndRestartAfterDownload { get; set; }
        public ValueUnit DiverFieldMaxManualMeasurementAndDiverDifference { get; set; }
        public double? DiverFieldMaxProjectTimeAndDiverTimeDifference { get; set; }
        public string DiverFieldActionDiver { get; set; }
        public string DiverFieldInstructions { get; set; }
        public string DiverFieldNotes { get; set; }

        /// <summary>
        /// Unit id of the manual-measurement difference, looked up by its ExportUnit; null when
        /// that value is absent.
        /// </summary>
        public int? DiverFieldLengthUnitID
        {
            get
            {
                if (DiverFieldMaxManualMeasurementAndDiverDifference != null)
                    return applicationUnitController.LengthUnits.GetApplicationUnit(DiverFieldMaxManualMeasurementAndDiverDifference.ExportUnit).UnitID;
                else
                    return null; // No unit found
            }
        }

        /// <summary>
        /// Builds a new two-column table on each call: gui_name holds the localized label from
        /// AppStrings, and short_name holds a fixed key. "None" equals the default action given by
        /// the name-only constructor.
        /// </summary>
        private DataTable CreateDataTableActions()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("gui_name", typeof(string));
            dt.Columns.Add("short_name", typeof(string));
            dt.Rows.Add(AppStrings.appComboboxActionNone, "None");
            dt.Rows.Add(AppStrings.appComboboxActionRestartExistingDiver, "RestartDiver");
            dt.Rows.Add(AppStrings.appComboboxActionReprogramExistingDiver, "ReprogramExistingDiver");
            dt.Rows.Add(AppStrings.appComboboxActionReplaceExistingDiver, "ReplaceExistingDiver");
            dt.Rows.Add(AppStrings.appComboboxActionInstallNewDiver, "InstallNewDiver");
            return dt;
        }

        /// <summary>
        /// Each read returns a fresh table, so changes to one result do not affect the next.
        /// </summary>
        public System.Data.DataTable DiverFieldActionItems
        {
            get
            {
                return this.CreateDataTableActions();
            }
        }
    }
}
