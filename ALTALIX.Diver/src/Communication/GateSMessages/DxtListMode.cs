namespace ALTALIX.Diver.Communication.GateSMessages
{
    /// <summary>
    /// Represents the DxtListModemit define the request source
    /// for the device list.
    /// </summary>
    public enum DxtListMode : byte
    {
        InNetwork = 0,
        InSavedList
    }
}
