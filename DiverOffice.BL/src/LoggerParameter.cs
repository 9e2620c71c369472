/*
 * Models one logger channel: its names, its reference and range in the unit it was recorded in,
 * its chart axis settings and the records read for it. Every constructor that runs to the end goes
 * through CreateLoggerParameter. That method trims the name, derives the display and MON-file
 * names, builds reference and range in the same unit and starts an empty record collection. The
 * GUI-unit properties convert the stored original values on every read. The chart limits fall back
 * to those converted values when none were set.
 */
using System;
using ClosedXML;
using ClosedXML.Excel;

namespace DiverOffice.BL
{
    public class LoggerParameter
    {
        #region Declaration
        /// <summary>
        /// Hold the last converted values; every read of ReferenceOnGUIUnit or RangeOnGUIUnit
        /// overwrites them.
        /// </summary>
        ValueUnit m_GUIreference = null;
        ValueUnit m_GUIRange = null;
        /// <summary>
        /// DB Parameter default value
        /// </summary>
        const int INVALIDPARAMETERID = -1;

        /// <summary>
        /// If Database.ParameterID == -1 then this LoggerParameter is refer a Diver Data File. We cannot find it in Database.
        /// </summary>
        public static int InvalidParameterID { get { return LoggerParameter.INVALIDPARAMETERID; } }
        #endregion

        #region Creators
        /// <summary>
        /// Order matters here. ParameterType and the trimmed ParameterName must be set before the
        /// MON-file name is derived, because GetParameterNameToMONFile starts from ParameterName.
        /// The default color likewise depends on ParameterType.
        /// </summary>
        private void CreateLoggerParameter(int parameterID, string parameterName, ParameterType parameterType, double reference,
            double range, string unit, ChartAxis chartAxisID, ChartType chartTypeID,
            double maxValue,
            double minValue,
            bool inverted, bool autoscale, int color, BarometricCompensationMethod barometricCompensationMethod = BarometricCompensationMethod.Unknown)
        {
            this.ParameterID = parameterID;
            this.ParameterType = parameterType;
            this.ParameterName = parameterName.Trim();
            this.ParameterGUIName = GetParameterGuiName(parameterName, parameterType);
            this.ParameterNameForMONFiles = GetParameterNameToMONFile(parameterType, barometricCompensationMethod);

            this.OriginalReference = new ValueUnit(reference, unit.Trim());
            this.OriginalRange = new ValueUnit(range, unit.Trim());

            this.ChartAxisID = chartAxisID;
            this.ChartTypeID = chartTypeID;
            this.AxisAutoscale = autoscale;
            this.AxisInverted = inverted;

            this.LastUpdatedRecordInGraph = 0;
            // A color of 0 means none, and the type-based default is used instead.
            if (color == 0)
            {
                this.ChartSeriesColor = GetParameterDefaultColor();
            }
            else
            {
                this.ChartSeriesColor = color;
            }

            this.Records = new LoggerRecordCollection();

            // double.MaxValue and double.MinValue mean no limit and leave the raw value null, so
            // the chart getters fall back to the converted reference and range. Any other value,
            // including 0, is kept.
            if (maxValue != double.MaxValue)
                this.ChartMaxValueRaw = new ValueUnit(maxValue, unit.Trim());

            if (minValue != double.MinValue)
                this.ChartMinValueRaw = new ValueUnit(minValue, unit.Trim());
        }

        /// <summary>
        /// Parses reference and range with a dot as decimal separator; unparseable text gives
        /// reference -1 and range 0. The id is always INVALIDPARAMETERID, and both chart limits are
        /// set to 0.
        /// </summary>
        public LoggerParameter(string parameterName, ParameterType parameterType, string reference, string range, string unit)
        {
            FileContentErrorException fileContent = new FileContentErrorException();

            double value;
            try
            {
                value = Convert.ToDouble(reference.Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);
            }
            catch
            {
                value = -1;
            }
            double v;
            try
            {
                v = Convert.ToDouble(range.Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);
            }
            catch
            {
                v = 0;
            }


			// The color argument is evaluated before ParameterType is assigned, so it reflects the
			// enum's default value. A 0 result is replaced inside CreateLoggerParameter once the
			// type is set.
			this.CreateLoggerParameter(LoggerParameter.INVALIDPARAMETERID, parameterName, parameterType,
                value, v, unit,
                ChartAxis.Left, ChartType.Line, 0d, 0d, false, true, GetParameterDefaultColor());

        }
        public LoggerParameter(string parameterName, ParameterType parameterType, double reference, double range, string unit)
        {
            this.CreateLoggerParameter(LoggerParameter.INVALIDPARAMETERID, parameterName, parameterType,
                reference, range, unit,
                ChartAxis.Left, ChartType.Line,
                0d, 0d, false, true, GetParameterDefaultColor());

        }

        /// <summary>
        /// Returns ARGB colors packed as ints; types not listed get 0, meaning no color.
        /// </summary>
        private int GetParameterDefaultColor()
        {
            switch (ParameterType)
            {
                case ParameterType.DiverPressure:   
                    return -16776961;     //Blue    
                case ParameterType.Temperature: 
                    return -16744448; //Green    
                case ParameterType.Conductivity: 
                    return -65536;    //Red    
                case ParameterType.CompensatedPressure: 
                    return -23296;  //Orange   
                case ParameterType.Flowman:  
                    return -256;           //Yellow   
                default: 
                    return 0;      //no color     

            }
        }

        /// <summary>
        /// Full constructor for parameters with stored settings, including an id and the
        /// compensation method used for the MON-file name.
        /// </summary>
        public LoggerParameter(int parameterID, string parameterName, ParameterType parameterType,
            double reference, double range, string theUnit,
            ChartAxis chartAxisID, ChartType chartTypeID,
            double maxValue, double minValue,
            bool inverted, bool autoscale, int color, BarometricCompensationMethod barometricCompensationMethod)
        {
            this.CreateLoggerParameter(parameterID, parameterName, parameterType,
                reference, range, theUnit,
                chartAxisID, chartTypeID,
                maxValue, minValue,
                inverted, autoscale, color, barometricCompensationMethod);
        }

        /// <summary>
        /// Copies the settings and creates a new LoggerRecord for each source record. Missing chart
        /// limits are passed as double.MaxValue/MinValue so the copy keeps them unset. The
        /// compensation method is not passed, so the MON-file name is copied separately afterwards.
        /// A null source leaves every property at its default, including a null Records.
        /// </summary>
        public LoggerParameter(LoggerParameter loggerParameter)
        {
            if (loggerParameter == null)
                return;

            this.CreateLoggerParameter(loggerParameter.ParameterID, loggerParameter.ParameterName, loggerParameter.ParameterType,
                loggerParameter.OriginalReference.Value, loggerParameter.OriginalRange.Value, loggerParameter.OriginalReference.GuiUnit,
                loggerParameter.ChartAxisID, loggerParameter.ChartTypeID,
                loggerParameter.ChartMaxValueRaw != null ? loggerParameter.ChartMaxValueRaw.Value : double.MaxValue,
                loggerParameter.ChartMinValueRaw != null ? loggerParameter.ChartMinValueRaw.Value : double.MinValue,
                loggerParameter.AxisInverted, loggerParameter.AxisAutoscale, loggerParameter.ChartSeriesColor);
            this.ParameterNameForMONFiles = loggerParameter.ParameterNameForMONFiles;

            foreach (LoggerRecord record in loggerParameter.Records)
            {
                this.Records.Add(new LoggerRecord(record));
            }
        }

        /// <summary>
        /// Replaces the name from the file with a localized name per type. Conductivity names
        /// starting with "1" or "2" get a numbered prefix, other conductivity names are returned
        /// untrimmed, and unlisted types keep the trimmed input.
        /// </summary>
        public static string GetParameterGuiName(string defaultParameterName, ParameterType parameterType)
        {
            string guiName = defaultParameterName.Trim();

            switch (parameterType)
            {
                case ParameterType.DiverPressure:
                    guiName = AppStrings.appParameterPressureName;
                    break;
                case ParameterType.BaroPressure:
                    guiName = AppStrings.appParameterBaroPressureName;
                    break;
                case ParameterType.CompensatedPressure:
                    guiName = AppStrings.appParameterWaterHeadName;
                    break;
                case ParameterType.Temperature:
                    guiName = AppStrings.appParameterTemperatureName;
                    break;
                case ParameterType.AirTemperature:
                    guiName = AppStrings.appParameterAirTemperatureName;
                    break;
                case ParameterType.Conductivity:
                    if (defaultParameterName.StartsWith("1"))
                        guiName = "1:" + AppStrings.appParameterConductivityName;
                    else if (defaultParameterName.StartsWith("2"))
                        guiName = "2:" + AppStrings.appParameterSpecificConductivityName;
                    else
                        guiName = defaultParameterName;
                    break;
                case ParameterType.Flowman:
                    guiName = AppStrings.appParameterFlowName;
                    break;
            }

            return guiName;
        }

        /// <summary>
        /// Fixed text per type, while compensated pressure takes its name from the compensation
        /// method. Types without a case keep ParameterName, as do conductivity names not starting
        /// with "1" or "2".
        /// </summary>
        private string GetParameterNameToMONFile(ParameterType parameterType, BarometricCompensationMethod barometricCompensationMethod = BarometricCompensationMethod.Unknown)
        {
            string onLineName = this.ParameterName;

            switch (parameterType)
            {
                case ParameterType.DiverPressure:
                    onLineName = "PRESSURE";
                    break;
                case ParameterType.CompensatedPressure:
                    onLineName = BarometricCompensationHelper.GetParameterGuiName(barometricCompensationMethod);
                    break;
                case ParameterType.Temperature:
                    onLineName = "TEMPERATURE";
                    break;
                case ParameterType.Conductivity:
                    if (onLineName.StartsWith("1"))
                        onLineName = "1: CONDUCTIVITY";
                    else if (onLineName.StartsWith("2"))
                        onLineName = "2: SPEC.COND.";
                    break;
                case ParameterType.Flowman:
                    onLineName = "FLOW";
                    break;
            }

            return onLineName;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Ids of 0 or below, including the -1 used for file-based parameters, count as invalid.
        /// </summary>
        public bool HasValidParameterID
        {
            get
            {
                return this.ParameterID > 0;
            }
        }

        public LoggerRecordCollection Records { get; private set; }

        public int ParameterID { get; set; }

        #region Parameter Description
        public string ParameterName { get; private set; }
        public string ParameterGUIName { get; private set; }
        public string ParameterNameForMONFiles { get; private set; }
        public ParameterType ParameterType { get; set; }

        #endregion

        #region Max and Min Vales for chart Y-Axis, values in current unit
        /// <summary>
        /// The first read without a set minimum stores the converted reference. Later unit changes
        /// therefore no longer affect it until it is set again.
        /// </summary>
        public ValueUnit ChartMinValue
        {
            get
            {
                if (this.ChartMinValueRaw == null)
                    this.ChartMinValueRaw = this.ReferenceOnGUIUnit;
                return this.ChartMinValueRaw;
            }
            set
            {
                this.ChartMinValueRaw = value;
            }
        }

        /// <summary>
        /// The default maximum is RangeOnGUIUnit, the span between the range top and the reference,
        /// not the range top itself; like the minimum, it is stored on first read.
        /// </summary>
        public ValueUnit ChartMaxValue
        {
            get
            {
                if (this.ChartMaxValueRaw == null)
                    this.ChartMaxValueRaw = this.RangeOnGUIUnit;
                return this.ChartMaxValueRaw;
            }
            set
            {
                this.ChartMaxValueRaw = value;
            }
        }

        public ValueUnit ChartMaxValueRaw { get; private set; }

        public ValueUnit ChartMinValueRaw { get; private set; }

        #endregion

        #region Reference & Range
        #region Reference
        public ValueUnit OriginalReference { get; set; }

        public ValueUnit ReferenceOnGUIUnit
        {
            get
            {
                m_GUIreference = UnitConvertWrapper.ConvertValueUnitToApplicationUnit(OriginalReference, this.ParameterType);
                return m_GUIreference;
            }
        }
        #endregion

        #region Range
        public ValueUnit OriginalRange { get; set; }

        /// <summary>
        /// Top of the measuring range, reference plus range in the range's units; for example,
        /// reference -5 and range 10 give 5. Null when either part is missing.
        /// </summary>
        public ValueUnit OriginalRangeMaxValue
        {
            get
            {
                if (this.OriginalRange == null || this.OriginalReference == null)
                    return null;
                return new ValueUnit(this.OriginalRange.Value + this.OriginalReference.Value, this.OriginalRange.ExportUnit, this.OriginalRange.GuiUnit);
            }
        }

        public ValueUnit RangeMaxValueOnGUIUnit { get { return UnitConvertWrapper.ConvertValueUnitToApplicationUnit(OriginalRangeMaxValue, this.ParameterType); } }

        /// <summary>
        /// Converts the range top and the reference separately and subtracts them, so the span is
        /// expressed in GUI units; the unit information comes from the converted top.
        /// </summary>
        public ValueUnit RangeOnGUIUnit
        {
            get
            {
                double v = this.RangeMaxValueOnGUIUnit.Value - this.ReferenceOnGUIUnit.Value;
                m_GUIRange = new ValueUnit(v, this.RangeMaxValueOnGUIUnit.ExportUnit, this.RangeMaxValueOnGUIUnit.GuiUnit);
                return m_GUIRange;
            }
        }
        #endregion
        #endregion

        #region Axis settings
        public ChartAxis ChartAxisID { get; set; }
        public ChartType ChartTypeID { get; set; }
        public bool AxisInverted { get; set; }
        public bool AxisAutoscale { get; set; }
        public int ChartSeriesColor { get; set; }
        public int LastUpdatedRecordInGraph { get; set; }
        #endregion
        #endregion
    }
}
