// Example: a caller of the libraries (unit conversion, firmware signing, the licence check, a calibration certificate).
using System;
using System.IO;
using System.Text;
using Draretor.CalibrationCertificate;
using Draretor.DiverOffice.License;
using Draretor.DiverOffice.License.Core;
using PdfSharp.Fonts;
using Utils;
using ZenraTor.Units.UnitConverter;

namespace Example
{
    /// <summary>
    /// Makes one call into each library in turn and prints each result to the console.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("1 bar = {0:F2} cmH2O", Pressure.Convert(1.0, "bar", "cmH2O"));
            // Temperature.Convert takes and returns an array, and [0] reads the single converted
            // value.
            Console.WriteLine("20 °C = {0:F1} °F", Temperature.Convert(new[] { 20.0 }, "°C", "°F")[0]);
            Console.WriteLine("1 L/s = {0} m^3/d", Flowman.Convert(1.0, "L/s", "m^3/d"));

            string firmware = ":1000000012345678\r\nq\r\n";
            // The hash returned for this text, 19 and the file name is appended to the text to
            // make the signed firmware.
            string signed = firmware + Firmware.GetHashFromFirmwareAsString(firmware, 19, "DI801.hex");
            Console.WriteLine("Signed firmware: {0}", Firmware.ValidateHashFromFirmware(signed, 19, "DI801.hex"));
            // The same signed text is checked again with 19 unchanged and only the file name
            // different.
            Console.WriteLine("Firmware for another file: {0}", Firmware.ValidateHashFromFirmware(signed, 19, "DI802.hex"));

            var license = new DraretorLicense { Type = LicenseTypes.Commerical, UID = "0123-4567-89AB" };
            Console.WriteLine("Commercial licence: {0}", license.DoExtraValidation());

            // PDFsharp's Core build finds no system fonts: use the resolver its package ships.
            GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
            // The using block disposes the certificate even when creating or saving it throws.
            using (var certificate = new CalibrationCertificate())
            {
                certificate.DataFilename = Path.Combine(Path.GetTempPath(), "12345.mon");
                certificate.LoggerProductId = 19;
                // The calibration data is a text of bracketed groups, turned into bytes with the
                // platform's default encoding.
                certificate.CalibrationData = Encoding.Default.GetBytes("[12345;2024-03-01][(0;0.05)(25;-0.02)]"
                    + "[(0;1000;0.1;0.2;0.1;0.2)(0;1975;0.1;0.1;0.1;0.1)(25;1000;0.1;0.1;0.1;0.1)(25;1975;0.2;0.1;0.1;0.1)]");
                // The PDF is saved and its file name printed only when creating the certificate
                // succeeded.
                if (certificate.CreateCalibrationCertificate())
                {
                    certificate.SaveCalibrationCertificate2Pdf();
                    Console.WriteLine("Certificate written: {0}", certificate.PdfFilename);
                }
            }
        }
    }
}
