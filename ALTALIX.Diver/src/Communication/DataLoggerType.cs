using System;

namespace ALTALIX.Diver.Communication
{
    /// <summary>
    /// Enum which containning the possible datalogger
    /// type.
    /// </summary>
    [Flags]
    public enum DataLoggerType : byte
    {
        Baro = 0,
        Diver,
        Unkown = 128
    }
}
