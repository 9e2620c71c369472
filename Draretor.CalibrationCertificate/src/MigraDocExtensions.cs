/*
 * Extension methods that add a cmH2O unit with a subscript 2, an English-formatted calibration
 * date line, and results-table styling to MigraDoc objects, each returning its argument for
 * chaining.
 */
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.DocumentObjectModel;
using System;
using System.Globalization;

namespace Draretor.CalibrationCertificate
{
    public static class MigraDocExtensions
    {
        public static Paragraph AddCmh2oUnit(this Paragraph paragraph)
        {
            paragraph.AddText("cmH");
            paragraph.AddFormattedText("2").Subscript = true;
            paragraph.AddText("O");
            return paragraph;
        }
        public static Paragraph AddCalibrationDate(this Paragraph paragraph, DateTime calDate)
        {
            // Uses the en-US culture so the month abbreviation is in English whatever the
            // machine's culture.
            paragraph.AddText("Calibration date: " + calDate.ToString("dd-MMM-yyyy", new CultureInfo("en-US")));
            return paragraph;
        }

        public static Table FormatResultsTable(this Table table)
        {
            table.Style = "TableResults";
            table.Borders.Color = Colors.Black;
            table.Borders.Width = 0.25;
            // The outer side borders are drawn twice as thick as the inner 0.25 lines.
            table.Borders.Left.Width = 0.5;
            table.Borders.Right.Width = 0.5;
            table.Rows.LeftIndent = 0;
            return table;
        }
    }
}
