using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Tests.Gateway
{
    /// <summary>
    /// Test helper: a Diver's DAT image with two channels (pressure 0 + 1000 cmH2O, temperature -20 + 100 C):
    /// header, per row [interval multiplier (event based only)] and two bytes per raw value (low = r % 250,
    /// high = r / 250, value = reference + range * r / 30000), then the end byte 253.
    /// </summary>
    internal static class DatImage
    {
        public static readonly DateTime Start = new DateTime(2026, 3, 1, 12, 0, 0);

        public static byte[] Write(char sampleType, params int[][] rows)
        {
            var data = new List<byte> { 255, 255, 255 };
            Ascii(data, "WELL-07", 20);
            Ascii(data, "0095-12345 0216 ", 16); // battery 95, serial 12345, 2 channels, Cera (16)
            Ascii(data, "CERA-7", 20);
            foreach (var channel in new[] { "PRESSURE|0.000|cmH2O|1000.000|cmH2O", "TEMPERATURE|-20.000|C|100.000|C" })
            {
                var fields = channel.Split('|').Concat(new[] { "0", "", "0", "" }).ToArray();
                int[] sizes = { 20, 10, 6, 10, 6, 10, 6, 10, 6 };
                for (int i = 0; i < sizes.Length; i++)
                {
                    Ascii(data, fields[i], sizes[i]);
                }
            }

            Ascii(data, "00 00:10:00 0" + sampleType + "000", 17);
            Ascii(data, Start.ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture), 19);
            Ascii(data, Start.ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture), 17);
            foreach (int[] row in rows)
            {
                foreach (int value in row.Take(sampleType == 'L' ? 1 : 0))
                {
                    data.Add((byte)value);
                }

                foreach (int raw in row.Skip(sampleType == 'L' ? 1 : 0))
                {
                    data.Add((byte)(raw % 250));
                    data.Add((byte)(raw / 250));
                }
            }

            data.Add(253);
            return data.ToArray();
        }

        private static void Ascii(List<byte> data, string text, int size)
        {
            data.AddRange(Encoding.ASCII.GetBytes(text.PadRight(size)));
        }
    }
}
