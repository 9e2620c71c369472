/*
 * Opcode 25 with no parameters in either direction; only the acknowledge and the response status
 * come back.
 */
namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class Reboot : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 25; 
        #endregion

        #region Constructors
        public Reboot() : base(OPCODE, new System.Collections.Generic.List<ParameterDefinition>()) { } 
        #endregion
    }
}
