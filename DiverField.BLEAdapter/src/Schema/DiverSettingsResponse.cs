/*
 * Holds a diver's settings, mostly as raw text; only the channel count and battery used are
 * numbers, and low battery appears as text and as a flag.
 */
namespace DiverField.BLEAdapter.Schema
{
    public class DiverSettingsResponse
    {
        public string SerialNumber { get; set; }
        public int NumberOfChannels { get; set; }
        public int BatteryUsed { get; set; }
        public string InstrumentNumber { get; set; }
        public string LowBattery { get; set; }
        /// <summary>
        /// Set on its own, independent of the LowBattery text above, so the two can differ.
        /// </summary>
        public bool LowBatteryFlag { get; set; }
        public string Location { get; set; }
        public string SampleRate { get; set; }
        public string SampleMethod { get; set; }
        public string StatusAndMemory { get; set; }
        public string PresureRange { get; set; }
        public string ConductivityRange { get; set; }
        public string SampleMethodAndRateDataSeries { get; set; }
        public string ConductivityType { get; set; }
        public string Clock { get; set; }
        public string TypeAndFirmwareVersion { get; set; }
        public string ActualData { get; set; }
        public string ActualBaroData { get; set; }
        public string StartDateTime { get; set; }
    }
}
