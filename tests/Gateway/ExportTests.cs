/*
 * Exports one parsed three-row DAT image to CSV, MON and CIW through DatFileExportManager and
 * reads each result stream back as lines. It checks headers, the first or last data rows and the
 * end markers. It also checks that CIW skips measurements at or before a given time and writes one
 * file per channel into a folder. Finally it checks that "dat" returns the original bytes and that
 * an unknown format throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ALTALIX.Diver.DataFormats;
using ALTALIX.Diver.Exporters;
using Xunit;

namespace Tests.Gateway
{
    public class ExportTests
    {
        private static readonly byte[] Image = DatImage.Write('T', new[] { 15015, 10500 }, new[] { 0, 3000 }, new[] { 30000, 6000 });

        private static string[] Lines(ExportResult result)
        {
            // Splits without removing empty entries, so text that ends in a newline leaves a
            // trailing "" line.
            return new StreamReader(result.Stream).ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        [Fact]
        public void DatFileIsExportedToCsvMonAndCiw()
        {
            var dat = DatFile.Open(Image);
            var manager = new DatFileExportManager();

            string[] csv = Lines(manager.Export(dat, "csv").Single());
            Assert.Equal("\"SERIAL NUMBER\",\"LOCATION CODE\",\"TIMESTAMP\",\"PRESSURE in cmH2O\",\"TEMPERATURE in C\"", csv[0]);
            Assert.Equal(string.Format("\"12345\",\"WELL-07\",\"{0}\",\"{1}\",\"{2}\"", DatImage.Start, dat.Measurements[0].Values[0], dat.Measurements[0].Values[1]), csv[1]);
            // One header, three rows and the empty string after the last newline make 5.
            Assert.Equal(5, csv.Length);

            string[] mon = Lines(manager.Export(dat, "MON").Single());
            Assert.Contains("  Instrument type         =Cera-Diver=16", mon);
            // The header stores time as ss:mm:HH, so 12:00:00 on 1 March 2026 reads "00:00:12
            // 01/03/26".
            Assert.Contains("  Start date / time       =00:00:12 01/03/26", mon);
            Assert.Contains("  End date / time         =00:20:12 01/03/26", mon);
            int data = Array.IndexOf(mon, "[Data]");
            Assert.Equal("3", mon[data + 1]);
            Assert.Equal("2026/03/01 12:00:00.0        500.5         15.", mon[data + 2]);
            Assert.Equal("END OF DATA FILE OF DATALOGGER FOR WINDOWS", mon[data + 5]);

            // Gives one result per channel; passing Start drops the 12:00 row, so each channel
            // keeps 2 rows.
            var ciw = manager.Export(dat, "CIW", DatImage.Start);
            var ciwLines = ciw.Select(Lines).ToList();
            Assert.Equal(new[] { "CIWparameter: GO", "CIWparameter: WT" }, ciwLines.Select(lines => lines[1]));
            Assert.Equal("01/03/2026 12:20:00 1000.00000", ciwLines[0][7]);
            Assert.Equal(new[] { "Locatie: WELL-07", "CIWparameter: WT", "Tijdnotatie: UTC+1", "Datum Tijd Meetwaarde", "[data]", "2",
                "01/03/2026 12:10:00 -10.000000", "01/03/2026 12:20:00 0.00000000", "" }, ciwLines[1]);
            Assert.StartsWith("WELL-07_GO_12345_", ciw[0].FileNameProposal);
            // The last exported point is the 12:20 row, 20 minutes after Start.
            Assert.Equal(DatImage.Start.AddMinutes(20), ciw[0].LastExportedMeasurementPoint);
        }

        [Fact]
        public void CiwWritesWholeValuesBehindAPointAndAFilePerChannelIntoTheFolder()
        {
            // The pressure channel as reference "0" and range "1000" without decimals: its values are whole numbers.
            byte[] image = (byte[])Image.Clone();
            // The reference field starts 20 bytes after the channel name and the range field 36
            // bytes after it (20 + 10 + 6).
            int pressure = Encoding.ASCII.GetString(image).IndexOf("PRESSURE");
            Encoding.ASCII.GetBytes("0         ").CopyTo(image, pressure + 20);
            Encoding.ASCII.GetBytes("1000      ").CopyTo(image, pressure + 36);
            string folder = Path.Combine(Path.GetTempPath(), "CIW " + Guid.NewGuid());
            Directory.CreateDirectory(folder);

            Assert.True(new DATToCIWExporter().Export(DatFile.Open(image), folder));

            // One file per channel: pressure (GO) and temperature (WT).
            Assert.Equal(2, Directory.GetFiles(folder).Length);
            string[] go = File.ReadAllLines(Directory.GetFiles(folder, "WELL-07_GO_12345_*.txt").Single());
            // Skip(6) passes the header lines. Without a start time all three rows are kept, each
            // ten characters wide: 500.5 becomes "500.500000" and 0 becomes "0.00000000".
            Assert.Equal(new[] { "01/03/2026 12:00:00 500.500000", "01/03/2026 12:10:00 0.00000000", "01/03/2026 12:20:00 1000.00000" }, go.Skip(6));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ManagerHandsOnDatAsItIsAndRefusesUnknownFormats()
        {
            var dat = DatFile.Open(Image);
            var manager = new DatFileExportManager();

            var copy = new MemoryStream();
            manager.Export(dat, "dat").Single().Stream.CopyTo(copy);
            // The "dat" format hands back the image byte for byte.
            Assert.Equal(Image, copy.ToArray());
            Assert.Throws<NotSupportedException>(() => manager.Export(dat, "XLS"));
        }
    }
}
