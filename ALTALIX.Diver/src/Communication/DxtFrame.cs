using System;
using System.IO;

namespace ALTALIX.Diver.Communication
{
    /// <summary>
    /// This class is not thread-safe
    /// </summary>
    public class DxtFrame
    {
        #region Constants

        /// <summary>
        /// Start frame delimiter
        /// </summary>
        public const byte SFD = 0xAB;
        #endregion

        #region Properties

        /// <summary>
        /// Get the length of the frame. Unsigned int will be casted to a byte in the dxt frame.
        /// </summary>
        public byte Length { get; private set; }

        /// <summary>
        /// Get the type of the parcket
        /// </summary>
        public DxtFrameType FrameType { get; private set; }

        /// <summary>
        /// Get the type of the datalogger
        /// </summary>
        public DataLoggerType DataLoggerType { get; private set; }

        /// <summary>
        /// Get the payload of the packet
        /// </summary>
        public byte[] Payload { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a dxtframe based on serial data
        /// </summary>
        /// <param name="data"></param>
        public DxtFrame(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("Data");

            //SD + LEN + FC + DL 
            const int HEADERLENGTH = 4;
            const int MINMESSAGELENGTH = HEADERLENGTH + 1;
            const int MAXMESSAGELENGTH = MINMESSAGELENGTH + 75;

            if (data.Length < HEADERLENGTH)
                throw new Exception("The minimum length of a dxt frame is " + HEADERLENGTH);

            if (data[0] != SFD)
                throw new Exception("DxtFrame should always start with SFD (0xAB)");

            Length = data[1];

            if (Length < HEADERLENGTH || Length > MAXMESSAGELENGTH)
                throw new IOException(string.Format("DxtFrame valid length range is {0} - {1} not {2}", HEADERLENGTH, MAXMESSAGELENGTH, Length));

            DxtFrameType frameType = (DxtFrameType)Enum.ToObject(typeof(DxtFrameType), data[2]);
            if (!Enum.IsDefined(typeof(DxtFrameType), frameType))
                throw new Exception(string.Format("Unkown frame type {0}", frameType));

            this.FrameType = frameType;

            DataLoggerType dataLoggerType = (DataLoggerType)Enum.ToObject(typeof(DataLoggerType), data[3]);
            if (!Enum.IsDefined(typeof(DataLoggerType), dataLoggerType))
                throw new Exception(string.Format("Unkown datalogger type {0}", dataLoggerType));

            this.DataLoggerType = dataLoggerType;

            if (data.Length < Length)
                throw new Exception(string.Format("The length of the data \"{0}\" does not match with the length defined in the dxt frame \"{1}\"", data.Length, Length));

            byte[] temp = new byte[Length - HEADERLENGTH];
            Buffer.BlockCopy(data, 4, temp, 0, temp.Length);
            this.Payload = temp;
        }
        /// <summary>
        /// Create a dxt frame
        /// </summary>
        /// <param name="frameType"></param>
        /// <param name="payload"></param>
        public DxtFrame(DxtFrameType frameType, DataLoggerType dataLoggerType, byte[] payload = null)
        {
            if (frameType == DxtFrameType.SpecificData)
                throw new NotSupportedException("Specific data is not supported");
            else if (frameType == DxtFrameType.DiverFrame)
            {
                if (payload == null)
                    throw new Exception("DxtFrameType DiverFrame must have a payload");
            }
            else
                if (payload != null)
                    throw new Exception("DxtFrameType AllData & LastData can not have a payload");

            if ((payload != null) && (payload.Length > 76))
                throw new Exception(string.Format("Maximum payload size is 76 : {0}", payload.Length));

            this.FrameType = frameType;
            this.DataLoggerType = dataLoggerType;
            this.Payload = payload;

            //Set the length of the dxtframe
            this.Length = (byte)(4 + (this.Payload == null ? 0 : this.Payload.Length));
        } 
        #endregion

        #region Methods
        /// <summary>
        /// Serialize the dxt frame ( does not stuff )
        /// </summary>
        /// <returns></returns>
        public byte[] Serialize()
        {
            byte[] data = new byte[4 + (this.Payload != null ? this.Payload.Length : 0)];


            data[0] = SFD;
            data[1] = this.Length;
            data[2] = (byte)FrameType;
            data[3] = (byte)DataLoggerType;

            if (data.Length > 4)
                Buffer.BlockCopy(this.Payload, 0, data, 4, data.Length - 4);

            return data;
        } 
        #endregion
    }
}
