/*
 * Lists the device models that GetDiverType selects; Unknown is never produced there and makes
 * GetLoggerType throw.
 */
namespace ALTALIX.Diver.Avocet
{
    public enum DiverType
    {
        DXT,
        DI500,
        DI501,
        DI502,
        DI505,
        DI510,
        DI601,
        DI602,
        DI605,
        DI610,
        DI701,
        DI702,
        DI705,
        DI710,
        DI271,
        DI272,
        DI273,
        Unknown
    };
}
