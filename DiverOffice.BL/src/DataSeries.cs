using System;

namespace DiverOffice.BL
{
    /// <summary>
    /// This class contains a set of parameterlists (each parameter has a set of data values).
    /// 
    /// The first parameter PRESSURE at first value of timeScale is PRESSURE(timeScale[0] and so on with the other parameters.
    /// The parameterList has to contain at least one parameter with a list of data values. The lists can contain
    /// different amounts of data values but the last value in the list is recommended to be a temperature.
    /// </summary>
    public class DataSeries
    {
        /// <summary>
        /// Help us to create a datascreies. We must provide at least locationinformation, batteryleft and Settings.
        /// </summary>
        public DataSeries()
        {
            ParameterList = new LoggerParameterCollection();
            Settings = new DataSeriesSettings();
            LocationInformation = new Location();
            LoggerBasic = new LoggerUnchangeableInformation();
        }

        /// <summary>
        /// This is a list with all the different parameters. Each parameter has a list with data.
        /// </summary>
        public LoggerParameterCollection ParameterList { get; set; }

        /// <summary>
        /// Can be used to access the logger data series ID if the data series is stored in the SQL Server DB
        /// </summary>
        public int DataSeriesID { get; set; }

        public bool HasUserSelectedPressure(bool uncompensated)
        {            
            return uncompensated ? ParameterList.HasPressureParameter() : ParameterList.HasCompensatedPressureParameter();
        }


        /// <summary>
        /// Basic too identify the logger. Type number, serial number and logger name.
        /// </summary>
        public LoggerUnchangeableInformation LoggerBasic { get; set; }

        /// <summary>
        /// Information about the location.
        /// </summary>
        public Location LocationInformation { get; set; }

        /// <summary>
        /// Some settings connected to each datafile.
        /// </summary>
        public DataSeriesSettings Settings { get; set; }
    }

    /// <summary>
    /// Some settings that is used in the DataSeries class.
    /// </summary>
    public class DataSeriesSettings
    {
        private string m_sampleRate;
        private bool m_firstRead; //To get the first from getNextTime.
        private DateTime m_tempTime; //For getnexttime method.

        private const CompensationStatus DEFAULTSTATUSID = CompensationStatus.Uncompensated;
        private const string DEFAULTALTITUDE = "0";
        private const string DEFAULTMASTERLEVEL = "0";
        private const string DEFAULTALTITUDEUNIT = "m";
        private const string DEFAULTMASTERLEVELUNIT = "m";

        /// <summary>
        /// Constructor for the class DataSeriesSettings.
        /// </summary>
        public DataSeriesSettings()
        {
            CompensationStatusID = DEFAULTSTATUSID;
            BarometricCompensationMethod = BarometricCompensationMethod.None;
            BaroLocationID = -1;
            Altitude = new ValueUnit(Convert.ToDouble(DEFAULTALTITUDE, CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter), DEFAULTALTITUDEUNIT);
            Master = new ValueUnit(Convert.ToDouble(DEFAULTMASTERLEVEL, CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter), DEFAULTMASTERLEVELUNIT);
            ShowIn3D = true;
            ShowLegend = true;
            m_firstRead = true;
            ChartTitleID1 = ChartTitleOrder.monitoringPoint;
            ChartTitleID2 = ChartTitleOrder.serialNumber;
            ChartTitleID3 = ChartTitleOrder.timeInterval;
        }


        /// <summary>
        /// When creating a datafile, the data should be valid!
        /// </summary>
        public DataSeriesSettings(DateTime dtStartTime, DateTime dtEndTime, String strSampleRate, String strSampleMode, String serialInformation, String strInstrumentNumber, String strLocation,
                String strMasterLevel, String strMasterUnit, String strAltitude, String strAltitudeUnit, int numberOfDataPoints)
        {
            FileContentErrorException exception = new FileContentErrorException();
            BarometricCompensationMethod = BarometricCompensationMethod.None;
            CompensationStatusID = DEFAULTSTATUSID;
            DownloadTime = DateTime.Now;
            StartTime = dtStartTime;
            EndTime = dtEndTime;
            SampleMode = strSampleMode;
            NumberOfDataPoints = numberOfDataPoints;
            m_sampleRate = strSampleRate;

            if (m_sampleRate[9] == ' ')
            {
                m_sampleRate = m_sampleRate.Substring(0, 9) + "0" + m_sampleRate.Substring(10, 3);
            }

            try
            {
                SetSampleRate(m_sampleRate);
            }
            catch (Exception e)
            {
                exception.PartOfError = e is CustomBLException ? e.Message : AppStrings.fileContentErrorSampleRate;
                throw exception;
            }

            InstrumentNumber = strInstrumentNumber;
            SerialInformation = serialInformation;
            Location = strLocation;
            BatteryLeft = 100 - Convert.ToInt32(serialInformation.Substring(2, 2));

            if (strAltitude.Trim() == "")
            {
                strAltitude = DEFAULTALTITUDE;
            }

            if (strAltitudeUnit.Trim() == "")
            {
                strAltitudeUnit = DEFAULTMASTERLEVELUNIT;
            }

            if (strMasterLevel.Trim() == "")
            {
                strMasterLevel = DEFAULTMASTERLEVEL;
            }

            if (strMasterUnit.Trim() == "")
            {
                strMasterUnit = DEFAULTMASTERLEVELUNIT;
            }

            try
            {
                Master = new ValueUnit(Convert.ToDouble(strMasterLevel.Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                    strMasterUnit.Trim());
            }
            catch
            {
                exception.PartOfError = "Master Level=";
                throw exception;
            }

            strAltitudeUnit = strAltitudeUnit.Trim().ToLower();

            switch (strAltitudeUnit[0])
            {
                case 'f':
                    strAltitudeUnit = "ft";
                    break;
                case 'm':
                    strAltitudeUnit = "m";
                    break;
            }

            try
            {
                Altitude = new ValueUnit(Convert.ToDouble(strAltitude.Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                    strAltitudeUnit.Trim());
            }
            catch
            {
                exception.PartOfError = "Altitude=";
                throw exception;
            }

            ShowIn3D = true;
            ShowLegend = true;
            m_firstRead = true;
            m_tempTime = StartTime;
        }

        /// <summary>
        /// Compensation status: Uncompensated/Compensated/Partially Compensated.
        /// </summary>
        public CompensationStatus CompensationStatusID { get; set; }

        /// <summary>
        /// The offset in salt water that is used when trying to correct the pressure
        /// parameter. Should be in meters (m). DEFAULTMASTERLEVELUNIT = "m";
        /// </summary>
        public ValueUnit Master { get; set; }


        /// <summary>
        /// Altitude of the water surface. Should be in meters (m). DEFAULTALTITUDEUNIT = "m";
        /// </summary>
        public ValueUnit Altitude { get; set; }

        public int BaroLocationID { get; set; }

        
        /// <summary>
        /// Time when the logger was read.
        /// </summary>
        public DateTime DownloadTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }


        /// <summary>
        /// Mode is either Geometric sampling (F), Timebased sampling (T),
        /// Triggered sampling (TR/TA/TB).
        /// </summary>
        public String SampleMode { get; set; }


        /// <summary>
        /// File header sample rate is HH MM SS D (days, hours, minutes, tenth of seconds)
        /// e.g "00 00 02 3" => 2.3 seconds
        /// or  "00 01 02 0" => 61.2 seconds.
        /// </summary>
        public String SampleRate
        {
            get { return m_sampleRate; }
            set
            {
                m_sampleRate = value;
                SetSampleRate(m_sampleRate);
            }
        }

        /// <summary>
        /// 3D true/false:
        /// If true show 3D surface as default for this locationLogger/DataSeries
        /// </summary>
        public bool ShowIn3D { get; set; }

        /// <summary>
        /// Show legend
        /// If true show legend as default for this locationLogger/DataSeries
        /// </summary>
        public bool ShowLegend { get; set; }

        /// <summary>
        /// Chart first title position.
        /// </summary>
        public ChartTitleOrder ChartTitleID1 { get; set; }

        /// <summary>
        /// Chart second title position.
        /// </summary>
        public ChartTitleOrder ChartTitleID2 { get; set; }

        /// <summary>
        /// Chart third title position.
        /// </summary>
        public ChartTitleOrder ChartTitleID3 { get; set; }

        /// <summary>
        /// End of info file.
        /// The seventh info row contains these values.
        /// Logger name, comment, battery level, free memory, serial number.
        /// Serial number explanation: see class LoggerUnchangeableInformation.
        /// </summary>
        public String SerialInformation { get; set; }

        /// <summary>
        /// I1 in timeseries.txt, Instrument number.
        /// </summary>
        public String InstrumentNumber { get; set; }

        /// <summary>
        /// I2 in timeseries.txt, Location name.
        /// </summary>
        public String Location { get; set; }


        /// <summary>
        /// Battery level in per-cent.
        /// </summary>
        public int BatteryLeft { get; set; }

        public int SampleRateValue { get; set; }
        public String SampleRateUnit { get; set; }
        public BarometricCompensationMethod BarometricCompensationMethod { get; set; }

        /// <summary>
        /// The number of records that are downloaded/imported from an External Logger datafile. Stored in database When memory is read in DatafileProcessor
        /// </summary>
        public int NumberOfDataPoints { get; set; }

        public bool HasSpecialLocationName { get; set; }


        private void SetSampleRate(String strSampleRate)
        {
            if (strSampleRate.Substring(0, 2) != "00")
            {
                SampleRateValue = Convert.ToInt32(strSampleRate.Substring(0, 2), 10);
                SampleRateUnit = "D";
            }
            else if (strSampleRate.Substring(3, 2) != "00")
            {
                SampleRateValue = Convert.ToInt32(strSampleRate.Substring(3, 2), 10);
                SampleRateUnit = "H";
            }
            else if (strSampleRate.Substring(6, 2) != "00")
            {
                SampleRateValue = Convert.ToInt32(strSampleRate.Substring(6, 2), 10);
                SampleRateUnit = "M";
            }
            else if (strSampleRate.Substring(9, 2) != "00")
            {
                SampleRateValue = Convert.ToInt32(strSampleRate.Substring(9, 2), 10);
                SampleRateUnit = "S";
            }
            else if (strSampleRate.Substring(12, 1) != "0")
            {
                SampleRateValue = Convert.ToInt32(strSampleRate.Substring(12, 1), 10);
                SampleRateUnit = "T";
            }
            else
            {
                throw new CustomBLException(AppStrings.fileContentErrorSampleRate);
            }
        }

        private DateTime AddTime(DateTime dataTime, int nGap)
        {
            switch (SampleRateUnit)
            {
                case "D":
                    dataTime = dataTime.AddDays(SampleRateValue * nGap);
                    break;
                case "H":
                    dataTime = dataTime.AddHours(SampleRateValue * nGap);
                    break;
                case "M":
                    dataTime = dataTime.AddMinutes(SampleRateValue * nGap);
                    break;
                case "S":
                    dataTime = dataTime.AddSeconds(SampleRateValue * nGap);
                    break;
                case "T":
                    dataTime = dataTime.AddSeconds(SampleRateValue * 0.1 * nGap);
                    break;
            }
            return dataTime;
        }

        public bool HasGap()
        {
            return SamplingMethodCollection.HasGap(SampleMode);
        }

        public DateTime GetSmartFutureStartTime(int memoryUsed)
        {
            return AddTime(StartTime, memoryUsed);
        }

        /// <returns>
        /// First time: The startTime for the datafile
        /// Nexttimes: Next time in the datafile
        /// </returns>
        public DateTime GetNextTime(int nGap)
        {
            if (m_firstRead)
            {
                m_firstRead = false;
                m_tempTime = StartTime;
            }
            else
            {
                if (!HasGap())
                {
                    nGap = 1;
                }
                m_tempTime = AddTime(m_tempTime, nGap);
            }

            return m_tempTime;
        }

        /// <summary>
        /// If we receives an external logger type we need to make sure this is included in the serial number
        /// </summary>
        public void CheckTypeIdInSerialInformation(int typeId)
        {
            int tmpNr;
            if (!int.TryParse(SerialInformation.Substring(13, 2).Trim(), out tmpNr))
            {
                string typeStr = typeId.ToString("D2");
                SerialInformation = SerialInformation.Substring(0, 13) + typeStr + SerialInformation.Substring(15);
            }
        }

        public bool CheckTypeIdInSerialInformation()
        {
            int tmpNr;

            return int.TryParse(SerialInformation.Substring(13, 2).Trim(), out tmpNr);
        }        
    }
}
