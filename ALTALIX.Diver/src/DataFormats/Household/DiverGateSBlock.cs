/*
 * Household block of settings and status values, filled only through the inherited Process. A key
 * such as "Bit error rate GSM [%]" maps to BitErrorRateGsmInPercentage and is parsed as a nullable
 * float. The two DateTime? values must be blank or match the yyyy/MM/dd HH:mm:ss format.
 */
using System;

namespace ALTALIX.Diver.DataFormats.Household
{
    public class DiverGateSBlock : HouseholdBlockBase
    {
        public long? Imei { get; protected set; }

        public String FirmwareARM9 { get; protected set; }

        public String HardwareVersion { get; protected set; }

        public float? TemperatureInC { get; protected set; }

        public int? SignalStrengthGsmInDbm { get; protected set; }

        public float? BitErrorRateGsmInPercentage { get; protected set; }

        public int? UploadFrequencyInMin { get; protected set; }

        public string SimProvider { get; protected set; }

        public long? SimNumber { get; protected set; }

        public int? SimPin { get; protected set; }

        public string GprsApn { get; protected set; }

        public string GprsUsername { get; protected set; }

        public string GprsPassword { get; protected set; }

        public string HostGprs { get; protected set; }

        public int? HostPort { get; protected set; }

        public DateTime? TimeSent { get; protected set; }

        public DateTime? NextSession { get; protected set; }
    }
}
