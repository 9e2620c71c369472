/*
 * Manages quick programming of loggers through a single, lazily created instance that loads the
 * current project's saved quick-program settings from the database, saving defaults when none
 * exist. Callers then check a diver pressure reading against a barometric value, write the
 * location, hub id and sampling settings to the connected logger, and track each monitoring point
 * in a table of string columns. ValidateDifference stores DiverPartNo, ActualPressure and
 * ActualDateTime on the settings object, and UpdateMonitoringPointTable later reads them, so the
 * check should run before a row is updated. Column names come from the shared headers array, which
 * the row update, FindNext and the export all rely on. QuickProgramSettings holds the defaults and
 * chosen values, and QuickProgramException wraps logger write failures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using DiverOffice.DB;

namespace DiverOffice.BL
{
    public class QuickProgramController
    {
        /// <summary>
        /// Creates the instance on first access; the constructor reads the current project's
        /// settings from the database, so a project must already be current.
        /// </summary>
        public static QuickProgramController Instance
        {
            get
            {
                if (m_quickProgramController == null)
                {
                    m_quickProgramController = new QuickProgramController();
                }
                return m_quickProgramController;
            }
        }

        /// <summary>
        /// After this, the next Instance access builds a new controller and reloads the settings
        /// from the database.
        /// </summary>
        public static void DisposeInstanceIfExists()
        {
            if (m_quickProgramController != null)
            {
                m_quickProgramController.Dispose();
                m_quickProgramController = null;
            }
        }

        private static  QuickProgramController m_quickProgramController = null;

        private QuickProgramController() 
        {
            // Fills CurrentQuickProgramSettings, and saves a default settings row when the project
            // has none.
            GetCurrentQuickProgramSettings();

            NewLocationAdded = false;
            
        }

        /// <summary>
        /// Also nulls the static field, so Instance creates a fresh controller the next time it is
        /// read.
        /// </summary>
        public void Dispose()
        {
            if (CurrentQuickProgramSettings != null)
            {
                CurrentQuickProgramSettings = null;
            }
            m_quickProgramController = null;
        }

        /// <summary>
        /// Column names of the monitoring point table, in display order; captions must keep the
        /// same length and order, because ReConstructMonitoringPointTable pairs the two arrays by
        /// index and other methods address cells by these names.
        /// </summary>
        public static string[] headers = { "MonitoringPointName", "SerialNumber", "DiverPartNo", "StartTime", "RecordInterval", "SampleMethod", "DateTime", "DiverPressure", "BarometricPressure", "DiverTimeSynchronized", "status" };
        public static string[] captions = { AppStrings.appMsgInputLocationName, AppStrings.appQuickProgramSettingsSerialNumber, AppStrings.appQuickProgramSettingsPartNo, AppStrings.appQuickProgramSettingsStartTime, AppStrings.appQuickProgramSettingsRecordInterval, AppStrings.appQuickProgramSettingsSampleMethod, AppStrings.appQuickProgramSettingsDatetime, AppStrings.appQuickProgramSettingsWarningDiverPressure, AppStrings.appQuickProgramSettingsWarningBarometricPressure, AppStrings.appquickProgramSettingsDivertimeSych, AppStrings.appQuickProgramSettingsProgrammed };
        /// <summary>
        /// Finds the pressure range row for the connected logger type that matches the given range.
        /// It then checks that the diver's pressure reading lies within that row's allowed
        /// difference from the barometric pressure in the settings. Returns true with an empty
        /// message when no range row matches (including an empty table); otherwise returns false
        /// with a formatted message when the gap is too large.
        /// </summary>
        public bool ValidateDifference(QuickProgramSettings quickProgramSettings, ActualValueCollection actualValueCollection, double pressureRange, string pressureRangeUnit, out string message)
        {
            bool result = true;
            message = string.Empty;

            DataTable dt = IncompleteDataController.GetInstance().GetRangeWithTypeIdAndParameterType(LoggerController.GetInstance().TypeID,(int)ParameterType.DiverPressure);

            ValueUnit VU = new ValueUnit(pressureRange, pressureRangeUnit);

            int findIdx = -1;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each row's range is read with its own unit, and the comparison below happens in
                // that unit.
                double rang = Double.Parse(dt.Rows[i]["range"].ToString());
                string rangeUnit = dt.Rows[i]["parameter_unit"].ToString();

                // Converts the requested range into the row's unit and rounds both values to whole
                // numbers; a gap of up to 5 counts as a match and the first matching row is taken.
                // Example: row range 100 and a converted setting of 103.4, which rounds to 103,
                // give a gap of 3, so that row matches.
                double compareRange = UnitConvertWrapper.ConvertPressure(VU.Value, VU.ExportUnit, rangeUnit);
                double DBrange = Math.Round(rang, 0);
                double Settingrange = Math.Round(compareRange, 0);

                if (DBrange == Settingrange || Math.Abs(DBrange - Settingrange) <= 5)
                { 
                    findIdx = i;
                    break; 
                }
            }

            if (findIdx != -1)
            {
                // All pressures below are converted to the application's current diver pressure
                // unit before they are compared.
                string pressureUnit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.DiverPressureUnit.GuiName;

                double difference = Convert.ToDouble(dt.Rows[findIdx]["maxdifference"].ToString());
                string strUnit = dt.Rows[findIdx]["parameter_unit"].ToString();
                difference = UnitConvertWrapper.ConvertPressure(difference, strUnit, pressureUnit);

                ValueUnit vu;
                // Stays at Double.MaxValue if no diver pressure parameter is found among the
                // actual values, which makes the difference exceed any limit and the check fail.
                double actualValueCompareWithPressureUnit = Double.MaxValue;

                // The part number is stored on the settings whether or not the check passes.
                quickProgramSettings.DiverPartNo = dt.Rows[findIdx]["part_no"].ToString();
                for (int i = 0; i < actualValueCollection.Count; i++)
                {
                    // Uses the first actual value whose index maps to a diver pressure parameter
                    // for this logger type, and records its converted value and measurement time
                    // on the settings.
                    if (Logger.GetParameterType(LoggerController.GetInstance().TypeID, i) == ParameterType.DiverPressure)
                    {
                        vu = new ValueUnit(actualValueCollection[i].ParameterValueUnit);
                        actualValueCompareWithPressureUnit = UnitConvertWrapper.ConvertPressure(vu.Value, vu.ExportUnit, pressureUnit);
                        vu = new ValueUnit(actualValueCompareWithPressureUnit, pressureUnit);
                        quickProgramSettings.ActualPressure = vu;
                        quickProgramSettings.ActualDateTime = actualValueCollection[i].MeasurementDateTime;
                        break;
                    }
                }
                double barometricPressureCompareWithPressureUnit = UnitConvertWrapper.ConvertPressure(quickProgramSettings.BarometricPressure.Value, quickProgramSettings.BarometricPressure.ExportUnit, pressureUnit);
                // Absolute gap, so readings above and below the barometric pressure are treated
                // alike; with an allowed difference of 15, a reading of 1012 against 1000 passes
                // and 1020 fails.
                double differencePressure = Math.Abs(actualValueCompareWithPressureUnit - barometricPressureCompareWithPressureUnit);
                if (differencePressure <= difference)
                {
                    result = true;
                }
                else
                {
                    result = false;
                    // Multi-line message listing the diver pressure, barometric pressure, their
                    // difference and the allowed difference, each with two decimals and the
                    // pressure unit.
                    message = string.Format("{0}\r\n  {1}           {2:F2} {3}\r\n  {4}    {5:F2} {6}\r\n  {7}               {8:F2} {9}\r\n  {10}      {11:F2} {12}", AppStrings.appQuickProgramSettingsWarningDifference, AppStrings.appQuickProgramSettingsWarningDiverPressure, actualValueCompareWithPressureUnit, pressureUnit, AppStrings.appQuickProgramSettingsWarningBarometricPressure, quickProgramSettings.BarometricPressureValue, pressureUnit, AppStrings.appQuickProgramSettingsWarningDifferenceValue, differencePressure, pressureUnit, AppStrings.appQuickProgramSettingWarningAllowedDifference, difference, pressureUnit);
                }
            }
            return result;
        }
        /// <summary>
        /// Writes the settings to the connected logger in a fixed order: location (unless the name
        /// type is NoChange), hub id, sample rate, then sample method. Each write failure is
        /// rethrown as a QuickProgramException with a message for that step, so the method either
        /// returns true or an exception propagates and the later steps are skipped.
        /// </summary>
        public bool WriteQuickSettings( QuickProgramSettings quickProgramSettings )
        {
            bool result = false;
            try
            {
                if (quickProgramSettings.InputMonitoringPointNameType != QuickProgramSettingsMPType.NoChange)
                {
                    string outresult;
                    try
                    {
                        LoggerController.GetInstance().WriteLocation(quickProgramSettings.MonitoringPoint);
                    }
                    catch (Exception e)
                    {
                        throw new QuickProgramException(AppStrings.appQuickProgramSettingsWriteLocationException, e);
                    }
                    // AddLoggerLocation sits on the left of the OR, so it runs every time; the
                    // flag only turns on here and stays on until a caller resets it.
                    NewLocationAdded = LoggerController.GetInstance().AddLoggerLocation(out outresult) || NewLocationAdded;
                }
                try
                {
                    LoggerController.GetInstance().WriteDiverHubUid(quickProgramSettings.DiverHubUid);
                }
                catch (Exception e)
                {
                    throw new QuickProgramException(AppStrings.appQuickProgramSettingsError, e);
                }

                try
                {
                    // The sample rate is always written before the sample method.
                    LoggerController.GetInstance().WriteSampleRate(quickProgramSettings.SampleMethodRate.ToString(), quickProgramSettings.SampleMethodRateUnit);

                    // Averaging methods also send the fast rate, and fixed or fixed ring methods
                    // send only the method; any other method value leaves the method unwritten.
                    if (SamplingMethodController.GetInstance().IsAveragingSampleMethod(quickProgramSettings.SampleMethodValue))
                    {
                        LoggerController.GetInstance().WriteSampleMethod(quickProgramSettings.SampleMethodValue, quickProgramSettings.FastSampleMethodRate.ToString(), quickProgramSettings.FastSampleMethodRateUnit);
                    }
                    else if (SamplingMethodController.GetInstance().IsFixedSampleMethod(quickProgramSettings.SampleMethodValue) || SamplingMethodController.GetInstance().IsFixedSampleMethodRing(quickProgramSettings.SampleMethodValue))
                    {
                        LoggerController.GetInstance().WriteSampleMethod(quickProgramSettings.SampleMethodValue);
                    }
                }
                catch (Exception e)
                {
                    throw new QuickProgramException(AppStrings.appQuickProgramSettingsWriteSampleRateException, e);
                }

                result = true;

            }
            catch (QuickProgramException exp)
            {
                throw exp;
            }

            return result;
        }

        /// <summary>
        /// Builds a table with one string column per header, captioned from captions, and copies
        /// the source rows into it by column position. The source must have no more columns than
        /// headers; any extra target columns stay empty.
        /// </summary>
        public DataTable ReConstructMonitoringPointTable(DataTable dt)
        {
            DataTable resultDt = new DataTable();
            string RowHeader;
            string RowCaption;

            {
                int ColumnCount = headers.Length;
                for (int i = 0; i < ColumnCount; i++)
                {
                    RowHeader = headers[i];
                    DataColumn column = new DataColumn(RowHeader, typeof(string));
                    RowCaption = captions[i];
                    column.Caption = RowCaption;
                    resultDt.Columns.Add(column);
                }
            }
            {
                int column = dt.Columns.Count;
                int row = dt.Rows.Count;
                for (int i = 0; i < row; i++)
                {
                    DataRow newRow = resultDt.NewRow();
                    for (int j = 0; j < column; j++)
                    {
                        // Every cell becomes its ToString text, so DBNull becomes an empty string.
                        newRow[j] = dt.Rows[i][j].ToString();
                    }
                    resultDt.Rows.Add(newRow);
                }
            }
            return resultDt;
        }
        /// <summary>
        /// Overwrites every column of the given row except the name, using the settings.
        /// ActualPressure must be set, which ValidateDifference does when it finds a diver
        /// pressure. Both pressure cells are labelled with the GUI name of the barometric pressure
        /// unit.
        /// </summary>
        public void UpdateMonitoringPointTable(DataTable dt, QuickProgramSettings quickProgramSettings, int index)
        {
            dt.Rows[index]["DiverPartNo"] = quickProgramSettings.DiverPartNo;
            dt.Rows[index]["SerialNumber"] = quickProgramSettings.SerialNumber;
            // The hh format gives the hour on a 12-hour clock.
            dt.Rows[index]["StartTime"] = quickProgramSettings.FutureStartDateTime.ToString("dd/MMM/yyyy hh:mm:ss");
            dt.Rows[index]["RecordInterval"] = FormatSampleIntervals(quickProgramSettings);
            dt.Rows[index]["SampleMethod"] = SamplingMethodController.GetInstance().GetSamplingMethodDisplayName(quickProgramSettings.SampleMethodValue);
            dt.Rows[index]["DateTime"] = quickProgramSettings.ActualDateTime.ToString("dd/MMM/yyyy hh:mm:ss");
            dt.Rows[index]["DiverPressure"] = quickProgramSettings.ActualPressure.Value.ToString() + " " + ApplicationUnitController.GetInstance().DiverPressureUnits.GetApplicationUnit(quickProgramSettings.BarometricPressure.ExportUnit).GuiName;
            dt.Rows[index]["BarometricPressure"] = quickProgramSettings.BarometricPressureValue.ToString() + " " + ApplicationUnitController.GetInstance().DiverPressureUnits.GetApplicationUnit(quickProgramSettings.BarometricPressure.ExportUnit).GuiName;
            dt.Rows[index]["DiverTimeSynchronized"] = quickProgramSettings.SynchronizedDateTime;
            dt.Rows[index]["status"] = quickProgramSettings.Status;
        }
        /// <summary>
        /// The row is added before it is filled so that its index can be passed to
        /// UpdateMonitoringPointTable.
        /// </summary>
        public void AddRowMonitoringPointTable(DataTable dt, QuickProgramSettings quickProgramSettings)
        {
            DataRow row = dt.NewRow();
            row["MonitoringPointName"] = quickProgramSettings.MonitoringPoint;
            dt.Rows.Add(row);
            int index = dt.Rows.IndexOf(row);
            UpdateMonitoringPointTable(dt, quickProgramSettings, index);
        }
        /// <summary>
        /// Returns the next row after selectedIndex that is not Programmed and has a name, wrapping
        /// round to the start, and returns selectedIndex itself if none qualifies. Example: four
        /// rows with row 2 selected, row 3 programmed, row 0 unnamed and row 1 open gives 1.
        /// </summary>
        public int FindNext( DataTable dt, int selectedIndex)
        {
            int result = -1;
            int rowsCount = dt.Rows.Count;
            for (int i = selectedIndex + 1; i < rowsCount; i++)
            {
                if (dt.Rows[i]["status"].ToString() != QuickProgramSettingsStatus.Finished && (!string.IsNullOrEmpty(dt.Rows[i]["MonitoringPointName"].ToString())))
                {
                    result = i;
                    break;
                }
            }
            if (result == -1)
            {
                // The wrap-around pass stops before selectedIndex, so the selected row is never
                // picked here.
                for (int i = 0; i < selectedIndex; i++)
                {
                    if (dt.Rows[i]["status"].ToString() != QuickProgramSettingsStatus.Finished && (!string.IsNullOrEmpty(dt.Rows[i]["MonitoringPointName"].ToString())))
                    {
                        result = i;
                        break;
                    }
                }
            }
            if (result == -1)
            {
                result = selectedIndex;
            }
            return result;
        }

        /// <summary>
        /// Writes one header line of captions, then one line per row, joined by the current
        /// culture's list separator, with each value written as its ToString text.
        /// </summary>
        public StringBuilder ExportDataTableToStringBuild(DataTable dt)
        {
            StringBuilder sbData = new StringBuilder();

            string seperator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            int columnCount = dt.Columns.Count;


            for (int i = 0; i < columnCount; i++)
            {
                sbData.Append((i > 0 ? seperator : string.Empty) + dt.Columns[i].Caption);
            }
            sbData.Append(Environment.NewLine);

            int rowCount = dt.Rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    sbData.Append((j > 0 ? seperator : string.Empty) + dt.Rows[i][j].ToString());
                }
                sbData.Append(Environment.NewLine);
            }
            return sbData;
        }

        /// <summary>
        /// Builds a new dictionary on each call that maps every monitoring point name input type to
        /// its display string.
        /// </summary>
        public Dictionary<QuickProgramSettingsMPType, string> TypeListOfInputingMonitoringPoingName()
        {
            Dictionary<QuickProgramSettingsMPType, string> result = new Dictionary<QuickProgramSettingsMPType, string>()
            {
                {QuickProgramSettingsMPType.File, AppStrings.appQuickProgramSettingMPTypeFile},
                {QuickProgramSettingsMPType.Manual, AppStrings.appQuickProgramSettingMPTypeManual},
                {QuickProgramSettingsMPType.NoChange, AppStrings.appQuickProgramSettingMPTypeNoChange}
            };
            
            return result;
        }

        /// <summary>
        /// Loads the current project's first settings row into a new CurrentQuickProgramSettings,
        /// or saves the QuickProgramSettings defaults when there is no row. Stored values are
        /// parsed directly, so a malformed value throws here and therefore from the constructor.
        /// </summary>
        private QuickProgramSettings GetCurrentQuickProgramSettings()
        {
            CurrentQuickProgramSettings = new QuickProgramSettings();
            int projectId = ProjectController.Instance.GetCurrentProjectID();
            DataTable dt = new DataTable();
            GetQuickProgramSettings(projectId, dt);
            if (dt.Rows.Count <= 0)
            {
                SaveQuickProgramSettings(CurrentQuickProgramSettings);
            }
            else
            {
                CurrentQuickProgramSettings.SampleMethodRate = Int32.Parse(dt.Rows[0]["samplemethodrate"].ToString());
                CurrentQuickProgramSettings.SampleMethodRateUnit = (LoggerSampleRateUnit)Int32.Parse(dt.Rows[0]["samplemethodrateunit"].ToString());
                CurrentQuickProgramSettings.FastSampleMethodRate = Int32.Parse(dt.Rows[0]["fastsamplemethodrate"].ToString());
                CurrentQuickProgramSettings.FastSampleMethodRateUnit = (LoggerSampleRateUnit)Int32.Parse(dt.Rows[0]["fastsamplemethodrateunit"].ToString());
                CurrentQuickProgramSettings.SampleMethodValue = dt.Rows[0]["samplemethodvalue"].ToString().Trim();
                CurrentQuickProgramSettings.SyncDiverTime = Boolean.Parse(dt.Rows[0]["syncdivertime"].ToString());
                CurrentQuickProgramSettings.InputMonitoringPointNameType = (QuickProgramSettingsMPType)Int32.Parse(dt.Rows[0]["inputmpnametype"].ToString());
                CurrentQuickProgramSettings.BarometricPressureValue = Double.Parse(dt.Rows[0]["barometricpressure"].ToString());
                // The unit is stored by its id and resolved back to an application unit here.
                CurrentQuickProgramSettings.BarometricPressureUnit = ApplicationUnitController.GetInstance().DiverPressureUnits.GetApplicationUnit(Int32.Parse(dt.Rows[0]["barometricpressureunit"].ToString()));
                CurrentQuickProgramSettings.LatestCSV = dt.Rows[0]["latestcsv"].ToString();
            }
            return CurrentQuickProgramSettings;

        }

        public QuickProgramSettings CurrentQuickProgramSettings { get; private set; }
        public bool NewLocationAdded { get; set; }
        /// <summary>
        /// Fills dt in place for the project and returns the data layer's result.
        /// </summary>
        public bool GetQuickProgramSettings( int projectId, DataTable dt )
        {
            return DataDBController.GetInstance().IDataDB.GetQuickProgramSettings( projectId, dt);
        }
        public bool SaveQuickProgramSettings(QuickProgramSettings quickProgramSettings)
        {
            // Stores the barometric unit by UnitID, matching how GetCurrentQuickProgramSettings
            // reads it back.
            return DataDBController.GetInstance().IDataDB.SaveQuickProgramSettings(ProjectController.Instance.GetCurrentProjectID(), quickProgramSettings.SampleMethodRate, (int)quickProgramSettings.SampleMethodRateUnit, quickProgramSettings.FastSampleMethodRate, (int)quickProgramSettings.FastSampleMethodRateUnit, quickProgramSettings.SampleMethodValue, quickProgramSettings.SyncDiverTime, (int)quickProgramSettings.InputMonitoringPointNameType, quickProgramSettings.BarometricPressure.Value, quickProgramSettings.BarometricPressureUnit.UnitID, quickProgramSettings.LatestCSV);
        }
        /// <summary>
        /// Sends the same fields as SaveQuickProgramSettings, for the current project.
        /// </summary>
        public bool UpdateQuickProgramSettings( QuickProgramSettings quickProgramSettings) 
        {
            return DataDBController.GetInstance().IDataDB.UpdateQuickProgramSettings(ProjectController.Instance.GetCurrentProjectID(), quickProgramSettings.SampleMethodRate, (int)quickProgramSettings.SampleMethodRateUnit, quickProgramSettings.FastSampleMethodRate, (int)quickProgramSettings.FastSampleMethodRateUnit, quickProgramSettings.SampleMethodValue, quickProgramSettings.SyncDiverTime, (int)quickProgramSettings.InputMonitoringPointNameType, quickProgramSettings.BarometricPressure.Value, quickProgramSettings.BarometricPressureUnit.UnitID, quickProgramSettings.LatestCSV);
        }

        /// <summary>
        /// Returns the regular interval, followed by " / " and the fast interval for averaging
        /// methods; for example, 24 Hour with a 10 Second fast rate gives "24:00:00 / 00:00:10".
        /// </summary>
        private string FormatSampleIntervals(QuickProgramSettings quickProgramSettings)
        {
            string result = SampleIntervalToTime(quickProgramSettings.SampleMethodRate, quickProgramSettings.SampleMethodRateUnit);
            if( SamplingMethodController.GetInstance().IsAveragingSampleMethod(quickProgramSettings.SampleMethodValue) )
            {
                result = result + " / " + SampleIntervalToTime(quickProgramSettings.FastSampleMethodRate, quickProgramSettings.FastSampleMethodRateUnit);
            }
            return result;
        }
        /// <summary>
        /// Places the rate in the hour, minute or second slot, padded to two digits, so 5 minutes
        /// gives "00:05:00". Values over 99 keep all their digits, and any other unit, including
        /// half second, yields an empty string.
        /// </summary>
        private string SampleIntervalToTime(int sampleRate, LoggerSampleRateUnit sampleRateUnit)
        {
            string result = string.Empty;
            string zero = "00";
            switch (sampleRateUnit)
            {
                case LoggerSampleRateUnit.Hour:
                    result = sampleRate.ToString("D2") + ":" + zero + ":" + zero;
                    break;
                case LoggerSampleRateUnit.Minute:
                    result = zero + ":" + sampleRate.ToString("D2") + ":" + zero;
                    break;
                case LoggerSampleRateUnit.Second:
                    result = zero + ":" + zero + ":" + sampleRate.ToString("D2");
                    break;
            }
            return result;
        }
    }
    /// <summary>
    /// Holds one quick-programming configuration. Property initializers run before the constructor
    /// body, so the values set in Init win; for example, FutureStartDateTime ends as tomorrow at
    /// 12:00:00 rather than exactly one day from now.
    /// </summary>
    public class QuickProgramSettings
    {
        public QuickProgramSettings()
        {
            Init();
        }

        public const double CONVERAGEFACTOR = 2.0;
        public DateTime FutureStartDateTime { get; set; } = System.DateTime.Now.AddDays(1);
        public string SerialNumber { get; set; } = string.Empty;
        public string DiverPartNo { get; set; } = string.Empty;
        public string MonitoringPoint { get; set; } = string.Empty;
        public string Status { get; set; } = QuickProgramSettingsStatus.Unfinished;
        public string SynchronizedDateTime { get; set; } = "-";
        public string SampleMethodRateUnitGuiName { get; set; } = string.Empty;
        public string FastSampleMethodRateUnitGuiName { get; set; } = string.Empty;
        public string LatestCSV { get; set; } = string.Empty;
        public string DiverHubUid { get; set; } = string.Empty;
        private void Init()
        {
            SampleMethodRate = 24;
            SampleMethodRateUnit = LoggerSampleRateUnit.Hour;
            FastSampleMethodRate = 10;
            FastSampleMethodRateUnit = LoggerSampleRateUnit.Second;
            SampleMethodValue = SamplingMethodCollection.FixedSampleMethodSymbol;
            SyncDiverTime = true;
            InputMonitoringPointNameType = QuickProgramSettingsMPType.File;
            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            int day = DateTime.Now.Day;
            FutureStartDateTime = new DateTime(year, month, day, 12, 00, 00).AddDays(1);
            BarometricPressureValue = 1000;
            // Reads the application unit controller, so creating settings requires it to be
            // available.
            BarometricPressureUnit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.DiverPressureUnit;
        }
        public int SampleMethodRate { get; set; }
        public LoggerSampleRateUnit SampleMethodRateUnit { get; set; }
        public int FastSampleMethodRate { get; set; }
        public LoggerSampleRateUnit FastSampleMethodRateUnit { get; set; }
        public string SampleMethodValue { get; set; }
        public bool SyncDiverTime { get; set; }
        public QuickProgramSettingsMPType InputMonitoringPointNameType { get; set; }
        public double BarometricPressureValue { get; set; }
        public ApplicationUnit BarometricPressureUnit { get; set; }
        /// <summary>
        /// Builds a new ValueUnit on each read from the value and the unit's export name;
        /// BarometricPressureUnit must not be null.
        /// </summary>
        public ValueUnit BarometricPressure
        {
            get { return new ValueUnit( BarometricPressureValue, BarometricPressureUnit.ExportName); }
        }
        public ValueUnit ActualPressure { get; set; }
        public DateTime ActualDateTime { get; set; }

        
    }
    /// <summary>
    /// Status texts stored in the table's status column; FindNext compares rows against Finished.
    /// </summary>
    public class QuickProgramSettingsStatus
    {
        public const string Finished = "Programmed";
        public const string Unfinished = "Not Programmed";
    }
    public class QuickProgramException : System.ApplicationException
    {
        public QuickProgramException()
            : base()
        {
        }
        public QuickProgramException(string strMessage)
            : base(strMessage)
        {
        }

        /// <summary>
        /// Joins the location and the message with no separator between them.
        /// </summary>
        public QuickProgramException(string strSourceCodeLocation, string strMessage)
            : base(strSourceCodeLocation + strMessage)
        {
        }
        
        public QuickProgramException(string strMessage, Exception inner)
            : base(strMessage, inner)
        {
        }
    }
}
