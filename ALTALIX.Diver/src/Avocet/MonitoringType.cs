/*
 * Monitoring categories written upper-cased into the header; GetMonitoringType never returns
 * Unknown.
 */
namespace ALTALIX.Diver.Avocet
{
    public enum MonitoringType
    {
        Baro,
        Well,
        Unknown
    };
}
