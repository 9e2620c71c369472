namespace ALTALIX.Diver.Communication.GateSMessages
{
    /// <summary>
    /// Represents the wanted Fle send mode.
    /// </summary>
    public enum FileSendMode
    {
        Serial,
        FTP
    }
}
