namespace ALTALIX.Diver.Communication.GateSMessages
{
    /// <summary>
    /// Define a command mode parameter
    /// </summary>
    public class ParameterDefinition
    {
        /// <summary>
        /// Get/set the type of the parameter
        /// </summary>
        public System.Type Type { get; set; }

        /// <summary>
        /// Get/Set with size of the parameter
        /// </summary>
        public int Size { get; set; }
    }
}
