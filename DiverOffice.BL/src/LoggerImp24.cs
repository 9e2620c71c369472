/*
 * Drives one logger type over a shared connection. Most members follow the same exchange: build a
 * request on the shared cmd object, send it with conn.SendAndReceive, then cut the payload out of
 * the reply using cmd.PureDataOffset and cmd.PureDataLength. Because cmd is reused, those offsets
 * describe only the most recent Construct call, so each method builds its request before reading
 * them. In the requests shown, "M" commands take 5-digit hex addresses, "m" commands take 7-digit
 * ones, and writes add ":" plus a data block. Write2ByteCharacterLocation and the
 * Writem20Data/Writem80Data helpers carry the location-name, partial-download and network-ID
 * writes.
 */
using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;

namespace DiverOffice.BL
{
	/// <summary>
	/// Summary description for LoggerImp24.
	/// </summary>
	public class LoggerImp24 : LoggerImp21
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connection">ILoggerConnection to use</param>
		public LoggerImp24(ILoggerConnection connection) : base(connection)
		{
			// Replaces the type ID and capacity set by the LoggerImp21 constructor, which runs
			// first.
			typeID = 24;
			capacity = 144000;
		}


		/// <summary>
		/// Uses the same sequence as LoggerImp21: switch with "b1" "1", read one M01 field, then
		/// switch back with "b1" "0". Only the address differs, 00144 here. It returns true only
		/// for an exact "T"; the result is decided after the second "b1" call so that the
		/// switch-back always happens.
		/// </summary>
		public override bool ReadBackupMemoryAvailable()
		{
			cmd.Construct("b1", "1");
			string strReply_b1;
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strReply_b1);

			cmd.Construct("M01", "00144");
			string strThisRead;
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strThisRead);
			strThisRead = strThisRead.Substring(cmd.PureDataOffset, cmd.PureDataLength);

			cmd.Construct("b1", "0");
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strReply_b1);

			if(strThisRead == "T")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Download pressure, temperature and conductivity actual values from the logger
		/// </summary>
		/// <returns>Pressure, temperature and conductivity values with dates, in a ActualValueCollection</returns>
		public override ActualValueCollection DownloadActualData()
		{
			string strHexData;
			// The variable keeps the G28 name, but this type sends G32.
			string strReply_G28 = "G32";
			cmd.Construct(strReply_G28);
			string strHexAndUnit;
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strHexAndUnit);

			strHexData = strHexAndUnit.Substring(cmd.PureDataOffset, cmd.PureDataLength);

			// The last 20 characters of the payload hold the timestamp, which is shared by all
			// three values.
			DateTime actualDataDate = Utility.GetDateTimeFromString(strHexData.Substring(strHexData.Length - 20));

			//Build actual data
			ActualValueCollection actualValues = new ActualValueCollection(3);

			// The payload has fixed 10-character fields: characters 0–9 are pressure, 10–19
			// temperature and 20–29 conductivity. They are parsed with '.' as the decimal
			// separator whatever the current culture.
			ParameterActualValue pressureParameter = new ParameterActualValue("PRESSURE"
				, Convert.ToDouble( strHexData.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter)
				, "cmH2O"
				, actualDataDate, ParameterType.DiverPressure);
			actualValues[0] = pressureParameter;


			ParameterActualValue temperatureParameter = new ParameterActualValue("TEMPERATURE"
				, Convert.ToDouble( strHexData.Substring(10, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter)
				, "ºC", actualDataDate, ParameterType.Temperature);
			actualValues[1] = temperatureParameter;

			// The name comes from ReadConductivityType, which makes its own i14 exchange and so
			// reconfigures cmd. That is harmless here only because strHexData was already
			// extracted.
			ParameterActualValue conductivityParameter = new ParameterActualValue(
				this.ReadConductivityType().Trim()
				, Convert.ToDouble( strHexData.Substring(20, 10), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter)
				, "mS/cm", actualDataDate, ParameterType.Conductivity);
			actualValues[2] = conductivityParameter;
			
			return actualValues;
		}

		public override string ReadConductivityFactoryCalibrationDate()
		{
			// Reads a fixed address; 0xFDB007 formatted "X7" gives "0FDB007".
			cmd.Construct("m0A", 0xFDB007.ToString("X7"));
			string actualData;
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out actualData);
			return actualData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
		}

		public override bool ReadRowInCalibrationHistoryTable(out byte[] byteLoggerDataM40, int nOffset)
		{
			// nOffset is added to the table base before hex formatting, so it is a byte offset
			// rather than a row number.
			cmd.Construct("m40", (POINTER_CALIBRATION_HISTORY_CTD_24 + nOffset).ToString("X7"));
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteLoggerDataM40);
			return true;
		}

		public override bool ReadRowInCalibrationReferenceTable(out byte[] byteLoggerDataM80, int nRow)
		{
			// Rows are 128 bytes apart: row 2 reads from the base plus 256 (0x100).
			var strPointer = (POINTER_CONDUCTIVITY_TABLE_CTD_24 + (nRow*128)).ToString("X7");
			cmd.Construct("m80", strPointer);
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteLoggerDataM80);
			return true;
		}

		public override bool ReadCellInCalibrationReferenceTable(out string strCalibrationCell, int nRow, int nColumn)
		{
			// Columns 0–9 are one digit and 10 and up are letters. For example, row 1 with column
			// 12 gives 'A'+2 = 'C', and with the literal '$' before the interpolated row the
			// command is "$1C".
			var strColumn = nColumn < 10 ? nColumn.ToString() : ((char)('A' + nColumn - 10)).ToString();
			cmd.Construct($"${nRow}{strColumn}");
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strCalibrationCell);
			// The cell value is the 8 characters starting at index 5 of the raw reply, not the cmd
			// payload offsets.
			strCalibrationCell = strCalibrationCell.Substring(5, 8).Trim();
			return true;
		}

		public override bool WriteCellInCalibrationReferenceTable(string strCalibrationCell, int nRow, int nColumn)
		{
			var strColumn = nColumn < 10 ? nColumn.ToString() : ((char)('A' + nColumn - 10)).ToString();
			// Right-aligns the value in the 8-character field that
			// ReadCellInCalibrationReferenceTable later trims.
			strCalibrationCell = strCalibrationCell.PadLeft(8, ' ');
			cmd.Construct($"${nRow}{strColumn}", strCalibrationCell);
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strRead);
			return true;
		}

		public override bool WriteCalibrationHistory(byte[] historyRow, int row)
		{
			// History rows are 64 bytes apart, so row 3 writes at the base plus 192. The trailing
			// ':' marks the address as a write.
			int nPointer = POINTER_CALIBRATION_HISTORY_CTD_24 + (row * 64);
			string strPointer = nPointer.ToString("X7") + ":";
			cmd.Construct("m40", strPointer, historyRow);
			int ret = cmd.ExpectedDataLength;
			base.conn.SendAndReceive(cmd.ConstructedCommand, ret, out byte[] readback);
			return true;
		}

		public override bool StartCalibration(string strCalibrationStart)
		{
			return false;
		}

		public override bool RestoreFactorySettings()
		{
			// Goes through 32 columns, 0–9 then 'A'–'V'. Each cell read from row 1 ("$1x") is
			// written unchanged to the same column of row 2 ("$2x").
			for (int i = 0; i < 32; i++)
			{
				var strCalRow = i < 10 ? i.ToString() : ((char)('A' + i - 10)).ToString();
				cmd.Construct("$1" + strCalRow);
				conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strReply);
				// Takes the 8 raw characters at index 5 without trimming, so the padding is copied
				// as it is.
				strReply = strReply.Substring(5, 8);
				cmd.Construct("$2" + strCalRow, strReply);
				conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string fake);
			}
			return true;
		}

		public override bool ReadTemperature(out double temperatureValue, out string temperatureUnit)
		{
			cmd.Construct("U10");
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string temperature);
			temperature = temperature.Substring(cmd.PureDataOffset, cmd.PureDataLength);
			// The U10 payload is a 10-character number followed by a 6-character unit.
			temperatureValue = Convert.ToDouble(temperature.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);
			temperatureUnit = temperature.Substring(10, 6).Trim();
			return true;
		}

		public override bool ReadCalibrationValue(out string strCalibrationValue)
		{
			cmd.Construct("g32");
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string actualData);
			// Skips the first 10-character field of the g32 payload and returns the next 20
			// characters untrimmed.
			strCalibrationValue = actualData.Substring(cmd.PureDataOffset + 10, 20);
			return true;
		}

		public override string ReadConductivityRange()
		{			
			cmd.Construct("t10");
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strRead);
			return strRead.Substring(cmd.PureDataOffset, cmd.PureDataLength);
		}

		public override string ReadConductivityType()
		{
			cmd.Construct("i14");
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strRead);
			return strRead.Substring(cmd.PureDataOffset, cmd.PureDataLength);
		}

		public override string WriteConductivityType(string conductivityType)
		{
			cmd.Construct("i14", conductivityType);
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strResult);
			return strResult.Substring(cmd.PureDataOffset, cmd.PureDataLength);
		}

		
		public override string WriteConductivityRange(string conductivityRange)
		{
			cmd.Construct("t10", conductivityRange);
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strResult);
			return strResult.Substring(cmd.PureDataOffset, cmd.PureDataLength);
		}

		/// <summary>
		/// ReadAltitude
		/// N/A, but still in DataProvider, return 16 spaces 
		/// </summary>
		/// <returns>Nothing</returns>
		public override string ReadAltitude()
		{
			return "".PadRight(16, ' ');
		}


		/// <summary>
		/// WriteAltitude
		/// N/A, but needed
		/// </summary>
		/// <param name="strAltitude">Nothing</param>
		/// <returns>Emptyness</returns>
		public override string WriteAltitude(string strAltitude)
		{
			return ("").PadRight(16, ' ');
		}

		public override bool WriteNewSamplingMethodClusters( byte[] byteValues )
		{
			// The appended ':' turns the m20 read address into a write. The method returns true
			// only when the echoed payload matches byteValues byte for byte.
			string strPointer = POINTER_PUMPTEST_SAMPLE_METHOD_CTD_24.ToString("X7") + ":";
			cmd.Construct("m20", strPointer, byteValues);
			base.conn.SendAndReceive( cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] readback );
			byte[] byteReply = new byte[cmd.PureDataLength];
			Array.Copy(readback, cmd.PureDataOffset, byteReply, 0, cmd.PureDataLength);
			return Utility.CompareArray(byteReply, byteValues );
		}

		public override bool ReadNewSamplingMethodClusters(out byte[] byteClusters )
		{
			string strPointer = POINTER_PUMPTEST_SAMPLE_METHOD_CTD_24.ToString("X7");
			cmd.Construct("m20", strPointer);
			base.conn.SendAndReceive( cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] readback );
			byteClusters = new byte[cmd.PureDataLength];
			Array.Copy(readback, cmd.PureDataOffset, byteClusters, 0, cmd.PureDataLength);
			return true;
		}

		public override bool WriteNewSamplingMethodDisplayName( string strDisplayName )
		{
			string strMethod = "m20";
			string strPointer = POINTER_PUMPTEST_NAME_CTD_24.ToString("X7") + ":";
			// Removes one character at a time until the UTF-8 form fits in 32 bytes. Cutting whole
			// characters keeps a multi-byte sequence from being split in the middle, and bytes
			// that are not filled stay zero.
			byte[] byteArray = new byte [32]; // Clear out the array with zeros - as Encoding.UTF.GetBytes trim array to the smallest needed.
			byte[] byteTempArray = Encoding.UTF8.GetBytes( strDisplayName );
			while ( byteTempArray.Length > 32 )
			{
				strDisplayName = strDisplayName.Substring( 0, strDisplayName.Length - 1 );
				byteTempArray = Encoding.UTF8.GetBytes( strDisplayName );
			}
			Array.Copy( byteTempArray, byteArray, byteTempArray.Length );
			int expectedDataLength = LoggerCommand.GetPureDataLength(strMethod);
			cmd.Construct(strMethod, strPointer, byteArray);
			base.conn.SendAndReceive( cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] readback );
			byte[] byteReply = new byte[expectedDataLength];
			Array.Copy(readback, cmd.PureDataOffset, byteReply, 0, cmd.PureDataLength );
			return Utility.CompareArray( byteReply, byteArray );
		}

		public override bool ReadNewSamplingMethodDisplayName( out string strDisplayName )
		{
			string strPointer = POINTER_PUMPTEST_NAME_CTD_24.ToString("X7");
			cmd.Construct("m20", strPointer);
			base.conn.SendAndReceive( cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] readback );
			int lenOut = cmd.PureDataLength;
			byte[] byteTemp = new byte[lenOut];
			Array.Copy(readback, cmd.PureDataOffset, byteTemp, 0, lenOut);
			// Zero padding from the write side is stripped after decoding.
			strDisplayName = Encoding.UTF8.GetString( byteTemp );
			strDisplayName = strDisplayName.Replace( "\0", "" );
			return true;
		}

		public override string WriteSpecialLocation( string strLocationL14 )
		{
			// Reads both slots before writing the new name and writes them back afterwards, so the
			// text held at 0xFD4100 and 0xFD4200 is restored after the name write.
			string strSpecialLocation = this.Read2BytesCharacterLocation(0xFD4100);
			string strTemporaryLocation = this.Read2BytesCharacterLocation(0xFD4200);
			string strReturn = Write2ByteCharacterLocation(strLocationL14, POINTER_TWO_BYTE_LOCATION_NAME_CTD_24 );
			this.Write2ByteCharacterLocation(strSpecialLocation, 0xFD4100);
			this.Write2ByteCharacterLocation(strTemporaryLocation, 0xFD4200);
			
			return strReturn;

		}

		public override string ReadSpecialLocation()
		{
			return this.Read2BytesCharacterLocation(POINTER_TWO_BYTE_LOCATION_NAME_CTD_24);
		}

		public override string ReadSpecialLocationForDATHead(DataDownloadMethod dataDownloadMethod)
		{
			string strSpecialLocation;
			// A backup download takes its name from the 0xFD4200 slot; every other method uses
			// 0xFD4100.
			if (DataDownloadMethod.Backup == dataDownloadMethod)
			{
				strSpecialLocation = this.Read2BytesCharacterLocation(0xFD4200);
			}			
			else
			{
				strSpecialLocation = this.Read2BytesCharacterLocation(0xFD4100);
			}
			return strSpecialLocation;
		}

		public override string ReadSpecialLocationForBackupDATHead()
		{
			return this.Read2BytesCharacterLocation(0xFD4200);   
		}

		public override bool CopySpecialLocationWhenStartingLogger()
		{
			// Reads both names before any write so the old 0xFD4100 value is not lost. It then
			// rewrites the current name in place, copies it into 0xFD4100 and moves the previous
			// 0xFD4100 name into 0xFD4200. It returns true only if both readbacks match what was
			// meant to be stored.
			string strSpecialLocationNew = this.Read2BytesCharacterLocation(POINTER_TWO_BYTE_LOCATION_NAME_CTD_24);
			string strSpecialLocation = this.Read2BytesCharacterLocation(0xFD4100);
			string strSpecialLocationReturn = Write2ByteCharacterLocation(strSpecialLocationNew, POINTER_TWO_BYTE_LOCATION_NAME_CTD_24);
			string strSpecialLocationBackupReturn = Write2ByteCharacterLocation(strSpecialLocationNew, 0xFD4100);
			string strTemporaryLocationBackupReturn = Write2ByteCharacterLocation(strSpecialLocation, 0xFD4200);
			return strSpecialLocationReturn.Equals(strSpecialLocationBackupReturn) && strTemporaryLocationBackupReturn.Equals(strSpecialLocation);
		}

		public override string Read2BytesCharacterLocation( int offset )
		{
			string strAddress = offset.ToString("X7");
			cmd.Construct("m40", strAddress);
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] readback);
			byte[] byteTemp = new byte[cmd.PureDataLength];
			Array.Copy(readback, cmd.PureDataOffset, byteTemp, 0, cmd.PureDataLength);
			// Decodes the whole m40 payload, so unused bytes after the name come through as NULs
			// or replacement characters.
			string strReply = Encoding.UTF8.GetString(byteTemp);
			// Special characters in the end can yield weird result in textbox, remove them
			// UFT-8: Replacement character �
			// UFT-16: \0
			strReply = strReply.Replace("\ufffd", "");
			strReply = strReply.Replace("\0", "");
			// An empty result becomes the placeholder text. Longer names are cut to 20 characters,
			// so callers never get more than 20.
			if ( strReply.Length == 0 )
			{
				strReply = "No name found";
			}
			else if ( strReply.Length > 20 )
			{
				strReply = strReply.Substring(0,20);
			}
			return strReply;
		}

		public override bool WriteFirmwareData(byte[] firmwareBlock, int offset)
		{
			// offset is a byte offset from the firmware base. The method returns true whatever the
			// echo contains.
			cmd.Construct("m80", (POINTER_FIRMWARE_CTD_24 + offset).ToString("X7") + ":", firmwareBlock);
			int expected = cmd.ExpectedDataLength;
			base.conn.SendAndReceive(cmd.ConstructedCommand, expected, out byte[] readback);
			return true;
		}

		public override string ExecuteFirmwareUpdate()
		{
			// After the "+4" request, waits 6 seconds before querying C14, then returns the C14
			// payload from character 15 onwards.
			cmd.Construct("+4", "0151");
			int expectedResult = cmd.ExpectedDataLength;
			base.conn.SendAndReceive(cmd.ConstructedCommand, expectedResult, out byte[] readback);
			System.Threading.Thread.Sleep(6000);
			cmd.Construct("C14");
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strResult);
			return strResult.Substring(cmd.PureDataOffset, cmd.PureDataLength).Substring(15);
		}

		public override string ReadClockOffsetFromProductionLog()
		{
			// Reads the same base address that PointerTempPresssureCalibrationData lists first,
			// decoded as UTF-8 with NULs removed.
			string strPointer = (0xFD7000).ToString("X7");
			cmd.Construct("m04", strPointer);
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] readback);
			int len = cmd.PureDataLength;
			byte[] byteTemp = new byte[len];
			Array.Copy(readback, cmd.PureDataOffset, byteTemp, 0, len);
			return Encoding.UTF8.GetString(byteTemp).Replace("\0", "");
		}

		public override bool ReadPartialDownloadSettings(out byte[] startTimeOfNewData)
		{
			// Partial-download state lives in one m20 block at POINTER_NEXT_SAMPLE_CTD_24. These
			// methods read it raw, fill it with 0xFF to reset it, or write a start-time string
			// into it.
			return this.ReadStartTimeNewData(out startTimeOfNewData, POINTER_NEXT_SAMPLE_CTD_24);
		}

		protected override bool ReadStartTimeNewData(out byte[] startTimeOfNewData, int pointerNextSample)
		{
			string strPointer = pointerNextSample.ToString("X7");
			cmd.Construct("m20", strPointer);
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] readback);
			startTimeOfNewData = new byte[cmd.PureDataLength];
			Array.Copy(readback, cmd.PureDataOffset, startTimeOfNewData, 0, cmd.PureDataLength);
			return true;
		}

		public override bool ResetPartialDownloadSettings()
		{
			return this.ClearStartTimeAndPositionOfNewData(POINTER_NEXT_SAMPLE_CTD_24);
		}

		public override bool UpdatePartialDownloadSettings(DateTime newDataStartTime)
		{
			return this.WriteNewDataStartTimeAsBytes(newDataStartTime, POINTER_NEXT_SAMPLE_CTD_24);
		}

		protected override bool ClearStartTimeAndPositionOfNewData(int pointerNextSample)
		{
			// Every one of the 32 bytes is set to 255; an all-0xFF block is the reset state.
			byte[] byteValues = new byte[32];
			for (int i = 0; i < 32; i++)
			{
				byteValues[i] = 255;
			}
			this.Writem20Data(byteValues, pointerNextSample, out _);
			return true;
		}

		protected override bool WriteNewDataStartTimeAsBytes(DateTime newDateStartTime, int pointerNewDataStartTime)
		{
			byte[] byteValues = new byte[32];
			for (int i = 0; i < byteValues.Length; i++)
			{
				byteValues[i] = 255;
			}
			// The invariant culture makes the "/" and ":" separators literal, so the text is
			// always 17 characters: 8 for the time in seconds:minutes:hours order, a space and 8
			// for the date. For example, 30 seconds past 14:05 starts with "30:05:14". The other
			// 15 bytes stay 0xFF.
			Array.Copy(Encoding.UTF8.GetBytes(newDateStartTime.ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture)), 0, byteValues, 0, 17);
			this.Writem20Data(byteValues, pointerNewDataStartTime, out var r);
			return true;
		}

		public override Baudrate SetBaudRate(Baudrate baudRate, string firmwareVersion)
		{
			double.TryParse(firmwareVersion.Substring(1), out double fwVersion);
			// Integer division maps the enum's numeric value to a code: a value of 19200 gives
			// 19200/9600+1 = 3 and a value of 9600 gives 2. A reply of "3" means the faster rate;
			// any other reply returns baud9k6.
			int baudValue = (int)baudRate / 9600 + 1;
			cmd.Construct("*1", baudValue.ToString());
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strReply);
			string s = strReply.Substring(cmd.PureDataOffset, cmd.PureDataLength);
			if (s == "3")
			{
				return Baudrate.baud19k2;
			}
			return Baudrate.baud9k6;
		}

		public override string ReadSampleMethodAndRateDataSeries()
		{
			// 0x120 formatted "X5" gives "00120". The method returns 17 characters starting 23
			// past the payload start of that M40 block.
			string strPointer = 0x120.ToString("X5");
			cmd.Construct("M40", strPointer);
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strRead);
			return strRead.Substring(cmd.PureDataOffset + 23, 17);
		}

		public override bool ReadDxtNetworkIds(out byte[] byteNetworkIds)
		{
			string strPointer = POINTER_DXT_NETWORK_ID_CTD_24.ToString("X7");
			cmd.Construct("m20", strPointer);
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] readback);
			byteNetworkIds = new byte[cmd.PureDataLength];
			Array.Copy(readback, cmd.PureDataOffset, byteNetworkIds, 0, cmd.PureDataLength);
			return true;
		}

		public override bool WriteDxtNetworkIds(byte[] byteNetworkIds)
		{
			return this.Writem20Data(byteNetworkIds, POINTER_DXT_NETWORK_ID_CTD_24, out _);
		}

		protected override string Write2ByteCharacterLocation( string strLocation, int offset )
		{
			// Zero-fills a 128-byte buffer so that the end of a shorter previous name is
			// overwritten. Array.Copy throws if the UTF-8 form is longer than 128 bytes.
			byte[] byteTemp = Encoding.UTF8.GetBytes(strLocation);
			byte[] byteTemp2 = new byte[128];
			Array.Copy(byteTemp, byteTemp2, byteTemp.Length);
			this.Writem80Data(byteTemp2, offset, out byte[] returnData);
			// Returns the echoed block as text with NULs stripped, which callers compare to check
			// the write.
			string strReturn = Encoding.UTF8.GetString(returnData);
			string returnStr = strReturn.Replace( "\0", "" );
			return returnStr;
		}

		protected bool Writem20Data( byte[] loggerData, int offset, out byte[] returnValues )
		{
			cmd.Construct("m20", offset.ToString("X7") + ":", loggerData);
			int expected = cmd.ExpectedDataLength;
			base.conn.SendAndReceive(cmd.ConstructedCommand, expected, out byte[] readback2);
			int len = cmd.PureDataLength;
			// Limits the copy to what the reply actually holds past the payload offset, so a short
			// echo does not make Array.Copy read past its end.
			len = Math.Min(len, readback2.Length - cmd.PureDataOffset);
			returnValues = new byte[len];
			Array.Copy(readback2, cmd.PureDataOffset, returnValues, 0, len);
			return true;
		}

		protected bool Writem80Data( byte[] loggerData, int offset, out byte[] returnValues )
		{
			cmd.Construct("m80", offset.ToString("X7") + ":", loggerData);
			int expected = cmd.ExpectedDataLength;
			base.conn.SendAndReceive(cmd.ConstructedCommand, expected, out byte[] readback2);
			int len = cmd.PureDataLength;
			// Same clipping as Writem20Data, applied to the m80 block size.
			len = Math.Min(len, readback2.Length - cmd.PureDataOffset);
			returnValues = new byte[len];
			Array.Copy(readback2, cmd.PureDataOffset, returnValues, 0, len);
			return true;
		}

		public override List<int> PointerTempPresssureCalibrationData
		{
			// A new list is built on each get. The first entry is the address
			// ReadClockOffsetFromProductionLog reads; the second is the conductivity calibration
			// base.
			get { return new List<int> { 0xFD7000, POINTER_CONDUCTIVITY_CALIBRATION_DATA_CTD_24 }; }
		}

		public override int MaxSizeTempPressureCalibrationData
		{
			get { return 1487; }
		}

		public override string ReadCalibrationDate()
		{
			// Reads a fixed address in the same block, 7 bytes past its 0xFD7000 start.
			cmd.Construct("m0A", 0xFD7007.ToString("X7"));
			base.conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strActualData);
			return strActualData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
		}
		public override bool GetDiagnosticLifetimeData(int memoryBlockSize, out byte[] diagnosticData, int nOffset, out int nActualSize, out bool bDataEnd)
		{
			// A 64-byte block size reads with m40. Every other size, including 256, goes to the
			// m00 read. Both start at POINTER_DIAGNOSTIC_LIFETIME_DATA_CTD_24 plus nOffset.
			switch (memoryBlockSize)
			{
				case 64:
					return ReadDatam40(out diagnosticData, nOffset + POINTER_DIAGNOSTIC_LIFETIME_DATA_CTD_24, out nActualSize, out bDataEnd);
				case 256:
				default:
					return ReadDatam00(out diagnosticData, nOffset + POINTER_DIAGNOSTIC_LIFETIME_DATA_CTD_24, out nActualSize, out bDataEnd);
			}
		}
	}
}
