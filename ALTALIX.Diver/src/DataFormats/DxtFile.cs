/*
 * Loads a binary backup file into a list of fixed-size DxtFileSection records. The path and stream
 * overloads read all the bytes and pass them to the byte-array overload, whose constructor runs
 * Initialize straight away. Initialize cuts the bytes into struct-sized chunks and converts each
 * one with SerializeHelper.BytesToStruct. A chunk is kept only if its MAC starts with the expected
 * prefix and its serial number is not blank; skipped chunks are only logged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.DataFormats
{
    public class DxtFile
    {
        private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
        /// <summary>
        /// Compared against the 16-digit MAC string that each section returns.
        /// </summary>
        private const string START_OF_TELIT_MAC_ADDRESS = "00154F";
        private byte[] rawData;

        /// <summary>
        /// The DxtFileSection of this DxtFileCollection. This datastructure is used to serialize the DxtFileSection to a bytearray or deserialize a bytearray to a DxtFileSection.
        /// </summary>
        public ReadOnlyCollection<DxtFileSection> Sections
        {
            // Wraps the live list; no sections are added after construction.
            get { return this.sections.AsReadOnly(); }
        }
        private List<DxtFileSection> sections = new List<DxtFileSection>();

        private DxtFile( byte[] rawData )
        {
            this.rawData = rawData;

            this.Initialize();
        }

        public static DxtFile Open( byte[] rawData )
        {
            return new DxtFile( rawData );
        }

        public static DxtFile Open( string path )
        {
            using ( FileStream fs = File.Open( path, FileMode.Open, FileAccess.Read ) )
            {
                return DxtFile.Open( fs );
            }
        }

        public static DxtFile Open( Stream stream )
        {
            // Rewinds the stream first, so it must support seeking and Length. If Read returns 0
            // early, the unread tail of the buffer stays zero-filled.
            stream.Position = 0;
            var data = new byte[stream.Length];
            int offset = 0;
            int read;
            while ( offset < data.Length && ( read = stream.Read( data, offset, data.Length - offset ) ) > 0 )
            {
                offset += read;
            }

            return DxtFile.Open( data );
        }

        private void Initialize()
        {
            // With Pack = 1 this is 8 + 4 + 10 + 2 + 64 = 88 bytes.
            int sectionSize  = Marshal.SizeOf(typeof( DxtFileSection ));
            if ( rawData.Length % sectionSize != 0 )
            {
                log.Warn( string.Format( "The size of the data is not a multiple of {0}", sectionSize ) );
            }

            // Integer division drops any partial tail: 200 bytes give 2 sections, and the last 24
            // bytes are ignored after the warning.
            int count = rawData.Length / sectionSize;
            for ( int i = 0; i < count; i++ )
            {
                int index = i * sectionSize;
                var data = new byte[sectionSize];
                Buffer.BlockCopy( rawData, index, data, 0, data.Length );
                var backupSection = SerializeHelper.BytesToStruct<DxtFileSection>( data );

                if ( !backupSection.MAC.StartsWith( START_OF_TELIT_MAC_ADDRESS ) )
                {
                    log.Warn( string.Format( "The mac address defined dxt {0} is not a telit mac addresss", backupSection.MAC ) );
                    continue;
                }

                // NUL characters are trimmed here as well, because SerialNumber's TrimEnd removes
                // only whitespace.
                if (backupSection.SerialNumber.Trim(new[] { ' ', '\0'}) == "")
                {
                    log.Warn( string.Format( "The serialnumber of section {0} is empty", i ) );
                    continue;
                }

                sections.Add( backupSection );
            }
        }
    }
}
