namespace ALTALIX.Diver.Communication
{
    /// <summary>
    /// Represents the possible Dxt frame type.
    /// </summary>
    public enum DxtFrameType : byte
    {
        DiverFrame = 0,
        Command = DiverFrame,
        AllData = 0x01,
        LastData = 0x02,
        SpecificData = 0x03,
    }
}
