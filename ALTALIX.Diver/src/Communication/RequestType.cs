namespace ALTALIX.Diver.Communication
{
    /// <summary>
    /// Represents the possible request type.    
    /// </summary>
    public enum RequestType : byte
    {
        Unkown = 0,
        None = Unkown,
        Set = 1,
        Get = 2,
        System = 3,
    }
}
