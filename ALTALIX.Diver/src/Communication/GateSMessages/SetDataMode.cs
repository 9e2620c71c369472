/*
 * Opcode 17 with no parameters in either direction; only the acknowledge and the response status
 * are checked.
 */
namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetDataMode : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 17; 
        #endregion

        #region Constructor
        public SetDataMode() : base(OPCODE, new System.Collections.Generic.List<ParameterDefinition>()) { } 
        #endregion
    }
}
