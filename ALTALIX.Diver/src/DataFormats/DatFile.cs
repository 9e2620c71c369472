/*
 * Parses the binary .DAT logger format into header fields and a list of timestamped measurements.
 * Every Open overload ends in the private constructor, which stores the bytes, counts 64-byte
 * blocks and calls Initialize. Initialize reads, in order, the fixed general header, one
 * marshalled ChannelInfo per channel, the sample interval, the sample method and the start and
 * stop times. It then decodes measurement records until the EOF marker byte or the end of the
 * data. A malformed header throws during construction, so no instance is returned for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.DataFormats
{
    [SuppressMessage( "StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "..." )]
    [SuppressMessage( "StyleCop.CSharp.ReadabilityRules", "SA1129:DoNotUseDefaultValueTypeConstructor", Justification = "..." )]
    public class DatFile
    {
        /// <summary>
        /// Seconds come first and the day sits at characters 9–10, which
        /// TryManualParseStringToDateTime relies on when it swaps the day out.
        /// </summary>
        public const string DATE_TIME_FORMAT = @"ss:mm:HH dd/MM/yy";
        /// <summary>
        /// A record whose first byte is this value ends the measurement loop in Initialize, even if
        /// more bytes follow.
        /// </summary>
        public const byte EOF_CHARACTER = 253;
        /// <summary>
        /// The bytes as given to Open; RawData, GetStream and SaveAsFile all expose these rather
        /// than re-encoding the parsed properties.
        /// </summary>
        private byte[] rawData;

        /// <summary>
        /// The well code.
        /// </summary>
        public string LocationCode { get; private set; }

        /// <summary>
        /// The serialnumber of the instrument.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// The name of the instrument.
        /// </summary>
        public string InstrumentNumber { get; private set; }

        /// <summary>
        /// The channel parameters on which measurement were taken.
        /// </summary>
        public ChannelInfo[] Channels { get; private set; }

        /// <summary>
        /// The interval between each measurement.
        /// </summary>
        public TimeSpan SampleInterval { get; private set; }

        /// <summary>
        /// The sample method (4 chars).
        /// </summary>
        public string SampleMethod { get; private set; }

        /// <summary>
        /// The sample type (Normal or Event Triggered.)
        /// </summary>
        public SampleType SampleType { get; private set; }

        /// <summary>
        /// The time of the first measurement.
        /// </summary>
        public DateTime StartTime { get; private set; }

        /// <summary>
        /// The time of the last measurement.
        /// </summary>
        public DateTime StopTime { get; private set; }

        /// <summary>
        /// The measurements in this file.
        /// </summary>
        private List<Measurement> measurements = new List<Measurement>();
        /// <summary>
        /// Returns the internal list itself, so additions by a caller also change what
        /// LastMeasurementTime reports.
        /// </summary>
        public List<Measurement> Measurements
        {
            get { return this.measurements; }
        }

        /// <summary>
        /// The serie of the data logger.
        /// </summary>
        public ushort DataLoggerSerie
        {
            // Characters 13 and 14 of the 16-character serial number; Initialize reads the same
            // pair to get the data-logger serie type.
            get
            { return ByteHelper.BytesToDigit( (byte) this.SerialNumber[13], (byte) this.SerialNumber[14] ); }
        }

        /// <summary>
        /// The real serialnumer of the data logger.
        /// </summary>
        public string RealSerialNumber
        {
            // Five characters starting at index 5 of the untrimmed serial number.
            get { return this.SerialNumber.Substring( 5, 5 ); }
        }

        /// <summary>
        /// The time of the last measurement.
        /// </summary>
        public DateTime? LastMeasurementTime
        {
            get
            {
                // Null until the first record is parsed; Initialize relies on this null to give
                // the first measurement StartTime instead of a computed time.
                if ( this.measurements.Count == 0 )
                { return null; }

                return this.Measurements[ this.Measurements.Count - 1 ].DateTime;
            }
        }

        /// <summary>
        /// Gets the number of blocks. If you devide the rawdata by 64 you will get the number of blocks.
        /// </summary>
        public ushort Blocks { get; private set; }

        /// <summary>
        /// Gets the rawdata of the dat file.
        /// </summary>
        public ReadOnlyCollection<byte> RawData
        {
            // A read-only wrapper over the stored array.
            get { return new ReadOnlyCollection<byte>( this.rawData ); }
        }

        private DatFile( byte[] rawData )
        {
            this.rawData = rawData;

            // Rounds the byte count up to whole 64-byte blocks: 130 bytes gives 2.03 + 1 = 3.03,
            // truncated to 3, while 128 bytes gives 2 + 0 = 2.
            float floatBlocks = ( (float) this.rawData.Length / 64f );
            int intBlockRemaining = ( this.rawData.Length % 64 == 0 ? 0 : 1 );
            this.Blocks = (ushort) ( floatBlocks + intBlockRemaining );

            // Runs after rawData is stored because it parses from that field; any exception here
            // escapes Open.
            this.Initialize();
        }

        public static DatFile Open( byte[] rawData )
        {
            return new DatFile( rawData );
        }

        public static DatFile Open( string path )
        {
            // Checks the resolved full path, but the FileNotFoundException carries the path as the
            // caller passed it.
            string fullPath = Path.GetFullPath( path );
            if ( !File.Exists( fullPath ) )
            {
                throw new FileNotFoundException( path );
            }

            using ( var fs = File.Open( fullPath, FileMode.Open, FileAccess.Read ) )
            {
                // The file stream is disposed once Open(Stream) has copied all its bytes into
                // memory.
                return DatFile.Open( fs );
            }
        }

        public static DatFile Open( Stream stream )
        {
            // Reads from position 0 wherever the caller left the stream, so the stream must
            // support seeking and Length.
            stream.Position = 0;
            var data = new byte[stream.Length];
            int offset = 0;
            int read;
            // Read may return fewer bytes than asked, so it loops until the buffer is full or Read
            // returns 0; if the stream ends early the rest of the buffer stays zero.
            while ( offset < data.Length && ( read = stream.Read( data, offset, data.Length - offset ) ) > 0 )
            {
                offset += read;
            }

            return DatFile.Open( data );
        }

        private void Initialize()
        {
            // The general header needs 59 bytes: three marker bytes, each 255, followed by 20 + 16
            // + 20 ASCII characters.
            if ( this.rawData.Length < 59 || this.rawData[0] != 255 || this.rawData[1] != 255 || this.rawData[2] != 255 )
            {
                throw new FormatException( "Unable to find the headermarks" );
            }

            // Parse GENERAL data
            this.LocationCode = Encoding.ASCII.GetString( this.rawData, 3, 20 ).TrimEnd(); // 20 chars
            // Kept untrimmed because fixed character positions in it (5–9, 11–12, 13–14) are read
            // later.
            this.SerialNumber = Encoding.ASCII.GetString( this.rawData, 23, 16 );
            this.InstrumentNumber = Encoding.ASCII.GetString( this.rawData, 39, 20 ).TrimEnd(); // 20 chars

            // Parse CHANNEL INFO
            ushort numberOfChannels = ByteHelper.BytesToDigit( (byte) this.SerialNumber[11], (byte) this.SerialNumber[12] );
            // Each channel block has the marshalled size of ChannelInfo, so every later header
            // offset is a fixed number plus the channel count times this size.
            int channelInfoSize = Marshal.SizeOf( typeof( ChannelInfo ) );
            // With N channels of S bytes, the interval sits at 59 + N·S (13 chars), the method at
            // 72 + N·S (4), the start at 76 + N·S (17) and the stop at 95 + N·S (17), and the
            // header ends at 112 + N·S; this check makes all those reads fit.
            if ( 112 + ( numberOfChannels * channelInfoSize ) > this.rawData.Length )
            {
                throw new FormatException( string.Format( "The header for {0} channels does not fit in {1} bytes", numberOfChannels, this.rawData.Length ) );
            }

            this.Channels = new ChannelInfo[numberOfChannels];
            for ( int i = 0; i < numberOfChannels; i++ )
            {
                var channelBytes = new byte[channelInfoSize];
                // Channel i starts at 59 + i·S, right after the 59-byte general header.
                Buffer.BlockCopy( this.rawData, ( 59 + i * channelInfoSize ), channelBytes, 0, channelBytes.Length );
                ChannelInfo channelInfo = SerializeHelper.BytesToStruct<ChannelInfo>( channelBytes );
                this.Channels[i] = channelInfo;
            }

            // Parse SAMPLE INTERVAL
            string format = @"dd\ hh\:mm\:ss\ f";
            string value = Encoding.ASCII.GetString( this.rawData, ( 59 + ( numberOfChannels * channelInfoSize ) ), 13 );
            TimeSpan to;
            // Tries the strict format first, then the manual parser, which also accepts
            // out-of-range fields such as 90 minutes; parsing stops only if both fail.
            if ( !TimeSpan.TryParseExact( value, format, CultureInfo.InvariantCulture, out to ) && !TryManualParseStringToTimeSpan( value, out to ) ) // dd hh:mm:ss f
            {
                throw new Exception( string.Format( "Unable to parse {0} to a timespan using format {1}", value, format ) );
            }

            this.SampleInterval = to;

            // Divers & Baro data sollen immer volle Stunden sein: Stunde wird hier erzwungen
            var dataLoggerSerieType = (DataLoggerSerieType) ByteHelper.BytesToDigit( (byte) this.SerialNumber[13], (byte) this.SerialNumber[14] );
            // The override happens before measurements are decoded, so every baro timestamp is
            // built from a one-hour step.
            if ( Channels[0].IdentificationCode.StartsWith( "DXT-BARO" ) && SampleInterval != TimeSpan.FromHours( 1 ) && dataLoggerSerieType == DataLoggerSerieType.MiniOrBaro )
            {
                SampleInterval = new TimeSpan( 1, 0, 0 );
            }

            // Parse SAMPLE METHOD
            this.SampleMethod = Encoding.ASCII.GetString( this.rawData, ( 72 + ( numberOfChannels * channelInfoSize ) ), 4 );
            // The character code of the method's first character selects the SampleType; a code
            // with no matching enum member fails the IsDefined check and throws.
            this.SampleType = (SampleType) Enum.ToObject( typeof( SampleType ), (ushort) this.SampleMethod[0] );
            if ( !Enum.IsDefined( typeof( SampleType ), this.SampleType ) )
            {
                throw new Exception( string.Format( "Unkown sample type {0}", this.SampleType ) );
            }

            // Parse StartTime
            string startTime = Encoding.ASCII.GetString( this.rawData, ( 76 + ( numberOfChannels * channelInfoSize ) ), 17 );
            DateTime start;
            // When the strict parse fails, for example because the day is past the end of its
            // month, TryManualParseStringToDateTime retries with day 01 and adds the days back.
            if ( !DateTime.TryParseExact( startTime, DatFile.DATE_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out start ) && !TryManualParseStringToDateTime( startTime, out start ) )
            {
                throw new Exception( string.Format( "Unable to parse start time {0} to a datetime using format {1}", startTime, DATE_TIME_FORMAT ) );
            }

            this.StartTime = start;

            // Parse StopTime
            string stopTime = Encoding.ASCII.GetString( this.rawData, ( 95 + ( numberOfChannels * channelInfoSize ) ), 17 );
            DateTime stop;
            if ( !DateTime.TryParseExact( stopTime, DatFile.DATE_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out stop ) && !TryManualParseStringToDateTime( stopTime, out stop ) )
            {
                throw new Exception( string.Format( "Unable to parse stop time {0} to a datetime using format {1}", stopTime, DATE_TIME_FORMAT ) );
            }

            this.StopTime = stop;

            // Parse Measurements
            int measurementOffset = 112 + ( numberOfChannels * channelInfoSize );

            /*
             * There should be 2 bytes for each channel, so channels * 2
             * If the dat is event based there should be an extra byte for the interval, so + 1 (unless we are on the last measurement)
             */
            int bytesPerMeasurement = ( this.Channels.Length * 2 ) + ( ( this.SampleType == SampleType.NormalSampling ) ? 0 : 1 );

            // A record is read only while offset plus one full record is still below the length
            // and its first byte is not 253; with 2 channels in normal mode a record is 4 bytes,
            // so the loop needs offset + 4 < length.
            while ( ( measurementOffset + bytesPerMeasurement ) < this.rawData.Length && this.rawData[measurementOffset] != DatFile.EOF_CHARACTER )
            {
                TimeSpan interval = this.SampleInterval;
                if ( this.SampleType == SampleType.EventBased )
                {
                    // In event-based files the first byte of each record scales SampleInterval:
                    // with a 10-minute interval, a multiplier of 3 puts this measurement 30
                    // minutes after the previous one.
                    byte intervalMultiplier = this.rawData[measurementOffset];
                    // A zero multiplier is accepted only for the first record, whose time is
                    // StartTime anyway; any value above 250 is rejected.
                    if ( intervalMultiplier == 0 && this.LastMeasurementTime != null || intervalMultiplier > 250 )
                    {
                        throw new Exception( string.Format( "Invalid interval multiplier {0}", intervalMultiplier ) );
                    }

                    interval = SampleInterval.MultiplyBy( intervalMultiplier );
                    measurementOffset++;
                }

                // Timestamps chain from the previous measurement, so one interval feeds into every
                // later time.
                var measurement = new Measurement()
                {
                    DateTime = ( this.LastMeasurementTime != null ) ? this.LastMeasurementTime.Value + interval : this.StartTime
                };

                for ( int i = 0; i < this.Channels.Length; i++ )
                {
                    byte low = this.rawData[measurementOffset];
                    byte high = this.rawData[measurementOffset + 1];
                    measurementOffset += 2;

                    // Two bytes per channel, low byte first, with the high byte weighted by 250:
                    // low 100 and high 12 give 3100 / 30000 ≈ 0.1033, which becomes Reference +
                    // Range · 0.1033, e.g. 103.33 with Reference 0 and Range 1000.
                    decimal xValue = (ushort) ( ( high * 250 ) + low ) / 30000m;
                    decimal yValue = ( this.Channels[i].Reference + ( this.Channels[i].Range * xValue ) );

                    measurement.Values.Add( yValue );
                }

                this.Measurements.Add( measurement );
            }
        }

        public Stream GetStream()
        {
            // Each call returns a new MemoryStream holding the raw bytes, positioned at 0; the
            // caller owns and disposes it.
            var stream = new MemoryStream();

            stream.Write( this.rawData, 0, this.rawData.Length );
            stream.Position = 0;

            return stream;
        }

        public void SaveAsFile( string path, bool overwrite = true )
        {
            // Writes the raw bytes, not the parsed properties, through the SaveAsFile extension on
            // Stream.
            this.GetStream()
                .SaveAsFile( path, overwrite );
        }

        /// <summary>
        /// Tries to parse the given string to a timespan.
        /// </summary>
        private bool TryManualParseStringToTimeSpan( string @string, out TimeSpan timespan )
        {
            timespan = default( TimeSpan );
            // The text must have exactly the 13 characters of "dd hh:mm:ss f"; each field is then
            // read from its fixed position, and the separators are not checked.
            if ( @string.Length != 13 )
            {
                return false;
            }

            int days, hours, minutes, seconds, milliseconds = 0;

            if ( !int.TryParse( @string.Substring( 0, 2 ), out days ) )
            {
                return false;
            }

            if ( !int.TryParse( @string.Substring( 3, 2 ), out hours ) )
            {
                return false;
            }

            if ( !int.TryParse( @string.Substring( 6, 2 ), out minutes ) )
            {
                return false;
            }

            if ( !int.TryParse( @string.Substring( 9, 2 ), out seconds ) )
            {
                return false;
            }

            if ( !int.TryParse( @string.Substring( 12, 1 ), out milliseconds ) )
            {
                return false;
            }

            // The last digit is tenths of a second, hence × 100 milliseconds: "00 00:00:01 5"
            // gives 1.5 s. The constructor accepts out-of-range parts, so "00 00:90:00 0" becomes
            // 1 h 30 min.
            timespan = new TimeSpan( days, hours, minutes, seconds, milliseconds * 100 );
            return true;
        }

        /// <summary>
        /// Tries to parse the given string to a datetime.
        /// </summary>
        private bool TryManualParseStringToDateTime( string @string, out DateTime dateTime )
        {
            dateTime = default( DateTime );

            // Extract and remove day from string
            string dayString = @string.Substring( 9, 2 );

            // Replace day
            @string = @string.Remove( 9, 2 )
                             .Insert( 9, "01" );

            // With the day forced to 01, the rest of the string must still parse, so a wrong month
            // or year still fails here.
            if ( !DateTime.TryParseExact( @string, DatFile.DATE_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out dateTime ) )
            {
                return false;
            }

            try
            {
                // The day digits are read as character codes minus '0', so "31" gives 31; adding
                // dayValue − 1 days lets the day roll past the month end, so ".. 31/02/20" becomes
                // the 1st of month 2 plus 30 days and lands in month 3, and "00" lands on the last
                // day of the previous month.
                var dayValue = ( (byte) dayString[0] - '0' ) * 10 + ( (byte) dayString[1] - '0' );
                dateTime += new TimeSpan( dayValue - 1, 0, 0, 0 );
            }
            catch
            {
                // Non-digit day characters can produce a value that makes the TimeSpan or the
                // addition overflow; that exception becomes a false result.
                return false;
            }

            return true;
        }
    }
}
