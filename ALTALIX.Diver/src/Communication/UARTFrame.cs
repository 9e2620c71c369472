/*
 * Models a UART frame made of one frame-type byte, an 8-byte big-endian MAC address and an
 * optional payload. One constructor builds an outgoing frame and validates the 16-character MAC
 * string; the other parses received bytes. Serialize writes the same layout that the parsing
 * constructor reads.
 */
using System;
using System.Text;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication
{
    /// <summary>
    /// This class is not thread safe
    /// </summary>
    public class UARTFrame
    {
        #region Properties
        /// <summary>
        /// Get the type of the frame
        /// </summary>
        public UartFrameType FrameType { get; private set; }

        /// <summary>
        /// Get the mac address
        /// </summary>
        public string MacAddress { get; private set; }
        
        /// <summary>
        /// Get the payload 
        /// </summary>
        public byte[] Payload { get; private set; } 
        #endregion

        #region Constructor
        
        /// <summary>
        /// Create a UART Frame
        /// </summary>
        /// <param name="frameType"></param>
        /// <param name="mac"></param>
        /// <param name="payload"></param>
        public UARTFrame(UartFrameType frameType, string macAddress, byte[] payload = null)
        {
            this.FrameType = frameType;

            if (string.IsNullOrEmpty(macAddress))
                throw new ArgumentNullException("Mac Address");

            // Sixteen characters are required before the MAC is parsed into its 8-byte value.
            if (macAddress.Length != 16)
                throw new ArgumentException(string.Format("Should be off length 16 : {0}", macAddress), "Mac Address");

            ulong temp = 0;
            // The MAC is parsed here only to validate it; the string itself is stored and
            // converted again in Serialize.
            if (!Utilities.MacExtension.TryGetMac(macAddress, out temp))
                throw new ArgumentException(string.Format("Invalid Mac Address : {0}", macAddress));

            this.MacAddress = macAddress;
            // Payload may be null, and the array reference is stored as given.
            this.Payload = payload;
        }

        /// <summary>
        /// Create a UART Frame based on the given serial data
        /// </summary>
        /// <param name="data"></param>
        public UARTFrame(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("Data");

            // Nine bytes is the fixed header, one type byte plus eight MAC bytes, so a 9-byte
            // frame yields an empty payload.
            if (data.Length < 9)
                throw new ArgumentException("A UART frame must have atleast 9 bytes (FrameType + Mac Address");

            UartFrameType frameType = (UartFrameType)Enum.ToObject(typeof(UartFrameType), data[0]);
            // Enum.ToObject accepts any byte value, so the IsDefined check is what rejects unknown
            // frame types.
            if (!Enum.IsDefined(typeof(UartFrameType), frameType))
                throw new Exception(string.Format("Unkown frame type {0}", frameType));

            this.FrameType = frameType;

            // The MAC is big-endian on the wire, unlike the little-endian command-mode fields.
            ulong temp = EndianBitConverter.Big.ToUInt64(data, 1);
            this.MacAddress = MacExtension.GetMac(temp);


            
            // Everything after the header is copied, so the payload length comes from the buffer
            // length: a 12-byte frame gives a 3-byte payload.
            byte[] payload = new byte[data.Length - 9];
            Buffer.BlockCopy(data, 9, payload, 0, payload.Length);

            this.Payload = payload;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Serialize the UART frame
        /// </summary>
        /// <returns></returns>
        public byte[] Serialize()
        {
            // A null payload yields only the 9-byte header.
            int len = 1 + 8 + (this.Payload != null ? this.Payload.Length : 0);

            byte[] data = new byte[len];
            data[0] = (byte)this.FrameType;

            ulong mac = MacExtension.GetMac(this.MacAddress);
            // Converts the stored string back to its numeric value and writes it big-endian into
            // bytes 1 to 8, the position the parsing constructor reads from.
            Buffer.BlockCopy(EndianBitConverter.Big.GetBytes(mac), 0, data, 1, 8);

            // The copy is skipped when there is no payload, because Payload may be null.
            if (len > 9)
                Buffer.BlockCopy(this.Payload, 0, data, 9, data.Length - 9);

            return data;
        } 
        #endregion
    }
}
