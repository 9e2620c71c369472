/*
 * Declares the contract for the application's data store. It covers connection and transaction
 * control, then groups of operations on loggers, locations, data series, parameters, compensation
 * settings, projects, units, manual measurements, quick-program settings, networks, filters and
 * two session counters. Many read methods take a DataTable that the caller creates and return only
 * bool or void, so any rows they produce can reach the caller only through that table; others
 * return a new DataTable. Some Add methods hand back the new row's ID through an out parameter. No
 * connection or transaction handle appears in any signature, so that state lives inside the
 * implementing object and is shared by every call made on it.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections;
using System.IO;
using NLog;
using System.Collections.Generic;

namespace DiverOffice.DB
{
    public interface IDataDB
    {
        //Methods for DB access/management
        void ConnectToDB();
        bool IsConnectedToDB();
        /// <summary>
        /// IDataDB does not extend IDisposable, so a using statement on a variable of this type
        /// will not compile; callers holding only the interface must call Dispose themselves.
        /// </summary>
        void Dispose();
        /// <summary>
        /// No transaction object is returned, so Commit and RollBack act on whatever transaction
        /// the implementation holds from this call, and the caller keeps them paired.
        /// </summary>
        void BeginTransaction();
        void Commit();
        void RollBack();
        string GetDBPath();

        //Methods for Logger
        bool AddLogger(out int loggerID, int loggerTypeID, string loggerSerialNumber);
        /// <summary>
        /// The bool answers whether the serial number matched. An out parameter must be assigned on
        /// every return path, so nLoggerID is set even when false comes back; test the bool before
        /// using the ID.
        /// </summary>
        bool DoesLoggerExist(string strLoggerSerialNo, out int nLoggerID);
        /// <summary>
        /// The caller passes the fallback text, so what a type with no stored name yields is chosen
        /// at each call site.
        /// </summary>
        string GetLoggerNameByType(int nLoggerTypeId, string defaultValue);
        /// <summary>
        /// Both the type and the pressure range are arguments, so the same type can map to
        /// different product IDs for different ranges.
        /// </summary>
        string GetLoggerProductIdByTypeAndRange(int nLoggerTypeId, double pressureRange);
        /// <summary>
        /// The return value is only a bool, so logger rows can reach the caller only through the
        /// dtLogger instance passed in.
        /// </summary>
        bool GetLogger(int nLoggerID, DataTable dtLogger);
        bool DeleteLogger(int loggerID);
        int GetLoggerTypeIdWithSerialNumber(string serialNumber);
        DataTable GetAllLoggerTypes();
        /// <summary>
        /// This overload narrows the type list by typeId; the parameterless overload above takes no
        /// filter.
        /// </summary>
        DataTable GetAllLoggerTypes(int typeId);
        DataTable GetReferenceWithTypdIdAndParameterType(int typeId, int parameterType);
        DataTable GetRangeWithTypeIdAndParameterType(int typeId, int parameterType);
        DataTable GetRangeFromDiverSettingsWithSerialNumber(string serialNumber);
        bool IsLoggerTypeSupported(int loggerTypeId);
        string GetLoggerSerialNumberById(int loggerId);

        //Methods for Location
        bool AddLocation(out int locationID, int project_id, string locationName, bool isBaro, int? baroLocationID, int? lengthUnitID, decimal? topOfCasing, decimal? cableLength, decimal? diverManualmeasurementDifference);
        /// <summary>
        /// The int? and decimal? arguments accept null. Unlike AddLocation, this update also takes
        /// a calculated cable length and a flag, useCalculatedCableLength, alongside the entered
        /// cableLength.
        /// </summary>
        void UpdateLocationProperty(int locationID, bool isBaro, int? baroLocationID, int? lengthUnitID, decimal? topOfCasing, decimal? cableLength, decimal? calculatedCableLength, bool useCalculatedCableLength, decimal? diverManualmeasurementDifference);
        /// <summary>
        /// The manual-measurement tolerance is decimal? while the time tolerance is double?, so the
        /// two limits are passed as different numeric types.
        /// </summary>
        void UpdateLocationDiverFieldProperty(int locationID, int? diverFieldLengthUnitID, decimal? max_manual_measurement_and_diver_difference, double? max_project_time_and_diver_time_difference, string sample_rate, string sample_mode, int? sequence_number);
        void UpdateLocationDiverFieldAction(string diverAction, int location_id);
        void UpdateLocationDiverFieldInstructions(string instructions, int location_id);
        void GetListOfLocationSequenceNumbers(int projectID, DataTable locationsSequenceNumbers);
        void UpdateDiverFieldSequenceNumber(int? sequence_number, int location_id);
        bool UpdateLocationToBaro(int locationID);
        bool UpdateLocationBaroLocationIDToNull(int locationID);
        bool RemoveBaroLocationIdFromDefaultBaroCompOption(int locationID);
        void GetLocationList(int projectID, DataTable locationList);
        bool DeleteLocation(int locationID);
        void UpdateLocationNameFontCase(int locationId, string loggerLocationName);
        /// <summary>
        /// baroLocationId is nullable, so a caller can pass null here rather than a location ID.
        /// </summary>
        bool UpdateBaroLocationForRegularLocation(int locationId, int? baroLocationId);

        //Methods for DataSeries
        void UpdateDataSeriesStartAndEndTime(int nDataSeriesID, DateTime startDateTime, DateTime endDateTime);
        void UpdateDataSeriesCompensationStatus(int nDataSeriesID, int compensationStatus);
        /// <summary>
        /// The length travels separately from the array, so nBlobLength need not equal
        /// byteBlob.Length.
        /// </summary>
        void UpdateDataSeriesInBlob(int nDataSeriesID, byte[] byteBlob, int nBlobLength);
        void UpdateDataSeriesInDataPoints(int nDataSeriesID, DataTable dataPoints);
        /// <summary>
        /// This overload also takes a total point count, a compensation status, a compensation type
        /// and a baro location with the points; the two-argument overload above takes only the
        /// series ID and the table.
        /// </summary>
        void UpdateDataSeriesInDataPoints(int nDataSeriesID, DataTable dataPoints, int totalNumberOfDataPoints, int compensationStatusID, int compensationType, int baroLocationID);
        void UpdateDataSeriesPlotSettings(int nDataSeriesID, bool bShowIn3D, bool bShowLegend, int chartTitleID1, int chartTitleID2, int chartTitleID3, bool setAsDefault, bool applyToAll);
        /// <summary>
        /// The new series ID comes back through dataSeriesID. As an out parameter it is assigned on
        /// every path, so read it only when the call returns true.
        /// </summary>
        bool AddDataSeriesSettings(out int dataSeriesID, int loggerID, int locationID, int compensationStatusID, int compensation_type, DateTime downloadTime, DateTime startTime, DateTime endTime, 
            string sampleMode, string sampleRate, int sampleRateValue, string sampleRateUnit, string serialInformation, string instrumentNumber, double masterLevel, 
            string masterUnit, int altitudeValue, string altitudeUnit, bool show3D, bool showLegend, int chartTitleID1, int chartTitleID2, int chartTitleID3);
        /// <summary>
        /// As with AddDataSeriesSettings, data_files_id is assigned even on failure; check the
        /// returned bool first.
        /// </summary>
        bool AddDatFileBytes(out int data_files_id, byte[] datBytes, string fileName, int dataSeriesID);
        bool UpdateDataSeriesLocation(int newLocationId, int dataSeriesId);

        bool GetLocationsWithRecentDataSeries(DataTable dtDataSeries);
        bool DeleteDataSeries(int dataSeriesID);
        /// <summary>
        /// The new ID comes first and the current series ID second, matching
        /// UpdateDataSeriesLocation. Both are int, so a swapped call still compiles.
        /// </summary>
        bool UpdateDataSeriesIdDataFiles(int newDataSeriesId, int dataSeriesID);
        bool GetDataSeriesListOnLocation(int locationID, DataTable dataTableDataSeries);
        bool GetMaxEndTimeDataSeriesOnLocation(int locationID, DataTable maxEndTime);
        bool GetDataSeriesSettings(int nDataSeriesID, DataTable dtDataSeries);
        /// <summary>
        /// nDataPoints is an argument alongside the series ID, and the rows come back as a new
        /// DataTable rather than through a caller's table.
        /// </summary>
        DataTable GetTimeSeriesData(int nDataSeriesID, int nDataPoints);
        /// <summary>
        /// compensationStatus is a string here, while UpdateDataSeriesCompensationStatus takes an
        /// int status.
        /// </summary>
        bool SearchDataSeries(int projectID, string compensationStatus, bool baroLocation, bool suitableForHub, DateTime startDateTime,
            DateTime endDateTime, DataTable dataTableResult);

        //Methods for Parameter
        void UpdateParameterAxis(int nParameterID, int nAxisID, bool inverted, bool autoscale, int color, bool applySettingsToAllSeries, bool setAsDefault);
        /// <summary>
        /// applySettingsToAllSeries and setAsDefault are separate flags, as in UpdateParameterAxis,
        /// so a change can reach other series, the defaults, both or neither.
        /// </summary>
        void UpdateParameterChartType(int nParameterID, int nChartTypeID, bool applySettingsToAllSeries, bool setAsDefault);
        bool GetParameterMaxMin(int parameterType, DataTable dt);
        bool UpdateParametersMaxMinForExisted(DataTable dt);
        void UpdateParameterMaxMin4CurrentDataSeriesParameter(int nParameterID, double max, double min);
        bool GetParameterList(int nDataSeriesID, DataTable dtParameters);

        //Barometric compensation by location
        bool AnyCompensatedDataSeries(IList<int> nDataSeriesIds);
        (int locationId, string locationName) GetLocationIdAndNameFromDataSeries(int nDataSeriesId);
        int CountDataSeriesForLocation(int locationId);
        int CountBaroCompTypesForLocation(int locationId);
        bool DeleteCompensatedDataPontsAndParameter(int dataSeriesID, int compensatedPressureId);

        //Methods for File samples
        bool IsDataSerieSuitableForUpload(int dataSerieID);
        DataTable GetDatFiles(int data_series_id);
        bool DeleteDuplicatedDatFileForDataSeries(int data_series_id);

        //Methods for Pressure/Conductivity
        int SaveParameter(int? loggerParameterID, int dataSeriesID, int parameterType, string parameterName, string unit,
            decimal reference, decimal range, int chartAxisID, int chartTypeID, bool chartAxisInverted, bool chartAxisAutoscale, int chartSeriesColor, decimal chartMax, decimal chartMin);

        //Method for Location Logger Settings
        void UpdateLocationLoggerSettings(int locationId, int loggerId, DateTime startTime, string sampleMode, string sampleRate,
            int altitudeValue, string altitudeUnit, double pressureRange, string pressureRangeUnit, double conductivityRange, string conductivityUnit,
            string conductivityType, string firmwareVersion, DateTime dateTimeLastUpdate, int capacity, string status, int samplesTaken, int batteryLeft);

        /// <summary>
        /// Takes the same eighteen parameters as UpdateLocationLoggerSettings, but returns an int
        /// where the update returns void. GetLocationLoggerSettingsById takes an int ID.
        /// </summary>
        int CreateLocationLoggerSettings(int locationId, int loggerId, DateTime startTime, string sampleMode, string sampleRate,
            int altitudeValue, string altitudeUnit, double pressureRange, string pressureRangeUnit, double conductivityRange, string conductivityUnit,
            string conductivityType, string firmwareVersion, DateTime dateTimeLastUpdate, int capacity, string status, int samplesTaken, int batteryLeft);

        /// <summary>
        /// The last-download time is set on its own here, apart from the dateTimeLastUpdate value
        /// passed to the create and update methods.
        /// </summary>
        void UpdateDateTimeLastDataDownload(int locationId, DateTime dateTimeLastDataDownload);

        DataTable GetLocationLoggerSettingsById(int locationSettingsId);
        DataTable GetLocationLoggerSettingsByLocation(int locationId);

        //Methods for Overall programe

        void GetLanguageList(DataTable languageList);
        int GetCurrentLanguage();
        bool UpdateCurrentLanguage(int languageID);
        void GetProjectList(DataTable iDT);
        void DeleteProject(int nProjectID);
        bool GetProject(int nProjectID, DataTable dtCurrentProject);
        /// <summary>
        /// The parameter list matches SaveExistingProject except that projectID is out here and an
        /// input there. xlsxColumns is a List&lt;string&gt;, so column choices travel as plain
        /// strings.
        /// </summary>
        bool SaveNewProject(out int projectID, string projectName, string projectFolder, int fileNameFormatID1, int fileNameFormatID2,
            int fileNameFormatID3, bool exportOnDownload, bool exportDAT, bool exportMON, bool exportCSV, bool exportNITG, bool exportXLSX, List<string> xlsxColumns, int verticalReferenceDatumID, int projectTimeType, string mergeTimeSeriesOption);
        bool SaveExistingProject(int projectID, string projectName, string projectFolder, int fileNameFormatID1, int fileNameFormatID2,
            int fileNameFormatID3, bool exportOnDownload, bool exportDAT, bool exportMON, bool exportCSV, bool exportNITG, bool exportXLSX, List<string> xlsxColumns, int verticalReferenceDatumID, int ProjectTimeType, string mergeTimeSeriesOption);
        /// <summary>
        /// Read together with UpdateLastProjectID, which stores the int that this method returns.
        /// </summary>
        int GetLastProjectID();
        void UpdateLastProjectID(int nLastProjectID);
        void UpdateApplicationVersion(string appVersion);

        bool SaveDiverHubUsernamePassword(int projectID, string diverHubUsername, byte[] diverHubPassword);
        bool SaveDiverHubProjectName(int projectID, string diverHubProjectName);
        bool SaveDiverHubProjectUid(int projectID, string diverHubUid);
        bool SaveDiverHubFtpCredentials(int projectID, string ftpUsername, string ftpPassword);
        void ActivateTDDiver21Special(bool enabled);
        void SaveApplicationUnits(int nLengthUnit, int nDiverPressureUnit, int nTemperatureUnit, int nConductivityUnit, int nFlowmanUnit, int nAltitudeUnit);
        /// <summary>
        /// All ten arguments are ref, so the caller must initialise them before the call.
        /// SaveApplicationUnits takes only six; latitude, gravity, density and TDS units appear
        /// here but not in the save.
        /// </summary>
        bool GetApplicationUnits(ref int nLengthUnit, ref int nDiverPressureUnit, ref int nTemperatureUnit, ref int nConductivityUnit,
            ref int nFlowmanUnit, ref int nAltitudeUnit, ref int nLatitudeUnit, ref int nGravityUnit, ref int nDensityUnit, ref int nTDSUnit);
        bool GetAllLengthUnits(DataTable dtLengthUnits);
        bool GetAllAltitudeUnits(DataTable dtAltitudeUnits);
        bool GetAllDiverPressureUnits(DataTable dtPressureUnits);
        /// <summary>
        /// Barometric pressure units are listed apart from diver pressure units, and
        /// SaveApplicationUnits takes only a diver pressure unit.
        /// </summary>
        bool GetAllBarometricPressureUnits(DataTable dtPressureUnits);
        bool GetAllTemperatureUnits(DataTable dtTemperatureUnits);
        bool GetAllConductivityUnits(DataTable dtConductivityUnits);

        bool GetAllFlowmanUnits(DataTable dtFlowmanUnits);
        bool GetAllLatitudeUnits(DataTable dtLatitudeUnits);
        bool GetAllGravityUnits(DataTable dtGravityUnits);
        bool GetAllDensityUnits(DataTable dtDensityUnits);

        bool LoadMethodList(DataTable dtMethodList);
        bool SaveNewSamplingMethod(string strShortName, string strDisplayName, string strBaseSampleRate, byte[] byteClusters, string strDescription);
        bool SaveExistingSamplingMethod(string strShortName, string strDisplayName, string strBaseSampleRate, byte[] byteClusters, string strDescription);
        /// <summary>
        /// Deletion takes only the short name, and the save methods take it as their first
        /// argument.
        /// </summary>
        bool DeleteSamplingMethod(string strShortName);
        /// <summary>
        /// No out ID is returned. UpdateManualMeasurement and DeleteManualMeasurement need a
        /// measurementID obtained some other way, such as from GetManualMeasurement's table.
        /// </summary>
        bool AddManualMeasurement(int locationID, decimal measurementValue, DateTime measurementDateTime, int lengthUnitID);
        bool GetManualMeasurement(int locationID, DataTable dataTableManualMeasurements);
        bool GetManualMeasurement(int locationID, DateTime datetime, DataTable dataTableManualMeasurements);
        DataTable GetLastManualMeasurement(int locationId);
        DataTable GetDefaultManualMeasurement(int locationId);
        int GetNumberOfManualMeasurements(int locationId);
        bool UpdateManualMeasurement(int measurementID, decimal measurementValue, DateTime measurementDatetime, int lengthUnitID);
        bool DeleteManualMeasurement(int measurementID);
        /// <summary>
        /// Both the measurement and its location are passed, so the caller supplies the location
        /// rather than the store deriving it from the measurement.
        /// </summary>
        void SetDefaultManualMeasurement(int measurementID, int locationId);
        /// <summary>
        /// Returns an int rather than a bool, so the result carries more than a yes or no.
        /// </summary>
        int ExistsManualMeasurement(DateTime dateTime, int locationID);
        /// <summary>
        /// All five results are out parameters, so each is assigned even when false is returned.
        /// </summary>
        bool GetShowThreeDimensionAndShowLegend(out bool show3D, out bool showLegend, out int chartTitleID1, out int chartTitleID2, out int chartTitleID3);
        int GetMaxBaudRateForDataDownload();
        bool SetMaxBaudRateForDataDownload(int baudRate);
        /// <summary>
        /// The eight out values are assigned on every path; use them only when the call returns
        /// true.
        /// </summary>
        bool GetChartDefatultSettingsByParameterType(int parameterType, out int axisID, out int chartTypeID, out int chartMinMaxUnit, out double max, out double min, 
            out int color, out bool autoscale, out bool inverted);
        bool GetDefaultPlotSettings(DataTable dtParametersPlotSettings);
        bool GetUnitIdFromDefaultPlotSettingsByParameterType(int parameterTypeId, out int unitId);
        bool UpdateDefaultMinMax4PlotSettingsByParameterType(double max, double min, int parameterType);

        //Barometric Compensation
        DataTable LoadAllVerticalReferenceDatum();
        //Barometric Compensation Options
        bool GetBaroCompensationParameters(int locationID, DataTable dataTable);
        /// <summary>
        /// Settings are keyed by locationId. The default variant below is keyed by project and also
        /// takes a barolocation_id.
        /// </summary>
        bool SaveBaroCompensationParameters(int locationId,
                                     int gravityType,
                                     int gravity_unit_id,
                                     double gravity_value,
                                     int latitude_unit_id,
                                     double latitude_value,
                                     int altitude_unit_id,
                                     double altitude_value,
                                     bool altitudeUseToc,
                                     int densityType,
                                     double densityValue,
                                     bool useDiverHubBaroComp);
        /// <summary>
        /// Takes altitude with its length unit but gravity with no unit argument, unlike
        /// SaveBaroCompensationParameters, which takes a gravity unit ID.
        /// </summary>
        bool UpdateAltitudeAndGravityBaroCompensation(int locationId, double altitude, int lengthUnitId, double gravity);

        //Default Baro Compensation Options
        bool GetDefaultBaroCompensationParameters(int projectID, DataTable dataTable);
        /// <summary>
        /// Per-project defaults. DeleteDefaultBaroCompensationParameters removes them by project ID
        /// alone.
        /// </summary>
        bool SaveDefaultBaroCompensationParameters(int projectId,
                                     int barolocation_id,
                                     int gravityType,
                                     int gravity_unit_id,
                                     double gravity_value,
                                     int latitude_unit_id,
                                     double latitude_value,
                                     int altitude_unit_id,
                                     double altitude_value,
                                     bool altitudeUseToc,
                                     int densityType,
                                     double densityValue,
                                     bool useDiverHubBaroComp);
        bool DeleteDefaultBaroCompensationParameters(int nProjectID);
        /// <summary>
        /// Keyed by data series, not by location, and returns the method as an int.
        /// </summary>
        int GetBarometricCompensationMethod(int dataSeriesId);

        //QuickProgram
        bool GetQuickProgramSettings(int projectID, DataTable dataTable);
        /// <summary>
        /// Takes the same eleven parameters as UpdateQuickProgramSettings, so the caller picks Save
        /// or Update and the store receives the same fields either way.
        /// </summary>
        bool SaveQuickProgramSettings(int projectId,
                                     int samplemethodrate,
                                     int samplemethodrateunit,
                                     int fastsamplemethodrate,
                                     int fastsamplemethodrateunit,
                                     string samplemethodvalue,
                                     bool syncdivertime,
                                     int inputmpnametype,
                                     double barometricpressure,
                                     int barometricpressureunit,
                                     string latestcsv);

        bool UpdateQuickProgramSettings(int projectId,
                                     int samplemethodrate,
                                     int samplemethodrateunit,
                                     int fastsamplemethodrate,
                                     int fastsamplemethodrateunit,
                                     string samplemethodvalue,
                                     bool syncdivertime,
                                     int inputmpnametype,
                                     double barometricpressure,
                                     int barometricpressureunit,
                                     string latestcsv);

        bool DeleteQuickProgramSettings(int nProjectID);

        //DxT

        //Methods for DxT Network
        void GetDxtNetworkList(DataTable dxtNetworkList);
        void GetDxtInclusionList(DataTable dxtInclusionList);
        /// <summary>
        /// The default network is available as an int ID here and as a name from
        /// GetDefaultDxtNetworkName.
        /// </summary>
        int GetDefaultDxtNetwork();
        string GetDefaultDxtNetworkName();
        bool SetNetworkAsDefault(int SelectedNetworkId);
        string GetNetworkNameById(int NetworkId);
        bool DeleteNetwork(int SelectedNetworkId);
        /// <summary>
        /// The caller supplies both identifiers, the int NetworkId and the string NetworkStringId,
        /// along with the name; nothing is handed back but the bool.
        /// </summary>
        bool AddNetwork(string NetworkName, int NetworkId, string NetworkStringId);

        //Methods for DxT Logger
        bool AddDxtFilter(string dxtFilterMacAddress);
        /// <summary>
        /// Unlike AddDxtFilter, this variant names the case where the filter already exists.
        /// </summary>
        bool CreateDxtFilterIfNotExist(string dxtFilter);
        /// <summary>
        /// The filter is found by its old address and rewritten to the new one, so the old value
        /// must match a stored filter.
        /// </summary>
        bool UpdateDxtFilter(string dxtFilterOldMacAddress, string dxtFilterNewMacAddress);
        bool RemoveDxtFilter(string dxtFilterMacAddress);

        //Special
        int GetDgsWakeUpSession();
        /// <summary>
        /// Counterpart of GetDgsWakeUpSession; the value stored here is what that getter returns.
        /// </summary>
        void SetDgsWakeUpSession(int dgsWakeUpSession);
        int GetDgsCommunicationSession();
        void SetDgsCommunicationSession(int getDgsCommunicationSession);

        /// <summary>
        /// The only property in the interface, readable and writable, so any holder of an IDataDB
        /// can set it as well as read it.
        /// </summary>
        bool UpgradedDatabase { get; set; }

    }
}
