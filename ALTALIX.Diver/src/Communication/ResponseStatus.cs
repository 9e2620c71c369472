/*
 * Status codes in two groups: 0–3 are general gateway outcomes and 4–14 are Dxt-specific
 * conditions. Each value is set explicitly rather than by position.
 */
namespace ALTALIX.Diver.Communication
{
    /// <summary>
    /// Response status for DiverGate
    /// </summary>
    public enum ResponseStatus : ushort
    {
        //DiverGate
        Unkown = 0,
        Succes = 1,
        Error = 2,
        Timout = 3,

        //Dxt
        DxtEnd = 4,
        PasswordError = 5,
        SRNotReady = 6,
        SimPinAlreadyDisabled = 7,
        BTEnd = 8,
        NoResponseFromDxts = 9,
        SRAlreadyOff = 10,
        GPRSDown = 11,
        NoApnFile = 12,
        ApnFileSyntaxError = 13,
        NoDxtFound = 14,
    }
}
