/*
 * Reads two 15-byte version strings with opcode 10, hardware first and software second, and
 * derives the gateway type from the suffix of the hardware string.
 */
using System.Collections.Generic;
using ALTALIX.Diver.Devices;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetHWSRVersion : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 10; 
        #endregion

        #region Properties
        /// <summary>
        /// Get the hardware version
        /// </summary>
        public string HardwareVersion
        {
            get { return ((string)ReceivedParameters[0]).Trim(new char[] { ' ', '\0' }); }
        }

        /// <summary>
        /// Get the software version
        /// </summary>
        public string SoftwareVersion
        {
            get { return ((string)ReceivedParameters[1]).Trim(new char[] { ' ', '\0' }); }
        }

        /// <summary>
        /// Get the type of the gateway
        /// </summary>
        public DiverGateType DiverGateType
        {
            get
            {
                DiverGateType type = DiverGateType.Unkown;

                //NOTE: Not sure how consistent this is
                var index = this.HardwareVersion.LastIndexOf('_');

                // Without an underscore the type stays Unkown.
                if (index != -1)
                {
                    // The text after the last underscore is uppercased, so a hardware version
                    // ending in _c2 maps to Static, one ending in _C1 to Mobile, and any other
                    // suffix leaves Unkown.
                    string itype = this.HardwareVersion.Substring(index + 1).ToUpper();
                    if (itype == "C1")
                        type = DiverGateType.Mobile;
                    else if (itype == "C2")
                        type = DiverGateType.Static;
                }

                return type;
            }
        } 
        #endregion

        #region Constructor
        /// <summary>
        /// The hardware string occupies reply bytes 8 to 22 and the software string bytes 23 to 37.
        /// </summary>
        public GetHWSRVersion()
            : base(OPCODE,
            new List<ParameterDefinition> { 
                new ParameterDefinition { Type = typeof(string), Size = 15 },
                new ParameterDefinition { Type = typeof(string), Size = 15 } })
        { } 
        #endregion
    }
}
