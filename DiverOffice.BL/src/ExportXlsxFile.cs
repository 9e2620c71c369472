/*
 * Writes one data series to a new .xlsx workbook in an "XLSX" subfolder. The workbook has a single
 * "Content" sheet: each selected column gets a letter and a header that carries its unit. Below
 * the headers is one row per distinct timestamp found across all of the series' parameters. Export
 * first makes sure the folders exist and picks a file name that is not yet taken. It then writes
 * the headers and hands the column-to-letter map to AddData, which fills the cells. Finally it
 * sizes the columns and saves the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;

namespace DiverOffice.BL
{
    /// <summary>
    /// Holds no state between calls apart from the event, so each Export call builds and saves its
    /// own workbook.
    /// </summary>
    internal class ExportXlsxFile
    {
        public event ProcessingEventHandler Downloading;

        /// <summary>
        /// Reports the XLSX format; the method is virtual so a subclass can report a different
        /// type.
        /// </summary>
        protected virtual ExportFileType FileType()
        {
            return ExportFileType.XLSX;
        }

        public void Export(string strFolderName, string strFileName, DataSeries dataSeries, ExportSettings exportSettings, List<XlsxExportColumn> exportColumns)
        {
            // Must run first, because SaveAs needs the XLSX subfolder to already exist.
            CheckDirectory(strFolderName);

            // The path is built by plain concatenation, so strFolderName is expected to end with a
            // separator. For example, "C:\Out\" and "run" give "C:\Out\XLSX\run.xlsx".
            string strFilePath = strFolderName + "XLSX" + Path.DirectorySeparatorChar + strFileName + ".xlsx";
            int i = 1;
            // Never overwrites an existing file: it tries run_1.xlsx, run_2.xlsx and so on until a
            // name is free.
            while (File.Exists(strFilePath))
            {
                strFilePath = strFolderName + "XLSX" + Path.DirectorySeparatorChar + strFileName + "_" + i + ".xlsx";
                i++;
            }
            // Maps each selected column to its sheet letter so that AddData can build cell
            // addresses such as "C5".
            Dictionary<XlsxExportColumn, string> columnRelations = new Dictionary<XlsxExportColumn, string>();
            using (var workbook = new XLWorkbook())
            {
                var worksheet = workbook.Worksheets.Add("Content");
                // Columns get letters in list order, A, B, C and so on. More than 26 columns makes
                // Substring throw, and a repeated column makes Dictionary.Add throw.
                for (int w = 0; w < exportColumns.Count; w++)
                {
                    columnRelations.Add(exportColumns[w], "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(w, 1));
                    // Appending the int 1 to the letter gives the header cell, for example "B" + 1
                    // = "B1".
                    string strCell = columnRelations[exportColumns[w]] + 1;
                    worksheet.Cell(strCell).Value = AddUnitToColumnName(exportColumns[w]);
                }
                AddData(worksheet, dataSeries, exportSettings, exportColumns, columnRelations);
                // Runs after the data is written so the widths fit both the headers and the
                // values.
                worksheet.Columns().AdjustToContents();
                workbook.SaveAs(strFilePath);
            }
           
        }
        /// <summary>
        /// Builds a header such as "Temperature (°C)" from the enum name and the current
        /// application unit. Pressure and conductivity use the unit's GuiName, while water level
        /// and temperature use its ExportName. Salinity is always labelled PSU, and every other
        /// column gets its bare enum name.
        /// </summary>
        private string AddUnitToColumnName(XlsxExportColumn exportColumn)
        {
            string pressureUnit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.DiverPressureUnit.GuiName;
            string lengtUnit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.LengthUnit.ExportName;
            string temperatureUnit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.TemperatureUnit.ExportName;
            string conductivityUnit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.ConductivityUnit.GuiName;

            switch (exportColumn)
            {
                case XlsxExportColumn.Temperature:
                    return string.Format("{0} ({1})", exportColumn, temperatureUnit);
                case XlsxExportColumn.Pressure:
                    return string.Format("{0} ({1})", exportColumn, pressureUnit);
                case XlsxExportColumn.WaterLevel:
                    return string.Format("{0} ({1})", exportColumn, lengtUnit);
                case XlsxExportColumn.Conductivity:
                    return string.Format("{0} ({1})", exportColumn, conductivityUnit);
                case XlsxExportColumn.Salinity:
                    return string.Format("{0} (PSU)", exportColumn);
                default:
                    return exportColumn.ToString();
            }
        }
        /// <summary>
        /// Writes row j + 2 for the j-th sorted timestamp, leaving row 1 for the headers. A row
        /// stays blank when its timestamp is skipped.
        /// </summary>
        private void AddData(IXLWorksheet worksheet, DataSeries dataSeries, ExportSettings exportSettings, List<XlsxExportColumn> exportColumns, Dictionary<XlsxExportColumn, string> columnRelations)
        {
            SortedList<DateTime, object> exportDates = GetAllDateTimeForExportedDataPoint(dataSeries, exportSettings);
            int noOfRecords = exportDates.Count;
            string cellAddress;
            string dateTimeFormat = "yyyy/MM/dd HH:mm:ss";
            ApplicationUnit unitTemperature = ApplicationUnitController.GetInstance().CurrentApplicationUnits.TemperatureUnit;
            ApplicationUnit unitConductivity = ApplicationUnitController.GetInstance().CurrentApplicationUnits.ConductivityUnit;
            // When the sample-rate text ends in "5", the time format shows one extra digit, for
            // tenths of a second.
            if (dataSeries.Settings.SampleRate.EndsWith("5"))
            {
                dateTimeFormat = "yyyy/MM/dd HH:mm:ss.0";  
            }
            for (int j = 0; j < noOfRecords; j++)
            {
                DateTime dt = exportDates.Keys[j];
                // Skips a timestamp only when the logger's first parameter has a record there that
                // is marked Deleted. A missing parameter or a missing record still lets the row be
                // written.
                if (dataSeries.ParameterList[Logger.GetParameterType(dataSeries.LoggerBasic.TypeID, 0)] == null || dataSeries.ParameterList[Logger.GetParameterType(dataSeries.LoggerBasic.TypeID, 0)].Records[dt] == null || !dataSeries.ParameterList[Logger.GetParameterType(dataSeries.LoggerBasic.TypeID, 0)].Records[dt].Deleted)
                {

                    if (exportColumns.Contains(XlsxExportColumn.TimeStamp))
                    {
                        cellAddress = columnRelations[XlsxExportColumn.TimeStamp] + (j + 2);
                        worksheet.Cell(cellAddress).Value = dt;
                        worksheet.Cell(cellAddress).Style.NumberFormat.Format = dateTimeFormat;

                    }
                    if (exportColumns.Contains(XlsxExportColumn.SerialNumber))
                    {
                        cellAddress = columnRelations[XlsxExportColumn.SerialNumber] + (j + 2);
                        // The serial number is taken from the DiverPressure record at this time;
                        // if that record is null, the cell gets null.
                        var recordSn = dataSeries.ParameterList[ParameterType.DiverPressure].Records[dt];
                        worksheet.Cell(cellAddress).Value = recordSn?.SerialNumber;
                    }
                    if (exportColumns.Contains(XlsxExportColumn.Pressure))
                    {
                        cellAddress = columnRelations[XlsxExportColumn.Pressure] + (j + 2);
                        // Each measured value is written only when the parameter, its record
                        // collection and the record at dt are all present; otherwise the cell is
                        // set to null.
                        worksheet.Cell(cellAddress).Value = (dataSeries.ParameterList[ParameterType.DiverPressure] != null && dataSeries.ParameterList[ParameterType.DiverPressure].Records != null && dataSeries.ParameterList[ParameterType.DiverPressure].Records[dt] != null) ? (object)dataSeries.ParameterList[ParameterType.DiverPressure].Records[dt].CurrentValue : null;

                    }
                    if (exportColumns.Contains(XlsxExportColumn.Temperature))
                    {
                        cellAddress = columnRelations[XlsxExportColumn.Temperature] + (j + 2);
                        worksheet.Cell(cellAddress).Value = (dataSeries.ParameterList[ParameterType.Temperature] != null && dataSeries.ParameterList[ParameterType.Temperature].Records != null && dataSeries.ParameterList[ParameterType.Temperature].Records[dt] != null) ? (object)dataSeries.ParameterList[ParameterType.Temperature].Records[dt].CurrentValue : null;

                    }
                    if (exportColumns.Contains(XlsxExportColumn.Conductivity))
                    {
                        cellAddress = columnRelations[XlsxExportColumn.Conductivity] + (j + 2);
                        worksheet.Cell(cellAddress).Value = (dataSeries.ParameterList[ParameterType.Conductivity] != null && dataSeries.ParameterList[ParameterType.Conductivity].Records != null && dataSeries.ParameterList[ParameterType.Conductivity].Records[dt] != null) ? (object)dataSeries.ParameterList[ParameterType.Conductivity].Records[dt].CurrentValue : null;

                    }
                    if (exportColumns.Contains(XlsxExportColumn.MonitoringPoint))
                    {
                        cellAddress = columnRelations[XlsxExportColumn.MonitoringPoint] + (j + 2);
                        // The same location name is repeated on every row.
                        worksheet.Cell(cellAddress).Value = dataSeries.LocationInformation.Name;

                    }
                    if (exportColumns.Contains(XlsxExportColumn.WaterLevel))
                    {
                        cellAddress = columnRelations[XlsxExportColumn.WaterLevel] + (j + 2);
                        // Water level is taken from the CompensatedPressure parameter's current
                        // value.
                        worksheet.Cell(cellAddress).Value = (dataSeries.ParameterList[ParameterType.CompensatedPressure] != null && dataSeries.ParameterList[ParameterType.CompensatedPressure].Records != null && dataSeries.ParameterList[ParameterType.CompensatedPressure].Records[dt] != null) ? (object)dataSeries.ParameterList[ParameterType.CompensatedPressure].Records[dt].CurrentValue : null;

                    }
                    if (exportColumns.Contains(XlsxExportColumn.WaterLevelReference))
                    {
                        cellAddress = columnRelations[XlsxExportColumn.WaterLevelReference] + (j + 2);
                        // Writes the parameter's name text, not a value, whenever a
                        // compensated-pressure record exists at this time.
                        worksheet.Cell(cellAddress).Value = (dataSeries.ParameterList[ParameterType.CompensatedPressure] != null && dataSeries.ParameterList[ParameterType.CompensatedPressure].Records != null && dataSeries.ParameterList[ParameterType.CompensatedPressure].Records[dt] != null) ? dataSeries.ParameterList.GetParameterByType( ParameterType.CompensatedPressure).ParameterNameForMONFiles : null;

                    }
                    if (exportColumns.Contains(XlsxExportColumn.Salinity))
                    {
                        cellAddress = columnRelations[XlsxExportColumn.Salinity] + (j + 2);
                        // Salinity needs both the conductivity and the temperature records; if
                        // either parameter or its records are missing, the cell gets a null
                        // decimal.
                        if (dataSeries.ParameterList[ParameterType.Conductivity] != null && dataSeries.ParameterList[ParameterType.Conductivity].Records != null && dataSeries.ParameterList[ParameterType.Temperature] != null && dataSeries.ParameterList[ParameterType.Temperature].Records != null)
                        {
                            //Type	
                            int ConversionValue3;
                            // The first character of the conductivity parameter name selects the
                            // conductivity type; for example, a name starting with "2" gives type
                            // 2. If that character is not a digit, TryParse leaves 0.
                            int.TryParse(dataSeries.ParameterList[ParameterType.Conductivity].ParameterName.Substring(0, 1), out ConversionValue3);
                            ConductivityType ctype = (ConductivityType)ConversionValue3;

                            // Both values are paired with the current application units before
                            // being passed to the conversion formula.
                            ValueUnit currentTemperature = new ValueUnit(dataSeries.ParameterList[ParameterType.Temperature].Records[dt].CurrentValue, unitTemperature);
                            ValueUnit conductivity = new ValueUnit(dataSeries.ParameterList[ParameterType.Conductivity].Records[dt].CurrentValue, unitConductivity);

                            worksheet.Cell(cellAddress).Value = Formulas.ConvertConductivityToSalinity(conductivity, currentTemperature, ctype) ;
                        }
                        else
                        {
                            worksheet.Cell(cellAddress).Value = (decimal?)null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Collects the distinct timestamps of every record of every parameter, in ascending order.
        /// The SortedList is used only as a sorted set, so all of its values are null.
        /// </summary>
        private SortedList<DateTime, object> GetAllDateTimeForExportedDataPoint(DataSeries m_dataSeries, ExportSettings m_exportSettings)
        {
            SortedList<DateTime, object> dates = new SortedList<DateTime, object>();

            foreach (LoggerParameter param in m_dataSeries.ParameterList)
            {
                foreach (LoggerRecord record in param.Records)
                {
                    // Add the point if it does not exists already
                    if (!dates.ContainsKey(record.DateTime))
                    {
                        // Check if the point is within the selected export interval
                        if (!m_exportSettings.Advance || ((record.DateTime <= m_exportSettings.DateTimeTo) && (record.DateTime >= m_exportSettings.DateTimeFrom)))
                        {
                            dates.Add(record.DateTime, null);
                        }
                    }
                }
            }
            return dates;
        }

        /// <summary>
        /// Creates the target folder and its XLSX subfolder if they are missing.
        /// </summary>
        private static void CheckDirectory(string strFolderName)
        {
            if (!Directory.Exists(strFolderName))
                Directory.CreateDirectory(strFolderName);

            string strFilePath = strFolderName + "XLSX" + Path.DirectorySeparatorChar;
            if (!Directory.Exists(strFilePath))
                Directory.CreateDirectory(strFilePath);
        }

    }
}
