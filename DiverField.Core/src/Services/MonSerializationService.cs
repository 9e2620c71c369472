/*
 * Writes one data series of a logger to a fixed-layout MON text file in a MON subfolder of the
 * project folder. The public Export stores the series, location, logger and settings in fields,
 * and the private Export then creates the file. It writes, in order, a header, the logger
 * settings, one block per channel, the series settings, the channel blocks again, and a data
 * section with one line per distinct timestamp. The series settings need the sorted timestamp
 * list, so it is gathered just before them. Every writer method depends on fields set by Export,
 * so they only work during an export.
 */
using DiverField.Core.Domain;
using DiverField.Core.Extensions;
using DiverOffice.BL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using DataSeries = DiverField.Core.Domain.DataSeries;
using Location = DiverField.Core.Domain.Location;
using Logger = DiverOffice.BL.Logger;
using Parameter = DiverField.Core.Domain.Parameter;
using ParameterType = DiverOffice.BL.ParameterType;
using Project = DiverField.Core.Domain.Project;

namespace DiverField.Core.Services
{
    public class MonSerializationService
    {
        /// <summary>
        /// Column width that reference, range, master level and altitude values are right-padded to
        /// before the unit is appended.
        /// </summary>
        protected const int NumberOfSpacesBeforeUnit = 10;
        /// <summary>
        /// Width each data value is left-padded to in a data line, so the channels form
        /// right-aligned columns.
        /// </summary>
        private const int NumberOfSpaceBeforeNextRecord = 12;

        private readonly bool _mApproved = true;

        /// <summary>
        /// These are set at the start of each public Export and read by the writer methods. Two
        /// overlapping exports on one instance would overwrite each other's series, logger and
        /// writer.
        /// </summary>
        private ApplicationSettings _appSettings;
        private Location _location;
        private Logger _logger;
        private DataSeries _mDataSeries;
        private ExportSettings _mExportSettings;
        private Stream _mFileStream;
        private bool _mIsThisExportAboutApprove;
        private StreamWriter _mTextWriter;
        /// <summary>
        /// Inserted before every value in a data line. With the empty default, values are separated
        /// only by their left padding.
        /// </summary>
        public string DataSeparator { get; set; } = "";

        public void Export(DataSeries dataSeries, Location location, Logger logger, Project project, ApplicationSettings applicationContextSettings)
        {
            _logger = logger;
            _location = location;
            // Export options such as uncompensated output, the approval filter and an optional
            // time window are built from the project folder path rather than passed in.
            _mExportSettings = new ExportSettings(project.ProjectFolder);
            _mDataSeries = dataSeries;
            _appSettings = applicationContextSettings;
            bool exportUncompensatedPressure = _mExportSettings.ExportUncompensated;
            string path = project.ProjectFolder;
            // Compensation status is passed as false, so a format slot for it always adds the
            // uncompensated text, whatever the export settings say.
            string fileName = MonExportFileNameProvider.GetExportFileName(location.Name, logger.SerialNumber, false, project);

            Export(path, fileName, dataSeries, exportUncompensatedPressure, location);
        }

        private void Export(string strFolderName, string strFileName, DataSeries dataSeries, bool exportUncompensatedPressure, Location location)
        {
            // CreateFile must run first. It opens _mFileStream, which the writer wraps, and
            // returns the final path, possibly with a numeric suffix. That path is used both in
            // the header and for the rewrite below.
            string fileName = CreateFile(strFolderName, strFileName);
            // UTF-8 is used only when the location name contains a two-byte character. Otherwise
            // Encoding.Default is used, whose code page depends on the platform and runtime.
            _mTextWriter = Utility.DoesInclude2BytesCharacter(location.Name) ? new StreamWriter(_mFileStream, Encoding.UTF8) : new StreamWriter(_mFileStream, Encoding.Default);

            _mDataSeries = dataSeries;

            WriteFileHeader(exportUncompensatedPressure, fileName, location);
            WriteLoggerSettings();
            WriteParametersInExport(false, exportUncompensatedPressure);
            // Timestamps are collected before the series settings because the start and end times
            // written there come from the first and last of them.
            SortedList<DateTime, object> allDateTime = GetAllDateTimeForExportedDataPoint();
            WriteSeriesSettings(allDateTime);
            WriteParametersInExport(true, exportUncompensatedPressure);
            int notCorrectedPressureData = WriteDataSection(exportUncompensatedPressure, allDateTime);

            // Closing the writer flushes the buffered text before the file is read back below.
            _mTextWriter.Close();
            CloseFile();

            // The count written after [Data] is replaced with the number of lines actually
            // exported. For example, 120 timestamps with 4 uncorrected pressure values turns
            // [Data] followed by 120 into [Data] followed by 116. The whole file is read and
            // rewritten, so this must come after all handles are closed.
            if (notCorrectedPressureData > 0)
            {
                string fileContent = File.ReadAllText(fileName);
                fileContent = fileContent.Replace(
                    $"[Data]{Environment.NewLine}{allDateTime.Count}",
                    $"[Data]{Environment.NewLine}{(allDateTime.Count - notCorrectedPressureData)}");
                File.WriteAllText(fileName, fileContent);
            }
        }

        /// <summary>
        /// Builds ProjectFolder\MON\name.MON and creates the MON folder if needed. If that file
        /// exists, it tries name_1.MON, name_2.MON and so on until a free name is found. A failure
        /// to create the folder is rethrown as CustomBLException naming the project folder.
        /// </summary>
        private string CreateFile(string strFolderName, string strFileName)
        {
            bool fileIsOpen = false;
            string strFullFileName = Path.Combine(strFolderName, "MON");
            string NewFileName = Path.Combine(strFullFileName, strFileName + ".MON");

            try
            {
                if (!Directory.Exists(strFullFileName))
                {
                    try
                    {
                        Directory.CreateDirectory(strFullFileName);
                    }
                    catch (Exception e)
                    {
                        throw new CustomBLException(string.Format(AppStrings.appNoWriteAccessToFolder, strFolderName), e);
                    }
                }

                int iTeller = 1;
                while (File.Exists(NewFileName))
                {
                    NewFileName = Path.Combine(strFullFileName, strFileName + "_" + iTeller.ToString() + ".MON");
                    iTeller = iTeller + 1;
                }

                // The stream stays open after return and belongs to the instance until CloseFile.
                // fileIsOpen tells the finally block not to close it.
                _mFileStream = File.Create(NewFileName);
                fileIsOpen = true;
            }
            catch (Exception Ex)
            {
                if (Ex is CustomBLException)
                {
                    throw;
                }
            }
            finally
            {
                if (!fileIsOpen)
                {
                    _mFileStream?.Close();
                }
            }

            return NewFileName;
        }

        /// <summary>
        /// Date is written as dd/MM/yyyy and time as HH:mm:ss from the local clock. Both are built
        /// from numeric parts with fixed separators, so the layout does not follow the current
        /// culture.
        /// </summary>
        private void WriteFileHeader(bool exportUncompensatedPressure, string fileName, Location location)
        {
            DateTime currentTime = DateTime.Now;
            string date = currentTime.Day.ToString("D2") + "/" + currentTime.Month.ToString("D2") + "/" +
                currentTime.Year.ToString("D4");
            string time = currentTime.Hour.ToString("D2") + ":" + currentTime.Minute.ToString("D2") + ":" +
                currentTime.Second.ToString("D2");
            _mTextWriter.WriteLine("Data file for DataLogger.");
            _mTextWriter.WriteLine("==============================================================================");
            _mTextWriter.WriteLine("COMPANY    : <Company name>");
            _mTextWriter.WriteLine("COMP.STATUS: " + GetCompensationStatus(exportUncompensatedPressure, location));
            _mTextWriter.WriteLine("DATE       : " + date);
            _mTextWriter.WriteLine("TIME       : " + time);
            _mTextWriter.WriteLine("FILENAME   : " + fileName);
            // The version is that of the assembly containing this class. If it has none, the line
            // ends after the product name.
            _mTextWriter.WriteLine("CREATED BY : Diver-Field " + Assembly.GetExecutingAssembly().GetName().Version?.ToString());
            _mTextWriter.WriteLine("==========================    BEGINNING OF DATA     ==========================");
        }

        private void WriteLoggerSettings()
        {
            _mTextWriter.WriteLine("[Logger settings]");
            WriteLineInExport("Instrument type", GetFileType4Export(_logger.TypeID));
            WriteLineInExport("Status", "Started =0");
            WriteLineInExport("Serial number", _mDataSeries.SerialInformation);
            WriteLineInExport("Instrument number", _mDataSeries.InstrumentNumber);
            WriteLineInExport("", "0");
            // The location name is lowercased here and again in the series settings.
            WriteLineInExport("Location", _location.Name.ToLower());
            // A T unit with value 5 is written as the special code T50. Any other combination is
            // the unit followed by the value padded to two digits: for example, S with 5 gives S05
            // and H with 12 gives H12.
            if (_mDataSeries.SampleRateUnit == "T" && _mDataSeries.SampleRateValue == 5)
            {
                WriteLineInExport("Sample period", "T50");
            }
            else
            {
                WriteLineInExport("Sample period", _mDataSeries.SampleRateUnit + _mDataSeries.SampleRateValue.ToString("D2"));
            }

            WriteLineInExport("Sample method", _mDataSeries.SampleMode);
            WriteLineInExport("Number of channels", _logger.NumberOfChannels.ToString());
        }

        /// <summary>
        /// Start and end come from the earliest and latest exported timestamp. When none were
        /// collected, the series' own StartTime and EndTime are written instead. Both use the
        /// settings-section date format.
        /// </summary>
        private void WriteSeriesSettings(SortedList<DateTime, object> allDatetime)
        {
            _mTextWriter.WriteLine("[Series settings]");
            WriteLineInExport("Serial number", _mDataSeries.SerialInformation);
            WriteLineInExport("Instrument number", _mDataSeries.InstrumentNumber);
            WriteLineInExport("Location", _location.Name.ToLower());
            WriteLineInExport("Sample period", _mDataSeries.SampleRate);
            WriteLineInExport("Sample method", _mDataSeries.SampleMode);
            if (allDatetime.Count > 0)
            {
                DateTime minDate = allDatetime.Keys[0];
                DateTime maxDate = allDatetime.Keys[allDatetime.Count - 1];
                WriteLineInExport("Start date / time", FixedFormatDateTime(minDate, true));
                WriteLineInExport("End date / time", FixedFormatDateTime(maxDate, true));
            }
            else
            {
                WriteLineInExport("Start date / time", FixedFormatDateTime(_mDataSeries.StartTime, true));
                WriteLineInExport("End date / time", FixedFormatDateTime(_mDataSeries.EndTime, true));
            }
        }

        /// <summary>
        /// Timestamps are collected only when uncompensated export is on or the approval filter is
        /// None. Otherwise the list stays empty and the data section has no lines.
        /// </summary>
        private SortedList<DateTime, object> GetAllDateTimeForExportedDataPoint()
        {
            SortedList<DateTime, object> allDateTime = new SortedList<DateTime, object>();
            if (_mExportSettings.ExportUncompensated ||
                (!_mExportSettings.ExportUncompensated && _mExportSettings.EnumExportApprove == EnumExportApprovedData.None))
            {

                _mIsThisExportAboutApprove = false;
                // Timestamps from all parameters are merged, so a time present in any channel
                // appears once. Points without a time are skipped, and in advanced mode only times
                // between DateTimeFrom and DateTimeTo (both inclusive) are kept. SortedList keeps
                // them in ascending order.
                foreach (Parameter parameter in _mDataSeries.Parameters)
                {
                    foreach (DataPoint dataPoint in parameter.DataPoints)
                    {
                        if (dataPoint.ParameterTime.HasValue)
                        {
                            if (!allDateTime.ContainsKey(dataPoint.ParameterTime.Value))
                            {
                                if (_mExportSettings.Advance)
                                {
                                    if (dataPoint.ParameterTime.Value <= _mExportSettings.DateTimeTo &&
                                        dataPoint.ParameterTime.Value >= _mExportSettings.DateTimeFrom)
                                    {
                                        allDateTime.Add(dataPoint.ParameterTime.Value, null);
                                    }
                                }
                                else
                                {
                                    allDateTime.Add(dataPoint.ParameterTime.Value, null);
                                }
                            }
                        }
                    }
                }
            }

            return allDateTime;
        }

        /// <summary>
        /// Writes [Data], the timestamp count, one line per timestamp and a closing marker. It
        /// returns the value of notCorrectedPressureData, which Export uses for the count rewrite.
        /// </summary>
        private int WriteDataSection(bool exportUncompensatedPressure, SortedList<DateTime, object> allDateTime)
        {
            int count = allDateTime.Count;
            int notCorrectedPressureData = 0;
            _mTextWriter.WriteLine("[Data]");
            _mTextWriter.WriteLine(count.ToString());

            DateTime eventTime = DateTime.Now;
            int timeDataIndex = 0;
            string dataPoints = "";
            DataPoint eachDataPoint;

            // Each line is the data-section time followed by one value per channel. Points are
            // taken by position: the n-th timestamp reads the n-th point of each channel's
            // parameter. So every parameter must hold at least as many points as there are
            // timestamps, in the same order, each with a value.
            foreach (DateTime eachDateTime in allDateTime.Keys)
            {
                for (int iChannel = 0; iChannel < _logger.NumberOfChannels; iChannel++)
                {
                    // Channels are zero-based in this lookup, unlike the one-based numbers in the
                    // channel headers.
                    ParameterType parameterType = Logger.GetParameterType(_logger.TypeID, iChannel);
                    if (_mDataSeries != null)
                    {
                        Parameter parameter = _mDataSeries.Parameters.GetParameterByType(parameterType);
                        eachDataPoint = parameter.DataPoints[timeDataIndex];
                        dataPoints += DataSeparator + ConvertRecordForSelectedExportType(parameter, eachDataPoint.ParameterValue.Value);
                    }

                    eventTime = eachDateTime;
                }

                _mTextWriter.WriteLine(FixedFormatDateTime(eventTime, false) + dataPoints);

                //Reset
                dataPoints = "";
                timeDataIndex++;
            }

            _mTextWriter.WriteLine("END OF DATA FILE OF DATALOGGER FOR WINDOWS");

            return notCorrectedPressureData;
        }

        /// <summary>
        /// Writes one block per logger channel, numbered from 1. The flag only changes the block
        /// title, so the second call repeats the same fields under a title ending in "from data
        /// header".
        /// </summary>
        private void WriteParametersInExport(bool writeSectionDataHeader, bool exportUncompensatedPressure)
        {
            int NumberOfChannels = _logger.NumberOfChannels;
            for (int i = 1;
                 i <= NumberOfChannels;
                 i++)
            {
                ParameterType parameterType = Logger.GetParameterType(_logger.TypeID, i - 1);

                // For an ESENSE diver whose channel maps to no type, the type is looked up again
                // with the one-based channel number and the false flag.
                if (parameterType == ParameterType.None && Logger.IsESENSEDiver(_logger.TypeID))
                {
                    string parameterName = _mDataSeries.Parameters[0].GetParameterNameToMonFile((BarometricCompensationMethod)(-1)).ToLower().Trim();
                    if (parameterName.IndexOf("rain", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        parameterType = Logger.GetParameterType(_logger.TypeID, i, false);
                    }
                    else
                    {
                        parameterType = Logger.GetParameterType(_logger.TypeID, i, false);
                    }
                }

                // Unless uncompensated pressure is exported, the absolute pressure channel is
                // described using the compensated pressure parameter.
                if (parameterType == ParameterType.AbsolutePressure && !exportUncompensatedPressure)
                {
                    parameterType = ParameterType.CompensatedPressure;
                }

                Parameter parameter = _mDataSeries.Parameters.GetParameterByType(parameterType);
                if (!writeSectionDataHeader)
                {
                    _mTextWriter.WriteLine("[Channel " + i.ToString() + "]");
                }
                else
                {
                    _mTextWriter.WriteLine("[Channel " + i.ToString() + " from data header]");
                }

                WriteLineInExport("Identification", parameter.GetParameterNameToMonFile((BarometricCompensationMethod)(-1)));
                // Values are formatted with the parameter's scale and a dot as decimal separator,
                // padded to 10 characters, and followed by the export unit.
                string strValue = ConvertReferenceOrRangeForSelectedExportType(parameter,
                    parameter.GetReferenceOnGuiUnit(_appSettings).Value) + parameter.GetReferenceOnGuiUnit(_appSettings).ExportUnit;
                WriteLineInExport("Reference level", strValue);

                strValue = ConvertReferenceOrRangeForSelectedExportType(parameter,
                    parameter.GetRangeOnGuiUnit(_appSettings).Value) + parameter.GetReferenceOnGuiUnit(_appSettings).ExportUnit;
                WriteLineInExport("Range", strValue);

                // Only the first channel carries the series-wide fields. For FlowMan loggers that
                // is a totalisation factor; otherwise it is master level, altitude and, for ESENSE
                // divers, empty alarm and hysteresis entries. Later channels end with two blank
                // lines.
                if (i == 1)
                {
                    if (Logger.IsFlowMan(_logger.TypeID))
                    {
                        WriteLineInExport("Totalisation factor", "1");
                        _mTextWriter.WriteLine();
                    }
                    else
                    {
                        strValue = ConvertMasterForSelectedExportType(_mDataSeries.MasterLevel) + _mDataSeries.MasterUnit;
                        WriteLineInExport("Master level", strValue);
                        strValue = _mDataSeries.Altitude.ToString().PadRight(NumberOfSpacesBeforeUnit, ' ') + _mDataSeries.AltitudeUnit;
                        WriteLineInExport("Altitude", strValue);

                        if (Logger.IsESENSEDiver(_logger.TypeID))
                        {
                            WriteLineInExport("Alarm Low  ", "");
                            WriteLineInExport("Hysteresis Low ", "");
                            WriteLineInExport("Hysteresis High ", "");
                            WriteLineInExport("Alarm High", "");
                        }
                    }
                }
                else
                {
                    _mTextWriter.WriteLine();
                    _mTextWriter.WriteLine();
                }
            }
        }

        /// <summary>
        /// The StreamWriter was closed before this, which by default also closes the stream, and
        /// closing a closed FileStream again does nothing. This method always returns true.
        /// </summary>
        private bool CloseFile()
        {
            _mFileStream?.Close();

            return true;
        }

        /// <summary>
        /// Baro locations get Not Appl. and uncompensated export gets Do. Otherwise Auto
        /// compensation gives Done, Semi gives Incompl., and any other type keeps the initial Do.
        /// </summary>
        private string GetCompensationStatus(bool exportUncompensatedPressure, Location location)
        {
            string tmpString = "Do";
            if (location.IsBaro)
            {
                tmpString = "Not Appl.";
            }
            else if (exportUncompensatedPressure)
            {
                tmpString = "Do"; // Even if logger data were not compensated, compensation can be done when exporting the data.
            }
            else
            {
                switch (_mDataSeries.CompensationType)
                {
                    case (int)CompensationType.Auto:
                        tmpString = "Done";
                        break;
                    case (int)CompensationType.Semi:
                        tmpString = "Incompl.";
                        break;
                }
            }

            return tmpString;
        }

        /// <summary>
        /// Prefixes two spaces, pads the name to 26 characters, then appends = and the value. For
        /// example, Status gives two spaces, Status, 18 spaces, then =Started =0. Names longer than
        /// 24 characters are not cut, which pushes the = sign to the right.
        /// </summary>
        private void WriteLineInExport(string strName, string strValue)
        {
            const int adjustmentValue = 26;

            string strData = "  " + strName;
            strData = strData.PadRight(adjustmentValue, ' ');
            strData += "=";
            strData += strValue;
            _mTextWriter.WriteLine(strData);
        }

        /// <summary>
        /// Maps a logger type id to the text written after Instrument type: a name and a code
        /// joined by =. An unlisted id gives UnKnown=-1.
        /// </summary>
        private static string GetFileType4Export(int nLoggerTypeId)
        {
            string sLoggerType;

            switch (nLoggerTypeId)
            {
                case (int)DiverType.RainDiver:
                    {
                        sLoggerType = "Rainman=9";
                        break;
                    }
                case (int)DiverType.DdiverAlt:
                    {
                        sLoggerType = "D-Diver Alt=2";
                        break;
                    }
                case (int)DiverType.CtdDiverK8:
                    {
                        sLoggerType = "CTD-Diver=4";
                        break;
                    }
                case (int)DiverType.TdDiverZ8:
                    {
                        sLoggerType = "TD-Diver=3";
                        break;
                    }
                case (int)DiverType.TdDiverK8:
                    {
                        sLoggerType = "CTD-Diver=13";
                        break;
                    }
                case (int)DiverType.FlowManDiver:
                    {
                        sLoggerType = "FlowMan=14";
                        break;
                    }
                case (int)DiverType.MiniDiverUS:
                    {
                        sLoggerType = "Mini-Diver=14";
                        break;
                    }
                case (int)DiverType.MicroDiver:
                    {
                        sLoggerType = "Micro-Diver=15";
                        break;
                    }
                case (int)DiverType.CeraDiver:
                    {
                        sLoggerType = "Cera-Diver=16";
                        break;
                    }
                case (int)DiverType.CTDDiver:
                    {
                        sLoggerType = "CTD-Diver=17";
                        break;
                    }
                case (int)DiverType.BaroDiver:
                    {
                        sLoggerType = "DXT-Baro=18";
                        break;
                    }
                case (int)DiverType.TDDiver:
                    {
                        sLoggerType = "TD-Diver=19";
                        break;
                    }
                case (int)DiverType.Baro:
                    {
                        sLoggerType = "DXT-Baro=20";
                        break;
                    }
                case (int)DiverType.Diver:
                    {
                        sLoggerType = "TD-Diver=21";
                        break;
                    }
                case (int)DiverType.LinkBaro:
                    {
                        sLoggerType = "Link-Baro=23";
                        break;
                    }
                case (int)DiverType.ExternalBaro1ch:
                    {
                        sLoggerType = "EXT-Baro=98";
                        break;
                    }
                case (int)DiverType.ExternalBaro2ch:
                    {
                        sLoggerType = "EXT-Baro=99";
                        break;
                    }
                default:
                    {
                        sLoggerType = "UnKnown=-1";
                        break;
                    }
            }

            return sLoggerType;
        }

        /// <summary>
        /// Settings sections use seconds, minutes and hours, then day/month/two-digit year, so
        /// 14:05:09 becomes 09:05:14. Data lines use four-digit year/month/day, then HH:mm:ss with
        /// tenths of a second and a trailing space, as in 14:05:09.3 followed by a space.
        /// </summary>
        private static string FixedFormatDateTime(DateTime dateTime, bool isSettingSection)
        {
            string fixedDateTime;

            string year = dateTime.ToString("yyyy");
            string twoDigitYear = dateTime.ToString("yy");
            string month = dateTime.ToString("MM");
            string day = dateTime.ToString("dd");
            string hhmmss = dateTime.ToString("HH':'mm':'ss'.'f ");

            if (isSettingSection)
            {
                fixedDateTime = dateTime.ToString("ss':'mm':'HH") + " " + day + "/" + month + "/" + twoDigitYear;
            }
            else
            {
                fixedDateTime = year + "/" + month + "/" + day + " " + hhmmss;
            }

            return fixedDateTime;
        }

        /// <summary>
        /// Uses the same scale as reference and range but pads on the left to 12 characters, so the
        /// values in a data line are right-aligned.
        /// </summary>
        private string ConvertRecordForSelectedExportType(Parameter loggerParameter, double value)
        {
            return value.ToString(
                GetScaleInReport(loggerParameter), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter)
                .PadLeft(NumberOfSpaceBeforeNextRecord, ' ');
        }

        /// <summary>
        /// Chooses the numeric format string by parameter type id. Pressure and conductivity depend
        /// on the range value and export unit, temperature uses a fixed format, and any other type
        /// gets the default for unknown parameters.
        /// </summary>
        protected string GetScaleInReport(Parameter loggerParameter)
        {
            if (loggerParameter.ParameterTypeId == (int)ParameterType.AbsolutePressure ||
                loggerParameter.ParameterTypeId == (int)ParameterType.CompensatedPressure)
            {
                return Utility.GetNumberOfDigitsForPressure(loggerParameter.GetRangeOnGuiUnit(_appSettings).ExportUnit, loggerParameter.GetRangeOnGuiUnit(_appSettings).Value);
            }

            if (loggerParameter.ParameterTypeId == (int)ParameterType.Temperature)
            {
                return Utility.NumberOfDigitsForTemperature;
            }

            if (loggerParameter.ParameterTypeId == (int)ParameterType.Conductivity)
            {
                return Utility.GetNumberOfDigitsForConductivity(loggerParameter.GetRangeOnGuiUnit(_appSettings).Value, loggerParameter.GetRangeOnGuiUnit(_appSettings).ExportUnit);
            }

            return Utility.NumberOfDigitsForUnknownParameter;
        }

        /// <summary>
        /// Master level is written with the general number format and a dot decimal separator, not
        /// with a per-parameter scale, then padded to 10 characters.
        /// </summary>
        protected string ConvertMasterForSelectedExportType(double value)
        {
            return value
                .ToString(CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter)
                .PadRight(NumberOfSpacesBeforeUnit, ' ');
        }

        protected string ConvertReferenceOrRangeForSelectedExportType(Parameter loggerParameter, double value)
        {
            return value
                .ToString(GetScaleInReport(loggerParameter), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter)
                .PadRight(NumberOfSpacesBeforeUnit, ' ');
        }
    }
}
