/*
 * Escapes the bytes inside a packet that begins with START and ends with STOP, so those two
 * markers never appear in between, and Unstuff reverses the escape. An inner START or STOP becomes
 * STUFF followed by the byte plus OFFSET. STUFF itself becomes two STUFF bytes. Unstuff reads each
 * STUFF as the first byte of such a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALTALIX.Diver.Communication
{
    public static class Stuffing
    {
        public const byte START = 0xAB;
        public const byte STOP = 0xCD;

        public const byte OFFSET = 0x01;
        public const byte STUFF = 0xEF;

        /// <summary>
        /// Stuff the given data.
        /// </summary>
        public static byte[] Stuff( byte[] data )
        {
            var stuffedData = new List<Byte>();
            // Empty input returns an empty array. A one-byte input only has to pass the START
            // check, because index 0 takes the first branch.
            for ( int i = 0; i < data.Length; i++ )
            {
                byte @byte = data[i];
                if ( i == 0 )
                {
                    // Start byte
                    if ( @byte != START )
                    {
                        throw new Exception( String.Format( "First byte should be {0} not {1}", START, @byte ) );
                    }

                    stuffedData.Add( START );
                }
                else if ( i == data.Length - 1 )
                {
                    // Stop byte
                    if ( @byte != STOP )
                    {
                        throw new Exception( String.Format( "Last byte should be {0} not {1}", STOP, @byte ) );
                    }

                    stuffedData.Add( STOP );
                }
                else if ( @byte == START || @byte == STOP )
                {
                    // For example, an inner 0xAB is written as EF AC and an inner 0xCD as EF CE.
                    stuffedData.Add( STUFF );
                    stuffedData.Add( (byte)( @byte + OFFSET ) );
                }
                else if ( @byte == STUFF )
                {
                    stuffedData.Add( STUFF );
                    stuffedData.Add( STUFF );
                }
                else
                {
                    stuffedData.Add( @byte );
                }
            }

            return stuffedData.ToArray();
        }

        /// <summary>
        /// Unstuff the given data.
        /// </summary>
        public static byte[] Unstuff( byte[] data )
        {
            var unstuffedData = new List<Byte>();
            for ( int i = 0; i < data.Length; i++ )
            {
                byte @byte = data[i];

                // Start and stop markers are copied through without checks. A STUFF as the very
                // last byte makes data[i + 1] throw IndexOutOfRangeException.
                if ( @byte == STUFF )
                {
                    if ( data[i + 1] == STUFF )
                    {
                        unstuffedData.Add( STUFF );
                    }
                    else
                    {
                        unstuffedData.Add( (byte) ( data[i + 1] - OFFSET ) );
                    }

                    // Skips the escaped byte, so each two-byte pair yields one output byte.
                    i++;
                }
                else
                {
                    unstuffedData.Add( @byte );
                }
            }

            return unstuffedData.ToArray();
        }
    }
}
