namespace ALTALIX.Diver.Communication
{
    /// <summary>
    /// Uart frame type returned by the the DiverGate.
    /// </summary>
    public enum UartFrameType : byte
    {
        Data = 1,
        DxtFrame = Data,
        HayesCommand = 2,
        HayesResponse = 3,
        DxtIdentification = 4,
        StartWakeUpSession = 5,
        StartCommunication = 6,
        EndOfAwakeSlot = 7,
        DisconnectDevice = EndOfAwakeSlot
    }
}
