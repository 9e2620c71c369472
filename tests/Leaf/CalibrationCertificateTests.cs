/*
 * Builds calibration certificates from the bracketed calibration text and checks the document and
 * PDF that come out. CreateCalibrationCertificate parses the text and builds a MigraDoc document,
 * and SaveCalibrationCertificate2Pdf then writes it next to DataFilename. LoggerInfo supplies the
 * part number and pressure range for a product id and reference value.
 */
using System.IO;
using System.Reflection;
using System.Text;
using Draretor.CalibrationCertificate;
using PdfSharp.Fonts;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Tests.Leaf
{
    public class CalibrationCertificateTests
    {
        // [serial;date][(temp;error)...][(temp;reference;up1;down1;up2;down2)...][x;conductivity date][(input;error)...]
        private const string Data = "[12345;2024-03-01][(0;0.05)(25;-0,02)]"
            + "[(0;1000;0.1;0.2;0.1;0.2)(0;1975;0.1;0.1;0.1;0.1)(25;1000;0.1;0.1;0.1;0.1)(25;1975;0.2;0.1;0.1;0.1)]"
            + "[x;2024-03-02][(1413;2)(12880;-5)]";

        /// <summary>
        /// The text is turned into bytes with Encoding.Default, so its characters depend on the
        /// system's default encoding.
        /// </summary>
        private static CalibrationCertificate Certificate(int productId, string data, string folder)
        {
            return new CalibrationCertificate
            {
                DataFilename = Path.Combine(folder, "12345.mon"),
                LoggerProductId = productId,
                CalibrationData = Encoding.Default.GetBytes(data),
                PrintSignatures = true
            };
        }

        [Fact]
        public void CertificatePdfHasTwoPages()
        {
            // PDFsharp needs a font resolver to render text; the failsafe one is set only when
            // none is set yet, so one already installed is kept.
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
            }
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "calcert-test")).FullName;
            var certificate = Certificate(24, Data, folder);

            Assert.True(certificate.CreateCalibrationCertificate());
            // m_document is private, so reflection fetches it, and DdlWriter renders it as text to
            // search: 12880 − 5 = 12875, shown as 12.875.
            var document = (MigraDoc.DocumentObjectModel.Document)typeof(CalibrationCertificate)
                .GetField("m_document", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(certificate);
            // The Diver read 12880 µS/cm 5 µS/cm low.
            Assert.Contains("12.875", MigraDoc.DocumentObjectModel.IO.DdlWriter.WriteToString(document));
            certificate.SaveCalibrationCertificate2Pdf();

            // The PDF name is the date from the first bracket as yyyyMMdd, a dash and the serial,
            // placed in DataFilename's folder.
            Assert.Equal(Path.Combine(folder, "20240301-12345.pdf"), certificate.PdfFilename);
            Assert.Equal(2, PdfReader.Open(certificate.PdfFilename, PdfDocumentOpenMode.Import).PageCount);
        }

        [Fact]
        public void LoggerLookupAndDataErrors()
        {
            var info = new LoggerInfo { TypeId = 24 };
            // For type 24, the reference value 1975 is a known pressure range and 1976 is not.
            Assert.True(info.GetLoggerInfo(1975));
            Assert.Equal("DI281", info.PartNo);
            Assert.Equal(1000.0, info.PressureRange);
            Assert.False(info.GetLoggerInfo(1976));

            string folder = Path.GetTempPath();
            // Moving the 1975 references in the data to 1980 makes the lookup fail, and creation
            // returns false instead of throwing.
            Assert.False(Certificate(24, Data.Replace("1975", "1980"), folder).CreateCalibrationCertificate());
            // A temperature row with no error value is corrupt data and throws.
            Assert.Throws<CalibrationDataCorruptException>(() => Certificate(24, "[12345;2024-03-01][(0)]", folder).CreateCalibrationCertificate());
        }
    }
}
