/*
 * Runs Logger device operations for the WPF client: programming settings, syncing the clock,
 * starting, stopping and future-starting. It also works out a smart future start time from the
 * logger's data file header. Each device call is wrapped in Connect and Disconnect, with the
 * disconnect in a finally block, so the link is released even when the call throws. The async
 * methods push this blocking work onto Task.Run. The boolean methods return true on completion and
 * report failure by throwing.
 */
using DiverOffice.BL;
using System;
using System.Threading.Tasks;

namespace DiverField.WpfClient.Services
{
    public class DiverProgrammer : IDiverProgrammer
    {
        /// <summary>
        /// Reads the data file header in blocks sized for the connected device, then parses its
        /// data series settings. It passes the used memory, Capacity minus MemoryLeft, to
        /// GetSmartFutureStartTime. When the header cannot be read, the current local time is
        /// returned instead.
        /// </summary>
        public async Task<DateTime> GetSmartFutureStartTimeAsync(Logger logger)
        {
            return await Task.Run(() =>
            {
                byte[] bytesHeader;
                if (!ReadDataFileHeaderOnly(out bytesHeader, GetMemoryBlockSize(logger), logger))
                {
                    // ReadDataFileHeaderOnly returns false when the logger's data file is empty.
                    // In that case DateTime.Now is used, and ClockUpdater then moves this value
                    // past project time.
                    return DateTime.Now;
                }

                var dataFile = new LoggerDataFile(bytesHeader);
                var dataSeriesSettings = dataFile.ReadDataSeriesSettingInDatFile();
                int nMemoryLeft = logger.MemoryLeft;
                int nMemoryUsed = logger.Capacity - nMemoryLeft;
                var dtFutureDateTime = dataSeriesSettings.GetSmartFutureStartTime(nMemoryUsed);
               
                return dtFutureDateTime;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The four writes run in this order, and each opens and closes its own connection. A
        /// failure in one write stops the rest and propagates out of the task.
        /// </summary>
        public async Task<bool> Program(ProgramDiverSettings settings, Logger logger)
        {
            return await Task.Run(() =>
            {
                WriteSampleMethod(settings.SampleMethod, logger);
                WriteSampleRate(settings.SampleRateCommand, logger);
                WriteLocation(settings.LocationName, logger);
                WriteDiverHubUid(settings.DiverHubUid, logger);
                return true;
            }).ConfigureAwait(false);
        }

        public async Task<bool> ProgramDiverHubUid(string diverHubUid, Logger logger)
        {
            return await Task.Run(() =>
            {
                WriteDiverHubUid(diverHubUid, logger);
                return true;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The connection is opened just for this command and closed in finally even if
        /// StartInFuture throws.
        /// </summary>
        public async Task<bool> StartLoggerInFutureAsync(DateTime dtFutureDateTime, Logger logger)
        {
            return await Task.Run(() =>
            {
                try
                {
                    logger.Connect();
                    logger.StartInFuture(dtFutureDateTime);
                }
                finally
                {
                    logger.Disconnect();
                }

                return true;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronous version used by SyncClockAsync. It returns true on completion; errors come
        /// back as exceptions, not false.
        /// </summary>
        public bool SyncClock(DateTime dateTime, double utcOffset, Logger logger)
        {
            try
            {
                logger.Connect();
                logger.SyncClock(dateTime, utcOffset);
            }
            finally
            {
                logger.Disconnect();
            }

            return true;
        }

        public async Task<bool> SyncClockAsync(DateTime dateTime, double utcOffset, Logger logger)
        {
            return await Task.Run(() =>
            {
                return SyncClock(dateTime, utcOffset, logger);
            }).ConfigureAwait(false);
        }

        public async Task<bool> StopLoggerAsync(Logger logger)
        {
            return await Task.Run(() =>
            {
                try
                {
                    logger.Connect();
                    logger.Stop();
                }
                finally
                {
                    logger.Disconnect();
                }

                return true;
            }).ConfigureAwait(false);
        }

        public async Task<bool> StartLoggerAsync(Logger logger)
        {
            return await Task.Run(() =>
            {
                try
                {
                    logger.Connect();
                    logger.Start();
                }
                finally
                {
                    logger.Disconnect();
                }

                return true;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// This function reads the data file header only solely to calculate the Smart Start Time
        /// </summary>
        /// <returns>True if successfull, otherwise false</returns>
        bool ReadDataFileHeaderOnly(out byte[] bytesHeader, int nMemoryBlockSize, Logger logger)
        {
            // The header starts empty, so callers get a non-null array even when false is
            // returned.
            bytesHeader = new byte[0];

            int startAddress = 0;
            byte[] bytesDataBlock;
            int nNumOfBytesObtained;
            int nMemoryAmountToRead;
            byte[] bytesRawData;
            bool bMoreData;

            try
            {
                logger.Connect();

                // read first block for File Capacity
                logger.GetLoggerData(nMemoryBlockSize, out bytesDataBlock, startAddress, out nNumOfBytesObtained, out bMoreData);

                LoggerDataFile df = new LoggerDataFile(bytesDataBlock);
                int nFileCapacity;
                // An empty data file ends the read here and returns false. The finally block still
                // disconnects.
                if (df.IsLoggerDataFileEmpty(out nFileCapacity))
                {
                    bMoreData = false;
                    return bMoreData;
                }

                // Rounds the capacity up to a whole number of blocks. For example, a capacity of
                // 300 with 64-byte blocks gives 4 × 64 = 256, which is below 300, so 320 bytes are
                // read.
                nMemoryAmountToRead = (nFileCapacity / nMemoryBlockSize) * nMemoryBlockSize;
                if (nMemoryAmountToRead != nFileCapacity)
                    nMemoryAmountToRead += nMemoryBlockSize;

                bytesRawData = new byte[nMemoryAmountToRead];
                // The first block fills offset 0 of the raw buffer. startAddress serves as both
                // the device address and the buffer offset.
                Array.Copy(bytesDataBlock, 0, bytesRawData, startAddress, nMemoryBlockSize);
                startAddress += nMemoryBlockSize;

                // go through the data logger
                while (startAddress < nMemoryAmountToRead)
                {
                    bool bMoreData2;
                    logger.GetLoggerData(nMemoryBlockSize, out bytesDataBlock, startAddress, out nNumOfBytesObtained, out bMoreData2);

                    // Only the bytes actually returned are copied, but the address always advances
                    // by a full block, so a short read leaves zeros in the gap.
                    Array.Copy(bytesDataBlock, 0, bytesRawData, startAddress, nNumOfBytesObtained);
                    startAddress += nMemoryBlockSize;
                }

                // copy to the target bytes
                bytesHeader = new byte[nFileCapacity];
                Buffer.BlockCopy(bytesRawData, 0, bytesHeader, 0, nFileCapacity);
            }
            finally
            {
                logger.Disconnect();
            }

            return true;
        }

        /// <summary>
        /// Picks the read block size from the connection type and the logger type. The default is
        /// 64, WaveNode uses 128, and a TypeID of 19 or higher raises the size to 256.
        /// </summary>
        static int GetMemoryBlockSize(Logger logger)
        {
            int nMemoryBlockSize = 64;
            switch (logger.ConnectedDevice)
            {
                case TypeOfConnectedDevice.WaveNode:
                    {
                        nMemoryBlockSize = (int)128;
                    } break;
                // BLE returns straight out of the switch, so the TypeID check below never applies
                // to it.
                case TypeOfConnectedDevice.BLE:
                    {
                        //Note We will read the whole data, but datafileparser and others, will read just the header
                        nMemoryBlockSize = 64;
                    } return nMemoryBlockSize;
            }
            // This check runs after the WaveNode case, so a WaveNode logger with TypeID 19 or
            // higher ends up at 256.
            if (logger.TypeID >= 19)
            {
                // Quantum Block size = 256
                nMemoryBlockSize = 256;
            }
            return nMemoryBlockSize;
        }

        private static void WriteSampleMethod(string sampleMethod, Logger logger)
        {
            try
            {
                logger.Connect();
                logger.WriteSampleMethod(sampleMethod);
            }
            finally
            {
                logger.Disconnect();
            }
        }

        private static void WriteSampleRate(string sampleRate, Logger logger)
        {
            try
            {
                logger.Connect();
                logger.WriteSampleRate(sampleRate);
            }
            finally
            {
                logger.Disconnect();
            }
        }

        private static void WriteLocation(string strLocation, Logger logger)
        {
            // A blank location, or one that after trimming equals the stored location, causes no
            // connection or write at all.
            if (string.IsNullOrWhiteSpace(strLocation))
            {
                return;
            }
            strLocation = strLocation.Trim();
            if (strLocation == logger.Location)
            {
                return;
            }
            try
            {
                logger.Connect();
                logger.WriteLocation(strLocation);
            }
            finally
            {
                logger.Disconnect();
            }
        }

        private static void WriteDiverHubUid(string strDiverHubUid, Logger logger)
        {
            try
            {
                logger.Connect();
                logger.WriteDiverHubUid(strDiverHubUid);
            }
            finally
            {
                logger.Disconnect();
            }
        }
    }
}
