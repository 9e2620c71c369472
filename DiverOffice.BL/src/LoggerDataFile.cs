/*
 * Parses an in-memory copy of a Diver logger data file: a fixed header of 95 + 84·n + 17 bytes,
 * where n is the ASCII channel-count digit at byte 35, followed by a data body that ends at a
 * marker byte. The constructors load the buffer once and close the stream, and every other method
 * reads fixed offsets from that buffer. ReadDataSeriesSettingInDatFile and
 * ReadLoggerParameterSettingsInDatFile decode the header into settings and channel descriptions.
 * ReadRecords needs both of these to turn the body into timestamped records and QA/QC flags.
 * QAQCFilter then turns those flags, plus the location and corruption checks, into a user message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using System.Linq.Expressions;
using System.Data;
using DiverOffice.DB;
using NLog;

namespace DiverOffice.BL
{
    /// <summary>
    /// Holds no open stream after construction. FileSize, not Buffer.Length, bounds the scans, so
    /// the two can differ when the object is built with an explicit length.
    /// </summary>
    public class LoggerDataFile
    {
        #region definition
        /// <summary>
        /// Reads the whole file into Buffer in one call. The finally block closes the stream even
        /// when opening or reading throws, and the int cast limits files to int.MaxValue bytes.
        /// </summary>
        public LoggerDataFile(string fileName)
        {
            try
            {
                _FileStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                FileSize = (int)_FileStream.Length;
                Buffer = new byte[FileSize];

                var info = new FileInfo(fileName);
                this.FileName = info.Name;

                _FileStream.Read(Buffer, 0, FileSize);
            }
            finally
            {
                if (_FileStream != null)
                {
                    _FileStream.Close();
                    _FileStream.Dispose();
                }

                _FileStream = null;
            }
        }
        
        /// <summary>
        /// Sizes Buffer from fileLength and reads that many bytes, while FileSize still comes from
        /// the file on disk.
        /// </summary>
        public LoggerDataFile(string fileName, long fileLength)
        {
            Buffer = new byte[fileLength];
            var info = new FileInfo(fileName);
            this.FileName = info.Name;

            try
            {
                _FileStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                FileSize = (int)_FileStream.Length;

                _FileStream.Read(Buffer, 0, (int)fileLength);
            }
            finally
            {
                if (_FileStream != null)
                {
                    _FileStream.Close();
                    _FileStream.Dispose();
                }

                _FileStream = null;
            }
        }


        /// <summary>
        /// Wraps the caller's array without copying it, so later changes to that array show through
        /// here; FileName stays null.
        /// </summary>
        public LoggerDataFile(byte[] buffer)
        {
            Buffer = buffer;
            FileSize = buffer.Length;
        }

        /// <summary>
        /// Raised by ReadRecords each time the whole-number progress percent changes.
        /// </summary>
        public event ProcessingEventHandler Processing;

        public byte[] Buffer { get; }

        private static readonly NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        public string FileName { get; private set; }

        private int FileSize { get; set; }

        /// <summary>
        /// Set only inside a constructor and reset to null once the file has been read.
        /// </summary>
        private FileStream _FileStream;

        /// <summary>
        /// Returns the six bytes at offsets 137–142 as characters, trimmed.
        /// ReadDataSeriesSettingInDatFile reads the same offsets as the altitude unit. A buffer too
        /// short for them gives an empty string.
        /// </summary>
        public string GetAltitudeUnit()
        {
            var reader = new StringBuilder("");

            try
            {
                //Altitude unit
                for (var i = 0; i < 6; i++)
                    reader.Append((char)Buffer[137 + i]);
            }
            catch
            {
                return "";
            }

            return reader.ToString().Trim();
        }

        /// <summary>
        /// Reads the ten-byte range field of the channel at index 2, offsets 95 + 84·2 = 263 to
        /// 272. ReadLoggerParameterSettingsInDatFile reads this same slot as a range. A buffer too
        /// short for it yields "-1".
        /// </summary>
        public string GetConductivityRange()
        {
            var reader = new StringBuilder("");
            var nIndex = 2;
            try
            {
                //range
                for (var i = 0; i < 10; i++)
                    reader.Append((char)Buffer[95 + (84 * nIndex + i)]);
            }
            catch
            {
                return "-1";
            }
            return reader.ToString();
        }

        /// <summary>
        /// Combines the two ASCII digits at bytes 36–37 with the 20-character info text at 143.
        /// Type 14 whose info starts with "DXT-TEMP" is narrowed further: dashes at characters
        /// 12–16 give 20, the exact padded text "DXT-TEMPERATURE     " gives 18, and any other text
        /// gives 22. Non-numeric type digits make int.Parse throw, and the method returns -1.
        /// </summary>
        public int GetDiverTypeId()
        {
            var type = new char[2];
            Array.Copy(Buffer, 36, type, 0, 2);
            var sType = new string(type);

            var info = new char[20];
            Array.Copy(Buffer, 143, info, 0, 20);
            var sInfo = new string(info);

            try
            {
                var n = int.Parse(sType);
                if (n == 14 && sInfo.Substring(0, 8) == "DXT-TEMP")
                {
                    if (sInfo.Substring(12, 5) == "-----")
                        n = 20;
                    else if (sInfo == "DXT-TEMPERATURE     ")
                        n = 18;
                    else
                        n = 22;
                }
                return n;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the trimmed 20-byte location field at bytes 3–22 together with true. When all
        /// twenty bytes are the marker character compared below, the name is looked up after the
        /// data end marker instead, and the flag can come back false.
        /// </summary>
        public (string, bool) GetLocationName()
        {
            var reader = new StringBuilder("");
            for (var i = 0; i < 20; i++)
                reader.Append((char)Buffer[3 + i]);
            var name = reader.ToString();

            if (name.Equals("þþþþþþþþþþþþþþþþþþþþ"))
            {
                //consider special process when location name 
                return GetSpecialLocationName();
            }
            else
            {
                return (name.Trim(), true);
            }
        }
        
        /// <summary>
        /// Scans backward from the final byte to the last byte 253, stopping at index 0 if there is
        /// none. Reports the file empty when that marker sits exactly at the header size, so that
        /// no record bytes lie between header and marker. For n = 2 the header is 95 + 168 + 17 =
        /// 280 bytes, so a marker at index 280 means empty.
        /// </summary>
        public bool IsLoggerDataFileEmpty(out int headerSize)
        {
            //empty check
            if (this.FileSize == 0)
            {
                // A zero-length file reports false with a header size of 0, before any buffer
                // access.
                headerSize = 0;
                return false;
            }

            //cut off intentionally put character
            long pointer = this.FileSize;
            do
            {
                pointer--;
            }
            while (Buffer[pointer] != 253 && pointer > 0);

            headerSize = this.GetBufferSizeForDataHeader();
            return pointer == headerSize;
        }

        /// <summary>
        /// Builds the QA/QC text from the flags ReadRecords returns. Indexes 1, 3 and 5 are minimum
        /// hits and 0, 2 and 4 are maximum hits, for pressure, temperature and conductivity in that
        /// order; index 6 marks timestamps in the future. Each hit adds an indented line, and the
        /// location and corruption notes come last. The array needs at least seven entries.
        /// </summary>
        public string QAQCFilter(bool[] par)
        {
            var strMessage = string.Empty;
            if (par[1])
                strMessage += Environment.NewLine + "     " + AppStrings.appQAQCMinPress;

            if (par[3])
                strMessage += Environment.NewLine + "     " + AppStrings.appQAQCMinTemp;

            if (par[5])
                strMessage += Environment.NewLine + "     " + AppStrings.appQAQCMinCond;

            if (par[0])
                strMessage += Environment.NewLine + "     " + AppStrings.appQAQCMaxPress;

            if (par[2])
                strMessage += Environment.NewLine + "     " + AppStrings.appQAQCMaxTemp;

            if (par[4])
                strMessage += Environment.NewLine + "     " + AppStrings.appQAQCMaxCond;

            if (par[6])
                strMessage += Environment.NewLine + "     " + AppStrings.appQAQCDataPointsInTheFuture;

            // GetLocationName returns false only from the serial-number fallback in
            // GetSpecialLocationName.
            if (!GetLocationName().Item2)
                strMessage += Environment.NewLine + "     " + AppStrings.appMsgQAQCLocationNameNotFound;

            // The corruption text gets a line break before it only when something precedes it, so
            // a clean file yields an empty string.
            var corruptedModifyMessage = this.IsDataCorrupted();
            if (strMessage != string.Empty && corruptedModifyMessage != string.Empty)
                strMessage += Environment.NewLine;
            strMessage += corruptedModifyMessage;

            return strMessage;
        }

        /// <summary>
        /// Decodes the header into DataSeriesSettings. Every field offset after the fixed part
        /// shifts by 84 bytes per channel, with the channel count n read from byte 35. A section
        /// that cannot be read throws the one shared FileContentErrorException, whose PartOfError
        /// names the failing field. The record count is the exception: it falls back to 0 on
        /// failure.
        /// </summary>
        public DataSeriesSettings ReadDataSeriesSettingInDatFile()
        {
            var reader = new StringBuilder("");
            for (var i = 0; i < 20; i++)
                reader.Append((char)Buffer[3 + i]);

            var downloadTime = reader.ToString().Trim();  //location name
            #region loop in Debug
            var settingFileErr = new FileContentErrorException();

            //character[23]-[38]: seriebumer(16)->length 7
            var serieNumberString = new StringBuilder("");
            try
            {
                for (var i = 0; i < 16; i++)
                    serieNumberString.Append((char)Buffer[23 + i]);
            }
            catch (Exception)
            {
                settingFileErr.PartOfError = AppStrings.fileContentErrorSerialInformation;
                throw settingFileErr;
            }

            var loggerName = new StringBuilder("");
            try
            {
                //character[39]-[58] = info 
                for (var i = 0; i < 20; i++)
                    loggerName.Append((char)Buffer[39 + i]);
            }
            catch (Exception)
            {
                settingFileErr.PartOfError = AppStrings.fileContentErrorInstrumentNumber;
                throw settingFileErr;
            }
            var numberOfRecords = 0;
            try
            {
                // A single ASCII digit, so n ranges from 0 to 9; a non-digit throws and is
                // reported as a channel-count error.
                numberOfRecords = Convert.ToInt32(((char)Buffer[35]).ToString(), 10);
            }
            catch (Exception)
            {
                settingFileErr.PartOfError = AppStrings.fileContentErrorNumberOfChannels;
                throw settingFileErr;
            }

            var runMode = new StringBuilder("");
            try
            {
                //character[156]-[159] = Run 4/time/dist (run 4/day/month=TMI/IM/IS)
                for (var i = 0; i < 4; i++)
                    runMode.Append((char)Buffer[72 + numberOfRecords * 84 + i]);
            }
            catch (Exception)
            {
                settingFileErr.PartOfError = AppStrings.fileContentErrorSampleMethod;
                throw settingFileErr;
            }

            var numberOfDataRecords = 0;
            try
            {
                // eAddress equals the header size (112 + 84·n = 95 + 84·n + 17). The record count
                // is the byte distance from there to the last 253 marker, divided by the bytes per
                // record. That is 2 per channel, plus one gap byte when the run mode does not
                // start with "T". With n = 2 and the marker at 480, "T" gives (480 − 280) / 4 =
                // 50, and any other mode gives 200 / 5 = 40.
                var eAddress = 112 + numberOfRecords * 84;
                var i = FileSize - 1;
                while ((Buffer[i] != 253) && (i >= 0)) i--;
                if (runMode.ToString().StartsWith("T"))
                {
                    numberOfDataRecords = (i - eAddress) / (2 * numberOfRecords);
                }
                else
                {
                    numberOfDataRecords = (i - eAddress) / (2 * numberOfRecords + 1);
                }
            }
            catch
            {
            }

            //character[160]-[164] = rate in s, m, h or d (sample every xx s/m/...)
            var sampleRate = new StringBuilder("");
            try
            {
                for (var i = 0; i < 13; i++)
                    sampleRate.Append((char)Buffer[59 + numberOfRecords * 84 + i]);
            }
            catch (Exception)
            {
                settingFileErr.PartOfError = AppStrings.fileContentErrorSampleRate;
                throw settingFileErr;
            }


            //character[165]-[181] =Start time
            var startTime = new StringBuilder("");
            var sStartTime = "";
            try
            {
                for (var i = 0; i < 17; i++)
                    startTime.Append((char)Buffer[76 + numberOfRecords * 84 + i]);
                sStartTime = startTime.ToString();

                // The parse here only validates the text; on failure the raw start-time string is
                // included in the error.
                Utility.GetDateTimeFromStringReverse(sStartTime);
            }
            catch (Exception)
            {
                settingFileErr.PartOfError = AppStrings.fileContentErrorStartDateTime +
                    " (Start Date/Time=" + Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(sStartTime)) + ")";
                throw settingFileErr;
            }

            //character[184]-[200] = End time
            var endTime = new StringBuilder("");
            var sEndTime = "";
            try
            {
                for (var i = 0; i < 17; i++)
                    endTime.Append((char)Buffer[95 + numberOfRecords * 84 + i]);
                sEndTime = endTime.ToString();

                Utility.GetDateTimeFromStringReverse(sEndTime.ToString());
            }
            catch (Exception)
            {
                settingFileErr.PartOfError = AppStrings.fileContentErrorEndDateTime +
                    " (End Date/Time=" + Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(sEndTime)) + ")";
                throw settingFileErr;
            }

            //character[111]-[120] =Master level
            var masterLevelString = new StringBuilder("");
            var masterLevelUnitString = new StringBuilder("");
            //character[121]-[126] =Master level unit
            var altitudeString = new StringBuilder("");
            var altitudeUnitString = new StringBuilder("");

            try
            {
                for (var i = 0; i < 10; i++)
                    masterLevelString.Append((char)Buffer[111 + i]);
            }
            catch (Exception)
            {
                settingFileErr.PartOfError = AppStrings.fileContentErrorMasterLevel;
                throw settingFileErr;
            }

            try
            {
                for (var i = 0; i < 6; i++)
                    masterLevelUnitString.Append((char)Buffer[121 + i]);
            }
            catch (Exception)
            {
                settingFileErr.PartOfError = AppStrings.fileContentErrorMasterUnit;
                throw settingFileErr;
            }

            // The serial string determines the logger type. Only types with an altitude field have
            // their altitude and unit read from bytes 127–142; all others get a padded zero and a
            // blank unit.
            var loggerBasic = new LoggerUnchangeableInformation(serieNumberString.ToString());
            if (Logger.HasAltitude(loggerBasic.TypeID))
            {
                try
                {
                    for (int i = 0; i < 10; i++)
                    {
                        altitudeString.Append((char)Buffer[127 + i]);
                    }
                }
                catch (Exception)
                {
                    settingFileErr.PartOfError = AppStrings.fileContentErrorAltitude;
                    throw settingFileErr;
                }

                try
                {
                    for (int i = 0; i < 6; i++)
                        altitudeUnitString.Append((char)Buffer[137 + i]);
                }
                catch (Exception)
                {
                    settingFileErr.PartOfError = AppStrings.fileContentErrorAltitudeUnit;
                    throw settingFileErr;
                }

            }
            else
            {
                altitudeString = new StringBuilder("0         ");
                altitudeUnitString = new StringBuilder("      ");
            }

            #endregion

            // Construction parses both time strings again. A FileContentErrorException raised
            // inside is logged and rethrown unchanged. Any other failure is logged and replaced by
            // the shared exception carrying a save-to-database message.
            try
            {
                return new DataSeriesSettings(
                            Utility.GetDateTimeFromStringReverse(sStartTime)
                            , Utility.GetDateTimeFromStringReverse(sEndTime.ToString())
                            , sampleRate.ToString()
                            , runMode.ToString()
                            , serieNumberString.ToString()
                            , loggerName.ToString()
                            , downloadTime
                            , masterLevelString.ToString()
                            , masterLevelUnitString.ToString()
                            , altitudeString.ToString()
                            , altitudeUnitString.ToString()
                            , numberOfDataRecords);
            }
            catch (FileContentErrorException ex)
            {
                nLogger.Error(ex, "DataSeriesSettings ReadDataSeriesSettingInDatFile()");

                throw;
            }
            catch (Exception ex)
            {
                nLogger.Error(ex, "DataSeriesSettings ReadDataSeriesSettingInDatFile()");

                settingFileErr.PartOfError = AppStrings.appMsgDataFileSaveToDatabaseError;

                throw settingFileErr;
            }
        }

        /// <summary>
        /// Reads channel k's 84-byte block, where k is nNthLoggerParameter. The name is at 59 +
        /// 84·k (20 bytes), the reference at 79 + 84·k (10), the unit at 89 + 84·k (6) and the
        /// range at 95 + 84·k (10); for k = 1 the range occupies bytes 179–188. The parameter type
        /// comes from the logger type and channel index, not from the file. An index past the
        /// buffer throws.
        /// </summary>
        public LoggerParameter ReadLoggerParameterSettingsInDatFile(int loggerTypeID, int nNthLoggerParameter)
        {
            var parameterNameString = new StringBuilder("");
            for (var i = 0; i < 20; i++)
                parameterNameString.Append((char)Buffer[59 + 84 * nNthLoggerParameter + i]);

            var referenceString = new StringBuilder("");
            for (var i = 0; i < 10; i++)
                referenceString.Append((char)Buffer[3 + 76 + 84 * nNthLoggerParameter + i]);

            var unitString = new StringBuilder("");
            for (var i = 0; i < 6; i++)
                unitString.Append((char)Buffer[3 + 86 + 84 * nNthLoggerParameter + i]);

            var rangeString = new StringBuilder("");
            for (var i = 0; i < 10; i++)
                rangeString.Append((char)Buffer[3 + 92 + 84 * nNthLoggerParameter + i]);

            return new LoggerParameter(
                                    parameterNameString.ToString(),
                                    Logger.GetParameterType(loggerTypeID, nNthLoggerParameter),
                                    referenceString.ToString(),
                                    rangeString.ToString(),
                                    unitString.ToString());
        }

        /// <summary>
        /// Walks the data body from the end of the header to an end marker. Each record may start
        /// with a gap byte giving how many sample steps to advance (0 counts as 1), followed by two
        /// bytes per channel. Values are appended to each LoggerParameter's Records. The settings
        /// must come from this same buffer, and loggerParameters needs one entry per channel.
        /// </summary>
        public bool[] ReadRecords(DataSeriesSettings settings, LoggerUnchangeableInformation loggerBasic,
            LoggerParameter[] loggerParameters)
        {
            var pointer = this.GetStartOffsetOfDataBody(loggerBasic.NumberOfParameters);

            var errResult = new bool[7];
            double value;


            var containsPressureParameterAndInRelative = this.ContainsPressureParameterAndInRelative(loggerBasic.TypeID);
            //Downloading (Percent)...
            var processEventArgs = new ProcessEventArgs();
            while (true)
            {
                // Integer percent of the buffer consumed; for example, pointer 300 of FileSize
                // 1000 gives 30, and the event fires only when this number changes.
                var progressPercent = pointer * 100 / this.FileSize;
                if (progressPercent != processEventArgs.Percent)
                {
                    processEventArgs.Percent = progressPercent;
                    this.Processing?.Invoke(this, processEventArgs);
                }

                // Reaching FileSize without meeting an end marker means the body was cut off.
                if (pointer >= FileSize)
                {
                    throw new FileContentErrorException(AppStrings.appMsgErrorDataIncomplete);
                }

                if (this.IsDataEnd(pointer)) break;

                int measure;
                LoggerRecord record;
                if (settings.HasGap())
                {
                    measure = Buffer[pointer];
                    if (0 == measure)
                        measure = 1;

                    pointer++;
                }
                else
                {
                    measure = 1;
                }

                var nextTime = settings.GetNextTime(measure);

                //JIRA DO-319 DataSeriesSettings contain time greater than today.
                if (nextTime > DateTime.Now.AddDays(2))
                {
                    // A timestamp more than two days past the current local time sets flag 6.
                    errResult[6] = true;
                }

                for (var j = 0; j < loggerBasic.NumberOfParameters; j++)
                {
                    // Two bytes are needed, so the pointer may be at most FileSize − 2.
                    if (pointer >= FileSize - 1)
                        throw new FileContentErrorException(AppStrings.appMsgErrorDataIncomplete);

                    // Raw values are base 250 with the low byte first. 30000 or more counts as the
                    // top of the range and 0 as the bottom, and channel j sets flag 2·j or 2·j + 1
                    // accordingly.
                    var nValue = (int)Buffer[pointer] + 250 * Buffer[pointer + 1];
                    if (nValue >= 30000) errResult[j * 2] = true;
                    if (nValue == 0) errResult[j * 2 + 1] = true;

                    value = this.CalculateRecordValues(Buffer[pointer], Buffer[pointer + 1], loggerParameters[j]);

                    // Only the first channel is converted, and only for logger types without
                    // absolute pressure, using the altitude from the header.
                    if (j == 0 & containsPressureParameterAndInRelative)
                    {
                        //only pressure relative, barocompensated -> pressure absolute
                        value = this.ConvertPressureFromRelativeToAbsolute(value, loggerParameters[j],
                            settings.Altitude);
                    }

                    pointer++;pointer++;

                    record = new LoggerRecord(nextTime, value, loggerBasic.SerialNumber, false);

                    loggerParameters[j].Records.Add(record);
                    // An end marker right after a channel's value stops the inner loop, and the
                    // outer loop's check at the next record then breaks as well.
                    if (this.IsDataEnd(pointer))
                    {
                        break;
                    }

                }
            }

            return errResult;
        }

        /// <summary>
        /// Returns true when each of the first three bytes is 255 and no header byte past index 22
        /// lies in 251–255; otherwise it returns false with a corrupted-header message. Indexes
        /// 0–22 are exempt because they hold that prefix and the location field, which
        /// GetLocationName allows to be all marker characters. Any exception, such as a header
        /// longer than the buffer, returns false with no message.
        /// </summary>
        public bool ValidateDatFileHeader(out string message)
        {
            message = string.Empty;
            var isDataFileCorrupted = true;
            try
            {
                if (this.Buffer != null && this.Buffer.Length > 3)
                {
                    for (var i = 0; i < 3; i++)
                    {
                        if (Buffer[i] != 255)
                        {
                            isDataFileCorrupted = false;
                        }
                    }
                    var headerSize = this.GetBufferSizeForDataHeader();
                    var header = new byte[headerSize];
                    Array.Copy(Buffer, header, headerSize);
                    if (this.IsHeadArrayCorrupted(header))
                    {
                        isDataFileCorrupted = false;
                    }
                }
                if (!isDataFileCorrupted)
                {
                    message = AppStrings.appMsgDiverHeaderDataIsCorrupted;
                }
                return isDataFileCorrupted;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Rebuilds the raw count as first + 250·second and maps 0–30000 linearly onto reference to
        /// reference + range. Example: bytes 0 and 60 give 15000; with range 10 and reference 0 the
        /// result is 10 · 15000 / 30000 + 0 = 5.
        /// </summary>
        private double CalculateRecordValues(byte byteFirstByte, byte byteSecondByte, LoggerParameter loggerParameter)
        {
            double nCalculatedValue = byteFirstByte;
            var nSecondValue = byteSecondByte;
            nCalculatedValue += nSecondValue * 250;

            //value must me passed as a export unit and also the result is returned as a export unit.

            nCalculatedValue = loggerParameter.OriginalRange.Value * nCalculatedValue / 30000f + loggerParameter.OriginalReference.Value;

            return nCalculatedValue;
        }

        /// <summary>
        /// True for any logger type that does not report absolute pressure.
        /// </summary>
        private bool ContainsPressureParameterAndInRelative(int loggerTypeID)
        {
            return !Logger.IsDiverWithAbsPressure(loggerTypeID);
        }

        /// <summary>
        /// Passes the reference's export unit as the pressure unit, along with the altitude value
        /// and its export unit.
        /// </summary>
        private double ConvertPressureFromRelativeToAbsolute(double nRelativePressure, LoggerParameter loggerParameter,
            ValueUnit altitude)
        {
            return Utility.ConvertPressureFromRelativeToAbsolute(nRelativePressure
                , loggerParameter.OriginalReference.ExportUnit
                , altitude.Value
                , altitude.ExportUnit);
        }

        /// <summary>
        /// Header length for n channels, 95 + 84·n + 17; an unreadable channel digit becomes
        /// DiverHeaderCorrupted.
        /// </summary>
        private int GetBufferSizeForDataHeader()
        {
            try
            {
                var nLoggerParameterNumber = this.GetNumberOfLoggerParameters();
                return 95 + 84 * nLoggerParameterNumber + 17;
            }
            catch
            {
                throw new DiverHeaderCorrupted();
            }
        }

        /// <summary>
        /// Index of the last DataEndByte, or FileSize when there is none.
        /// </summary>
        private long GetDataEndPoint()
        {
            long DataEndPointer = FileSize;
            for (long i = FileSize - 1; i >= 0; i--)
            {
                if (Buffer[i] == LoggerCommand.DataEndByte)
                {
                    DataEndPointer = i;
                    break;
                }
            }

            return DataEndPointer;
        }

        /// <summary>
        /// Maps the type id to a display name through the logger controller, falling back to an
        /// unknown text on any failure.
        /// </summary>
        private string GetDiverType()
        {
            var diverTypeID = this.GetDiverTypeId();

            try
            {
                return LoggerController.GetInstance().GetLoggerNameByType(diverTypeID);
            }
            catch
            {
                return AppStrings.appMsgQAQCUnknown;
            }
        }

        /// <summary>
        /// Reads the same single-digit channel count that ReadDataSeriesSettingInDatFile reads from
        /// byte 35.
        /// </summary>
        private int GetNumberOfLoggerParameters()
        {
            return Convert.ToInt32("" + ((char)Buffer[35]), 10);
        }

        /// <summary>
        /// Five characters at bytes 28–32, returned untrimmed.
        /// </summary>
        private string GetSerialNumber()
        {
            var serialNumberChar = new char[5];
            Array.Copy(Buffer, 28, serialNumberChar, 0, 5);
            return new string(serialNumberChar);
        }

        /// <summary>
        /// Takes whatever follows the last end marker and decodes it as UTF-8, removing NUL
        /// characters and the decoded form of byte 0xFF. If nothing follows the marker, or only
        /// those characters, the serial number stands in and the flag is false.
        /// </summary>
        private (string, bool) GetSpecialLocationName()
        {
            var locationName = string.Empty;
            bool success = true;
            var DataEndPointer = GetDataEndPoint();
            if (DataEndPointer < FileSize - 1)
            {
                //found 0x01
                var sizeA = FileSize - DataEndPointer - 1;
                var bufferA = new byte[sizeA];
                Array.Copy(Buffer, DataEndPointer + 1, bufferA, 0, sizeA);
                locationName = Encoding.UTF8.GetString(bufferA);
                locationName = locationName.Replace("\0", "");
                locationName = locationName.Replace(Encoding.UTF8.GetString(new byte[] { 0xFF }), "").Trim();
            }

            if (locationName == string.Empty)
            { 
                //case of read location name LAN LM55
                locationName = GetSerialNumber().Trim();
                success = false;
            }

            return (locationName, success);
        }

        /// <summary>
        /// Same formula as GetBufferSizeForDataHeader, but takes the channel count from the caller.
        /// </summary>
        private int GetStartOffsetOfDataBody(int nNumberOfLoggerParameters)
        {
            return 95 + 84 * nNumberOfLoggerParameters + 17;
        }

        /// <summary>
        /// Scans up to the first 253 and reports corruption if 251, 252 or 254 appears before it;
        /// bytes after that marker are ignored.
        /// </summary>
        private bool IsDataArrayCorrupted(byte[] array)
        {
            var isCorruptedData = false;
            for (var i = 0; i < array.Length; i++)
            {
                if (array[i] == 251 || array[i] == 252 || array[i] == 254)
                {
                    isCorruptedData = true;
                    break;
                }
                else if (array[i] == 253)
                {
                    break;
                }
            }

            return isCorruptedData;
        }

        //DO-300 Added for create diverdata.csv
        private string IsDataCorrupted()
        {
            var message = string.Empty;
            try
            {
                var nStartPoint = GetBufferSizeForDataHeader();
                var sizeA = FileSize - nStartPoint;
                var bufferA = new byte[sizeA];

                Array.Copy(Buffer, nStartPoint, bufferA, 0, bufferA.Length);
                if (IsDataArrayCorrupted(bufferA))
                {
                    var serialNumber = GetSerialNumber();
                    var locationName = GetLocationName().Item1;
                    var diverName = GetDiverType();

                    message = diverName + AppStrings.appQAQCWithSerialNo + serialNumber + AppStrings.appQAQCAtLocation + "'" + locationName + "'" + AppStrings.appQAQCContainsCorruptedData;
                }
                return message;
            }
            catch
            {
                return string.Empty;
            }
        }

        private bool IsDataEnd(int pointer)
        {
            return Buffer[pointer] == LoggerCommand.DataEndByte || !(this.FileSize > pointer);
        }

        /// <summary>
        /// Flags any byte from 251 to 255 after index 22; the first 23 bytes may contain them.
        /// </summary>
        private bool IsHeadArrayCorrupted(byte[] array)
        {
            var isCorruptedData = false;
            for (var i = 0; i < array.Length; i++)
            {
                if (array[i] == 251 || array[i] == 252 || array[i] == 253 || array[i] == 254 || array[i] == 255)
                {
                    if (i > 22)
                    {
                        isCorruptedData = true;
                        break;
                    }
                }
            }

            return isCorruptedData;
        }
    }
}
