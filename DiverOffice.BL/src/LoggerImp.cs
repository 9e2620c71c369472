using System;
using System.Globalization;
using System.Collections.Generic;

namespace DiverOffice.BL
{
	/// <summary>
	/// Concrete subclasses of this implementation class implement the Uwatec-Comands for a specific Logger type
	/// </summary>
	public abstract class LoggerImp
	{
    /// <summary>
    /// Pointer to the name of the pumptest location within the M40 Memory Block.
    /// </summary>
    public const int POINTER_PUMPTEST_NAME_TD = 0x3DC00;

    /// <summary>
    /// Pointer to the sample method of the pumptest within the M40 Memory Block.
    /// </summary>
    public const int POINTER_PUMPTEST_SAMPLE_METHOD_TD = 0x3DE00;

    /// <summary>
    /// Pointer to the name of the pumptest location within the M40 Memory Block.
    /// </summary>
    public const int POINTER_PUMPTEST_NAME_TD_19_21 = 0xB4200;

    /// <summary>
    /// Pointer to the sample method of the pumptest within the M40 Memory Block.
    /// </summary>
    public const int POINTER_PUMPTEST_SAMPLE_METHOD_TD_19_21 = 0xB4000;

    /// <summary>
    /// Pointer to the name of the pumptest location within the M40 Memory Block.
    /// </summary>
    public const int POINTER_PUMPTEST_NAME_CTD = 0x77C00;

    /// <summary>
    /// Pointer to the sample method of the pumptest within the M40 Memory Block.
    /// </summary>
    public const int POINTER_PUMPTEST_SAMPLE_METHOD_CTD = 0x77E00;

    /// <summary>
    /// Pointer to the storage of the last Sample
    /// </summary>
    public const int POINTER_NEXT_SAMPLE_TD = 0x3DA00;

    /// <summary>
    /// Pointer to the storage of the last Sample
    /// </summary>
    public const int POINTER_NEXT_SAMPLE_DXT20 = 0xEFE00;

    /// <summary>
    /// Pointer to the storage of the last Sample
    /// </summary>
    public const int POINTER_NEXT_SAMPLE_CTD = 0x77A00;

    /// <summary>
    /// Pointer to the name of special locations within the M40 Memory Block.
    /// </summary>
    public const int POINTER_TWO_BYTE_LOCATION_NAME_TD = 0x3B000;
        
    /// <summary>
    /// Pointer to the name of special locations within the M40 Memory Block.
    /// </summary>
    public const int POINTER_TWO_BYTE_LOCATION_NAME_CTD = 0x75400;

    /// <summary>
    /// Pointer to the name of special locations within the M40 Memory Block.
    /// </summary>
    public const int POINTER_TWO_BYTE_LOCATION_NAME_DXT20 = 0xEFF00;

    /// <summary>
    /// Pointer to the name of the Pumptest Location within the M40 Memory Block for DiverX SW 19.21.
    /// </summary>
    public const int POINTER_TWO_BYTE_LOCATION_NAME_TD_19_21 = 0xB5000;

    /// <summary>
    /// Pointer to the Diagnostic session data within the M40 Memory Block for DiverX SW 19.21.
    /// </summary>
    public const int POINTER_DIAGNOSTIC_SESSION_DATA_TD_19_21 = 0xB1000;

    /// <summary>
    /// Pointer to the Diagnostic life time data within the M40 Memory Block for DiverX SW 19.21.
    /// </summary>
    public const int POINTER_DIAGNOSTIC_LIFETIME_DATA_TD_19_21 = 0xC4000; //Pointer: Diagnostic LifeTime

    /// <summary>
    /// Pointer to the production log within the M40 Memory Block for DiverX SW 19.21.
    /// </summary>
    public const int POINTER_PRODUCTION_LOG_TD_19_21 = 0x1C000D;

    /// <summary>
    /// Pointer to the DXT Network in the TD
    /// </summary>
    public const int POINTER_DXT_NETWORK_ID_TD = 0x3D000;

    /// <summary>
    /// Pointer to the DXT Network in the CTD 
    /// </summary>
    public const int POINTER_DXT_NETWORK_ID_CTD = 0x77800;

    /// <summary>
    /// Pointer to the DXT Network in the TD since firmware 19.21
    /// </summary>
    public const int POINTER_DXT_NETWORK_ID_TD_19_21 = 0xB6000;

    /// <summary>
    /// Pointer to the Firmware of the DXT 
    /// </summary>
    public const int POINTER_FIRMWARE_TD_19_21 = 0x1F0000;

    /// <summary>
    /// Pointer to the Temperature- and Pressure Calibration Data of the DXT 
    /// </summary>
    public const int POINTER_TEMP_PRESSURE_CALIBRATION_DATA_TD_19_21 = 0x1C1000;

    /// <summary>
    /// The maximum size of the Temperature- and Pressure Calibration Data in bytes.
    /// </summary>
    public const int MAX_SIZE_TEMP_PRESSURE_CALIBRATION_DATA_TD_19_21 = 1353;

    /// <summary>
    /// Pointer to the sample method of the pumptest for the C24.
    /// </summary>
    public const int POINTER_PUMPTEST_SAMPLE_METHOD_CTD_24 = 0xFD3000;

    /// <summary>
    /// Pointer to the name of the pumptest location for the C24.
    /// </summary>
    public const int POINTER_PUMPTEST_NAME_CTD_24 = 0xFD2000;

    /// <summary>
    /// Pointer to the name of special locations within the Memory Block for the C24.
    /// </summary>
    public const int POINTER_TWO_BYTE_LOCATION_NAME_CTD_24 = 0xFD4000;

    /// <summary>
    /// Pointer to the production log within the Memory Block for the C24.
    /// </summary>
    public const int POINTER_PRODUCTION_LOG_CTD_24 = 0xFD7000;

    /// <summary>
    /// Pointer to the Diagnostic session data within the Memory Block for the C24.
    /// </summary>
    public const int POINTER_DIAGNOSTIC_SESSION_DATA_CTD_24 = 0xFB1000;

    /// <summary>
    /// Pointer to the Diagnostic life time data within the Memory Block for the C24.
    /// </summary>
    public const int POINTER_DIAGNOSTIC_LIFETIME_DATA_CTD_24 = 0xFC4000;

    /// <summary>
    /// Pointer to the Temperature- and Pressure-Calibration Data within the Memory Block for the C24.
    /// </summary>
    public const int POINTER_TEMP_PRESSURE_CALIBRATION_DATA_CTD_24 = 0xFD7000;

    /// <summary>
    /// The maximum size of the Temperature- and Pressure Calibration Data in bytes for the C24.
    /// </summary>
    public const int MAX_SIZE_TEMP_PRESSURE_CALIBRATION_DATA_CTD_24 = 1353;

    /// <summary>
    /// Pointer to the Conductivity-Calibration Data within the Memory Block for the C24.
    /// </summary>
    public const int POINTER_CONDUCTIVITY_CALIBRATION_DATA_CTD_24 = 0xFDB000;

    /// <summary>
    /// The maximum size of the Conductivity-Calibration Data in bytes for the C24.
    /// </summary>
    public const int MAX_SIZE_CONDUCTIVITY_CALIBRATION_DATA_CTD_24 = 134;

    /// <summary>
    /// Pointer to the Conductivity-Table Data within the Memory Block for the C24.
    /// </summary>
    public const int POINTER_CONDUCTIVITY_TABLE_CTD_24 = 0xFDC000;

    /// <summary>
    /// Pointer to the storage of the last Sample (C24-Version)
    /// </summary>
    public const int POINTER_NEXT_SAMPLE_CTD_24 = 0xFD6000;

    /// <summary>
    /// Pointer to the DXT Network in the C24. 
    /// </summary>
    public const int POINTER_DXT_NETWORK_ID_CTD_24 = 0xFD5000;

    /// <summary>
    /// Pointer to the Firmware of the C24. 
    /// </summary>
    public const int POINTER_FIRMWARE_CTD_24 = 0xFF0000;
    
    /// <summary>
    /// Pointer to the calibration history for the TD with SW 12.15 and up.
    /// </summary>
    public const int POINTER_CALIBRATION_HISTORY_CTD_12 = 0x1B900;

    /// <summary>
    /// Pointer to the calibration history for the CTD with SW 17.02 and higher.
    /// </summary>
    public const int POINTER_CALIBRATION_HISTORY_CTD_17 = 0x75000;

    /// <summary>
    /// Pointer to the calibration history for the C24.
    /// </summary>
    public const int POINTER_CALIBRATION_HISTORY_CTD_24 = 0xFD8000;

		public const int TIMEOUTREADINGUNIT = 800; // milliseconds
		public const int MINIMUMTIMEOUTREADINGUNIT = 400; // milliseconds
		private const int TIMEOUTDIVERGATE = 1200; // milliseconds

		protected LoggerCommand cmd;
		protected ILoggerConnection conn;

		protected int typeID;  // isn't a property because the TypeID could be set to unknown when the logger has no name and the name can't retrieved for certain logger types
		protected int capacity; 

		public LoggerImp (ILoggerConnection connection)
		{
			this.cmd = new LoggerCommand ();
			this.conn = connection;
			this.typeID = -1;
			this.capacity = 16000;
		}

		public int TypeID 
		{
			get { return typeID; }
      set { this.typeID = value; }
		}

		public int Capacity 
		{
			get { return capacity; }
		}

		public UsbReadingUnit UsbReadingUnit 
		{
			get { return conn.GetUsbReadingUnit (); }
		}

		/// <summary>
		/// Executes the M80 command, which reads next 64 bytes of the EProm memory block.
		/// </summary>
		/// <param name="byteLoggerDataM80">Read data needed for this command</param>
		/// <param name="nOffset">From UWATEC logger communication description</param>
		/// <param name="nActualSize">From UWATEC logger communication description</param>
		/// <param name="bDataEnd">From UWATEC logger communication description</param>
		/// <returns>true, if the read data are correct</returns>
		public bool ReadDataM80 (out byte[] byteLoggerDataM80, int nOffset, out int nActualSize, out bool bDataEnd)
		{
			// Construct the command
			this.cmd.Construct ("M80", nOffset.ToString ("X5"));

			byte[] loggerData;
			
			// Send the command, wait for return value and read it
			this.conn.SendAndReceive (this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out loggerData);

			// Check for return value and...
			bool retValue;
			nActualSize = Utility.CheckActualSizeForPureData( loggerData, this.cmd.PureDataOffset, this.cmd.PureDataLength, out bDataEnd, out retValue, nOffset == 0);
			
			// ... convert it
			byteLoggerDataM80 = new byte [ nActualSize ];
			Array.Copy (loggerData, this.cmd.PureDataOffset, byteLoggerDataM80, 0, nActualSize);
			return retValue;
		}

		/// <summary>
		/// Executes the M40 command, which reads next 64 bytes of the EProm memory block.
		/// </summary>
		/// <param name="byteLoggerDataM40">Read data needed for this command</param>
		/// <param name="nOffset">From UWATEC logger communication description</param>
		/// <param name="nActualSize">From UWATEC logger communication description</param>
		/// <param name="bDataEnd">From UWATEC logger communication description</param>
		/// <returns>true, if the read data are correct</returns>
		public bool ReadDataM40 (out byte[] byteLoggerDataM40, int nOffset, out int nActualSize, out bool bDataEnd)
		{
			// Construct the command
			this.cmd.Construct ("M40", nOffset.ToString ("X5"));

			byte[] loggerData;
			
			// Send the command, wait for return value and read it
			this.conn.SendAndReceive (this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out loggerData);

			// Check for return value and...
			bool retValue;
			nActualSize = Utility.CheckActualSizeForPureData( loggerData, this.cmd.PureDataOffset, this.cmd.PureDataLength, out bDataEnd, out retValue, nOffset == 0);
			
			// ... convert it
			byteLoggerDataM40 = new byte [ nActualSize ];
			Array.Copy (loggerData, this.cmd.PureDataOffset, byteLoggerDataM40, 0, nActualSize);
			return retValue;
		}

		/// <summary>
		/// Executes the M20 command, which reads next 64 bytes of the EProm memory block.
		/// </summary>
		/// <param name="byteLoggerDataM20">Read data needed for this command</param>
		/// <param name="nOffset">From UWATEC logger communication description</param>
		/// <param name="nActualSize">From UWATEC logger communication description</param>
		/// <param name="bDataEnd">From UWATEC logger communication description</param>
		/// <returns>true, if the read data are correct</returns>
		public bool ReadDataM20 (out byte[] byteLoggerDataM20, int nOffset, out int nActualSize, out bool bDataEnd)
		{
			// Construct the command
			this.cmd.Construct ("M20", nOffset.ToString ("X5"));

			byte[] loggerData;
			
			// Send the command, wait for return value and read it
			this.conn.SendAndReceive (this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out loggerData);

			// Check for return value and...
			bool retValue;
			nActualSize = Utility.CheckActualSizeForPureData( loggerData, this.cmd.PureDataOffset, this.cmd.PureDataLength, out bDataEnd, out retValue, nOffset == 0);
			
			// ... convert it
			byteLoggerDataM20 = new byte [ nActualSize ];
			Array.Copy (loggerData, this.cmd.PureDataOffset, byteLoggerDataM20, 0, nActualSize);
			return retValue;
		}

		/// <summary>
		/// Executes the M00 command, which reads next 64 bytes of the EProm memory block.
		/// </summary>
		/// <param name="byteLoggerDataM00">Read data needed for this command</param>
		/// <param name="nOffset">From UWATEC logger communication description</param>
		/// <param name="nActualSize">From UWATEC logger communication description</param>
		/// <param name="bDataEnd">From UWATEC logger communication description</param>
		/// <returns>true, if the read data are correct</returns>
		public bool ReadDataM00 (out byte[] byteLoggerDataM00, int nOffset, out int nActualSize, out bool bDataEnd)
		{
			// Construct the command
			cmd.Construct ("M00", nOffset.ToString ("X5"));

			byte[] loggerData;
			
			// Send the command, wait for return value and read it
			this.conn.SendAndReceive (this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out loggerData);

			// Check for return value and...
			int pureDataOffset = this.cmd.PureDataOffset;
			bool retValue;
			nActualSize = Utility.CheckActualSizeForPureData( loggerData, ref pureDataOffset, this.cmd.PureDataLength, out bDataEnd, out retValue, nOffset == 0);
			
			// ... convert it
			byteLoggerDataM00 = new byte [ nActualSize ];
			Array.Copy (loggerData, pureDataOffset, byteLoggerDataM00, 0, nActualSize);
			return retValue;
		}

		/// <summary>
		/// Executes the m40 command, which reads next 64 bytes of the EProm memory block.
		/// </summary>
		/// <param name="byteLoggerDatam40">Read data needed for this command</param>
		/// <param name="nOffset">From UWATEC logger communication description</param>
		/// <param name="nActualSize">From UWATEC logger communication description</param>
		/// <param name="bDataEnd">From UWATEC logger communication description</param>
		/// <returns>true, if the read data are correct</returns>
		public bool ReadDatam40 (out byte[] byteLoggerDatam40, int nOffset, out int nActualSize, out bool bDataEnd)
		{
			// Construct the command
			this.cmd.Construct ("m40", nOffset.ToString ("X7"));

			byte[] loggerData;
			
			// Send the command, wait for return value and read it
			this.conn.SendAndReceive (this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out loggerData);

			// Check for return value and...
			bool retValue;
			nActualSize = Utility.CheckActualSizeForPureData( loggerData, this.cmd.PureDataOffset, this.cmd.PureDataLength, out bDataEnd, out retValue, nOffset == 0);
			
			// ... convert it
			byteLoggerDatam40 = new byte [ nActualSize ];
			Array.Copy (loggerData, this.cmd.PureDataOffset, byteLoggerDatam40, 0, nActualSize);
			return retValue;
		}

		/// <summary>
		/// Executes the m00 command, which reads next 64 bytes of the EProm memory block.
		/// </summary>
		/// <param name="byteLoggerDatam00">Read data needed for this command</param>
		/// <param name="nOffset">From UWATEC logger communication description</param>
		/// <param name="nActualSize">From UWATEC logger communication description</param>
		/// <param name="bDataEnd">From UWATEC logger communication description</param>
		/// <returns>true, if the read data are correct</returns>
		public bool ReadDatam00 (out byte[] byteLoggerDatam00, int nOffset, out int nActualSize, out bool bDataEnd)
		{
			// Construct the command
			this.cmd.Construct ("m00", nOffset.ToString ("X7"));

			byte[] loggerData;
			
			// Send the command, wait for return value and read it
			this.conn.SendAndReceive (this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out loggerData);

			// Check for return value and...
			bool retValue;
			nActualSize = Utility.CheckActualSizeForPureData( loggerData, this.cmd.PureDataOffset, this.cmd.PureDataLength, out bDataEnd, out retValue, nOffset == 0);
			
			// ... convert it
			byteLoggerDatam00 = new byte [ nActualSize ];
			Array.Copy (loggerData, this.cmd.PureDataOffset, byteLoggerDatam00, 0, nActualSize);
			return retValue;
		}
    
    public int DefaultReadingUnitSerialPortTimeOut
    {
      get { return TIMEOUTREADINGUNIT; }
    }
    
    public virtual int MinimumReadingUnitSerialPortTimeout
    {
      get { return MINIMUMTIMEOUTREADINGUNIT; }
    }

    public int DiverGateSerialPortTimeout
    {
      get { return TIMEOUTDIVERGATE; }
    }

    public virtual bool ReadRowInCalibrationHistoryTable(out byte[] byteLoggerDataM40, int nOffset)
    {
      byteLoggerDataM40 = new byte[0];
      return false;
    }

    public virtual bool ReadRowInCalibrationReferenceTable(out byte[] byteLoggerDataM80, int nRow)
    {
      byteLoggerDataM80 = new byte[0];
      return false;
    }

    public virtual bool ReadCellInCalibrationReferenceTable(out string strCalibrationCell, int nRow, int nColumn)
    {
      strCalibrationCell = "";
      return false;
    }

    public virtual bool WriteCellInCalibrationReferenceTable(string strCalibrationCell, int nRow, int nColumn)
    {
      return false;
    }

    public virtual bool WriteCalibrationHistory(byte[] historyRow, int row)
    {
      return false;
    }

    public virtual bool StartCalibration(string strCalibrationStart)
    {
      return false;
    }

    public virtual bool LowBatterVoltage()
    {
      return false;
    }

    public virtual bool RestoreFactorySettings()
    {
      return false;
    }

    public virtual bool ReadTemperature(out double temperatureValue, out string temperatureUnit)
    {
      temperatureUnit = "";
      temperatureValue = 0.00;
      return false;
    }

    public virtual bool ReadCalibrationValue(out string strCalibrationValue)
    {
      strCalibrationValue = "";
      return false;
    }

    public virtual bool ReadTotalisationValue(out string strTotalisationValue)
    {
      strTotalisationValue = "";
      return false;
    }

    public virtual bool ReadBackupMemoryAvailable()
    {
      return false;
    }

    public virtual string ReadCalibrationDate()
    {
      return "";
    }

    public virtual string ReadConductivityFactoryCalibrationDate()
    {
      return "";
    }

    public virtual string WritePressureRange(string pressureRange)
		{
			// Only the Flowman (13) takes a new range; every other Diver keeps and reports its own.
			return ReadPressureRange();
		}

    public virtual string WriteAltitude(string strAltitude)
    {
      cmd.Construct("Q10", strAltitude);
      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteReceivedData);

      return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
    }

    public virtual string MakeWrittenAltitudeWork()
    {
      cmd.Construct("O10", "");
      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteReceivedData);

      return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
    }
    
    public virtual string WriteConductivityRange(string conductivityRange)
    {
      return "";
    }

    public virtual string WriteConductivityType(string conductivityType)
    {
      return "";
    }

    public virtual string WriteTotalisation(string totalisation)
    {
      return "";
    }

    public string WriteLocation(string strLocation)
		{
			this.cmd.Construct("L14", strLocation.PadRight(20, ' '));

      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteReceivedData);

			return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
		}

		public virtual string WriteSpecialLocation(string strLocation)
		{
			return "";
		}

    protected virtual string Write2ByteCharacterLocation(string strLocation, int offset)
    {
      byte[] writeValues = System.Text.Encoding.UTF8.GetBytes(strLocation);
      byte[] padWriteValues = new byte[256];
      Array.Copy(writeValues, padWriteValues, writeValues.Length);

      byte[] block = new byte[32];
      Array.Copy(padWriteValues, 0, block, 0, 32);
      byte[] block1;
      WriteM20Data(block, offset, out block1);
      byte[] block2 = new byte[32];
      Array.Copy(padWriteValues, 32, block2, 0, 32);
      byte[] block3;
      WriteM20Data(block2, offset + 32, out block3);
      byte[] actWriteValue = new byte[block1.Length + block3.Length];
      Array.Copy(block1, actWriteValue, block1.Length);
      Array.Copy(block3, 0, actWriteValue, block1.Length, block3.Length);
      
      string s = System.Text.Encoding.UTF8.GetString(actWriteValue);
      return s.Replace("\0", "");
    }

    protected bool WriteM20Data(byte[] loggerData, int offset, out byte[] returnValues)
    {
      this.cmd.Construct("M20", offset.ToString("X5") + ":", loggerData);
      int expectedLgth = this.cmd.ExpectedDataLength;
      byte[] receivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, expectedLgth, out receivedData);
			
      int len = this.cmd.PureDataLength;
      if (receivedData.Length == 39)
      {
        len -= 4;
      }

      len = Math.Min(len, receivedData.Length - this.cmd.PureDataOffset);
      returnValues = new byte[len];
      Array.Copy(receivedData, this.cmd.PureDataOffset, returnValues, 0, len);
      return true;
    }

    public virtual bool WriteFirmwareData(byte[] firmwareBlock, int offset)
    {
      return false;
    }

    public virtual string ExecuteFirmwareUpdate()
    {
      return String.Empty;
    }

    public virtual bool ResetPartialDownloadSettings()
    {
      return false;
    }

    public virtual bool UpdatePartialDownloadSettings(DateTime NewDataStartTime)
    {
      return false;
    }

    protected virtual bool ClearStartTimeAndPositionOfNewData(int pointerNextSample)
    {
      byte[] emptyValues = new byte[32];
      for (int i = 0; i < 32; i++)
      {
        emptyValues[i] = 0xFF;
      }
      byte[] mistery;
      WriteM20Data(emptyValues, pointerNextSample, out mistery);

      return true;
    }

    protected virtual bool WriteNewDataStartTimeAsBytes(DateTime newDateStartTime, int pointerNewDataStartTime)
    {
      byte[] loggerDataForStartTime = new byte[32];
      for (int i = 0; i < loggerDataForStartTime.Length; i++)
      {
        loggerDataForStartTime[i] = 0xFF;
      }

      Array.Copy(System.Text.Encoding.UTF8.GetBytes(newDateStartTime.ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture)), 0, loggerDataForStartTime, 0, 17);
      byte[] mistery;
      WriteM20Data(loggerDataForStartTime, pointerNewDataStartTime, out mistery);

      return true;
    }
    
    protected virtual bool WriteNewDataStartTimeAsString(DateTime newDataStartTime, int newStartPositionData, int pointerNextSample)
    {
      string startTime = newDataStartTime.ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture);
      cmd.Construct("b11", startTime);
      string receivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out receivedData);
      return true;
    }

    public string WriteSampleRate(string strSampleRate)
    {
      cmd.Construct("S3", strSampleRate);
      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out byteReceivedData);

      return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
    }

    public string WriteSampleMethod(string strSampleMethod)
		{
			this.cmd.Construct("P4", strSampleMethod.PadRight(4, ' '));
			
      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteReceivedData);

			return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
		}

    public virtual bool WriteNewSamplingMethodClusters(byte[] byteValues)
    {
      return false;
    }

    public virtual bool ReadNewSamplingMethodClusters(out byte[] byteClusters)
    {
      byteClusters = new byte[0];
      return false;
    }

    public virtual bool WriteNewSamplingMethodDisplayName(string strDisplayName)
    {
      return false;
    }

    public virtual bool ReadNewSamplingMethodDisplayName(out string strDisplayName)
    {
      strDisplayName = "";
      return false;
    }

    public virtual string Start()
		{
			this.cmd.Construct("B");
			
      string receivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out receivedData);
			
      return "STARTED";
		}

    public string StartInFuture(DateTime dtFutureDateTime)
		{
      string strFutureDateTime = dtFutureDateTime.ToString("yy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
			this.cmd.Construct("B11", strFutureDateTime);

      string receivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out receivedData);

			return "FUTURE START";
		}

    public virtual string Stop()
		{
			this.cmd.Construct("E");
			
      string receivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out receivedData);
			
      return "STOPPED";
		}

    public string SyncClock(DateTime dateTime)
		{
      string strDateTime = dateTime.ToString("yy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
			this.cmd.Construct("D11", strDateTime);

      string receivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out receivedData);

			return receivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
		}

    public string WriteUtcTimeZone(double utcOffset)
    {
      string strUtcOffset = "UTC" + utcOffset.ToString("+0.##;-#.##", CultureInfo.InvariantCulture);
      strUtcOffset = strUtcOffset.PadRight(10, ' ');

      string curInstrumentNumber = ReadInstrumentNumber();
      return WriteInstrumentNumber(curInstrumentNumber.Substring(16, 10) + strUtcOffset);
    }

    public string WriteDiverHubUid(string diverHubUid)
    {
      diverHubUid = diverHubUid.PadRight(10, ' ');

      string curInstrumentNumber = ReadInstrumentNumber();
      return WriteInstrumentNumber(diverHubUid + curInstrumentNumber.Substring(26, 10));
    }

    private string ReadInstrumentNumber()
    {
      cmd.Construct("N24");

      string receivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out receivedData);

      int len = this.cmd.PureDataLength;
      if (receivedData.Length == 39)
      {
        len -= 4;
      }
      return receivedData.Substring(this.cmd.PureDataOffset, len);
    }

    private string WriteInstrumentNumber(string instrumentNumber)
    {
      string strInstrumentNumber = instrumentNumber.PadLeft(36, ' ');
      cmd.Construct("N24", strInstrumentNumber);

      string receivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out receivedData);

      int len = this.cmd.PureDataLength;
      if (receivedData.Length == 39)
      {
        len -= 4;
      }

      return receivedData.Substring(this.cmd.PureDataOffset, len);
    }

    public virtual string GetClock()
    {
      cmd.Construct("D11");

      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out byteReceivedData);

      return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
    }

		public virtual Baudrate SetBaudRate (Baudrate baudRate, string firmwareVersion)
		{
			return Baudrate.baud9k6;
		}

    public virtual string ReadPressureRange()
    {
      this.cmd.Construct("T10");

      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out byteReceivedData);

      return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
		}

		public virtual string ReadConductivityRange ()
		{
			return "";
    }

    public virtual string ReadConductivityType()
    {
      return "";
    }

    public virtual string ReadAltitude()
    {
      return "".PadRight(16, ' ');
    }

    public virtual string ReadStatusAndMemory()
    {
      this.cmd.Construct("#14");

      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out byteReceivedData);
      return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
    }

    public virtual string ReadSampleMethod()
    {
      this.cmd.Construct("P4");

      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out byteReceivedData);

      return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
    }

    public virtual string ReadSampleRate()
    {
      this.cmd.Construct("S3");

      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out byteReceivedData);

      return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
    }

    public string ReadType()
		{
			try
			{
				this.cmd.Construct("C14");

        string byteReceivedData;
        this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out byteReceivedData);
				byteReceivedData = byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
				typeID = Convert.ToInt32(byteReceivedData.Substring(0, 2), 10);
				if (this.conn.GetConnectedDevice() == TypeOfConnectedDevice.DiverGate && conn.GetDxtDiverType() == DxtController.DiverType.Baro)
				{
					// Read the memory block at 0x80: "-----" marks a DXT20, "DXT-TEMPERATURE" marks a DXT temperature logger.
					if (typeID == 14)
            {
                cmd.Construct("M40", 0x80.ToString("X5"));
                string byteReceivedData192;
                this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteReceivedData192);
                if (byteReceivedData192.Substring(32, 5) == "-----")
                {
                    typeID = (int)LoggerType.DXT20;
                }
                else if (byteReceivedData192.Substring(20, 20) == "DXT-TEMPERATURE     ")
                {
                    typeID = (int)LoggerType.DXTT;
                }
                else
                {
                    typeID = (int)LoggerType.DXTTL;
                }
                byteReceivedData = byteReceivedData.Remove(0, 2).Insert(0, typeID.ToString());
            }
				}
				conn.SetLoggerTypeId(typeID);
				return byteReceivedData;
			}
			catch (Exception e)
			{
				throw new CommunicationException(e.Message);
			}
		}

    public virtual string ReadLocation()
    {
      cmd.Construct("L14");

      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out byteReceivedData);

      return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
    }

    public virtual string ReadSpecialLocation()
		{
			return "";
		}

    public virtual string Read2BytesCharacterLocation(int offset)
    {
      string hexOffset = offset.ToString("X5");
      cmd.Construct("M40", hexOffset);

      byte[] returnValues;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnValues);

      byte[] returnValue = new byte[this.cmd.PureDataLength];
      Array.Copy(returnValues, this.cmd.PureDataOffset, returnValue, 0, this.cmd.PureDataLength);

      string value = System.Text.Encoding.UTF8.GetString(returnValue);
      value = value.Replace("�", "");
      value = value.Replace("\0", "");
      if (value.Length == 0)
      {
        value = "No name found";
      }
      else if (value.Length > 20)
      {
        value = value.Substring(0, 20);
      }

      return value;
    }

    public virtual string ReadSpecialLocationForDATHead(DataDownloadMethod dataDownloadMethod)
    {
      return "";
    }

    public virtual string ReadSpecialLocationForBackupDATHead()
    {
      return "";
    }

    public bool ReadDxtBaroLocationName(out byte[] loggerData)
    {
      int adr = 0;
      string hexAdr = adr.ToString("X5");
      cmd.Construct("M40", hexAdr);
      byte[] returnValues;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnValues);

      loggerData = new byte[20];
      Array.Copy(returnValues, 8, loggerData, 0, 20);
      return true;
    }
    
    public virtual bool CopySpecialLocationWhenStartingLogger()
		{
			return true;
		}

    public string ReadSerialNumberAndBatteryAndInstrumentNumber()
    {
      this.cmd.Construct("N24");

      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteReceivedData);

      int len = cmd.PureDataLength;
      if (byteReceivedData.Length == 39)
      {
        len -= 4;
      }
      len = Math.Min(len, byteReceivedData.Length - cmd.PureDataOffset);
      return byteReceivedData.Substring(cmd.PureDataOffset, len);
    }

    public virtual bool ReadPartialDownloadSettings(out byte[] startTimeAndPositionOfNewData)
    {
      startTimeAndPositionOfNewData = new byte[1];
      return false;
    }

    protected virtual bool ReadStartTimeNewData(out byte[] startTimeOfNewData, int pointerNextSample)
    {
      string hexOffset = pointerNextSample.ToString("X5");
      cmd.Construct("M20", hexOffset);
      byte[] tmpReturnValues;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out tmpReturnValues);

      startTimeOfNewData = new byte[this.cmd.PureDataLength];
      Array.Copy(tmpReturnValues, this.cmd.PureDataOffset, startTimeOfNewData, 0, this.cmd.PureDataLength);

      return true;
    }

    protected virtual bool ReadStartTimeNewData(out byte[] startTimeOfNewData)
    {
      cmd.Construct("d11");
      string startTime;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, cmd.ExpectedDataLength, out startTime);

      string tmpStartTime = startTime.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);
      startTimeOfNewData = System.Text.Encoding.UTF8.GetBytes(tmpStartTime);
      return true;
    }

    public virtual string ReadSampleMethodAndRateDataSeries()
    {
      return "  ";
    }

    public virtual bool SetDataDownloadMethod(DataDownloadMethod dataDownloadMethod)
    {
      return true;
    }

    public virtual bool DxtSwitchOffRadio()
    {
      return false;
    }

    public virtual bool NeedToUpdateClockOffset(string strClockOffsetFromProductionLog)
    {
      return false;
    }

    public virtual string WriteClockOffset(string strClockOffset)
    {
      return "";
    }

    public virtual string ReadClockOffsetFromProductionLog()
    {
      return "";
    }

    public virtual string UnlockDataRead(byte[] token)
    {
      return "";
    }
    
    public virtual ActualValueCollection DownloadActualData()
    {
      return null;
    }

    public virtual ActualValueCollection GetBaroPressureSmartInterfaceCable()
    {
      return ReadBaroPressureInterfaceCable();
    }

    public virtual string GetCommunicationErrorCodeSmartInterfaceCable()
    {
      cmd.Construct("e1");
      
      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out byteReceivedData);

      return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);      
    }

    public virtual string GetLeakageCurrentSmartInterfaceCable()
    {
      cmd.Construct("l10");
      
      string byteReceivedData;
      this.conn.SendAndReceive(this.cmd.ConstructedCommand, this.cmd.ExpectedDataLength, out byteReceivedData);
      
      return byteReceivedData.Substring(this.cmd.PureDataOffset, this.cmd.PureDataLength);      
    }

    protected ParameterActualValue ReadLoggerParameterActualData(string strCmdIdentification,
      string strCmdValueAndUnit)
    {
      string strReceivedUnwData;
      string strCmdClock = "D11";

      //
      // Read the last measured value and the unit of it.
      //
      cmd.Construct(strCmdValueAndUnit);
      string ReceivedData;
      conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out ReceivedData);
      strReceivedUnwData = ReceivedData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
      
      //
      // Read identification code
      //
      cmd.Construct(strCmdIdentification);
      conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out ReceivedData);
      string strIdentificationCode = ReceivedData.Substring(cmd.PureDataOffset, cmd.PureDataLength);

      //
      // Read clock
      //  
      cmd.Construct(strCmdClock);

      conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out ReceivedData);
      DateTime dtDateAndTime = Utility.GetDateTimeFromString(ReceivedData.Substring(cmd.PureDataOffset, cmd.PureDataLength));

      return new ParameterActualValue(strIdentificationCode.Trim(),
        Convert.ToDouble(strReceivedUnwData.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
        strReceivedUnwData.Substring(10, 6).Trim(), dtDateAndTime);
    }

    protected ParameterActualValue ReadLoggerParameterActualData(string strCmdIdentification,
      string strCmdValueAndUnit, ParameterType parameterType)
    {
      string strReceivedUnwData;
      string strCmdClock = "D11";

      //
      // Read the last measured value and the unit of it.
      //
      cmd.Construct(strCmdValueAndUnit);
      string ReceivedData;
      conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out ReceivedData);
      strReceivedUnwData = ReceivedData.Substring(cmd.PureDataOffset, cmd.PureDataLength);

      //
      // Read identification code
      //
      cmd.Construct(strCmdIdentification);
      conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out ReceivedData);
      string strIdentificationCode = ReceivedData.Substring(cmd.PureDataOffset, cmd.PureDataLength);

      //
      // Read clock
      //  
      cmd.Construct(strCmdClock);

      conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out ReceivedData);
      DateTime dtDateAndTime = Utility.GetDateTimeFromString(ReceivedData.Substring(cmd.PureDataOffset, cmd.PureDataLength));

      return new ParameterActualValue(strIdentificationCode.Trim(),
        Convert.ToDouble(strReceivedUnwData.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
        strReceivedUnwData.Substring(10, 6).Trim(), dtDateAndTime, parameterType);
    }

    protected ParameterActualValue ReadLoggerParameterActualData(string strCmdIdentification,
      string strCmdLastValueAndUnit, string strActualValue, DateTime dtDateAndTime)
    {
      string strReceivedUnwData;

      //
      // Read the last measured value and the unit of it.
      //
      cmd.Construct(strCmdLastValueAndUnit);
      string ReceivedData;
      conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out ReceivedData);
      strReceivedUnwData = ReceivedData.Substring(cmd.PureDataOffset, cmd.PureDataLength);

      //
      // Read identification code
      //
      cmd.Construct(strCmdIdentification);
      conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out ReceivedData);
      return new ParameterActualValue(ReceivedData.Substring(cmd.PureDataOffset, cmd.PureDataLength).Trim(),
        Convert.ToDouble(strActualValue.Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
        strReceivedUnwData.Substring(10, 6).Trim(), dtDateAndTime);
    }

    protected ActualValueCollection ReadBaroPressureInterfaceCable()
    {
      string strReceivedUnwData;
      string strCmdValueAndUnit = "p14";

      //
      // Read the last measured value and the unit of it.
      //
      cmd.Construct(strCmdValueAndUnit);
      string ReceivedData;
      conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out ReceivedData);
      strReceivedUnwData = ReceivedData.Substring(cmd.PureDataOffset, cmd.PureDataLength);

      // Put together the actual values
      DateTime now = DateTime.Now;
      ActualValueCollection actualValues = new ActualValueCollection(1);

      ParameterActualValue paVal;
      paVal = new ParameterActualValue("BARO_PRESSURE",
        Convert.ToDouble(strReceivedUnwData.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
        "cmH2O", now, ParameterType.BaroPressure);
      actualValues[0] = paVal;
      return actualValues;
    }

    protected ParameterActualValue ReadLoggerParameterActualData(string strCmdIdentification,
      string strCmdLastValueAndUnit, string strActualValue, DateTime dtDateAndTime, ParameterType parameterType)
    {
      string strReceivedUnwData;

      //
      // Read the last measured value and the unit of it.
      //
      cmd.Construct(strCmdLastValueAndUnit);
      string ReceivedData;
      conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out ReceivedData);
      strReceivedUnwData = ReceivedData.Substring(cmd.PureDataOffset, cmd.PureDataLength);

      //
      // Read identification code
      //
      cmd.Construct(strCmdIdentification);
      conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out ReceivedData);
      string strIdentificationCode = ReceivedData.Substring(cmd.PureDataOffset, cmd.PureDataLength);

      return new ParameterActualValue(strIdentificationCode.Trim(),
        Convert.ToDouble(strActualValue.Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
        strReceivedUnwData.Substring(10, 6).Trim(), dtDateAndTime, parameterType);
    }
    
    protected DateTime ReadLastMeasurementDateTimeForOldDivers(int numberOfLoggerParameters)
    {
      const int INDEX_STARTOFDIVE_COMMUNICATION_OF_OLD_DIVERS = 95;
      const int WIDTH_SENSORS_COMMUNICATION_OF_OLD_DIVERS = 84;

      int lengthOfData = INDEX_STARTOFDIVE_COMMUNICATION_OF_OLD_DIVERS + numberOfLoggerParameters * WIDTH_SENSORS_COMMUNICATION_OF_OLD_DIVERS + 17;
      byte[] loggerData;
      int offSet = 0;
      const int readSize = 128;
      byte[] readArray = new byte[500];
      int nActualSize;
      bool bEOD;

      // read first datablock
      ReadDataM80(out readArray, offSet, out nActualSize, out bEOD);

      int dataWithReadLgth = (lengthOfData / readSize) * readSize; // Make a multiple of readSize
      if (dataWithReadLgth != lengthOfData)
      {
        dataWithReadLgth += readSize;
      }

      loggerData = new byte[dataWithReadLgth];

      Array.Copy(readArray, 0, loggerData, offSet, nActualSize);
      offSet += readSize;

      do
      {
        ReadDataM80(out readArray, offSet, out nActualSize, out bEOD);
        Array.Copy(readArray, 0, loggerData, offSet, nActualSize);
        offSet += readSize;
      } while (offSet < dataWithReadLgth);

      string lastMeasurementDateTimeString = "";
      DateTime lastMeasurementDateTime = DateTime.Now;

      try
      {

        for (int i = 0; i < 17; i++)
        {
          lastMeasurementDateTimeString += ((char)loggerData[INDEX_STARTOFDIVE_COMMUNICATION_OF_OLD_DIVERS + numberOfLoggerParameters * WIDTH_SENSORS_COMMUNICATION_OF_OLD_DIVERS + i]).ToString();
        }

        lastMeasurementDateTime = Utility.GetDateTimeFromStringReverse(lastMeasurementDateTimeString);
      }
      catch
      {
        // Conversion not possible; e.g. clock not set
      }

      return lastMeasurementDateTime;
    }

    public virtual bool ReadDxtNetworkIds(out byte[] byteNetworkIds)
    {
      byteNetworkIds = new byte[20];
      //Set DXT Network ID to blank.
      for (int i = 0; i < byteNetworkIds.Length; i++)
      {
        byteNetworkIds[i] = 0xFF;
      }
      return true;
    }

    public virtual bool WriteDxtNetworkIds(byte[] byteNetworkIds)
    {
      return false;
    }

    public virtual List<int> PointerTempPresssureCalibrationData
    {
      get
      {
        return new List<int>() { -1 };
      }
    }

    public virtual int MaxSizeTempPressureCalibrationData
    {
      get
      {
        return -1;
      }
    }

    public virtual bool GetDiagnosticLifetimeData(int memoryBlockSize, out byte[] diagnosticData, int nOffset, out int nActualSize, out bool bDataEnd)
    {
      nActualSize = 0;
      bDataEnd = false;
      diagnosticData = new byte[1];
      return false;
    }
  }
}
