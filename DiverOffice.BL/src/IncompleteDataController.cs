/*
 * Checks the range and reference values of pressure and conductivity parameters read from a logger
 * file, works out the logger type from the serial information, and fills in what is missing or
 * invalid from the database, stored diver settings, values held in memory, the DAT file, or the
 * user. One shared controller is reached through GetInstance. CheckTypeID writes the type digits
 * into the serial string. CheckRangeReference lets NeedAskUser mark invalid references and queue
 * range requests in RequestTypeArray and CurrentRequestData, then lets ValidateRangeAndReference
 * pick where the ranges come from. When the user must decide, AskUserDiverTypeId is raised and
 * CurrentRequestData and CloseDirectly are read back afterwards, while Clear resets the per-file
 * state and IniWriter separately wraps the Windows profile-string API.
 */
using System;
using System.Collections;
using System.Data;
using ZenraTor.Units;
using DiverOffice.DB;

namespace DiverOffice.BL {
    /// <summary>
    /// Sjekker rangen og reference når man skal laste en fil.
    /// De tingene som mangler fra fil vil bli lagt til.
    /// </summary>
    public class IncompleteDataController : IDisposable {
        #region Private members

        /// <summary>
        /// The shared instance handed out by GetInstance; null until the first call and again after
        /// Dispose or DisposeInstanceIfExists.
        /// </summary>
        private static IncompleteDataController m_incompleteDataController;
        /// <summary>
        /// Database access taken from the DataDBController singleton when the controller is built;
        /// every lookup in this class goes through it, and Dispose disposes it and drops the
        /// reference.
        /// </summary>
        private IDataDB m_dataDB;
        #endregion Private members

        #region Constructors
        /// <summary>
        /// Protected so callers go through GetInstance; starts with empty request lists, a fresh
        /// RequestData and an empty Logger that later holds the ranges of the previous logger.
        /// </summary>
        protected IncompleteDataController() {
            m_dataDB = DataDBController.GetInstance().IDataDB;
            CurrentRequestData = new RequestData();
            CurrentRequestType = RequestType.Null;
            RequestTypeArray = new ArrayList();
            TypeIdFilter = new ArrayList();
            SettingsLoggerParameters = new ArrayList();
            OldLoggerData = new Logger();
            IncludeRightMemoryLoggerData = false;
            this.Location = string.Empty;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Stays -1 unless set from outside. A value of 1 or more makes ValidateRangeAndReference
        /// take the ranges straight from CurrentRequestData and stops Clear from reinitialising
        /// CurrentRequestData; CheckRangeReference sets it back to -1 when it ends.
        /// </summary>
        public int DiverTypePartNo_Id { get; set; } = -1;
        /// <summary>
        /// Read after the request step: when true, CheckRangeReference throws instead of continuing
        /// and ValidateRangeAndReference skips applying the user selection. Clear resets it to
        /// false.
        /// </summary>
        public bool CloseDirectly { get; set; }
        /// <summary>
        /// Carries the values being asked for or chosen: the type ID, range values and units, and
        /// the validity flags that NeedAskUser clears.
        /// </summary>
        public RequestData CurrentRequestData { get; set; }
        public RequestType CurrentRequestType { get; set; }
        /// <summary>
        /// Only when this is true, the file is not a DAT import and the serial number is the same,
        /// are the ranges of the previous logger in OldLoggerData reused.
        /// </summary>
        public bool IncludeRightMemoryLoggerData { get; set; }
        public string Location { get; set; }
        public Logger OldLoggerData { get; private set; }
        /// <summary>
        /// Holds boxed RequestType values in the order they were queued; duplicates are kept, one
        /// entry per parameter that needed a request.
        /// </summary>
        public ArrayList RequestTypeArray { get; }
        public ArrayList SettingsLoggerParameters { get; }
        /// <summary>
        /// Holds candidate type IDs as boxed ints when the parameter count alone cannot settle the
        /// type; exposed publicly and emptied by Clear.
        /// </summary>
        public ArrayList TypeIdFilter { get; }

        /// <summary>
        /// Raised both when the type ID is unknown and when ranges must come from the user; with no
        /// subscriber nothing is asked and the request data is used as it stands.
        /// </summary>
        public event AskUserDiverTypeIdEvent AskUserDiverTypeId;
        #endregion Properties

        #region Public methods

        /// <summary>
        /// Dispose all resources.
        /// </summary>
        public static void DisposeInstanceIfExists() {
            // Dispose also clears the static field, but it swallows exceptions; setting it null
            // here again keeps the next GetInstance from returning the disposed object even if
            // Dispose stopped early.
            if (m_incompleteDataController != null) {
                m_incompleteDataController.Dispose();
                m_incompleteDataController = null;
            }
        }

        /// <summary>
        /// Creates the controller on first use and returns that same object on every later call
        /// until it is disposed.
        /// </summary>
        public static IncompleteDataController GetInstance() {
            if (m_incompleteDataController == null) {
                m_incompleteDataController = new IncompleteDataController();
            }
            return m_incompleteDataController;
        }

        /// <summary>
        /// Checking range and references for specific parameters.
        /// </summary>
        public void CheckRangeReference(LoggerParameter[] loggerParameters, int typeId, out string warning,
                                        DATFile datFile, string serialNumber, bool differentSerialNumber) {
            // The finally block runs whether the check passes or throws, so the request state of
            // this file does not carry over into the next one.
            try {
                // Ranges are resolved only when NeedAskUser queued at least one range request;
                // invalid references alone produce a warning but no further lookup.
                if(NeedAskUser(loggerParameters, typeId, out warning)) {
                    string rangeWarning = string.Empty;
                    ValidateRangeAndReference(loggerParameters, typeId, out rangeWarning, datFile, serialNumber,
                                              differentSerialNumber);
                    // Appends any message from the range step on its own indented line after the
                    // reference warnings.
                    if(!rangeWarning.Equals(string.Empty)) {
                        warning = warning + Environment.NewLine + "      " + rangeWarning;
                    }
                    // CloseDirectly can only have become true during the request step above. The
                    // error lists one indented line per queued pressure or conductivity range
                    // request, so two pressure parameters with bad ranges give two pressure lines;
                    // type ID requests add nothing here.
                    if(CloseDirectly) {
                        FileContentErrorException ex = new FileContentErrorException();
                        ArrayList arr = RequestTypeArray;
                        int nNoOfPressure = arr.Count;
                        string strPartOfError = string.Empty;
                        for(int i = 0; i < nNoOfPressure; i++) {
                            RequestType rt = (RequestType)arr[i];
                            if(rt == RequestType.PressureRange) {
                                strPartOfError += "      " + AppStrings.appParameterPressureName + " " +
                                                 AppStrings.appMsgInvalidRange + Environment.NewLine;
                            }
                            if(rt == RequestType.ConductivityRange) {
                                strPartOfError += "      " + AppStrings.appParameterConductivityName + " " +
                                                 AppStrings.appMsgInvalidRange + Environment.NewLine;
                            }
                        }
                        ex.PartOfError = strPartOfError;

                        throw ex;
                    }
                }
            } finally {
                // When this object is the shared instance, resetting the part number first makes
                // Clear below always reinitialise CurrentRequestData.
                GetInstance().DiverTypePartNo_Id = -1;
                Clear();
            }
        }

        /// <summary>
        /// Mest brukt da det er her alt blir sjekket og diver velges
        /// hvis nødvendig
        /// </summary>
        /// <param name="serialInfo"></param>
        /// <param name="outSerialInformation"></param>
        public void CheckTypeID(string serialInfo, out string outSerialInformation) {
            // Without conductivity range or altitude unit text, a single-parameter logger never
            // matches the altitude test and a three-parameter logger always falls through to the
            // candidate list.
            CheckTypeID(serialInfo, "", "", out outSerialInformation);
        }

        /// <summary>
        /// Returns through outSerialInformation the serial text with the two characters at
        /// positions 13 and 14 replaced by the two-digit type ID. The type comes from the serial
        /// itself, then the database record for the serial number, then the parameter count with
        /// the range or altitude text, and finally the user; throws FileContentErrorException if
        /// none gives a positive, supported ID.
        /// </summary>
        public void CheckTypeID(string serialInfo, string ConductivityRange, string AltitudeUnit, out string outSerialInformation) {
            outSerialInformation = serialInfo;

            LoggerUnchangeableInformation loggerInformation = new LoggerUnchangeableInformation(serialInfo);
            // no type ID in serial number
            if(loggerInformation.TypeID <= 0) {
                // A stored type for this serial number wins over any guess from the parameter
                // count.
                int loggerTypeId = m_dataDB.GetLoggerTypeIdWithSerialNumber(loggerInformation.SerialNumber);
                if(loggerTypeId > 0) {
                    loggerInformation.TypeID = loggerTypeId;
                }
                // Counts other than 1, 2 or 3 leave the type unset and queue no candidates, so the
                // request goes out with an empty TypeIdFilter.
                if(loggerInformation.NumberOfParameters > 0 && loggerInformation.TypeID <= 0) {
                    switch(loggerInformation.NumberOfParameters) {
                        case 2:
                            // MicroLite TD
                            loggerInformation.TypeID = 10;
                            break;
                        case 1:
                            // Case-insensitive and ignores surrounding spaces, so " m sl " also
                            // matches; AltitudeUnit must not be null.
                            if(AltitudeUnit.ToUpper().Trim().Equals("M SL")) {
                                // MiniDiver w/o cond.
                                loggerInformation.TypeID = 7;
                            } else {
                                // Different Divers with only one parameter.
                                this.TypeIdFilter.Add(1);
                                this.TypeIdFilter.Add(6);
                                this.TypeIdFilter.Add(7);
                                this.TypeIdFilter.Add(13);
                            }
                            break;
                        case 3:
                            // The comparison is on the exact trimmed text, not the number, so "80"
                            // or "20.0" match none of these and the type stays open with 9, 11 and
                            // 12 as candidates.
                            if(ConductivityRange.Trim().Equals("80.00") || ConductivityRange.Trim().Equals("30.000")) {
                                loggerInformation.TypeID = 12;
                            } else if(ConductivityRange.Trim().Equals("1.413") || ConductivityRange.Trim().Equals("5.000") ||
                                      ConductivityRange.Trim().Equals("50.00")) {
                                loggerInformation.TypeID = 9;
                            } else if(ConductivityRange.Trim().Equals("20.00")) {
                                loggerInformation.TypeID = 11;
                            } else {
                                // Ikke nok informasjon til å avgjøre om det var Minitemp TD eller MDS-TD(+Conductivity) eller Microtemp eller CM20-TD eller Minitemp TD.
                                this.TypeIdFilter.Add(9);
                                this.TypeIdFilter.Add(11);
                                this.TypeIdFilter.Add(12);
                            }
                            break;
                    }
                }

                // New Ask user about diver typeID.
                if(loggerInformation.TypeID <= 0) {
                    // Request data is reset before asking so values left from an earlier file
                    // cannot answer it; the request is also recorded in RequestTypeArray so
                    // IsRequestTypeGiven reports it.
                    CurrentRequestData.InitializeData();
                    this.CurrentRequestType = RequestType.Typeid;
                    RequestTypeArray.Add(RequestType.Typeid);

                    RunAskForTypeId();
                    // Whatever TypeId the request data holds after the event is taken, whether or
                    // not any handler answered.
                    loggerInformation.TypeID = CurrentRequestData.TypeId;
                }
                // Hvis vi fortsatt ikke har fått LoggerTypeid så skal en Exception kastes.
            }
            // Reached on every path, including a type found in the serial, so an unsupported type
            // read from the file is also rejected.
            if(loggerInformation.TypeID <= 0) {
                throw new FileContentErrorException() { PartOfError = "     " + AppStrings.appMsgWithoutTypeId };
            }
            if(!LoggerController.GetInstance().IsLoggerTypeSupported(loggerInformation.TypeID)) {
                throw new FileContentErrorException() { PartOfError = "     " + AppStrings.appMsgDiverNotSupported };
            }

            if(loggerInformation.TypeID > 0) {
                // Example: type 7 becomes "07" and replaces the characters at positions 13 and 14;
                // serialInfo needs at least 15 characters or Substring throws.
                string twodigittype = loggerInformation.TypeID.ToString("D2");
                serialInfo = serialInfo.Substring(0, 13) + twodigittype + serialInfo.Substring(15);
            }

            // Serial number is set with typeID.
            outSerialInformation = serialInfo;
        } // End of CheckTypeID()

        /// <summary>
        /// Clear arrays and variables when open a consecutive file.
        /// </summary>
        public void Clear() {
            // A part number of 1 or more means CurrentRequestData already holds the chosen ranges,
            // so they are kept for the next file.
            if(DiverTypePartNo_Id < 1) {
                CurrentRequestData.InitializeData();
            }
            CurrentRequestType = RequestType.Null;
            CloseDirectly = false;
            // The lists are emptied in place because the properties have no setters, so callers
            // holding these ArrayList objects see the cleared contents.
            RequestTypeArray.Clear();
            TypeIdFilter.Clear();
            SettingsLoggerParameters.Clear();
            this.Location = string.Empty;
        }

        /// <summary>
        /// Empties the state, disposes the database access and clears the shared instance so the
        /// next GetInstance builds a new controller. Any exception is caught and ignored, leaving
        /// every step after the throwing one undone.
        /// </summary>
        public void Dispose() {
            try {
                CurrentRequestData = null;
                CurrentRequestType = RequestType.Null;
                OldLoggerData = null;
                RequestTypeArray.Clear();
                TypeIdFilter.Clear();
                SettingsLoggerParameters.Clear();

                m_dataDB.Dispose();
                m_dataDB = null;
                m_incompleteDataController = null;
            } catch(Exception) {
            }
        }

        /// <summary>
        /// Get all type of Loggers in database.
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllLoggerTypes() {
            // Passes straight through to the database layer; the table layout is whatever IDataDB
            // returns.
            return m_dataDB.GetAllLoggerTypes();
        }

        /// <summary>
        /// Get range for parameters from a sepcific type.
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public DataTable GetAllLoggerTypes(int typeId) {
            return m_dataDB.GetAllLoggerTypes(typeId);
        }

        /// <summary>
        /// Get range for parameters from a sepcific parameterType and type id.
        /// </summary>
        /// <param name="typeId"></param>
        /// <param name="parameterType"></param>
        /// <returns></returns>
        public DataTable GetRangeWithTypeIdAndParameterType(int typeId, int parameterType) {
            // Rows returned here must have a "range" and a "parameter_unit" column, since
            // ValidateReferenceRange reads both by name.
            return m_dataDB.GetRangeWithTypeIdAndParameterType(typeId, parameterType);
        }

        /// <summary>
        /// Check if a request have been given.
        /// </summary>
        /// <param name="requestType"></param>
        /// <returns></returns>
        public bool IsRequestTypeGiven(RequestType requestType) {
            // Scans the whole list without stopping early; true if at least one entry equals
            // requestType, false for an empty list.
            bool result = false;

            int length = RequestTypeArray.Count;
            for(int i = 0; i < length; i++) {
                if((RequestType)RequestTypeArray[i] == requestType) {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Will be called from outside to load parameters for get saving.
        /// </summary>
        /// <returns></returns>
        public LoggerParameter[] MakeSettingLoggerParameters() {
            // Entries that are not LoggerParameter become null in the result through the as cast;
            // an empty list gives an empty array.
            int nLoggerParameters = SettingsLoggerParameters.Count;
            LoggerParameter[] loggerParameters = new LoggerParameter[nLoggerParameters];

            for(int i = 0; i < nLoggerParameters; i++) {
                LoggerParameter loggerParameter = SettingsLoggerParameters[i] as LoggerParameter;
                loggerParameters[i] = loggerParameter;
            }
            return loggerParameters;
        }

        /// <summary>
        /// Checks references and ranges of the parameters. Registers the ranges that must be requested from the user.
        /// </summary>
        public bool NeedAskUser(LoggerParameter[] loggerParameters, int typeId, out string warning) {
            // Changes loggerParameters in place: an invalid reference is replaced by zero in its
            // unit and a warning line is added. A bad range only queues a request and fills
            // CurrentRequestData so the request can start from the file's values. Returns true
            // once any range request was queued; the validity flags are only ever set to false
            // here.
            warning = string.Empty;
            int nLoggerParameters = loggerParameters.Length;
            bool needAskUser = false;
            for(int i = 0; i < nLoggerParameters; i++) {
                if((loggerParameters[i].ParameterType == ParameterType.DiverPressure) ||
                    (loggerParameters[i].ParameterType == ParameterType.CompensatedPressure)) {
                    string referenceUnit = loggerParameters[i].OriginalReference.ExportUnit;
                    bool validReference = true;
                    if(!ZenraTor.Units.UnitConverter.Pressure.IsValidUnit(referenceUnit)) {
                        validReference = false;
                        CurrentRequestData.ValidPressureReferenceUnit = false;
                    } else if(loggerParameters[i].OriginalReference.Value != -1) {
                        if(!ValidateReferenceRange(loggerParameters[i].OriginalReference, typeId, 1, "reference")) {
                            validReference = false;
                            CurrentRequestData.ValidPressureReference = false;
                        }
                    } else {
                        validReference = false;
                        CurrentRequestData.ValidPressureReference = false;
                    }
                    if(!validReference) {
                        warning = warning + AppStrings.appParameterPressureName + " " +
                                  AppStrings.appMsgInvalidReference + Environment.NewLine;
                        // The zero reference keeps the unit read from the file, even when that
                        // unit was the invalid one.
                        ValueUnit emptyReference = new ValueUnit(0, referenceUnit);
                        loggerParameters[i].OriginalReference = emptyReference;
                    }
                    string rangeUnit = loggerParameters[i].OriginalRange.ExportUnit;
                    double rangeValue = loggerParameters[i].OriginalRange.Value;
                    // An unknown unit keeps the file's number as the starting value for the
                    // request; a known unit whose value matches no database range keeps the unit
                    // instead.
                    if(!ZenraTor.Units.UnitConverter.Pressure.IsValidUnit(rangeUnit)) {
                        AddRequestType(RequestType.PressureRange);
                        CurrentRequestData.ValidPressureUnit = false;
                        CurrentRequestData.Pressure = rangeValue;
                        needAskUser = true;
                    } else if(!ValidateReferenceRange(loggerParameters[i].OriginalRange, typeId, 1, "range")) {
                        AddRequestType(RequestType.PressureRange);
                        CurrentRequestData.PressureUnit = rangeUnit;
                        needAskUser = true;
                    }
                }
                if(loggerParameters[i].ParameterType == ParameterType.Conductivity) {
                    string referenceUnit = loggerParameters[i].OriginalReference.ExportUnit;
                    bool validReference = true;
                    // Unlike pressure, an unknown conductivity unit is replaced by mS/cm with the
                    // same number, and that value is still checked against the database.
                    if(!ZenraTor.Units.UnitConverter.Conductivity.IsValidUnit(referenceUnit)) {
                        validReference = false;
                        CurrentRequestData.ValidConductivityReferenceUnit = false;
                        ValueUnit defaultUnitReference = new ValueUnit(loggerParameters[i].OriginalReference.Value, "mS/cm");
                        loggerParameters[i].OriginalReference = defaultUnitReference;
                    }
                    if(loggerParameters[i].OriginalReference.Value != -1) {
                        if(!ValidateReferenceRange(loggerParameters[i].OriginalReference, typeId, 3, "reference")) {
                            validReference = false;
                            CurrentRequestData.ValidConductivityReference = false;
                        }
                    } else {
                        validReference = false;
                        CurrentRequestData.ValidConductivityReference = false;
                    }
                    if(!validReference) {
                        // Conductivity warning lines start with five spaces, pressure lines with
                        // none.
                        warning = warning + "     " + AppStrings.appParameterConductivityName + " " +
                                  AppStrings.appMsgInvalidReference + Environment.NewLine;
                        // Uses the unit captured before the mS/cm substitution, not the
                        // substituted one.
                        ValueUnit emptyReference = new ValueUnit(0, referenceUnit);
                        loggerParameters[i].OriginalReference = emptyReference;
                    }
                    string rangeUnit = loggerParameters[i].OriginalRange.ExportUnit;
                    double rangeValue = loggerParameters[i].OriginalRange.Value;
                    if(!ZenraTor.Units.UnitConverter.Conductivity.IsValidUnit(rangeUnit)) {
                        AddRequestType(RequestType.ConductivityRange);
                        CurrentRequestData.ValidConductivityUnit = false;
                        CurrentRequestData.Conductivity = rangeValue;
                        needAskUser = true;
                    } else if(!ValidateReferenceRange(loggerParameters[i].OriginalRange, typeId, 3, "range")) {
                        AddRequestType(RequestType.ConductivityRange);
                        CurrentRequestData.ConductivityUnit = rangeUnit;
                        needAskUser = true;
                    }
                }
            }
            return needAskUser;
        }

        /// <summary>
        /// Keeps the serial number and ranges of the logger in memory.
        /// </summary>
        public void SetOldLoggerData(Logger logger) {
            // Copies the five fields into the OldLoggerData object built by the constructor
            // instead of replacing it; GetRangeFromMemory later reads the range fields back.
            OldLoggerData.SerialNumber = logger.SerialNumber;
            OldLoggerData.PressureRangeValue = logger.PressureRangeValue;
            OldLoggerData.PressureRangeUnit = logger.PressureRangeUnit;
            OldLoggerData.ConductivityRangeValue = logger.ConductivityRangeValue;
            OldLoggerData.ConductivityRangeUnit = logger.ConductivityRangeUnit;
        }

        /// <summary>
        /// Checks a reference or range against the values in the database for the type.
        /// </summary>
        /// <param name="name">"reference" or "range".</param>
        public bool ValidateReferenceRange(ValueUnit valueUnit, int typeId, int parameterType, string name) {
            // Any name other than "reference" or "range" leaves this empty table, so the result is
            // false.
            DataTable rangeDataTable = new DataTable();
            if(name.Equals("reference")) {
                rangeDataTable = GetReferenceWithTypeIdAndParameterType(typeId, parameterType);
            }
            if(name.Equals("range")) {
                rangeDataTable = GetRangeWithTypeIdAndParameterType(typeId, parameterType);
            }
            bool isValid = false;
            int nRows = rangeDataTable.Rows.Count;
            for(int i = 0; i < nRows; i++) {
                double dbValue = Convert.ToDouble(rangeDataTable.Rows[i][name].ToString());
                string dbUnit = rangeDataTable.Rows[i]["parameter_unit"].ToString();
                double convertedValue = -1;
                // Other parameter types leave convertedValue at -1, which then only matches
                // database values that round to between -6 and 4.
                if(parameterType == 1 || parameterType == 5) {
                    convertedValue = UnitConvertWrapper.ConvertPressure(valueUnit.Value, valueUnit.ExportUnit, dbUnit);
                }
                if(parameterType == 3) {
                    convertedValue = UnitConvertWrapper.ConvertConductivity(valueUnit.Value, valueUnit.ExportUnit, dbUnit);
                }
                // Both sides are rounded to whole numbers with Math.Round's default to-even rule
                // before comparing. Example: database 100.4 gives 100 and a converted 104.6 gives
                // 105, a gap of 5, so valid; 106.2 gives 106, a gap of 6, so this row fails. Any
                // one row within 5 is enough.
                double roundedDbValue = Math.Round(dbValue, 0);
                double roundedValue = Math.Round(convertedValue, 0);
                if(roundedDbValue == roundedValue || Math.Abs(roundedDbValue - roundedValue) <= 5) {
                    isValid = true;
                }
            }
            return isValid;
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Add request type if user give request 
        /// </summary>
        private void AddRequestType(RequestType requestType) {
            // Does not check for duplicates; each call adds another entry.
            RequestTypeArray.Add(requestType);
        }

        /// <summary>
        /// Overwrites the range of each pressure or conductivity parameter whose range request is
        /// queued with the value and unit in CurrentRequestData; parameters without a queued
        /// request are untouched. When the matching reference was flagged invalid, the reference is
        /// rebuilt from the database value converted to the new range unit.
        /// </summary>
        private void GetRangeForLoggerParametersFromUserSelection(LoggerParameter[] loggerParameters, int typeId) {
            for(int i = 0, c = loggerParameters.Length; i < c; i++) {
                LoggerParameter loggerParameter = loggerParameters[i];
                if((loggerParameter.ParameterType == ParameterType.DiverPressure) ||
                    (loggerParameter.ParameterType == ParameterType.CompensatedPressure)) {
                    if(IsRequestTypeGiven(RequestType.PressureRange)) {
                        ValueUnit validRange = new ValueUnit(CurrentRequestData.Pressure,
                                                                CurrentRequestData.PressureUnit);
                        loggerParameters[i].OriginalRange = validRange;
                        if(!CurrentRequestData.ValidPressureReference ||
                             !CurrentRequestData.ValidPressureReferenceUnit) {
                            // ParameterType.DiverPressure is passed for both pressure kinds, so
                            // compensated pressure uses the diver pressure reference rows.
                            ValueUnit validReference = MakeRightReference(typeId, ParameterType.DiverPressure, loggerParameters[i].OriginalRange.ExportUnit);
                            loggerParameters[i].OriginalReference = validReference;
                        }
                    }
                }
                if(loggerParameter.ParameterType == ParameterType.Conductivity &&
                    IsRequestTypeGiven(RequestType.ConductivityRange)) {
                    ValueUnit validRange = new ValueUnit(CurrentRequestData.Conductivity,
                                                            CurrentRequestData.ConductivityUnit);
                    loggerParameters[i].OriginalRange = validRange;
                    if(!CurrentRequestData.ValidConductivityReference ||
                         !CurrentRequestData.ValidConductivityReferenceUnit) {
                        ValueUnit validReference = MakeRightReference(
                            typeId, ParameterType.Conductivity,
                            loggerParameters[i].OriginalRange.ExportUnit);
                        loggerParameters[i].OriginalReference = validReference;
                    }
                }
            }
        }

        /// <summary>
        /// Uses only the first row stored for this serial number and sets both pressure and
        /// conductivity from it; returns false and changes nothing when no row exists.
        /// </summary>
        private bool GetRangeFromDiverSettings(LoggerParameter[] loggerParameters, string serialNumber, int typeId) {

            bool foundDiverSettings = false;
            DataTable rangeDataTable = m_dataDB.GetRangeFromDiverSettingsWithSerialNumber(serialNumber);
            if(rangeDataTable.Rows.Count >= 1) {
                string rangePressureUnit = rangeDataTable.Rows[0]["pressure_range_unit"].ToString();
                double rangePressureValue =
                    Convert.ToDouble(rangeDataTable.Rows[0]["pressure_range_value"].ToString());
                string rangeConductivityUnit = rangeDataTable.Rows[0]["conductivity_range_unit"].ToString();
                double rangeConductivityValue =
                    Convert.ToDouble(rangeDataTable.Rows[0]["conductivity_range_value"].ToString());

                CurrentRequestData.Pressure = rangePressureValue;
                CurrentRequestData.PressureUnit = rangePressureUnit;
                CurrentRequestData.Conductivity = rangeConductivityValue;
                CurrentRequestData.ConductivityUnit = rangeConductivityUnit;

                GetRangeForLoggerParametersFromUserSelection(loggerParameters, typeId);

                foundDiverSettings = true;
            }
            return foundDiverSettings;
        }

        /// <summary>
        /// Always returns true, so whenever ValidateRangeAndReference reaches this step the DAT
        /// file and user steps are skipped.
        /// </summary>
        private bool GetRangeFromMemory(LoggerParameter[] loggerParameters, int typeId) {

            CurrentRequestData.Pressure = OldLoggerData.PressureRangeValue;
            CurrentRequestData.PressureUnit = OldLoggerData.PressureRangeUnit;
            CurrentRequestData.Conductivity = OldLoggerData.ConductivityRangeValue;
            CurrentRequestData.ConductivityUnit = OldLoggerData.ConductivityRangeUnit;

            GetRangeForLoggerParametersFromUserSelection(loggerParameters, typeId);
            return true;
        }

        private DataTable GetReferenceWithTypeIdAndParameterType(int typeId, int parameterType) {
            return m_dataDB.GetReferenceWithTypdIdAndParameterType(typeId, parameterType);
        }

        /// <summary>
        /// Needs exactly one reference row for the type; with none or several the reference is 0 in
        /// unitTo. The stored value is converted from its own unit to unitTo so it matches the
        /// range unit just applied.
        /// </summary>
        private ValueUnit MakeRightReference(int typeId, ParameterType parameterType, string unitTo) {
            DataTable rangeDataTable = this.GetReferenceWithTypeIdAndParameterType(typeId, (int)parameterType);
            double reference = 0;
            if(rangeDataTable.Rows.Count == 1) {
                var unitfrom = rangeDataTable.Rows[0]["parameter_unit"].ToString();
                var valuefrom = Convert.ToDouble(rangeDataTable.Rows[0]["reference"].ToString());
                if((parameterType == ParameterType.DiverPressure) ||
                    (parameterType == ParameterType.CompensatedPressure)) {
                    reference = UnitConvertWrapper.ConvertPressure(valuefrom, unitfrom, unitTo);
                }
                if(parameterType == ParameterType.Conductivity) {
                    reference = UnitConvertWrapper.ConvertConductivity(valuefrom, unitfrom, unitTo);
                }
            }
            return new ValueUnit(reference, unitTo);
        }

        /// <summary>
        /// With no subscriber the event is skipped and CurrentRequestData keeps its values.
        /// </summary>
        private void RunAskForTypeId() {
            if(AskUserDiverTypeId != null) {
                AskUserDiverTypeId();
            }
        }

        /// <summary>
        /// Finds the range to use.
        /// 1. Looks in diver settings
        /// 2. Looks in memory after logger settings
        /// 3. Uses the range and reference of the DAT-file
        /// 4. Else prompts a request form.
        /// </summary>
        private LoggerParameter[] ValidateRangeAndReference(LoggerParameter[] loggerParameters, int typeId, out string warning, DATFile datFile, string serialNumber, bool differentSerialNumber) {
            warning = string.Empty;
            // Steps are tried in order and the first that applies ends the method, so a stored
            // diver settings row wins over memory, memory over the DAT file, and the DAT file over
            // asking the user.
            if(this.DiverTypePartNo_Id >= 1) {
                this.GetRangeForLoggerParametersFromUserSelection(loggerParameters, typeId);
                return loggerParameters;
            }
            if(this.GetRangeFromDiverSettings(loggerParameters, serialNumber, typeId)) {
                return loggerParameters;
            }
            // Memory is used only outside DAT imports, for the same serial number and when
            // IncludeRightMemoryLoggerData is set.
            if(!ImportingController.Instance.IsImportingDATFile && !differentSerialNumber && this.IncludeRightMemoryLoggerData) {
                if(this.GetRangeFromMemory(loggerParameters, typeId)) {
                    return loggerParameters;
                }
            }

            // A positive m_typeId lets the DAT file's parameter list supply range and reference;
            // each DAT parameter whose type number equals the logger parameter's type is applied,
            // so with several matches the last one wins.
            if(datFile.m_typeId > 0) {
                for(int i = 0; i < loggerParameters.Length; i++) {
                    LoggerParameter loggerParameter = loggerParameters[i];
                    if(loggerParameter.ParameterType == ParameterType.DiverPressure ||
                        loggerParameter.ParameterType == ParameterType.CompensatedPressure) {
                        if(this.IsRequestTypeGiven(RequestType.PressureRange)) {
                            int nParameters = datFile.m_parameters.Count;
                            for(int j = 0; j < nParameters; j++) {
                                Parameter parameter = (Parameter)datFile.m_parameters[j];
                                if(parameter.m_parameterType == (int)loggerParameter.ParameterType) {
                                    ValueUnit validRange = new ValueUnit(parameter.m_range, parameter.m_parameterUnit);
                                    loggerParameters[i].OriginalRange = validRange;
                                    // The reference is replaced only when NeedAskUser flagged it
                                    // invalid, and it takes the DAT parameter's unit.
                                    if(!this.CurrentRequestData.ValidPressureReference ||
                                         !this.CurrentRequestData.ValidPressureReferenceUnit) {
                                        ValueUnit validReference = new ValueUnit(parameter.m_reference,
                                                                                    parameter.m_parameterUnit);
                                        loggerParameters[i].OriginalReference = validReference;
                                    }

                                }
                            }
                        }
                    }
                    if(loggerParameter.ParameterType == ParameterType.Conductivity &&
                        this.IsRequestTypeGiven(RequestType.ConductivityRange)) {

                        int nParameters = datFile.m_parameters.Count;
                        for(int j = 0; j < nParameters; j++) {
                            Parameter parameter = (Parameter)datFile.m_parameters[j];
                            if(parameter.m_parameterType == (int)loggerParameter.ParameterType) {
                                ValueUnit validRange = new ValueUnit(parameter.m_range, parameter.m_parameterUnit);
                                loggerParameters[i].OriginalRange = validRange;
                                if(!this.CurrentRequestData.ValidConductivityReference ||
                                     !this.CurrentRequestData.ValidConductivityReferenceUnit) {
                                    ValueUnit validReference = new ValueUnit(parameter.m_reference,
                                                                                parameter.m_parameterUnit);
                                    loggerParameters[i].OriginalReference = validReference;
                                }

                            }
                        }
                    }
                } // End for check warnings
            }
            // New diver
            else {
                // Prefills the request with the type and the file's current range values so the
                // user starts from them; only parameters with a queued range request are copied,
                // and a later parameter of the same kind overwrites an earlier one.
                this.CurrentRequestData.TypeId = typeId;
                for(int i = 0; i < loggerParameters.Length; i++) {
                    if(loggerParameters[i].ParameterType == ParameterType.DiverPressure ||
                        loggerParameters[i].ParameterType == ParameterType.CompensatedPressure) {
                        if(this.IsRequestTypeGiven(RequestType.PressureRange)) {
                            this.CurrentRequestData.Pressure = loggerParameters[i].OriginalRange.Value;
                            this.CurrentRequestData.PressureUnit = loggerParameters[i].OriginalRange.ExportUnit;
                        }
                    }
                    if(loggerParameters[i].ParameterType == ParameterType.Conductivity &&
                        this.IsRequestTypeGiven(RequestType.ConductivityRange)) {
                        this.CurrentRequestData.Conductivity = loggerParameters[i].OriginalRange.Value;
                        this.CurrentRequestData.ConductivityUnit = loggerParameters[i].OriginalRange.ExportUnit;
                    }
                }
                // The same event as the type ID request is raised here to ask for the ranges.
                this.RunAskForTypeId();

                // If CloseDirectly was set during the request, the parameters are left as they are
                // and CheckRangeReference turns this into an exception.
                if(!this.CloseDirectly) {
                    this.GetRangeForLoggerParametersFromUserSelection(loggerParameters, typeId);
                }
            }
            return loggerParameters;
        }
        #endregion Private methods

        /// <summary>
        /// Handlers take no arguments and return nothing; results come back only through the
        /// controller's CurrentRequestData and CloseDirectly.
        /// </summary>
        public delegate void AskUserDiverTypeIdEvent();

    }

    /// <summary>
    /// Class for read/write configuration files (.ini).
    /// </summary>
    public class IniWriter {
        /// <summary>
        /// Binds to the Windows WritePrivateProfileString function, which writes iniKey=iniValue
        /// under [iniSection] in the given file.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern int WritePrivateProfileString(
            string iniSection, string iniKey, string iniValue, string iniFilePath);

        /// <summary>
        /// The Win32 result is ignored, so a failed write raises nothing here.
        /// </summary>
        public static void WriteValue(string iniSection, string iniKey, string iniValue, string iniFilePath) {
            WritePrivateProfileString(iniSection, iniKey, iniValue, iniFilePath);
        }
    }
}
