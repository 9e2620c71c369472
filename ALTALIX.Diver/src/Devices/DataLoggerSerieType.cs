/*
 * Values 14 to 17 match the serial-number group codes that GetDiverType parses.
 */
namespace ALTALIX.Diver.Devices
{
    public enum DataLoggerSerieType
    {
        Unknown = 0,
        MiniOrBaro = 14,
        Micro = 15,
        Cera = 16,
        CTD = 17,
        BaroV3 = 19
    }
}
