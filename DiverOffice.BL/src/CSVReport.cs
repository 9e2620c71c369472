/*
 * Supplies the CSV form of the shared export. The base class writes the whole file, and these
 * overrides supply the culture's list separator between fields, the .CSV extension and folder, a
 * timestamp pattern with tenths of a second, and the column header row written just above the data
 * rows.
 */
using System.Globalization;

namespace DiverOffice.BL
{
    internal class CSVReport : ExportMonCsvFile
    {
        protected override string DataSeparator
        {
            // Follows the current culture's list separator, so fields are split by a comma under
            // some cultures and a semicolon under others.
            get { return CultureInfo.CurrentCulture.TextInfo.ListSeparator; }
        }

        protected override string FileExtensionName
        {
            get { return "CSV"; }
        }

        protected override string FormatForDateTime
        {
            get
            {
                // Slashes and colons are escaped so they stay literal whatever the culture's date
                // and time separators are; only the tenths separator follows the culture, and a
                // trailing space follows the tenths digit.
                return "yyyy\\/MM\\/dd HH\\:mm\\:ss" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "f ";
            }
        }

        protected override void WriteDataSecionHeader(bool exportUncompensatedPressure)
        {
            string temp = "";

            // Only one pressure column is written, chosen by the flag: raw pressure labelled with
            // its GUI unit, or compensated pressure with its export unit; the loop below skips
            // both pressure types so neither appears twice.
            if (exportUncompensatedPressure)
            {
                if (m_dataSeries.ParameterList.HasPressureParameter())
                {
                    temp += this.DataSeparator;
                    temp += m_dataSeries.ParameterList[ParameterType.DiverPressure].ParameterGUIName;
                    temp = temp + "[" + m_dataSeries.ParameterList[ParameterType.DiverPressure].ReferenceOnGUIUnit.GuiUnit + "]";
                }
            }
            else
            {
                if (m_dataSeries.ParameterList.HasCompensatedPressureParameter())
                {
                    temp += this.DataSeparator;
                    temp += m_dataSeries.ParameterList[ParameterType.CompensatedPressure].ParameterGUIName;
                    temp = temp + "[" + m_dataSeries.ParameterList[ParameterType.CompensatedPressure].ReferenceOnGUIUnit.ExportUnit + "]";
                }
            }

            foreach (LoggerParameter lp in m_dataSeries.ParameterList)
            {
                if (lp.ParameterType != ParameterType.DiverPressure && lp.ParameterType != ParameterType.CompensatedPressure)
                {
                    temp += this.DataSeparator;
                    temp += lp.ParameterGUIName;
                    temp = temp + "[" + lp.ReferenceOnGUIUnit.ExportUnit + "]";
                }
            }

            m_textWriter.WriteLine("Date/time" + temp);
        }

        protected override ExportFileType FileType()
        {
            return ExportFileType.CSV;
        }
    }
}
