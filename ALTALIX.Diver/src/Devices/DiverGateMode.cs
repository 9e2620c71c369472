/*
 * Unkown is 0, so a default-initialized value reads as Unkown.
 */
namespace ALTALIX.Diver.Devices
{
    public enum DiverGateMode
    {
        Unkown = 0,
        Command,
        Data
    }
}
