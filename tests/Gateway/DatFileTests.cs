/*
 * Parses DAT images built by DatImage and checks the header fields, the channels, the timestamps
 * and the scaled values, for both fixed-time and event-based files. It also checks that images
 * without header marks, or too short to hold both channel blocks, are refused with
 * FormatException.
 */
using System;
using System.Linq;
using ALTALIX.Diver.DataFormats;
using Xunit;

namespace Tests.Gateway
{
    public class DatFileTests
    {
        [Fact]
        public void FixedTimeDatFileIsParsed()
        {
            // Each row holds one raw value for pressure and one for temperature.
            var dat = DatFile.Open(DatImage.Write('T', new[] { 15015, 10500 }, new[] { 0, 3000 }, new[] { 30000, 6000 }));

            Assert.Equal("WELL-07", dat.LocationCode);
            Assert.Equal("12345", dat.RealSerialNumber);
            Assert.Equal("CERA-7", dat.InstrumentNumber);
            Assert.Equal(16, dat.DataLoggerSerie);
            Assert.Equal(new[] { "PRESSURE", "TEMPERATURE" }, dat.Channels.Select(c => c.IdentificationCode));
            Assert.Equal(new[] { "cmH2O", "C" }, dat.Channels.Select(c => c.ReferenceUnit));
            Assert.Equal(SampleType.FixedTime, dat.SampleType);
            Assert.Equal(TimeSpan.FromMinutes(10), dat.SampleInterval);
            Assert.Equal(DatImage.Start, dat.StartTime);
            Assert.Equal(new[] { 0, 10, 20 }.Select(m => DatImage.Start.AddMinutes(m)), dat.Measurements.Select(m => m.DateTime));
            // Value = reference + range × raw / 30000: pressure 15015 gives 1000 × 0.5005 = 500.5,
            // and temperature 10500 gives −20 + 100 × 0.35 = 15.
            Assert.Equal(new[] { 500.5m, 15m, 0m, -10m, 1000m, 0m }, dat.Measurements.SelectMany(m => m.Values));
        }

        [Fact]
        public void EventBasedDatFileStepsByTheIntervalMultiplier()
        {
            var dat = DatFile.Open(DatImage.Write('L', new[] { 1, 15015, 10500 }, new[] { 3, 0, 3000 }, new[] { 2, 30000, 6000 }));

            Assert.Equal(SampleType.EventBased, dat.SampleType);
            // Each row starts with an interval multiplier. The first row (1) sits at the start,
            // then 3 × 10 min gives 30 and 2 × 10 min gives 50.
            Assert.Equal(new[] { 0, 30, 50 }.Select(m => DatImage.Start.AddMinutes(m)), dat.Measurements.Select(m => m.DateTime));
            Assert.Equal(new[] { 500.5m, 15m, 0m, -10m, 1000m, 0m }, dat.Measurements.SelectMany(m => m.Values));
        }

        [Fact]
        public void FileWithoutHeaderMarksOrRoomForItsChannelsIsRefused()
        {
            byte[] image = DatImage.Write('T', new[] { 0, 0 });

            // Same length but no header marks.
            Assert.Throws<FormatException>(() => DatFile.Open(new byte[image.Length]));
            // The header is 59 bytes and each channel block is 84, so both channels need 227
            // bytes; 200 bytes end inside the second block.
            Assert.Throws<FormatException>(() => DatFile.Open(image.Take(200).ToArray()));
        }
    }
}
