/*
 * Builds a plain-text report in a caller-supplied StringBuilder from static helpers. Each helper
 * appends a summary or detail title, count lines, numbered file lists, or data-series and value
 * rows. Columns are aligned with fixed-width padding: names are padded to 20 characters and times
 * to 24. An optional message is added after two spaces. The order of calls decides the layout of
 * the report; the class keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DiverOffice.BL
{
    public class LogBuilder
    {
        /// <summary>
        /// Add a title line after all summary lines
        /// </summary>
        /// <param name="log"></param>
        public static void AddDetailsSectionTitleToLog(ref StringBuilder log)
        {
            log.AppendLine();
            // Padding an empty string to 100 with '-' gives a 100-dash separator line.
            log.AppendLine("".PadRight(100, '-'));
            log.AppendLine(AppStrings.appBuildLogDetails);
            log.AppendLine("".PadRight(100, '-'));
        }

        /// <summary>
        /// Attaches the same error message to every series in the list.
        /// </summary>
        public static void AddDataSeriesListToLog(IList<DataSeries> dataSeries, string errorMessage, ref StringBuilder log)
        {
            foreach (DataSeries dataserie in dataSeries )
            {
                AddTimeSeriesItemToLog(dataserie, errorMessage, ref log);
            }
        }

        /// <summary>
        /// Numbers the items from 1, as "1.  name", and ends with a blank line even when the list
        /// is empty.
        /// </summary>
        internal static void AddItemsListToLog(IList<string> itemList, ref StringBuilder log)
        {
            int i = 1;
            foreach (string item in itemList)
            {
                AddItemToLog(string.Format("{0}.  {1}", i++, item), ref log);
            }
            log.AppendLine();
        }

        internal static void AddDatafileListToLog(IList<DataFile> dataFiles, ref StringBuilder log)
        {
            // An empty list writes nothing at all, not even the closing blank line.
            if (dataFiles.Count <= 0) return;

            int i = 1;
            foreach (DataFile file in dataFiles)
            {
                AddItemToLog(string.Format("{0}.  {1}", i++, file.FileName), ref log);
            }
            log.AppendLine();
        }

        /// <summary>
        /// seqno is passed by ref so numbering carries on across calls with different headers. For
        /// example, seqno 3 with two files prints 3 and 4 and leaves seqno at 5.
        /// </summary>
        internal static void AddDatafileWithCommentListToLog(IList<DataFile> dataFiles, string header, ref int seqno, ref StringBuilder log)
        {
            if (dataFiles.Count <= 0) return;
            if (!string.IsNullOrEmpty(header)) AddItemToLog(header, ref log);

            foreach (DataFile file in dataFiles)
            {
                string message = string.Empty;
                // Only one error is shown per file, chosen in this order: bad values, then part-of
                // errors (only when FileContentError is set), then corruption. The last two start
                // on a new indented line beginning with "- ".
                if (!file.BadValuesError.Equals(string.Empty))
                {
                    message = file.BadValuesError;
                }
                else if (file.FileContentError && !file.PartOfError.Equals(string.Empty))
                {
                    message = "\r\n     - " + file.PartOfError;
                }
                else if (!file.CorruptedError.Equals(string.Empty))
                {
                    message = "\r\n     - " + file.CorruptedError;
                }
                AddItemToLog(string.Format("{0}. {1}", seqno++, file.FileName), message, ref log);
            }
            log.AppendLine();
        }

        public static void AddItemToLog(string item, ref StringBuilder log)
        {
            AddItemToLog(item, string.Empty, ref log);
        }
        
        public static void AddItemToLog(string item, string message, ref StringBuilder log)
        {
            log.Append("  ");
            // PadRight only pads, so an item longer than 20 characters pushes the message to the
            // right instead of being cut.
            log.Append(item.PadRight(20));
            if (!string.IsNullOrEmpty(message)) 
            { 
                log.Append("  ");
                log.Append(message);
            }
            log.AppendLine();
        }

        public static void AddSummaryLineToLog(string summaryLineTitle, int countItems, string itemName, ref StringBuilder log)
        {
            // Counts of zero or less produce no line. For example, a title, 7 and " files" give
            // the title padded to 20, then "   7", then " files", because itemName is appended
            // with no separator of its own.
            if (countItems <= 0) return;
            
            log.Append(summaryLineTitle.PadRight(20));
            log.Append(countItems.ToString().PadLeft (4));
            log.AppendLine(itemName);
        }

        /// <summary>
        /// add a title line after import summary:
        /// </summary>
        /// <param name="log"></param>
        public static void AddSummarySectionTitleToLog(ref StringBuilder log)
        {
            log.AppendLine("".PadRight(100, '-'));
            log.AppendLine(AppStrings.appBuildLogSumary);
            log.AppendLine("".PadRight(100, '-'));
        }

        public static void AddTimeSeriesItemToLog(DataSeries series, ref StringBuilder log)
        {
            AddTimeSeriesItemToLog(series, string.Empty, ref log);
        }
        public static void AddTimeSeriesItemToLog(DataSeries series, string errorMessage, ref StringBuilder log)
        {
            log.Append("  ");
            log.Append(series.LocationInformation.Name.PadRight(20));
            // Start and end times use the current culture's default format, right-aligned in
            // 24-character fields.
            log.Append(series.Settings.StartTime.ToString().PadLeft(24));
            log.Append(series.Settings.EndTime.ToString().PadLeft(24));
            if (!string.IsNullOrEmpty(errorMessage))
            {
                log.Append("  ");
                log.Append(errorMessage);
            }
            log.AppendLine();
        }

        public static void AddTimeStampedValueItemToLog(string name, DateTime timeStamp, decimal value, string unit, string errorMessage, ref StringBuilder log)
        {
            log.Append("  ");
            log.Append(name.PadRight(20));
            log.Append(timeStamp.ToString().PadLeft(24));
            // The value is shown with three decimals, right-aligned in 10 characters; for example,
            // 12.5 becomes "    12.500".
            log.Append(value.ToString("F3").PadLeft(10));
            log.Append(" " + unit);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                log.Append("  ");
                log.Append(errorMessage);
            }
            log.AppendLine();
        }
        public static void AddTimeStampToLog(ref StringBuilder log)
        {
            log.Append(AppStrings.appBuildLogSumaryDateTime);
            // Stamps the log with the local time at the moment of the call, in the current
            // culture's format.
            log.AppendLine(DateTime.Now.ToString());
        }
    }
}
