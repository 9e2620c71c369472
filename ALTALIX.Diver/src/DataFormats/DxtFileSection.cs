/*
 * Holds an 88-byte backup record packed with Pack = 1. It contains an 8-byte MAC, 4 identifier
 * bytes with the frame type in bits 8 to 15, 10 ASCII serial-number bytes, a 2-byte block number
 * and 64 data bytes. The constructor packs readable values into these fields and the properties
 * unpack them. The Endian attributes mark which fields are big-endian for byte conversion.
 * ContainsEOF, IsCorrupt and IsFirstDXTBaroBlock inspect the 64 data bytes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.DataFormats
{
    /// <summary>
    /// Represents a backup payload structure. Using MarshalAs and BigEndian attributes, can convert a byte[] to a struct. Size: 88 octets (88 bytes).
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack= 1 )]
    public struct DxtFileSection
    {
        [MarshalAs( UnmanagedType.U8 )]
        [Endian( Endianness.BigEndian )]
        private ulong mac;

        [MarshalAs( UnmanagedType.U4 )]
        [Endian( Endianness.BigEndian )]
        private uint identifiers;

        /// <summary>
        /// Exactly 10 bytes of serialnumber. Little endian, padded with ' ' chars or trunctated.
        /// </summary>
        [MarshalAs( UnmanagedType.ByValArray, SizeConst = 10 )]
        [Endian( Endianness.LittleEndian )]
        private byte[] serialNumber;

        /// <summary>
        /// Number of block.
        /// </summary>
        [MarshalAs( UnmanagedType.U2 )]
        [Endian( Endianness.BigEndian )]
        private ushort blockNumber;

        /// <summary>
        /// Exactly 64 bytes of data.
        /// </summary>
        [MarshalAs( UnmanagedType.ByValArray, SizeConst = 64 )]
        [Endian(Endianness.LittleEndian)]
        private byte[] data;

        public DxtFileSection( string mac, DxtFrameType frameType, string serialNumber, ushort blockNumber, byte[] data )
        {
            // The MAC string is parsed as hex, so "00154F0000000001" becomes 0x00154F0000000001;
            // more than 16 hex digits overflows.
            this.mac = Convert.ToUInt64( mac, 16 );
            // The frame type goes into bits 8 to 15 and all other bits stay zero, so frame type 3
            // gives 0x0300.
            this.identifiers = (uint) ( (byte) frameType ) << 8;

            // Exactly 10 characters are kept: "AB12" gets six trailing spaces, and a longer serial
            // is cut after its tenth character.
            if ( serialNumber.Length <= 10 )
            {
                serialNumber = serialNumber.PadRight( 10, ' ' );
            }
            else
            {
                serialNumber = serialNumber.Remove( 10 );
            }

            this.serialNumber = Encoding.ASCII.GetBytes( serialNumber );
            this.blockNumber = blockNumber;

            // This check runs after the other fields are set, but a wrong-sized array still throws
            // before the struct is returned.
            if ( data.Length != 64 )
            {
                throw new ArgumentException( string.Format( "Data must be size of {0}", 64 ) );
            }

            this.data = data;
        }

        public string MAC
        {
            // "X2" drops leading zeros, and padding back to 16 digits restores the leading "00"
            // that the prefix check in DxtFile looks for.
            get { return this.mac.ToString("X2").PadLeft(16, '0'); }
        }

        public string SerialNumber
        {
            // TrimEnd removes the space padding but not NUL bytes.
            get { return Encoding.ASCII.GetString(this.serialNumber).TrimEnd(); }
        }

        public ushort BlockNumber
        {
            get { return this.blockNumber; }
        }

        public DxtFrameType FrameType
        {
            get 
            {
                const uint mask = 0xFF00;
                byte frameTypeValue = (byte) ( ( this.identifiers & mask ) >> 8 );

                // Enum.ToObject accepts any byte, so a value with no named DxtFrameType member
                // comes through unchanged.
                return (DxtFrameType) Enum.ToObject( typeof( DxtFrameType ), frameTypeValue );
            }
        }

        public byte[] Data
        {
            get { return this.data; }
        }

        public bool ContainsEOF
        {
            get 
            {
                if ( this.data != null )
                {
                    return this.data.Any( @byte => @byte == DatFile.EOF_CHARACTER );
                }
                
                return false;
            }
        }

        public bool IsCorrupt
        {
            get
            {
                bool isValid = true;
                // Scanning stops at the first EOF character. A 251, 252 or 254 before that point
                // marks the block corrupt. 0xFF is allowed only at indexes 0 to 2 of block 0, so
                // block 0 may start with FF FF FF, but an 0xFF at index 3 or in any other block is
                // corrupt.
                for ( int i = 0; i < this.Data.Length; i++ )
                {
                    byte @byte = this.Data[i];
                    if ( @byte == DatFile.EOF_CHARACTER )
                    {
                        break;
                    }

                    if ( @byte == 251 || @byte == 252 || @byte == 254 )
                    {
                        isValid = false;
                        break;
                    }

                    if ( @byte == 0xFF )
                    {
                        if ( this.BlockNumber != 0 || i > 2 )
                        {
                            isValid = false;
                            break;
                        }
                    }
                }

                return !isValid;
            }
        }

        public bool IsFirstDXTBaroBlock
        {
            get
            {
                bool isFirstDxtBaroBlock = false;
                // Matches three 0xFF bytes followed by five fixed marker bytes.
                if ( this.Data[0] == 0xff && this.Data[1] == 0xff && this.Data[2] == 0xff && this.Data[3] == 0x44 && this.Data[4] == 0x58 && this.Data[5] == 0x54 && this.Data[6] == 0x2D && this.Data[7] == 0x45 )
                { // Check if the first block is a dxt baro
                    isFirstDxtBaroBlock = true;
                }
                else
                {
                    isFirstDxtBaroBlock = false;
                }

                return isFirstDxtBaroBlock;
            }
        }
    }
}
