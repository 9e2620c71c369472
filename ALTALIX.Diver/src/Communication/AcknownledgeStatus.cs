using System;

namespace ALTALIX.Diver.Communication
{
    /// <summary>
    /// Enum which containing the whole list of
    /// acknowledge states.
    /// </summary>
    public enum AcknownledgeStatus : byte
    {
        Unkown = 0,
        Ack = 0x01,
        Nack = 0x02,
    }
}
