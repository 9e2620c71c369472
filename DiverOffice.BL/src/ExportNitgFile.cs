/*
 * Turns a DataSeries into the text of an NITG exchange file: header lines built from a fixed
 * attribute table, followed by semicolon-separated data lines. CreateNITGContent is the entry
 * point. It stores the series and export settings first, because collecting the timestamps reads
 * them from fields. One data line is written for each distinct timestamp across all parameters of
 * the series, restricted to a date window when the advanced setting is on. Timestamps the chosen
 * pressure parameter has no record for get a line with an empty value.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DiverOffice.BL
{
    public class ExportNitgFile
    {
        // 9 column wide for each entry.
        private const int NUMBEROFCOLUMNS = 9;

        /// <summary>
        /// Separator of the each column with one space after it.
        /// </summary>
        private const string ONESPACEAFTERSEPARATOR = " ";

        /// <summary>
        /// Separator between the attribute name and value of each header line.
        /// </summary>
        private string m_attributeSeparator = "=";

        /// <summary>
        /// Header attributes of the NITG file.
        /// </summary>
        private readonly string[,] m_attributes = {
			{ "#TNO_NITG_EXCHANGE_FILE", "" },
			{ "#VERSION", "1,1,0" },
			{ "#FILE_SOURCE", "<<for reports only>>" },
			{ "#FILE_DATE", "" },
			{ "#DATA_SET_NAME_IN", "DINO" },
			{ "#DATA_SET_NAME_OUT", "" },
			{ "#REMARK", "Northwind Devices" },
			{ "#OBJECT_MEASUREMENT_TYPE", "" },
			{ "#COLUMN", "" },
			{ "#COLUMN_INFO", "1, OBJECT_ID" },
			{ "#COLUMN_INFO", "2, OBJECT_SUB_ID" },
			{ "#COLUMN_INFO", "3, DATE, YYYY/MM/DD" },
			{ "#COLUMN_INFO", "4, TIME, HH24:MI:SS" },
			{ "#COLUMN_INFO", "5, VALUE , CM , MP" },
			{ "#COLUMN_INFO", "6, REM" },
			{ "#COLUMN_INFO", "7, QLT" },
			{ "#COLUMN_INFO", "8, REL" },
			{ "#COLUMN_INFO", "9, NOTE" },
			{ "#COLUMN_SEPERATOR", ";" },
			{ "#DATA_INSERT_METHOD", "" },
			{ "#DATA_UPDATE_METHOD", "" },
			{ "#EOH", "" }
		};
        /// <summary>
        /// dataset for export
        /// </summary>
        protected DataSeries m_dataSeries;

        /// <summary>
        /// Settings applied while exporting.
        /// </summary>
        private ExportSettings m_exportSettings;

        /// <summary>
        ///  Create the whole NITG file(header + data) content. 
        /// </summary>
        /// <param name="dataSeries">The data series to treated as NITG file</param>
        /// <param name="exportSettings">The settings to be applied while exporting the data Series.</param>
        /// <returns>The string containing the whole NITG file content.</returns>
        public string CreateNITGContent(DataSeries dataSeries, ExportSettings exportSettings)
        {
            // These must be set before the data part is built, since
            // GetAllDateTimeForExportedDataPoint reads both fields. The header is concatenated
            // first, and it rewrites several m_attributes values on every call.
            m_exportSettings = exportSettings;
            m_dataSeries = dataSeries;
            return CreateNITGFileHeader() + CreateNITGFileData(dataSeries, exportSettings.ExportUncompensated);
        }

        /// <summary>
        /// Create a line of NITG file data.
        /// </summary>
        private string CreateDataLine(LoggerRecord loggerRecord, string objectID, string subObjectID)
        {
            // Row 18 is the "#COLUMN_SEPERATOR" entry, ";". Inserting or removing attribute rows
            // above it would change which value is used here.
            string separator = m_attributes[18, 1];
            // The escaped slash and the quoted colons are written literally, whatever separators
            // the current culture uses.
            string date = loggerRecord.DateTime.ToString("yyyy\\/MM\\/dd");
            string time = loggerRecord.DateTime.ToString("HH':'mm':'ss");
            // Converted from the application unit to centimetres as a pressure. The int cast then
            // truncates toward zero: 123.9 becomes 123 and -0.7 becomes 0.
            double value = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(loggerRecord.CurrentValue,"CM",ParameterType.DiverPressure);
            // Nine fields joined by eight separators: object id, sub id, date, time and value,
            // then four empty fields (REM, QLT, REL, NOTE). For example:
            // "PB12;003;<date>;<time>;123;;;;".
            return objectID + separator + subObjectID + separator + date + separator + time + separator + ((int)value).ToString() + separator + separator + separator + separator + Environment.NewLine;
        }

        /// <summary>
        /// Create a line of NITG file data by actual dateTime
        /// </summary>
        private string CreateDataLine(DateTime dateTime, string objectID, string subObjectID)
        {
            string separator = m_attributes[18, 1];
            string date = dateTime.ToString("yyyy\\/MM\\/dd");
            string time = dateTime.ToString("HH':'mm':'ss");
            // The same nine-field layout with the value field left empty, used for timestamps this
            // parameter has no record for.
            return objectID + separator + subObjectID + separator + date + separator + time + separator + separator + separator + separator + separator + Environment.NewLine;
        }

        /// <summary>
        /// Create the whole NITG file data.
        /// </summary>
        private string CreateNITGFileData(DataSeries dataSeries, bool exportUncompensated)
        {
            ParameterType parameterType;
            // Compensated pressure is used unless an uncompensated export is requested. If the
            // series has no compensated parameter, it falls back to the raw diver pressure.
            if (exportUncompensated)
            {
                parameterType = ParameterType.DiverPressure;
            }
            else
            {
                parameterType = ParameterType.CompensatedPressure;
            }
            int parameterId = dataSeries.ParameterList.GetParameterIdByType(parameterType);
            if (parameterId == LoggerParameter.InvalidParameterID)
            {
                parameterType = ParameterType.DiverPressure;
                parameterId = dataSeries.ParameterList.GetParameterIdByType(parameterType);
            }
            // Timestamps are taken from every parameter in the series, not only the chosen one, so
            // the file has a line for each moment any parameter was recorded.
            SortedList<DateTime, System.Object> allDateTimeToExport = GetAllDateTimeForExportedDataPoint();
            

            LoggerParameter loggerParameter = dataSeries.ParameterList[parameterId];
            string objectID, subObjectID;
            GetObjectIDAndSubObjectID(dataSeries, out objectID, out subObjectID);
            StringBuilder sb = new StringBuilder();
            // SortedList enumerates its keys in ascending order, so the data lines come out in
            // time order with no duplicates.
            foreach (DateTime dateTime in allDateTimeToExport.Keys)
            {
                if (loggerParameter.Records.Contains(dateTime))
                {
                    sb.Append(CreateDataLine(loggerParameter.Records[dateTime], objectID, subObjectID));
                }
                else
                {
                    sb.Append(CreateDataLine(dateTime, objectID, subObjectID));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Create the header part of NITG file.
        /// </summary>
        private string CreateNITGFileHeader()
        {
            // FILE_SOURCE gets the current project name. FILE_DATE is day-month-year from separate
            // parts, so a single-digit day or month is not zero-padded.
            m_attributes[2, 1] = ProjectController.Instance.GetCurrentProjectName();
            m_attributes[3, 1] = DateTime.Now.Day.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Year.ToString();
            m_attributes[5, 1] = "DIVER DRARETOR"; // Diver model name
            m_attributes[7, 1] = "GWL"; // Diver measurement type.
            // The "#COLUMN" value matches the nine fields each data line writes.
            m_attributes[8, 1] = NUMBEROFCOLUMNS.ToString(); // Number of columns.

            string ret = string.Empty;

            // Length counts every cell of the 2-D array, so 22 rows × 2 = 44, and halving gives
            // the 22 rows. Each becomes "NAME= value", e.g. "#VERSION= 1,1,0". An empty value
            // leaves "#EOH= ".
            for (int i = 0; i < m_attributes.Length / 2; i++)
            {
                ret = ret + m_attributes[i, 0] + m_attributeSeparator + ONESPACEAFTERSEPARATOR + m_attributes[i, 1] + Environment.NewLine;
            }

            return ret;

        }

        private SortedList<DateTime, Object> GetAllDateTimeForExportedDataPoint()
        {
            SortedList<DateTime, Object> allDateTime = new SortedList<DateTime, object>();
            foreach (LoggerParameter loggerParameter in m_dataSeries.ParameterList)
            {
                foreach (LoggerRecord loggerRecord in loggerParameter.Records)
                {
                    if (!allDateTime.ContainsKey(loggerRecord.DateTime))
                    {
                        // && binds tighter than ||, so without Advance every timestamp is kept.
                        // With Advance, only timestamps inside the inclusive range DateTimeFrom to
                        // DateTimeTo are kept.
                        if (!m_exportSettings.Advance || loggerRecord.DateTime <= m_exportSettings.DateTimeTo && loggerRecord.DateTime >= m_exportSettings.DateTimeFrom)
                        {
                            allDateTime.Add(loggerRecord.DateTime, null);
                        }
                    }
                }
            }

            return allDateTime;
        }

        /// <summary>
        /// Splits the location name at the last underscore, or at the last hyphen when the
        /// underscore is missing or first. "PB12_3" gives "PB12" and "003"; "PB12-abc" gives "PB12"
        /// and "001" because the tail does not parse. "Well" and "_5" stay whole with "001".
        /// </summary>
        private void GetObjectIDAndSubObjectID(DataSeries dataSeries, out string objectID, out string subObjectID)
        {
            string fullName = dataSeries.LocationInformation.Name;
            int index = fullName.LastIndexOf("_");
            if (index <= 0)
            {
                index = fullName.LastIndexOf("-");
            }
            subObjectID = "001";
            if (index <= 0)
            {
                objectID = fullName;
            }
            else
            {
                objectID = fullName.Substring(0, index);
                int subID = 0;
                // The tail is used only if it exists, parses as an integer and prints in at most
                // three characters. "PB12_" and "PB12_1234" both keep the default "001".
                if (fullName.Length > index + 1 && Int32.TryParse(fullName.Substring(index + 1, fullName.Length - index - 1), out subID) && subID.ToString().Length <= 3)
                {
                    subObjectID = subID.ToString();
                }
            }
            // Left-pads with zeros to three characters: "7" becomes "007" and "12" becomes "012".
            int subObjectIDLength = subObjectID.Length;
            for (int i = 0; i < 3 - subObjectIDLength; i++)
            {
                subObjectID = "0" + subObjectID;
            }
        }
    }
}
