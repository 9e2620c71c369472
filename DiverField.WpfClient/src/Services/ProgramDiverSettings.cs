/*
 * Carries the settings that DiverProgrammer.Program writes to a logger. It builds the sample rate
 * command from a value and a unit.
 */
using DiverOffice.BL;
using System.Diagnostics.CodeAnalysis;

namespace DiverField.WpfClient.Services
{
    public class ProgramDiverSettings
    {
        public string SampleMethod { get; set; } = "T";

        public int? SampleRateValue { get; set; }
        public LoggerSampleRateUnit SampleRateUnit { get; set; }
        /// <summary>
        /// The command is rebuilt on every read. The value is padded to at least two digits, so 5
        /// becomes "05", and a null value passes null.
        /// </summary>
        public string SampleRateCommand { get => SamplingMethod.GenerateSampleRateCommandString(SampleRateValue?.ToString("00") ,SampleRateUnit); }

        public string LocationName { get; set; }
        public string DiverHubUid { get; set; }
    }
}
