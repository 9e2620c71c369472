/*
 * Builds and parses command frames laid out as SOH, a command of one to three characters, STX, an
 * optional data field, ETX and a one-byte checksum. The command does double duty: any characters
 * after the first are a hex count. That count is the data field's maximum size when a frame is
 * built and its exact size when a frame is parsed. The first constructor checks a command and
 * payload that Serialize then writes out. The second constructor checks received bytes and
 * recovers the command and payload from them. Both directions use the same checksum, the low byte
 * of the sum of every byte from SOH through ETX.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication
{
    public class DiverFrame
    {
        /// <summary>
        /// Represents diver commands.
        /// </summary>
        public string DiverCommand { get; private set; } 

        /// <summary>
        /// The data that needs to be sent/received.
        /// </summary>
        public byte[] DataField { get; private set; }
        
        /// <summary>
        /// This command is one character long, so it has no size digits and a received frame
        /// carrying it is parsed with a zero-length data field.
        /// </summary>
        public const string ERROR_DIVERCOMMAND = "F";
        public const byte START_OF_HEADER = 1;
        public const byte START_OF_TEXT = 2;
        public const byte END_OF_TEXT = 3;

        /// <summary>
        /// The creation of this object created a valid Diver frame that can be serialed using Serialize.
        /// </summary>
        /// <param name="diverCommand">The diver command e.g. C10.</param>
        /// <param name="dataField">The payload of the frame. (Can be null.)</param>
        public DiverFrame( string diverCommand, byte[] dataField = null )
        {
            if ( String.IsNullOrEmpty( diverCommand ) )
            {
                throw new ArgumentNullException( "Diver Command" );
            }

            // With two or three characters, the trailing ones are the size in hex, so the largest
            // possible data field is 0xFF (255) bytes.
            if ( diverCommand.Length < 1 || diverCommand.Length > 3 )
            {
                throw new ArgumentException( "The Diver Command should be between 1 & 3 in length e.g. M40" );
            }

            if ( diverCommand.Length > 1 )
            {
                int dataFieldSize = 0;
                // For "M40" this yields "40", which is read as hex 0x40 and gives a data field of
                // 64 bytes.
                string dataFieldSizeHexString = diverCommand.Substring( 1 );

                if ( !int.TryParse( dataFieldSizeHexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out dataFieldSize ) )
                {
                    throw new ArgumentException( String.Format("Unable to cast hex value {0} to a datafield size", dataFieldSizeHexString), "DiverCommand" );
                }

                // Only a payload longer than the declared size is rejected. A shorter or null
                // payload is accepted, and a one-character command skips this check entirely.
                if ( dataField != null && dataField.Length > dataFieldSize )
                {
                    throw new ArgumentException( String.Format("The data field {0} is larger then the data field size defined in the diver command {1}", dataField.Length, dataFieldSize) );
                }
            }

            DiverCommand = diverCommand;
            DataField = dataField;
        }

        /// <summary>
        /// Tries to parse the given bytearray to a diver frame.
        /// </summary>
        /// <param name="data">Pass the data to try to parse to a diver frame.</param>
        public DiverFrame( byte[] data )
        {
            if ( data == null )
            {
                throw new ArgumentNullException( "Data" );
            }

            // Five bytes is the smallest frame: SOH, a one-character command, STX, ETX and the
            // checksum.
            if ( data.Length < 5 )
            {
                throw new Exception( "The minimum length of a diver frame is 5" );
            }

            if ( data[0] != DiverFrame.START_OF_HEADER )
            {
                throw new Exception( String.Format("Invalid protocol, data does not start with {0}", DiverFrame.START_OF_HEADER) );
            }

            int stxIndex = data.IndexOf( DiverFrame.START_OF_TEXT );
            if ( stxIndex == -1 )
            {
                throw new Exception( String.Format("Failed to find STX {0}", DiverFrame.START_OF_TEXT) );
            }

            // STX at index 2 to 4 leaves room for a command of one to three characters between SOH
            // at index 0 and STX.
            if ( stxIndex < 2 || stxIndex > 4 )
            {
                throw new Exception( String.Format("Invalid protocol, STX index should be between 2 -4 not {0}", stxIndex) );
            }

            int diverCommandLength = stxIndex - 1;
            string diverCommand = EndianBitConverter.Little.ToString( data, 1, diverCommandLength );

            int dataFieldSize = 0;
            if ( diverCommandLength > 1 )
            {
                string dataFieldSizeHexString = diverCommand.Substring( 1 );
                if ( !int.TryParse( dataFieldSizeHexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out dataFieldSize ) )
                {
                    throw new Exception( String.Format( "Unable to cast hex value {0} to a datafield size", dataFieldSizeHexString ) );
                }
            }

            DiverCommand = diverCommand;

            // ETX must sit right after the data field. For "M40", STX is at 4 and the size is 64,
            // so ETX is at 69 and the checksum at 70, which needs a frame of at least 71 bytes.
            // Bytes after the checksum are not examined.
            int etxIndex = stxIndex + dataFieldSize + 1;
            if ( etxIndex + 1 >= data.Length )
            {
                throw new Exception( String.Format( "Invalid protocol, the data field size {0} does not fit in a frame of length {1}", dataFieldSize, data.Length ) );
            }

            if ( data[etxIndex] != DiverFrame.END_OF_TEXT )
            {
                throw new Exception( String.Format( "Invalid protocol, ETX should be on index {0}, but the index contains value {1}", etxIndex, data[etxIndex] ) );
            }

            // This is the same sum Serialize uses: a total of 0x1A3 expects a checksum byte of
            // 0xA3.
            ulong sum = 0;
            for ( int i = 0; i <= etxIndex; i++ )
            {
                sum += data[i];
            }

            if ( (byte) ( sum & 0xFF ) != data[etxIndex + 1] )
            {
                throw new Exception( "The checksum does not match!!!" );
            }

            // The data field always gets exactly the declared size, so a parsed one-character
            // command gives an empty array, never null.
            var dataField = new byte[dataFieldSize];
            Buffer.BlockCopy( data, stxIndex + 1, dataField, 0, dataField.Length );
            DataField = dataField;
        }


        /// <summary>
        /// Serializes the diver frame to a bytarray.
        /// </summary>
        public byte[] Serialize()
        {
            // +4 overhead
            var data = new List<byte>( 4 + DiverCommand.Length + ( this.DataField != null ? this.DataField.Length : 0 ) );

            // Bytes are written in the order SOH, command, STX, data, ETX, checksum, which is the
            // layout the parsing constructor expects.
            data.Add( DiverFrame.START_OF_HEADER );
            data.AddRange( EndianBitConverter.Little.GetBytes( DiverCommand ) );

            data.Add( DiverFrame.START_OF_TEXT );
            if ( this.DataField != null )
            {
                data.AddRange( this.DataField );
            }
            
            data.Add( DiverFrame.END_OF_TEXT );

            // Only the low byte of the sum of SOH through ETX is kept.
            ulong sum = 0;
            data.ForEach( @byte => { sum += @byte; } );
            data.Add((byte) ( sum & 0xFF ) );

            return data.ToArray();
        }
    }
}
