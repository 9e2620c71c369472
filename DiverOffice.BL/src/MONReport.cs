/*
 * Sets up the shared exporter for fixed-width MON files: no separator, the .MON extension and
 * folder, and numbers formatted with CultureManager's number format instead of the current
 * culture. Data values are right-aligned in 12-character cells, so the columns are formed by
 * padding alone.
 */
namespace DiverOffice.BL
{
    internal class MONReport : ExportMonCsvFile
    {
        const int NUMBER_OF_SPACE_BEFORE_NEXT_RECORD = 12;
        #region Property for Csv file

        protected override string DataSeparator
        {
            get { return ""; }
        }

        protected override string FileExtensionName
        {
            get { return "MON"; }
        }

        protected override string FormatForDateTime
        {
            // Not read for MON data rows, which WriteDataSection stamps through
            // FixedFormatDateTime.
            get { return "yyyy/MM/dd HH:mm:ss.f "; }
        }

        #endregion

        protected override string ConvertMasterForSelectedExportType(double value)
        {
            //Replace , to . when value should be -1 and positive value
            return  value.ToString(CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter).PadRight(10, ' ');
            
        }

        protected override string ConvertReferenceOrRangeForSelectedExportType(LoggerParameter loggerParameter, double value)
        {
            //Replace , to . when value should be -1 and positive value
            return value.ToString(GetScaleInReport(loggerParameter), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter).PadRight(10, ' ');
        }

        /// <summary>
        /// Because DataSeparator is empty, this left padding is all that sets columns apart; a
        /// value longer than 12 characters runs straight into the previous column.
        /// </summary>
        protected override string ConvertRecordForSelectedExportType(LoggerParameter loggerParameter, double value)
        {
            //Replace , to . when value should be -1 and positive value
            return value.ToString(GetScaleInReport(loggerParameter), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter).PadLeft(NUMBER_OF_SPACE_BEFORE_NEXT_RECORD, ' ');
        }

        protected override ExportFileType FileType()
        {
            return ExportFileType.MON;
        }
    }
}
