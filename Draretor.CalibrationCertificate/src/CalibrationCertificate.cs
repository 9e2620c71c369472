/*
 * Turns the raw calibration bytes into a certificate PDF. CreateCalibrationCertificate parses the
 * bytes with ParseCalibrationData into a private CalibrationCertificateData holder of header
 * fields and DataTables. It then builds a MigraDoc Document: styles first, then a first section
 * with header, footer, cover page and optional signatures, then a second section with the
 * pressure, temperature and, when LoggerProductId is 24, conductivity result tables. It also
 * derives PdfFilename from the certificate number and the data file's folder.
 * SaveCalibrationCertificate2Pdf renders that Document and writes it, so it needs a prior
 * successful CreateCalibrationCertificate call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;

namespace Draretor.CalibrationCertificate
{
    /// <summary>
    /// Holds the built Document and renderer between CreateCalibrationCertificate and
    /// SaveCalibrationCertificate2Pdf. Dispose only drops those references.
    /// </summary>
    public class CalibrationCertificate : IDisposable
    {
        //Widths of columns in results table
        private static readonly String _referenceColumnWidth = "2.9cm";
        /// <summary>
        /// Decimal tab stops in the results-table columns. Each value cell starts with "\t", so its
        /// number lines up on the decimal point at this offset inside the column.
        /// </summary>
        private static readonly String _referenceColumnTabStop = "1.4cm";

        /// <summary>
        /// Reading columns are narrower than the reference column. Each temperature adds two of
        /// them to the pressure table, so the page width limits how many temperatures fit.
        /// </summary>
        private static readonly String _readingColumnWidth = "2.2cm";
        private static readonly String _readingColumnTabStop = "1cm";

        /// <summary>
        /// Used as a numeric Unit for paragraph SpaceAfter, which MigraDoc reads as points. Doubled
        /// where a larger gap is wanted.
        /// </summary>
        private static readonly Int32 _lineSpace = 4;

        /// <summary>
        /// Makes repeated Dispose calls return early.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Set by CreateCalibrationCertificate and read by SaveCalibrationCertificate2Pdf; stays
        /// null until the first call succeeds.
        /// </summary>
        private Document m_document;
        private PdfDocumentRenderer m_pdfRenderer;

        /// <summary>
        /// Filled lazily by GetInstance. This is an instance field, so every CalibrationCertificate
        /// object holds its own separate inner instance.
        /// </summary>
        private CalibrationCertificate m_calibrationCertificate;

        //Constructor
        public CalibrationCertificate()
        {
        }

        /// <summary>
        /// Only its directory is used, to choose where the PDF goes; the file itself is not opened
        /// here.
        /// </summary>
        public String DataFilename { get; set; }
        public String PdfFilename { get; set; }
        /// <summary>
        /// Passed to LoggerInfo to look up product details. The value 24 also switches on
        /// conductivity parsing, the conductivity cover rows and the conductivity results table.
        /// </summary>
        public Int32 LoggerProductId { get; set; }
        /// <summary>
        /// Raw bytes decoded with Encoding.Default. The text holds bracketed blocks of
        /// semicolon-separated values, some grouped in parentheses.
        /// </summary>
        public Byte[] CalibrationData { get; set; }
        /// <summary>
        /// When true, a signature table with an embedded image is added after the cover-page text.
        /// </summary>
        public Boolean PrintSignatures { get; set; }

        /// <summary>
        /// Carries the parsed values from ParseCalibrationData to the document builders. The
        /// pressure data is one DataTable per temperature, in the same order as the temperature
        /// rows.
        /// </summary>
        private sealed class CalibrationCertificateData
        {
            public CalibrationCertificateData()
            {
            }

            public DateTime CalibrationDate { get; set; }
            public DateTime CalibrationDateConductivity { get; set; }
            public String SerialNumber { get; set; }
            public String PartNo { get; set; }
            public String ProductName { get; set; }
            public Double PressureRange { get; set; }
            public String PressureAccuracy { get; set; }
            public String CertificateNumber { get; set; }
            /// <summary>
            /// Tables are added in ParseCalibrationData, one per temperature row and named like "25
            /// °C". The pressure results table later takes two columns per table.
            /// </summary>
            public DataSet PressureDataSet = new DataSet("pressure");
            public DataTable TemperatureDataTable = new DataTable("temperature");

            public DataTable ConductivityDataTable = new DataTable("conductivity");

            /// <summary>
            /// Returns a new two-column table of reference input and error. The field initialisers
            /// are replaced with tables made by these factory methods.
            /// </summary>
            public DataTable CreateTemperatureTable()
            {
                DataTable table = new DataTable();
                table.Columns.Add("input", typeof(double));
                table.Columns.Add("error", typeof(double));
                return table;
            }

            /// <summary>
            /// The name becomes the column heading text after "Reading (@" in the pressure results
            /// table.
            /// </summary>
            public DataTable CreatePressureTable(String name)
            {
                DataTable table = new DataTable(name);
                table.Columns.Add("temp", typeof(double));
                table.Columns.Add("input", typeof(double));
                table.Columns.Add("error_up1", typeof(double));
                table.Columns.Add("error_down1", typeof(double));
                table.Columns.Add("error_up2", typeof(double));
                table.Columns.Add("error_down2", typeof(double));
                return table;
            }

            public DataTable CreateConductivityTable()
            {
                DataTable table = new DataTable();
                table.Columns.Add("input", typeof(double));
                table.Columns.Add("error", typeof(double));
                return table;
            }
        }

        //Get single instance of certificate
        public CalibrationCertificate GetInstance()
        {
            // Creates the inner instance on first call and returns the same object on later calls
            // on this instance.
            if (m_calibrationCertificate == null)
            {
                m_calibrationCertificate = new CalibrationCertificate();
            }

            return m_calibrationCertificate;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern. Managed references are cleared only when called from Dispose.
        /// The finalizer path only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                m_calibrationCertificate = null;
                m_document = null;
                m_pdfRenderer = null;
            }

            m_disposed = true;
        }

        /// <summary>
        /// Calls Dispose(false), so nothing beyond the flag is touched during finalisation.
        /// </summary>
        ~CalibrationCertificate()
        {
            Dispose(false);
        }

        //Create calibration certificate
        public Boolean CreateCalibrationCertificate()
        {
            // Returns false when parsing yields null, because the LoggerInfo lookup failed, or
            // when the certificate number cannot be a file name. Corrupt data surfaces as
            // CalibrationDataCorruptException rather than false.
            CalibrationCertificateData calibrationCertificateData = ParseCalibrationData();
            if (calibrationCertificateData != null)
            {
                //Certificate number is used as the pdf file name in the data file folder
                if (calibrationCertificateData.CertificateNumber.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    return false;
                }

                m_document = CreateDocument(calibrationCertificateData);
                // Set after building so the rendered colours are written as CMYK.
                m_document.UseCmykColor = true;

                //Create pdf file
                String path = Path.GetDirectoryName(Path.GetFullPath(DataFilename));
                // The PDF name is "<yyyyMMdd>-<serial>.pdf" in the same folder as DataFilename,
                // resolved to a full path first so relative names work. An existing file of that
                // name is overwritten when saved.
                PdfFilename = path + Path.DirectorySeparatorChar + calibrationCertificateData.CertificateNumber + ".pdf";

                return true;
            }

            return false;
        }

        //Save created pdf file to disk
        public void SaveCalibrationCertificate2Pdf()
        {
            // Rendering happens only here, so changes to m_document made before this call still
            // appear in the output.
            m_pdfRenderer = new PdfDocumentRenderer();
            m_pdfRenderer.Document = m_document;

            m_pdfRenderer.RenderDocument();
            m_pdfRenderer.PdfDocument.Save(PdfFilename);
        }

        //Parse received calibration data 
        private CalibrationCertificateData ParseCalibrationData()
        {
            // Every failure inside the try, such as a missing block, a short value tuple or an
            // unparsable number or date, is wrapped in CalibrationDataCorruptException. The only
            // null return is a failed logger lookup.
            CalibrationCertificateData calibrationCertificateData = new CalibrationCertificateData();

            //Convert calibration data
            String _strCalibrationData = Encoding.Default.GetString(CalibrationData);
            // temp fix: convert decimal point to value "." to prevent using local settings of client PC (e.g. "0,00").
            _strCalibrationData = _strCalibrationData.Replace(",", ".");
            // Splitting on both brackets with empty entries removed turns "[a][b][c]" into the
            // blocks a, b, c. Block 0 is header "serial;date", 1 temperatures, 2 pressures, 3
            // conductivity header and 4 conductivity values. Commas were turned into dots first,
            // so fields must be separated by ';' and never ','.
            var _blocks = _strCalibrationData.Split(new[] {'[', ']'},
                                                    StringSplitOptions.RemoveEmptyEntries);

            //Parse certificate parameters
            try
            {
                //Create temperature data table
                DataTable temperatureTable = calibrationCertificateData.CreateTemperatureTable();
                // Each "(input;error)" group becomes one temperature row. For example
                // "(0;0.05)(25;-0.02)" yields two rows.
                String[] _temperatures = _blocks[1].Split(new[] {'(', ')'},
                                                          StringSplitOptions.RemoveEmptyEntries);
                foreach (var temperature in _temperatures)
                {
                    // Only the first two values are stored; more values in a group are parsed but
                    // ignored, and fewer cause an index error and thus the corrupt-data exception.
                    var _dataValue = temperature.Split(new[] {';'});
                    var _values =
                        _dataValue.Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();

                    DataRow row = temperatureTable.NewRow();
                    row["input"] = _values[0];
                    row["error"] = _values[1];
                    temperatureTable.Rows.Add(row);
                }
                calibrationCertificateData.TemperatureDataTable = temperatureTable;

                //Create pressure datasets
                String[] _pressures = _blocks[2].Split(new[] {'(', ')'},
                                                       StringSplitOptions.RemoveEmptyEntries);
                // Largest reference pressure across all pressure tuples at every temperature. It
                // is collected during the first temperature's pass and repeated identically for
                // the others, then passed to GetLoggerInfo.
                Double _maxRef = 0;
                foreach (DataRow row in temperatureTable.Rows)
                {
                    Double temp = Convert.ToDouble(row["input"]);

                    // The table name uses the current culture's number format, for example "25
                    // °C". It is used only as heading text.
                    DataTable dataTable = calibrationCertificateData.CreatePressureTable(temp + " °C");

                    foreach (var p in _pressures)
                    {
                        var _dataValue = p.Split(new[] {';'});
                        var _values =
                            _dataValue.Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();

                        // Every pressure tuple is parsed again for each temperature. A tuple with
                        // fewer than six values fails here even if its temperature matches no row.
                        _maxRef = Math.Max(_maxRef, _values[1]);

                        // only store data at requested temperature
                        if (temp == _values[0])
                        {
                            // Matching is by exact double equality, so a pressure tuple whose
                            // temperature differs from every temperature input, even slightly, is
                            // dropped from all tables.
                            DataRow pressureRow = dataTable.NewRow();
                            pressureRow["temp"] = _values[0];
                            pressureRow["input"] = _values[1];
                            pressureRow["error_up1"] = _values[2];
                            pressureRow["error_down1"] = _values[3];
                            pressureRow["error_up2"] = _values[4];
                            pressureRow["error_down2"] = _values[5];
                            dataTable.Rows.Add(pressureRow);
                        }
                    }
                    // Added even when no tuple matched, so the dataset always has exactly one
                    // table per temperature row, which the results layout depends on.
                    calibrationCertificateData.PressureDataSet.Tables.Add(dataTable);
                }

                // Blocks 3 and 4 are only read in this branch. For other product ids, missing
                // conductivity blocks cause no error.
                if (LoggerProductId == 24)
                {
                    //Create conductivity data table
                    DataTable conductivityTable = calibrationCertificateData.CreateConductivityTable();

                    // The conductivity date is the second ';' field of block 3, parsed with the
                    // invariant culture.
                    calibrationCertificateData.CalibrationDateConductivity =
                        DateTime.Parse(_blocks[3].Split(new[] {';'})[1], CultureInfo.InvariantCulture);

                    String[] _conductivityValues = _blocks[4].Split(new[] {'(', ')'},
                                                                    StringSplitOptions.RemoveEmptyEntries);
                    foreach (var conductivity in _conductivityValues)
                    {
                        var _dataValue = conductivity.Split(new[] {';'});
                        var _values =
                            _dataValue.Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();

                        DataRow conRow = conductivityTable.NewRow();
                        // Both values are divided by 1000 and stored as mS/cm. For example a raw
                        // 12880 becomes 12.88.
                        conRow["input"] = _values[0] / 1000; //mS/cm
                        conRow["error"] = _values[1] / 1000; //mS/cm
                        conductivityTable.Rows.Add(conRow);
                    }
                    calibrationCertificateData.ConductivityDataTable = conductivityTable;
                }

                // Get logger information based on calibration data.
                LoggerInfo loggerInfo = new LoggerInfo().GetInstance();
                // The type id must be set before GetLoggerInfo, which receives the maximum
                // reference pressure. A false result returns null, which turns into a false result
                // from CreateCalibrationCertificate.
                loggerInfo.TypeId = LoggerProductId;

                // The returned part number, range, accuracy and name feed the cover page, the test
                // results header and the full-scale deviation.
                if (!loggerInfo.GetLoggerInfo(_maxRef))
                {
                    return null;
                }

                calibrationCertificateData.PartNo = loggerInfo.PartNo;
                calibrationCertificateData.PressureRange = loggerInfo.PressureRange;
                calibrationCertificateData.PressureAccuracy = loggerInfo.PressureAccuracy;
                calibrationCertificateData.ProductName = loggerInfo.ProductName;
                loggerInfo.Dispose();

                //Create header parameters
                calibrationCertificateData.CalibrationDate =
                    DateTime.Parse(_blocks[0].Split(new[] {';'})[1], CultureInfo.InvariantCulture);
                // Block 0 is "serial;date". The date is taken from the second field in the lines
                // above.
                calibrationCertificateData.SerialNumber = _blocks[0].Split(new[] {';'})[0];

                // The certificate number is the calibration date as yyyyMMdd, a hyphen, then the
                // serial number. It is reused in the footer, the document subject and the PDF
                // name, which is why invalid file name characters are rejected.
                String certificateNumber = calibrationCertificateData.CalibrationDate.ToString("yyyyMMdd") + "-" +
                                           calibrationCertificateData.SerialNumber;
                calibrationCertificateData.CertificateNumber = certificateNumber;

                return calibrationCertificateData;
            }
            catch (Exception ex)
            {
                //Calibration data was corupt
                throw new CalibrationDataCorruptException("The calibration data in Diver is corrupt.", ex);
            }
        }

        //Create certificate document
        private Document CreateDocument(CalibrationCertificateData calibrationCertificateData)
        {
            // Order matters here. Styles must exist before any paragraph names them, and
            // CreateHeaderFooter adds the first section that the cover page and signatures write
            // into through LastSection.
            Document document = new Document();
            document.Info.Title = "Diver Calibration Certificate";
            document.Info.Author = "Example Sensor Works";
            document.Info.Subject = "Certificate No: " + calibrationCertificateData.CertificateNumber;

            //Define styles
            DefineStyles(ref document);

            //Create header and footer
            CreateHeaderFooter(ref document, calibrationCertificateData);

            //Add cover page
            CreateCoverPage(ref document, calibrationCertificateData);

            //Add verification signatures
            if (PrintSignatures)
            {
                // The signatures go into the same section, directly after the cover page tables.
                AddSignaturesToCoverPage(ref document);
            }

            //Add test results pages
            CreateTestResultsPageSinglePressureTable(ref document, calibrationCertificateData);

            return document;
        }

        //Define styles
        private void DefineStyles(ref Document document)
        {
            // Get the predefined style Normal.
            Style style = document.Styles["Normal"];
            // Because all styles are derived from Normal, the next line changes the 
            // font of the whole document. Or, more exactly, it changes the font of
            // all styles and paragraphs that do not redefine the font.
            style.Font.Name = "Calibri";
            // Every style derived from Normal, including the table and heading styles added below,
            // inherits this 11 pt Calibri.
            style.Font.Size = Unit.FromPoint(11);
            // This 5 cm left tab stop aligns the values after "Instrument:\t" and "Serial
            // number:\t" on the test results page.
            style.ParagraphFormat.AddTabStop(Unit.FromCentimeter(5), TabAlignment.Left);

            // Create Header and Footer styles
            style = document.Styles["Header"];
            style.Font.Size = Unit.FromPoint(18);
            style.Font.Bold = true;
            style.ParagraphFormat.Borders.Bottom.Width = Unit.FromPoint(0.5);
            style.ParagraphFormat.Borders.Bottom.Color = Colors.Black;
            style.ParagraphFormat.Borders.DistanceFromBottom = Unit.FromPoint(25.0f);
            // The 16 cm right tab stop puts text after a tab at the right edge. The footer uses it
            // for "page x of y".
            style.ParagraphFormat.AddTabStop(Unit.FromCentimeter(16), TabAlignment.Right);

            style = document.Styles["Footer"];
            style.ParagraphFormat.AddTabStop(Unit.FromCentimeter(16), TabAlignment.Right);
            style.ParagraphFormat.Borders.Top.Width = Unit.FromPoint(0.5);
            style.ParagraphFormat.Borders.Top.Color = Colors.Black;

            // Create a new style called TableText based on style Normal
            style = document.Styles.AddStyle("TableText", "Normal");
            // Create a new style called TableResults based on style Normal
            document.Styles.AddStyle("TableResults", "Normal").Font.Size = Unit.FromPoint(9);

            // Create a new style called Heading1&2 based on style Normal
            style = document.Styles.AddStyle("Heading1", "Normal");
            // Heading2 is derived from Heading1, so it inherits this spacing and bold and only
            // changes the size.
            style.ParagraphFormat.SpaceBefore = Unit.FromMillimeter(5.0f);
            style.ParagraphFormat.SpaceAfter = Unit.FromMillimeter(2.0f);
            style.Font.Size = Unit.FromPoint(14);
            style.Font.Bold = true;
            document.Styles.AddStyle("Heading2", "Heading1").Font.Size = Unit.FromPoint(12);
        }

        /// <summary>
        /// The "base64:" prefix lets MigraDoc take image data from memory in place of a file path.
        /// The embedded images therefore need no files on disk.
        /// </summary>
        private String MigraDocFilenameFromByteArray(byte[] image)
        {
            return @"base64:" + Convert.ToBase64String(image);
        }

        /// <summary>
        /// Reads an embedded resource by its full manifest name, which includes the namespace and
        /// folder. A missing name throws ArgumentException.
        /// </summary>
        private byte[] LoadImage(String name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new ArgumentException("No resource with name " + name);
                }

                // The whole resource is read into one byte array sized from the stream length.
                int count = (int) stream.Length;
                byte[] data = new byte[count];
                stream.Read(data, 0, count);
                return data;
            }
        }

        //Create certificate header and footer
        private void CreateHeaderFooter(ref Document document,
                                        CalibrationCertificateData calibrationCertificateData)
        {
            // Creates the first section; it is the only section given header and footer content
            // here.
            byte[] logoImage = LoadImage("Draretor.CalibrationCertificate.Images.DRARETOR-Logo_XS.jpg");
            String logoFilename = MigraDocFilenameFromByteArray(logoImage);

            //Header

            Section section = document.AddSection();

            // The logo is 1.5 cm high with its aspect ratio kept. It is placed at the top right of
            // the margin area and does not wrap text, so the header text runs under it.
            Image image = section.Headers.Primary.AddImage(logoFilename);
            image.Height = "1.5cm";
            image.LockAspectRatio = true;
            image.RelativeVertical = RelativeVertical.Line;
            image.RelativeHorizontal = RelativeHorizontal.Margin;
            image.Top = ShapePosition.Top;
            image.Left = ShapePosition.Right;
            image.WrapFormat.Style = WrapStyle.Through;

            // Create page numbering
            section.PageSetup.OddAndEvenPagesHeaderFooter = false;
            // Page numbering starts at 1, so AddPageField and AddNumPagesField in the footer give
            // "page 1 of N".
            section.PageSetup.StartingNumber = 1;

            section.Headers.Primary.AddParagraph("MANUFACTURER'S CERTIFICATE");

            // Create the text frame for the footer.
            Paragraph paragraph = new Paragraph();
            // The footer paragraph uses the Footer style's right tab stop: certificate number on
            // the left, page count on the right.
            paragraph.AddText("Certificate Number: " + calibrationCertificateData.CertificateNumber);
            paragraph.AddTab();
            paragraph.AddText("page ");
            paragraph.AddPageField();
            paragraph.AddText(" of ");
            paragraph.AddNumPagesField();
            section.Footers.Primary.Add(paragraph);
        }

        //Create certificate cover page
        private void CreateCoverPage(ref Document document,
                                     CalibrationCertificateData calibrationCertificateData)
        {
            // Writes into the section made by CreateHeaderFooter, so the cover page is page one.
            Section section = document.LastSection;

            // Add some blank paragraphs before content
            section.AddParagraph();
            section.AddParagraph();

            // Create the instrument information table
            Table table = section.AddTable();
            // All cover-page tables use transparent borders, so they act only as layout grids.
            table.Style = "TableText";
            table.Borders.Color = Colors.Transparent;
            table.Borders.Width = 0.25;
            table.Rows.LeftIndent = 0;

            // Before you can add a row, you must define the columns
            table.AddColumn("4cm").Format.Alignment = ParagraphAlignment.Left;
            // The three columns total 16 cm, matching the 16 cm tab stops used for the page width
            // in the styles.
            table.AddColumn("4cm").Format.Alignment = ParagraphAlignment.Left;
            table.AddColumn("8cm").Format.Alignment = ParagraphAlignment.Left;

            Row row = table.AddRow();
            // The first row is marked as a heading row, which MigraDoc repeats if the table breaks
            // across pages.
            row.HeadingFormat = true;
            row.Format.Alignment = ParagraphAlignment.Left;
            row.Format.Font.Bold = true;
            row.Shading.Color = Colors.White;
            // Extra space after a row ends each group of rows: instrument, pressure, temperature
            // and conductivity.
            row.Format.SpaceAfter = _lineSpace;
            row.Cells[0].AddParagraph("Instrument");
            row.Cells[1].AddParagraph("Manufacturer:");
            row.Cells[2].AddParagraph("Example Sensor Works");

            row = table.AddRow();
            row.Cells[0].AddParagraph("Identification:");
            row.Cells[1].AddParagraph("Product:");
            row.Cells[2].AddParagraph(calibrationCertificateData.ProductName);

            row = table.AddRow();
            row.Cells[0].AddParagraph("");
            row.Cells[1].AddParagraph("Type:");
            row.Cells[2].AddParagraph(calibrationCertificateData.PartNo);

            row = table.AddRow();
            row.Format.SpaceAfter = _lineSpace;
            row.Cells[0].AddParagraph("");
            row.Cells[1].AddParagraph("Serial number:");
            row.Cells[2].AddParagraph(calibrationCertificateData.SerialNumber);

            row = table.AddRow();
            row.Cells[0].AddParagraph("Pressure:");
            row.Cells[1].AddParagraph("Range:");
            // The range is formatted with the current culture and followed by the unit through
            // AddCmh2oUnit.
            row.Cells[2].AddParagraph(
                                      String.Format("0 to {0} ", calibrationCertificateData.PressureRange)).
                AddCmh2oUnit();

            row = table.AddRow();
            row.Format.SpaceAfter = _lineSpace;
            row.Cells[0].AddParagraph("");
            row.Cells[1].AddParagraph("Accuracy:");
            row.Cells[2].AddParagraph("±" + calibrationCertificateData.PressureAccuracy);

            row = table.AddRow();
            row.Cells[0].AddParagraph("Temperature:");
            row.Cells[1].AddParagraph("Range:");
            row.Cells[2].AddParagraph("-20 °C to 80 °C (calibrated range: 0 °C to 50 °C)");

            row = table.AddRow();
            row.Format.SpaceAfter = _lineSpace;
            row.Cells[0].AddParagraph("");
            row.Cells[1].AddParagraph("Accuracy:");
            row.Cells[2].AddParagraph("±0.2 °C");

            // Same product-id check as in parsing. The conductivity rows appear only when the
            // conductivity data was parsed.
            if (LoggerProductId == 24)
            {
                row = table.AddRow();
                row.Cells[0].AddParagraph("Conductivity:");
                row.Cells[1].AddParagraph("Range:");
                row.Cells[2].AddParagraph("0 to 120 mS/cm");

                row = table.AddRow();
                row.Cells[0].AddParagraph("");
                row.Cells[1].AddParagraph("Accuracy:");
                row.Cells[2].AddParagraph("±2% of reading or ±20 µS/cm whatever is greater");
            }

            Paragraph paragraph = section.AddParagraph();
            // Twice the usual line space separates the instrument table from the method table.
            paragraph.Format.SpaceAfter = 2 * _lineSpace;

            // Create the calibration and results table
            table = section.AddTable();
            table.Style = "TableText";
            table.Borders.Color = Colors.Transparent;
            table.Borders.Width = 0.25;
            table.Rows.LeftIndent = 0;

            // Before you can add a row, you must define the columns
            Column column = table.AddColumn("4cm");
            column.Format.Alignment = ParagraphAlignment.Left;
            // The 0.5 cm tab stop indents the "\t"-prefixed sub-labels such as "Pressure:" under
            // "Method of calibration:".
            column.Format.AddTabStop("0.5cm", TabAlignment.Left);
            table.AddColumn("12cm").Format.Alignment = ParagraphAlignment.Left;

            row = table.AddRow();
            row.HeadingFormat = false;
            row.Format.Alignment = ParagraphAlignment.Left;

            row.Format.Font.Bold = true;
            row.Shading.Color = Colors.White;
            row.Cells[0].AddParagraph("Method of calibration:");

            row = table.AddRow();
            row.Format.SpaceAfter = _lineSpace;
            row.Cells[0].AddParagraph("" + "\t" +
                                      "Pressure:");
            // The point count comes from the first temperature's pressure table, and the
            // temperature count from the temperature rows. The first table must exist when this
            // runs.
            row.Cells[1].AddParagraph(
                                      "The pressure was calibrated using a GE Druck PACE6000 pressure controller\u00AD/calibrator with air/nitrogen as the medium at " +
                                      calibrationCertificateData.PressureDataSet.Tables[0].Rows.Count.ToString() +
                                      " points. A cycle of increasing and decreasing pressures was applied at " +
                                      calibrationCertificateData.TemperatureDataTable.Rows.Count.ToString() +
                                      " different temperatures.");

            // Builds a readable list of whole-degree temperatures. For 0, 25 and 50 it yields "0,
            // 25 and 50"; a single value gives just "25"; two give "0 and 50".
            StringBuilder temperatureList = new StringBuilder("");
            for (int i = 0; i < calibrationCertificateData.TemperatureDataTable.Rows.Count; i++)
            {
                temperatureList.Append(
                                       Convert.ToDouble(calibrationCertificateData.TemperatureDataTable.Rows[i]["input"]).
                                               ToString(
                                                        "N0",
                                                        new CultureInfo(
                                                                        "en-US")));
                // The second-to-last item gets " and " and earlier items get ", ". The last item
                // gets nothing.
                if (i == calibrationCertificateData.TemperatureDataTable.Rows.Count - 2)
                {
                    temperatureList.Append(" and ");
                }
                else if (i < calibrationCertificateData.TemperatureDataTable.Rows.Count - 1)
                {
                    temperatureList.Append(", ");
                }
            }

            row = table.AddRow();
            row.Format.SpaceAfter = _lineSpace;
            row.Cells[0].AddParagraph("" + "\t" +
                                      "Temperature:");
            row.Cells[1].AddParagraph(
                                      "The temperature was calibrated using a reference temperature sensor at " +
                                      calibrationCertificateData.TemperatureDataTable.Rows.Count.ToString() +
                                      " different temperatures. The instrument was totally immersed in water at " +
                                      temperatureList + " °C.");

            // Conductivity method text is added only for the product id that has conductivity
            // data.
            if (LoggerProductId == 24)
            {
                row = table.AddRow();
                row.Format.SpaceAfter = _lineSpace;
                row.Cells[0].AddParagraph("" + "\t" +
                                          "Conductivity:");
                row.Cells[1].AddParagraph(
                    "The conductivity was calibrated using a reference conductivity meter (Radiometer Analytical CDM320) in a sodium chloride solution at " +
                    calibrationCertificateData.ConductivityDataTable.Rows.Count.ToString() +
                    " different points. The reference conductivity meter is calibrated before use. The calibration was carried out at room temperature.");
            }


            // Bold is set on the cell rather than the row, so only the label column is bold.
            row = table.AddRow();
            row.Format.SpaceAfter = _lineSpace;
            row.Cells[0].AddParagraph("Results:");
            row.Cells[0].Format.Font.Bold = true;
            row.Cells[1].AddParagraph("The results are stated on the following page.");

            row = table.AddRow();
            row.Format.SpaceAfter = _lineSpace;
            row.Cells[0].AddParagraph("Uncertainty:");
            row.Cells[0].Format.Font.Bold = true;
            row.Cells[1].AddParagraph(
                                      "The uncertainty is based on a standard uncertainty multiplied by a coverage factor k = 2, which provides a confidence level of approximately 95%.The standard uncertainty has been determined in accordance with EA 04/2.");

            row = table.AddRow();
            row.Format.SpaceAfter = 2 * _lineSpace;
            row.Cells[0].AddParagraph("Traceability:");
            row.Cells[0].Format.Font.Bold = true;
            row.Cells[1].AddParagraph(
                                      "The measurements have been executed using standards for which the traceability to (inter)national standards has been demonstrated.");
        }

        //Add verification signatures
        private void AddSignaturesToCoverPage(ref Document document)
        {
            // The signature image is loaded from embedded resources. A missing resource throws
            // ArgumentException out of CreateDocument.
            byte[] signatureImage = LoadImage("Draretor.CalibrationCertificate.Images.signature-tm.png");
            String signatureFilename = MigraDocFilenameFromByteArray(signatureImage);

            // Appends to the cover page section after the method table.
            Section section = document.LastSection;

            section.AddParagraph();

            Table table = section.AddTable();
            table.Style = "TableText";
            table.Borders.Color = Colors.Transparent;
            table.Borders.Width = 0.25;
            table.Rows.LeftIndent = 0;

            // Before you can add a row, you must define the columns
            table.AddColumn("8cm").Format.Alignment = ParagraphAlignment.Left;
            table.AddColumn("8cm").Format.Alignment = ParagraphAlignment.Left;

            // This first row gets formatting but no content, so it acts as a blank spacer row.
            Row row = table.AddRow();
            row.HeadingFormat = false;
            row.Format.Alignment = ParagraphAlignment.Left;
            row.Shading.Color = Colors.White;

            row = table.AddRow();
            row.Format.SpaceAfter = 2 * _lineSpace;
            // The date is the day of generation, not the calibration date, formatted as
            // dd-MMM-yyyy with en-US month names.
            row.Cells[0].AddParagraph("Delft, Netherlands, " +
                                      DateTime.Today.ToString(
                                                              "dd-MMM-yyyy",
                                                              new CultureInfo(
                                                                              "en-US")));

            row = table.AddRow();
            row.Cells[0].AddParagraph("Jane Doe");
            row.Cells[0].AddParagraph("Production Coordinator");
            // The image goes below the two text lines in the same left cell.
            row.Cells[0].AddImage(signatureFilename);
        }

        //Create certificate test results page. this is actually two tables, since we now have a 
        // multi-pressure-point calibration.
        private void CreateTestResultsPageSinglePressureTable(ref Document document,
                                                              CalibrationCertificateData calibrationCertificateData)
        {
            // A new section starts the results on a new page. It reuses the document's default
            // page setup, so its layout matches the first section.
            Section s = document.AddSection();
            s.PageSetup = document.DefaultPageSetup.Clone();

            Paragraph paragraph = s.AddParagraph();
            paragraph.Style = "Heading1";
            paragraph.AddText("Test Results");

            paragraph = s.AddParagraph();
            paragraph.Style = "Normal";
            // The tab lines up with the 5 cm tab stop defined on the Normal style.
            paragraph.AddText("Instrument:" + "\t" +
                              calibrationCertificateData.ProductName + " (" + calibrationCertificateData.PartNo + ")");
            paragraph.AddLineBreak();
            paragraph.AddText("Serial number:" + "\t" + calibrationCertificateData.SerialNumber);

            // Pressure, then temperature, then optional conductivity are written in that order
            // into the same section.
            AddPressureToCertificate(calibrationCertificateData, s);

            AddTemperatureToCertificate(calibrationCertificateData, s);

            if (LoggerProductId == 24)
            {
                AddConductivityToCertificate(calibrationCertificateData, s);
            }
        }

        /// <summary>
        /// Builds one table with a reference column plus an Increasing/Decreasing pair per
        /// temperature. For three temperatures that is 1 + 3 × 2 = 7 columns. The reference values
        /// come only from the first temperature's table, so rows align by position across
        /// temperatures.
        /// </summary>
        private static void AddPressureToCertificate(CalibrationCertificateData calibrationCertificateData,
                                                     Section section)
        {
            Paragraph paragraph;
            paragraph = section.AddParagraph();
            paragraph.Style = "Heading2";
            paragraph.AddText("Pressure");

            paragraph = section.AddParagraph();
            paragraph.Style = "Normal";
            paragraph.AddCalibrationDate(calibrationCertificateData.CalibrationDate);
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();

            // Every column must exist before any row is added, so the column count is fixed up
            // front from the number of pressure tables.
            Table table = section.AddTable().FormatResultsTable();
            Column column = table.AddColumn(_referenceColumnWidth);
            column.Format.Alignment = ParagraphAlignment.Left;
            column.Format.AddTabStop(_referenceColumnTabStop, TabAlignment.Decimal);

            for (int i = 0; i < calibrationCertificateData.PressureDataSet.Tables.Count * 2; i++)
            {
                column = table.AddColumn(_readingColumnWidth);
                column.Format.Alignment = ParagraphAlignment.Left;
                column.Format.AddTabStop(_readingColumnTabStop, TabAlignment.Decimal);
            }

            // rows holds the heading row at index 0, the Increasing/Decreasing row at 1, and data
            // rows from index 2. Later temperatures fill their own cells in these same rows.
            int tableNo = 0;
            List<Row> rows = new List<Row>();
            double maxP = 0;
            foreach (DataTable table1 in calibrationCertificateData.PressureDataSet.Tables)
            {
                Row row;
                // Rows are created only while handling the first table. A later temperature table
                // with more rows than the first would index past the list.
                if (tableNo == 0)
                {
                    row = table.AddRow();
                    row.HeadingFormat = true;
                    row.Format.Alignment = ParagraphAlignment.Center;
                    row.Format.Font.Bold = true;
                    row.Shading.Color = Colors.White;
                    rows.Add(row);

                    row = table.AddRow();
                    row.Format.Font.Bold = true;
                    row.Cells[0].AddParagraph("Reference /").AddCmh2oUnit();
                    row.Cells[0].Format.Alignment = ParagraphAlignment.Center;
                    rows.Add(row);

                    foreach (DataRow data in table1.Rows)
                    {
                        row = table.AddRow();
                        // The leading tab puts the value on the column's decimal tab stop. Values
                        // are formatted with two decimals and en-US separators.
                        row.Cells[0].AddParagraph("" + "\t" + 
                            Convert.ToDouble(data["input"]).ToString("N2", new CultureInfo("en-US")));
                        rows.Add(row);
                    }
                }

                // Temperature k fills cells 2k+1 and 2k+2. For example the second table (k = 1)
                // uses cells 3 and 4, and MergeRight spans its heading over both.
                rows[0].Cells[tableNo * 2 + 1].AddParagraph("Reading (@" + table1.TableName + ") /").AddCmh2oUnit();
                rows[0].Cells[tableNo * 2 + 1].Format.Alignment = ParagraphAlignment.Center;
                rows[0].Cells[tableNo * 2 + 1].MergeRight = 1;

                rows[1].Cells[tableNo * 2 + 1].AddParagraph("Increasing");
                rows[1].Cells[tableNo * 2 + 1].Format.Alignment = ParagraphAlignment.Center;
                rows[1].Cells[tableNo * 2 + 2].AddParagraph("Decreasing");
                rows[1].Cells[tableNo * 2 + 2].Format.Alignment = ParagraphAlignment.Center;

                // Data starts at index 2, after the two heading rows.
                int i = 2;
                foreach (DataRow data in table1.Rows)
                {
                    double errorUp = Convert.ToDouble(data["error_up1"]);
                    double errorDown = Convert.ToDouble(data["error_down1"]);
                    // Only the first cycle errors (error_up1, error_down1) count toward the
                    // maximum. maxP holds the largest absolute value across all temperatures.
                    double maxError = Math.Max(Math.Abs(errorUp), Math.Abs(errorDown));
                    if (Math.Abs(maxError) > maxP)
                    {
                        maxP = Math.Abs(maxError);
                    }

                    // The printed reading is reference plus error. For example input 100.00 with
                    // error_up1 −0.12 prints 99.88.
                    double readingUp = Convert.ToDouble(data["input"]) + Convert.ToDouble(data["error_up1"]);
                    double readingDown = Convert.ToDouble(data["input"]) + Convert.ToDouble(data["error_down1"]);

                    rows[i].Cells[tableNo * 2 + 1].AddParagraph("" + "\t" + readingUp.ToString("N2", new CultureInfo("en-US")));
                    rows[i].Cells[tableNo * 2 + 2].AddParagraph("" + "\t" +
                                                                readingDown.ToString("N2", new CultureInfo("en-US")));
                    i++;
                }
                // Called on every pass with the current table size, so the last pass draws the box
                // around the whole table.
                table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, 0.75);

                tableNo += 1;
            }// end foreach table

            paragraph = section.AddParagraph();
            paragraph.AddLineBreak();
            paragraph.Style = "Normal";
            // Exactly one part number, compared ordinally, reports the absolute deviation with the
            // unit. All other parts report a percentage of full scale.
            if (string.Compare(calibrationCertificateData.PartNo, "DI800", StringComparison.Ordinal) == 0)
            {
                paragraph.AddText("Max deviation: " +
                                  maxP.ToString("N2", new CultureInfo("en-US")) + " ");
                paragraph.AddCmh2oUnit();
            }
            else
            {
                // Deviation as a percentage of the pressure range. For example maxP 0.5 with range
                // 100 gives 0.50% F.S. A zero range would give infinity or NaN here.
                double errorInKpa = maxP * 100 / calibrationCertificateData.PressureRange;
                paragraph.AddText("Max deviation: " +
                                  errorInKpa.ToString("N2", new CultureInfo("en-US")) + "% F.S.");
            }
        }// end AddPressure ... 

        /// <summary>
        /// Two-column table of reference and reading, with the largest absolute error printed below
        /// it in °C.
        /// </summary>
        private static void AddTemperatureToCertificate(CalibrationCertificateData calibrationCertificateData,
                                                        Section section)
        {
            Paragraph paragraph = section.AddParagraph();
            paragraph.Style = "Heading2";
            paragraph.AddText("Temperature");

            paragraph = section.AddParagraph();
            paragraph.Style = "Normal";
            paragraph.AddCalibrationDate(calibrationCertificateData.CalibrationDate);
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();

            Table table = section.AddTable().FormatResultsTable();
            // The temperature table is two columns wide, unlike the pressure table.
            table.AddColumn(_referenceColumnWidth).Format.AddTabStop(_referenceColumnTabStop, TabAlignment.Decimal);
            table.AddColumn(_readingColumnWidth).Format.AddTabStop(_readingColumnTabStop, TabAlignment.Decimal);

            Row row = table.AddRow();
            row.HeadingFormat = true;
            row.Format.Alignment = ParagraphAlignment.Center;
            row.Format.Font.Bold = true;
            row.Shading.Color = Colors.White;
            row.Cells[0].AddParagraph("Reference /°C");
            row.Cells[0].Format.Alignment = ParagraphAlignment.Center;
            row.Cells[1].AddParagraph("Reading /°C");
            row.Cells[1].Format.Alignment = ParagraphAlignment.Center;

            // Starting at 0, so an empty temperature table prints "Max deviation: 0.00 °C".
            Double maxError = 0;
            foreach (DataRow data in calibrationCertificateData.TemperatureDataTable.Rows)
            {
                double error = Convert.ToDouble(data["error"]);

                if (Math.Abs(error) > maxError)
                {
                    maxError = Math.Abs(error);
                }

                row = table.AddRow();
                row.Cells[0].AddParagraph("" + "\t" +
                                          Convert.ToDouble(data["input"]).ToString("N2", new CultureInfo("en-US")));

                // Reading is reference plus signed error. For example 25.00 with error −0.03
                // prints 24.97.
                double reading = Convert.ToDouble(data["input"]) + error;
                row.Cells[1].AddParagraph("" + "\t" + reading.ToString("N2", new CultureInfo("en-US")));
            }

            // Draws a box around the header row and all data rows.
            table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, 0.75);

            paragraph = section.AddParagraph();
            paragraph.AddLineBreak();
            paragraph.Style = "Normal";
            paragraph.AddText("Max deviation: " +
                              maxError.ToString("N2", new CultureInfo("en-US")) +
                              " °C");
        }// end AddTempData.

        /// <summary>
        /// Two columns of conductivity in mS/cm. The maximum error is reported either as a
        /// percentage of reading or as an absolute value, chosen by a 0.020 mS/cm threshold.
        /// </summary>
        private static void AddConductivityToCertificate(CalibrationCertificateData calibrationCertificateData,
                                                         Section section)
        {
            Paragraph paragraph = section.AddParagraph();
            paragraph.Style = "Heading2";
            paragraph.AddText("Conductivity");

            paragraph = section.AddParagraph();
            paragraph.Style = "Normal";
            paragraph.AddCalibrationDate(calibrationCertificateData.CalibrationDateConductivity);
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();

            Table table = section.AddTable().FormatResultsTable();
            table.AddColumn(_referenceColumnWidth).Format.AddTabStop(_referenceColumnTabStop, TabAlignment.Decimal);
            // Both columns use the reference width, so conductivity columns are wider than the
            // temperature reading column.
            table.AddColumn(_referenceColumnWidth).Format.AddTabStop(_readingColumnTabStop, TabAlignment.Decimal);

            Row row = table.AddRow();
            row.HeadingFormat = true;
            row.Format.Alignment = ParagraphAlignment.Center;
            row.Format.Font.Bold = true;
            row.Shading.Color = Colors.White;
            row.Cells[0].AddParagraph("Reference /mS/cm");
            row.Cells[0].Format.Alignment = ParagraphAlignment.Center;
            row.Cells[1].AddParagraph("Reading /mS/cm");
            row.Cells[1].Format.Alignment = ParagraphAlignment.Center;


            // Starting at −1 means an empty table leaves maxError at −1. That takes the absolute
            // branch and prints "-1.000 mS/cm".
            double maxError = -1;
            double maxErrorPercentage = -1;
            foreach (DataRow data in calibrationCertificateData.ConductivityDataTable.Rows)
            {
                // The printed reading is the input plus the signed error; the deviation takes the
                // absolute error.
                Double error = Math.Abs(Convert.ToDouble(data["error"]));
                Double reading = Convert.ToDouble(data["input"]) + Convert.ToDouble(data["error"]);
                // Percentage of the printed reading. For example input 1.000 and error 0.030 give
                // reading 1.030 and 0.030 / 1.030 × 100 ≈ 2.91%.
                Double errorPercentage = error / reading * 100;

                if (error > maxError)
                {
                    maxError = error;
                }

                // Only rows whose error exceeds 0.020 mS/cm can set the percentage maximum, so
                // small errors on low readings cannot dominate it.
                if (error > 0.020 && errorPercentage > maxErrorPercentage)
                {
                    maxErrorPercentage = errorPercentage;
                }

                row = table.AddRow();
                row.Cells[0].AddParagraph(
                                          "" + "\t" + Convert.ToDouble(data["input"]).ToString("N3", new CultureInfo("en-US")));
                row.Cells[1].AddParagraph("" + "\t" + reading.ToString("N3", new CultureInfo("en-US")));
            }

            table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, 0.75);

            paragraph = section.AddParagraph();
            paragraph.AddLineBreak();
            paragraph.Style = "Normal";
            // The percentage is printed when some error exceeds 0.02 mS/cm. For example errors
            // 0.010 and 0.030 print "2.91% of reading" from the row above; if all errors are at
            // most 0.02, the largest absolute error is printed, such as "0.015 mS/cm".
            if (maxError > 0.02)
            {
                paragraph.AddText("Max deviation: " +
                                  maxErrorPercentage.ToString("N2", new CultureInfo("en-US")) + "% of reading");
            }
            else
            {
                paragraph.AddText("Max deviation: " +
                                  maxError.ToString("N3", new CultureInfo("en-US")) + " mS/cm");
            }
        }
    }
}
