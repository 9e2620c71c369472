/*
 * Queries the gateway's automatic DXT data settings with opcode 30, sending no parameters, and
 * exposes the five reply fields as typed properties. The getters work only after Execute has
 * deserialized a reply, because ReceivedParameters stays null until then and indexing it throws.
 */
using System;
using System.Collections.Generic;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetAutoDxtData : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 30;
        #endregion

        #region Properties
        /// <summary>
        /// Get the dxtlistmode
        /// </summary>
        public DxtListMode DxtListMode
        {
            // Deserialize stores a boxed byte here, so it is unboxed to byte first and then
            // converted to the enum.
            get { return (DxtListMode)(byte)ReceivedParameters[0]; }
        }

        /// <summary>
        /// Gets the barodata collection mode
        /// </summary>
        public DataCollectionMode BaroDataCollectionMode
        {
            get { return (DataCollectionMode)(byte)ReceivedParameters[1]; }
        }
        
        /// <summary>
        /// Gets the barodata block nuber
        /// </summary>
        public ushort BaroBlockNumber
        {
            // Read little-endian from reply bytes 10 and 11: offset 8, plus 1 for each of the two
            // preceding byte fields.
            get { return (ushort)ReceivedParameters[2]; }
        }

        /// <summary>
        /// Gets the diverdata collection mode
        /// </summary>
        public DataCollectionMode DiverDataCollectionMode
        {
            get { return (DataCollectionMode)(byte)ReceivedParameters[3]; }
        }

        /// <summary>
        /// Gets the diver block number
        /// </summary>
        public ushort DiverBlockNumber
        {
            get { return (ushort)ReceivedParameters[4]; }
        } 
        #endregion

        /// <summary>
        /// Definitions are consumed in order, so after the 8-byte header the reply holds byte,
        /// byte, ushort, byte, ushort, starting at offsets 8, 9, 10, 12 and 13.
        /// </summary>
        public GetAutoDxtData() :
            base(OPCODE, new List<ParameterDefinition>
            {
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(ushort), Size = 2 },
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(ushort), Size = 2 }
            })
        {
        }
    }
}
