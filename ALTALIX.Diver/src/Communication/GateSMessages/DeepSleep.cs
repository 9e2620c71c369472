/*
 * Command with opcode 27 that sends no parameters and reads none back; the base Execute does the
 * whole exchange.
 */
namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class DeepSleep : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 27;
        #endregion

        #region Constructor
        public DeepSleep() : base(OPCODE, new System.Collections.Generic.List<ParameterDefinition>()) { }
        #endregion
    }
}
