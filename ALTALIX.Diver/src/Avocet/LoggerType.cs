/*
 * Logger categories: Unknown makes GetMonitoringType throw, and each of the other three maps to
 * Baro or Well.
 */
namespace ALTALIX.Diver.Avocet
{
    public enum LoggerType
    {
        Baro,
        Diver,
        DXT,
        Unknown
    };
}
