/*
 * Downloads a Diver logger's memory and turns it into a domain data series, either over a serial
 * connection or over Bluetooth. The serial path, Download, runs ReadData on a worker task for up
 * to three attempts. The attempts share the last successful block and the collected bytes, so a
 * retry resumes where the previous one stopped; the bytes are then parsed by ConvertData and
 * projected into a graph by MapDataSeriesGraph. The Bluetooth path is driven by events.
 * DownloadBLE requests block zero, DiverHeaderDownloadHandler collects the header block by block,
 * and ReadDataBLE sizes the data read. DiverDataDownloadHandler then requests each next block
 * until the end is seen and raises BluetoothDownloadCompleted; these steps keep their progress in
 * static fields shared by every instance. On both paths the raw bytes are also appended to a .dat
 * file as they arrive.
 */
using DiverField.BLEAdapter.Events;
using DiverField.BLECommunicator;
using DiverOffice.BL;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using System.Linq;
using DiverField.Core.Domain;
using Logger = DiverOffice.BL.Logger;
using DataSeries = DiverField.Core.Domain.DataSeries;
using DataSeriesGraph = DiverField.Core.Domain.DataSeriesGraph;
using DataPoint = DiverField.Core.Domain.DataPoint;
using DataPointGraph = DiverField.Core.Domain.DataPointGraph;
using Parameter = DiverField.Core.Domain.Parameter;
using ParameterGraph = DiverField.Core.Domain.ParameterGraph;

namespace DiverField.WpfClient.Services
{
    /// <summary>
    /// The serial members are static and take all their state as arguments. The Bluetooth members
    /// share the static fields below plus the instance's monitor, logger, context and token, which
    /// are captured when a Bluetooth read starts.
    /// </summary>
    public class DataDownloader : IDataDownloader
    {
        /// <summary>
        /// A header shorter than this many bytes means there is nothing to download: ReadData
        /// returns an empty array, and ReadDataBLE stops before requesting any data.
        /// </summary>
        private const int MinHeaderLength = 22;
        /// <summary>
        /// Download loops while retryCount &lt;= this value, so one download gets at most three
        /// attempts (retryCount 0, 1 and 2).
        /// </summary>
        private const int MaxRetryCount = 2;

        /// <summary>
        /// The Bluetooth read offset in device memory. It advances by _bleMemoryBlocksize per reply
        /// and is set back to 0 when a header or data read starts and when completion is raised.
        /// </summary>
        private static int _offsetBLE = 0;
        /// <summary>
        /// ReadDataBLE sets this to 0 and sends it as the first data request, so the data phase
        /// reads memory again from the start and the collected bytes begin with the header.
        /// </summary>
        private static int _offsetDataBLE = 0;
        /// <summary>
        /// The header length rounded up to whole Bluetooth blocks. The header phase keeps
        /// requesting blocks until _offsetBLE reaches this value.
        /// </summary>
        private static int _bufferSizeForRead = 0;
        /// <summary>
        /// Written by CheckActualSizeForPureData on every Bluetooth reply.
        /// </summary>
        private static bool _bDataOk = true;
        /// <summary>
        /// Also written by CheckActualSizeForPureData. When it is true, the data handler finishes
        /// and requests no further block.
        /// </summary>
        private static bool _bDataEnd = false;
        /// <summary>
        /// The header length reported by IsLoggerDataFileEmpty for the first header reply; the
        /// assembled header is trimmed to this size.
        /// </summary>
        private static int _lengthOfDataHeader = 0;
        private static int _lastSuccessfulBlockBLE = 0;
        /// <summary>
        /// The .dat path for the current Bluetooth download; every data-phase payload is appended
        /// to this file.
        /// </summary>
        private static string _dataFileNameBLE = "";
        /// <summary>
        /// Header blocks are copied into this buffer at their offsets; it is sized to
        /// _bufferSizeForRead.
        /// </summary>
        private static byte[] _bytesHeaderBuffer;
        /// <summary>
        /// Every data-phase payload in arrival order. At the end it becomes RawData and is the
        /// input to ConvertData.
        /// </summary>
        private static List<byte> _dataBLE;
        /// <summary>
        /// Two bytes per parameter, plus one when the series settings report a gap.
        /// </summary>
        private static int _numberOfBytesPerMeasurementBLE;
        /// <summary>
        /// The expected size of the recorded data plus the header, used only as the divisor for the
        /// progress percentage.
        /// </summary>
        private static int _totalBytesBLE;
        /// <summary>
        /// The largest offset that can still hold data, which is the header length plus the bytes
        /// for a full memory. No block beyond it is requested.
        /// </summary>
        private static int _maxOffsetBLE = 0;
        /// <summary>
        /// The block size for the Bluetooth path. GetMemoryBlockSize also uses it for DiverHard
        /// devices that are connected by cable.
        /// </summary>
        const int _bleMemoryBlocksize = 128;
        private BLEDeviceMonitor _bLEDeviceMonitor;
        private Logger _logger { get; set; }
        private DownloadContext _downloadContext { get; set; }

        private CancellationToken _cancellationToken { get; set; }
        public event EventHandler<BLEDownloadCompletedEventArgs> BluetoothDownloadCompleted;
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Resets the shared offset before raising the event, so a handler that starts a new
        /// download begins at block zero.
        /// </summary>
        protected virtual void OnBluetoothDownloadCompleted(BLEDownloadCompletedEventArgs e)
        {
            _offsetBLE = 0;
            BluetoothDownloadCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// Ends a Bluetooth download that gives no data (an empty Diver, or a cancel) with an empty series.
        /// </summary>
        private void OnBluetoothDownloadCompletedWithoutData(bool isCancelled)
        {
            // Parameters is replaced with an empty list when it is null, so subscribers get a
            // series whose parameter list they can enumerate.
            _downloadContext.DataSeries.Parameters = _downloadContext.DataSeries.Parameters ?? new List<Parameter>();
            OnBluetoothDownloadCompleted(new BLEDownloadCompletedEventArgs
            {
                DownloadResult = new DownloadResult
                {
                    DataSeries = _downloadContext.DataSeries,
                    IsCompleted = !isCancelled,
                    IsCancelled = isCancelled
                }
            });
        }

        /// <summary>
        /// Returns as soon as the first header block has been requested. The outcome arrives only
        /// through BluetoothDownloadCompleted, which also reports cancellation and an empty Diver.
        /// </summary>
        public async void DownloadBLE(Logger logger, DownloadContext context, CancellationToken cancellationToken, BLEDeviceMonitor device)
        {
            ReadDataHeaderBLE(device, logger, context, cancellationToken);
        }

        /// <summary>
        /// The serial download. It returns the result directly, with the raw bytes, the .dat name,
        /// the converted series and the graph filled in only when bytes were collected.
        /// </summary>
        public async Task<DownloadResult> Download(Logger logger, DownloadContext context,
                CancellationToken cancellationToken, Baudrate baudRate)
        {
            return await Task.Run(async () =>
            {
                // The file name is fixed once, so all attempts append to the same .dat file.
                string datFileName = await GetDatFileName(context, logger);

                var result = new DownloadResult()
                {
                    DataSeries = context.DataSeries
                };

                int retryCount = 0;
                // Both Ref holders live across attempts. ReadData updates them in place, so a
                // retry continues from the last stored block with the bytes already gathered.
                var lastSuccessfulBlock = new Ref<int>() { Value = 0 };
                var data = new Ref<List<byte>>();
                byte[] dataBuffer = new byte[0];
                // The loop ends after the third attempt or once ReadData has set IsCompleted.
                // ReadData also sets IsCompleted for a cancelled read, which stops further
                // attempts.
                while (retryCount <= MaxRetryCount && !result.IsCompleted)
                {
                    try
                    {
                        dataBuffer = await ReadData(logger, context, result, retryCount, datFileName, cancellationToken, lastSuccessfulBlock, baudRate, data);
                    }
                    catch (CustomBLException ex)
                    {
                        // This exception ends the download at once with its message, with no
                        // further attempt.
                        result.Error = ex.Message;
                        break;
                    }
                    catch (CommunicationException ex)
                    {
                        // Only the last attempt records the error. Earlier attempts log a warning
                        // and try again.
                        if (retryCount >= MaxRetryCount)
                        {
                            Log.Warn(ex, $"Communication error while downloading data, max retry reached");
                            result.Error = ex.Message;
                        }
                        else
                        {
                            Log.Warn(ex, $"Communication error while downloading data, will retry at 9k6 baud");
                        }

                        // on retry always use lowest speed (9k6)
                        baudRate = Baudrate.Bd9600;
                    }
                    catch (Exception ex)
                    {
                        // On the last attempt the error is recorded. The continue still runs the
                        // finally block, which raises retryCount to 3 and so ends the loop.
                        if (retryCount >= MaxRetryCount)
                        {
                            Log.Warn(ex, $"Unknown error while downloading data, max retry reached");
                            result.Error = ex.Message;
                            continue;
                        }

                        Log.Warn(ex, $"Unknown exception while downloading data from the device, will retry");
                    }
                    finally
                    {
                        {
                            // Runs after every attempt, including a successful one, so the COM
                            // port is always closed before the next attempt or the return.
                            // CloseComPort rethrows its own failure, and that exception leaves the
                            // loop.
                            retryCount++;
                            await CloseComPort(logger);
                        }
                    }
                }

                // A cancelled read or an empty header leaves dataBuffer empty, so nothing is
                // converted and the result carries only the error and flags.
                if (dataBuffer.Length > 0)
                {
                    result.RawData = dataBuffer;
                    result.DatFileName = Path.GetFileName(datFileName);

                    await ConvertData(result, dataBuffer);
                    result.Graph = await MapDataSeriesGraph(result.DataSeries, context.Settings);
                }

                return result;
            }, cancellationToken);
        }

        private static async Task ConvertData(DownloadResult result, byte[] data)
        {
            // The parse runs in a fixed order: the settings block, the serial information, the
            // per-parameter settings, the records and then the location. Each step needs the
            // objects built by the earlier ones.
            await Task.Run(async () =>
            {
                var loggerDataFile = new LoggerDataFile(data);
                var dataSeriesSettings = loggerDataFile.ReadDataSeriesSettingInDatFile(); //Step-1
                dataSeriesSettings.CheckTypeIdInSerialInformation();
                var loggerBasic = new LoggerUnchangeableInformation(dataSeriesSettings.SerialInformation); //Step-2
                // One slot per parameter, counted from the serial information. Each slot is read
                // by its index from the .dat bytes.
                var paraList = new LoggerParameter[loggerBasic.NumberOfParameters];

                for (int i = 0; i < loggerBasic.NumberOfParameters; i++) //Step-3
                {
                    paraList[i] = loggerDataFile.ReadLoggerParameterSettingsInDatFile(loggerBasic.TypeID, i);
                    // The parameter ID is the parameter's position, so DataPoint.ParameterId later
                    // matches this index.
                    paraList[i].ParameterID = i;
                }

                loggerDataFile.ReadRecords(dataSeriesSettings, loggerBasic, paraList); //Step-4
                // Only the first element of the returned location pair is used, as the location
                // name.
                var location = loggerDataFile.GetLocationName(); //Step-5, extract the location from the measurements
                var dataSeries = new DiverOffice.BL.DataSeries()
                { 
                    LocationInformation = new DiverOffice.BL.Location(location.Item1, false),
                    ParameterList = new LoggerParameterCollection(paraList),
                    LoggerBasic = loggerBasic,
                    Settings = dataSeriesSettings
                };

                // The business-layer series is copied into the series that the context supplied,
                // so the caller's object receives the converted values.
                await MapDataSeries(result.DataSeries, dataSeries);
            });
        }

        private static async Task MapDataSeries(DataSeries dataSeries, DiverOffice.BL.DataSeries blDataSeries)
        {
            await Task.Run(() =>
            {
                // Logger identity, timing, sampling and reference values are copied one to one
                // from the parsed settings. Compensation status and altitude are cast to int.
                dataSeries.LoggerId = blDataSeries.LoggerBasic.ID;
                dataSeries.CompensationStatusId = (int)blDataSeries.Settings.CompensationStatusID;
                dataSeries.DownloadTime = blDataSeries.Settings.DownloadTime;
                dataSeries.StartTime = blDataSeries.Settings.StartTime;
                dataSeries.EndTime = blDataSeries.Settings.EndTime;
                dataSeries.SampleMode = blDataSeries.Settings.SampleMode;
                dataSeries.SampleRate = blDataSeries.Settings.SampleRate;
                dataSeries.SampleRateValue = blDataSeries.Settings.SampleRateValue;
                dataSeries.SampleRateUnit = blDataSeries.Settings.SampleRateUnit;
                dataSeries.SerialInformation = blDataSeries.Settings.SerialInformation;
                dataSeries.InstrumentNumber = blDataSeries.Settings.InstrumentNumber;
                dataSeries.MasterLevel = blDataSeries.Settings.Master.Value;
                dataSeries.MasterUnit = blDataSeries.Settings.Master.ExportUnit;
                dataSeries.Altitude = (int)blDataSeries.Settings.Altitude.Value;
                dataSeries.AltitudeUnit = blDataSeries.Settings.Altitude.ExportUnit;

                // Adds the record count of every parameter on top of whatever DataLength already
                // holds. For example, two parameters with 100 records each add 200.
                foreach (var parameter in blDataSeries.ParameterList.LoggerParameters.Values)
                    dataSeries.DataLength += parameter.Records.Count;

                // Builds the domain parameters from the parsed ones, with the unit, reference and
                // range taken from the original reference and range and with the chart settings
                // cast to their domain types.
                dataSeries.Parameters = blDataSeries.ParameterList.LoggerParameters.Values.Select(p =>
                {
                    var parameter = new Parameter
                    {
                        Id = p.ParameterID,
                        DataSeriesId = dataSeries.Id,
                        ParameterTypeId = (int)p.ParameterType,
                        Name = p.ParameterName,
                        ParameterUnit = p.OriginalReference.ExportUnit,
                        Reference = p.OriginalReference.Value,
                        Range = p.OriginalRange.Value,

                        AxisId = (int)p.ChartAxisID,
                        ChartTypeId = (int)p.ChartTypeID,
                        ChartMaxValue = (float)p.ChartMaxValue.Value,
                        ChartMinValue = (float)p.ChartMinValue.Value,
                        ChartSeriesColor = p.ChartSeriesColor,

                        ChartAxisAutoscale = p.AxisAutoscale,
                        ChartAxisInverted = p.AxisInverted,

                        DataPoints = p.Records.Records.Values.Select(r =>
                        {
                            // Each record becomes one data point that carries its parameter's ID
                            // and export unit. Values and correction factors are narrowed to
                            // float, and IsDeleted always starts false.
                            var dataPoint = new DataPoint
                            {
                                ParameterId = p.ParameterID,
                                DataSeriesId = dataSeries.Id,
                                ParameterValue = (float)r.CurrentValue,
                                ParameterTime = r.DateTime,
                                IsDeleted = false,
                                IsResampled = r.Resampled,
                                IsQaqCd = r.QAQCd,
                                Comments = r.Comments,
                                CommentsForApprove = r.CommentsForApprove,
                                CorrectionValue = (float)r.CorrectionFactor,
                                Serialnumber = r.SerialNumber,
                                ParameterUnit = p.OriginalReference.ExportUnit
                            };

                            return dataPoint;
                        }).ToList()
                    };

                    return parameter;
                }).ToList();
            });
        }

        /// <summary>
        /// A reduced copy of the series for charting: the series-level fields, the application's
        /// pressure, temperature and conductivity units, and for each parameter its points with
        /// time, value and unit.
        /// </summary>
        private static async Task<DataSeriesGraph> MapDataSeriesGraph(DataSeries dataSeries, ApplicationSettings settings)
        {
            return await Task.Run(() =>
            {
                var graph = new DataSeriesGraph
                {
                    Id = dataSeries.Id,
                    LocationId = dataSeries.LocationId,
                    DownloadTime = dataSeries.DownloadTime,
                    StartTime = dataSeries.StartTime,
                    EndTime = dataSeries.EndTime,
                    SampleMode = dataSeries.SampleMode,
                    SampleRate = dataSeries.SampleRate,
                    SampleRateValue = dataSeries.SampleRateValue,
                    SampleRateUnit = dataSeries.SampleRateUnit,
                    Altitude = dataSeries.Altitude,
                    AltitudeUnit = dataSeries.AltitudeUnit,

                    ApplicationPressureUnit = settings.PressureUnitExportName,
                    ApplicationTemperatureUnit = settings.TemperatureUnitExportName,
                    ApplicationConductivityUnit = settings.ConductivityUnitExportName,

                    Parameters = dataSeries.Parameters.Select(p => new ParameterGraph
                    {
                        ParameterUnit = p.ParameterUnit,
                        ParameterTypeId = p.ParameterTypeId,
                        DataPoints = p.DataPoints.Select(x => new DataPointGraph
                        {
                            Id = x.Id,
                            DataSeriesId = dataSeries.Id,
                            ParameterId = p.Id,
                            ParameterTime = x.ParameterTime,
                            ParameterTypeId = x.ParameterTypeId,
                            ParameterUnit = x.ParameterUnit,
                            ParameterValue = x.ParameterValue
                        }).ToList()
                    }).ToList()
                };

                return graph;
            });
        }

        /// <summary>
        /// The second Bluetooth phase, started by the header handler with the trimmed header. After
        /// a short wait and a cancellation check, it parses the header, sizes the read and requests
        /// the first data block.
        /// </summary>
        private async void ReadDataBLE(byte[] dataHeader, Logger logger, DownloadContext context, CancellationToken cancellationToken, BLEDeviceMonitor device)
        {
            await Task.Delay(50);
            if (cancellationToken.IsCancellationRequested)
            {
                OnBluetoothDownloadCompletedWithoutData(true);
                return;
            }

            _lastSuccessfulBlockBLE = 0;
            if (dataHeader.Length < MinHeaderLength)
            {
                return;
            }

            // Chosen only after the header has arrived, so a download that is cancelled earlier
            // creates no file name.
            _dataFileNameBLE = await GetDatFileName(context, logger);

            if (_lastSuccessfulBlockBLE == 0)
            {
                _dataBLE = new List<byte>();
            }

            LoggerDataFile loggerDataFile = new LoggerDataFile(dataHeader);
            DataSeriesSettings dataSeriesSettings = loggerDataFile.ReadDataSeriesSettingInDatFile();
            logger.StartDateTime = dataSeriesSettings.StartTime;
            // When the stored location equals the fixed marker string, the real name is read from
            // the device. On this path it replaces the name in the settings object only.
            var hasSpecialLocationName = await HasSpecialLocationName(dataSeriesSettings.Location);
            if (hasSpecialLocationName)
            {
                dataSeriesSettings.Location = await GetSpecialLocationName(logger, DataDownloadMethod.Automatic);
            }

            dataSeriesSettings.CheckTypeIdInSerialInformation(logger.TypeID);

            LoggerUnchangeableInformation loggerBasic = new LoggerUnchangeableInformation(dataSeriesSettings.SerialInformation);
            // For example, three parameters give 6 bytes per measurement, or 7 when HasGap is
            // true.
            _numberOfBytesPerMeasurementBLE = dataSeriesSettings.HasGap() == false ? loggerBasic.NumberOfParameters * 2 : loggerBasic.NumberOfParameters * 2 + 1;
            int capacity = logger.Capacity;
            int measurementCount = capacity - logger.MemoryLeft;
            // For example, 6 bytes per measurement, capacity 1000 and MemoryLeft 400 give 600
            // measurements. With a 150-byte header this is 3600 + 150 = 3750 bytes.
            _totalBytesBLE = _numberOfBytesPerMeasurementBLE * measurementCount + dataHeader.Length;
            // With the same numbers, the limit is 150 + 6 × 1000 = 6150.
            _maxOffsetBLE = dataHeader.Length + _numberOfBytesPerMeasurementBLE * capacity;
            _offsetBLE = 0;
            _offsetDataBLE = 0;

            // These are stored because the data handler is an event callback and reads everything
            // it needs from fields.
            _bLEDeviceMonitor = device;
            _logger = logger;
            _downloadContext = context;
            _cancellationToken = cancellationToken;

            // The handler is attached before the first request is sent, so the first reply cannot
            // be missed.
            device.DiverDataDownloaded += DiverDataDownloadHandler;
            // Cancelling the token detaches the handler and raises completion as cancelled, even
            // when no reply is pending.
            _cancellationToken.Register(() =>
            {
                device.DiverDataDownloaded -= DiverDataDownloadHandler;
                OnBluetoothDownloadCompletedWithoutData(true);
            });
            // Setting IsDataDownload and OffSet on the monitor precedes the request. Replies to
            // this request are then delivered through DiverDataDownloaded.
            device.IsDataDownload = true;
            device.OffSet = _offsetBLE;
            SendCommandForDownload(device, _offsetDataBLE);
        }

        private async void DiverDataDownloadHandler(object sender, DiverDataDownloadedEventArgs e)
        {
            // Handled off the monitor's notification thread, which holds its reply lock until this returns: the next
            // block is requested below and its reply must not wait for that lock.
            await Task.Yield();
            // Set from the progress callback or the token. It decides whether the device is
            // disconnected and whether the next block is requested.
            bool cancel = false;
            LoggerCommand loggerCommand = new LoggerCommand();
            // This is the same command that SendCommandForDownload sent for this offset, built
            // only to learn where the payload starts in the reply and how long it is. The offset
            // is written as five uppercase hex digits, for example 256 as 00100.
            loggerCommand.Construct("M80", $"{_offsetBLE:X5}");
            int pureDataOffSet = loggerCommand.PureDataOffset;
            // Returns the usable payload size and sets _bDataEnd and _bDataOk. The last argument
            // marks the reply for offset 0.
            int actualSizeForPureData = Utility.CheckActualSizeForPureData(e.DiverData, loggerCommand.PureDataOffset, loggerCommand.PureDataLength, out _bDataEnd, out _bDataOk, _offsetBLE == 0);
            byte[] pureBytes = new byte[actualSizeForPureData];
            Array.Copy(e.DiverData, pureDataOffSet, pureBytes, 0, actualSizeForPureData);
            _dataBLE.AddRange(pureBytes);
            // Each block is appended to the .dat file as it arrives, so the file grows with the
            // download.
            await WriteToDatFile(pureBytes, _dataFileNameBLE);
            
            if (_bDataEnd)
            {
                //signal device data was totally read, stop reading next block 
                _bLEDeviceMonitor.DiverDataDownloaded -= DiverDataDownloadHandler;
                _lastSuccessfulBlockBLE = _offsetBLE;
                _downloadContext.ProgressNotify.Invoke(100);
                var result = new DownloadResult
                {
                    DataSeries = _downloadContext.DataSeries,
                    IsCompleted = true,
                };

                // Conversion and the graph are built only when bytes were collected. Otherwise the
                // completed result carries just the series from the context.
                if (_dataBLE != null && _dataBLE.Count > 0)
                {
                    result.RawData = _dataBLE.ToArray();
                    result.DatFileName = Path.GetFileName(_dataFileNameBLE);
                    await ConvertData(result, _dataBLE.ToArray());
                    result.Graph = await MapDataSeriesGraph(result.DataSeries, _downloadContext.Settings);
                }

                BLEDownloadCompletedEventArgs args = new BLEDownloadCompletedEventArgs()
                {
                    DownloadResult = result,
                };
                OnBluetoothDownloadCompleted(args);
            }
            else
            {
                // Progress counts the offset of the next block against the total. For example, 256
                // × 100 / 3750 gives 6 percent, and values over 100 are capped.
                _lastSuccessfulBlockBLE = _offsetBLE;
                _offsetBLE += _bleMemoryBlocksize;
                int result = _offsetBLE * 100 / _totalBytesBLE;
                if (result > 100)
                {
                    result = 100;
                }
                // ProgressNotify returns true when the receiver asks to stop, and the token is
                // checked as well.
                cancel = _downloadContext.ProgressNotify.Invoke(result) || _cancellationToken.IsCancellationRequested;

                if (cancel)
                {
                    // cancel requested
                    await _bLEDeviceMonitor.DisconnectAsync();
                }
            }

            // The next block is requested only while the end has not been seen, nothing has
            // cancelled, and the offset stays within _maxOffsetBLE.
            if (!_bDataEnd && !cancel && _offsetBLE <= _maxOffsetBLE)
            {
                SendCommandForDownload(_bLEDeviceMonitor, _offsetBLE);
            }
        }

        /// <summary>
        /// One serial attempt. It reads the header, then reads data blocks from the end of the
        /// header or from after lastSuccessfulBlock, appending each block to the .dat file and to
        /// data. It returns the collected bytes, or an empty array on an empty header or a cancel.
        /// </summary>
        private static async Task<byte[]> ReadData(Logger logger, DownloadContext context,
                DownloadResult result, int retryCount, string datFileName, CancellationToken cancellationToken,
                Ref<int> lastSuccessfulBlock, Baudrate baudRate, Ref<List<byte>> data)
        {
            return await Task.Run(async () =>
            {
                // The device is queried for its block size and set to automatic download, and each
                // of these calls opens and closes its own connection.
                var memoryBlockSize = await GetMemoryBlockSize(logger);
                await SetDataDownloadMethod(logger, DataDownloadMethod.Automatic);

                byte[] dataHeader = await ReadDataHeader(logger, memoryBlockSize);
                if (dataHeader.Length < MinHeaderLength)
                {
                    return new byte[0];
                }

                // Before any block has been stored, the .dat file is rebuilt from scratch with the
                // header, and data is seeded with the same bytes.
                if (lastSuccessfulBlock.Value == 0)
                {
                    File.Delete(datFileName);
                    await WriteToDatFile(dataHeader, datFileName);
                    data.Value = new List<byte>(dataHeader);
                }

                try
                {
                    var loggerDataFile = new LoggerDataFile(dataHeader);
                    DataSeriesSettings dataSeriesSettings = loggerDataFile.ReadDataSeriesSettingInDatFile();
                    logger.StartDateTime = dataSeriesSettings.StartTime;
                    var hasSpecialLocationName = await HasSpecialLocationName(dataSeriesSettings.Location);
                    if (hasSpecialLocationName)
                    {
                        dataSeriesSettings.Location = await GetSpecialLocationName(logger, DataDownloadMethod.Automatic);
                    }

                    dataSeriesSettings.CheckTypeIdInSerialInformation(logger.TypeID);

                    LoggerUnchangeableInformation loggerBasic =
                        new LoggerUnchangeableInformation(dataSeriesSettings.SerialInformation);
                    // Data starts right after the header. This offset is used only when the
                    // attempt is not resuming.
                    int offset = dataHeader.Length;
                    int numberOfBytesPerMeasurement = dataSeriesSettings.HasGap() == false
                        ? loggerBasic.NumberOfParameters * 2
                        : loggerBasic.NumberOfParameters * 2 + 1;
                    int capacity = logger.Capacity;
                    int measurementCount = capacity - logger.MemoryLeft;
                    // Unlike the Bluetooth total, this excludes the header. The header length is
                    // added back where the percentage is computed.
                    int totalBytes = numberOfBytesPerMeasurement * measurementCount;
                    int maxOffset = dataHeader.Length + numberOfBytesPerMeasurement * capacity;

                    await ConnectToDiverForDataDownload(logger, baudRate);

                    bool dataEnd = false;
                    // do nothing if no data was ever recorded
                    if (totalBytes == 0)
                    {
                        dataEnd = true;
                    }
                    else
                    {
                        byte[] dataBytes;
                        int dataLength;

                        if (lastSuccessfulBlock.Value != 0)
                        {
                            // A retry resumes at the block after the last one that was stored.
                            offset = lastSuccessfulBlock.Value + memoryBlockSize;
                        }
                        else
                        {
                            // The first read starts at the block that contains the end of the
                            // header. For example, a 150-byte header with 64-byte blocks starts
                            // the read at 128; the first 22 bytes are skipped and the remaining 42
                            // are kept, and the next read starts at 192.
                            int previousBlockOffset = offset / memoryBlockSize * memoryBlockSize;
                            logger.GetLoggerData(memoryBlockSize, out dataBytes, previousBlockOffset, out dataLength,
                                out dataEnd);
                            int beforeDataLength = dataLength - (offset - previousBlockOffset);
                            byte[] currentDataLength = new byte[beforeDataLength];
                            Buffer.BlockCopy(dataBytes, offset - previousBlockOffset, currentDataLength, 0,
                                beforeDataLength);
                            data.Value.AddRange(currentDataLength);
                            await WriteToDatFile(currentDataLength, datFileName);

                            offset = previousBlockOffset + memoryBlockSize;
                            // if all the data was downloaded with the previous block - deem it completed already
                            if (dataEnd)
                            {
                                // When that block already held the end, lastSuccessfulBlock is set
                                // so that a retry resumes past it.
                                lastSuccessfulBlock.Value = offset;
                            }
                        }

                        bool cancel = false;
                        while (!dataEnd && !cancel && offset <= maxOffset)
                        {
                            // try to detect actual data end if end command was not found
                            if (!logger.GetLoggerData(memoryBlockSize, out dataBytes, offset, out dataLength, out dataEnd))
                            {
                                var maxValueIndex = Array.IndexOf(dataBytes, byte.MaxValue);
                                dataLength = maxValueIndex - (offset + maxValueIndex - dataHeader.Length) % numberOfBytesPerMeasurement;

                                dataBytes[dataLength] = LoggerCommand.DataEndByte;
                                dataBytes = dataBytes.SubArray(0, dataLength + 1);
                                dataEnd = true;
                            }

                            data.Value.AddRange(dataBytes);
                            await WriteToDatFile(dataBytes, datFileName);

                            // The block is recorded as stored only after it has been added to data
                            // and the file, so a retry neither skips it nor repeats it.
                            lastSuccessfulBlock.Value = offset;
                            offset += memoryBlockSize;
                            // For example, an offset of 1024 against 3600 data bytes plus a
                            // 150-byte header gives 27 percent, capped at 100.
                            var percent = offset * 100 / (totalBytes + dataHeader.Length);
                            if (percent > 100)
                            {
                                percent = 100;
                            }

                            cancel = context.ProgressNotify.Invoke(percent) || cancellationToken.IsCancellationRequested;
                            if (cancel)
                            {
                                break;
                            }
                        }

                        // The read is marked completed even when it was cancelled, so Download
                        // makes no further attempt. The empty array returned on a cancel means
                        // nothing is converted.
                        result.IsCompleted = true;
                        if (cancel)
                        {
                            return new byte[0];
                        }

                        context.ProgressNotify.Invoke(100);
                    }

                    // write special location name (if there is one) to the end of the dat file
                    if (hasSpecialLocationName)
                    {
                        var locationBytes = Encoding.UTF8.GetBytes(dataSeriesSettings.Location);
                        data.Value.AddRange(locationBytes);
                        await WriteToDatFile(locationBytes, datFileName);
                    }

                    // Only the first attempt of a logger with no recorded measurements appends
                    // this single byte.
                    if (totalBytes == 0 && retryCount == 0)
                    {
                        byte[] EOF = { 253 };
                        await WriteToDatFile(EOF, datFileName);
                        data.Value.AddRange(EOF);
                        result.IsCompleted = true;
                    }
                }
                catch
                {
                    throw;
                }

                // This is reached only without an exception. On an exception, Download's finally
                // block closes the port through CloseComPort instead.
                await DisconnectFromDiverForDataDownload(logger);

                return data.Value.ToArray();
            }, cancellationToken);
        }

        /// <summary>
        /// Builds the .dat path in a DAT folder under the project folder and creates the folder
        /// when it is missing. The name is the trimmed location, the current time as yyMMddHHmmss
        /// and the serial number, joined by underscores.
        /// </summary>
        private static async Task<string> GetDatFileName(DownloadContext context, Logger logger)
        {
            return await Task.Run(() =>
            {                
                string dataFolder = Path.Combine(context.CurrentProjectFolder, "DAT");
                if (!Directory.Exists(dataFolder))
                {
                    Directory.CreateDirectory(dataFolder);
                    Log.Info($"Create new datFolder: {dataFolder}");
                    return Path.Combine(dataFolder, string.Format("{0}_{1:yyMMddHHmmss}_{2}.DAT", logger.Location.Trim(), DateTime.Now, logger.SerialNumber));
                }
                Log.Info($"Use existing datFolder: {dataFolder}");
                return Path.Combine(dataFolder, string.Format("{0}_{1:yyMMddHHmmss}_{2}.DAT", logger.Location.Trim(), DateTime.Now, logger.SerialNumber));
            });
        }

        /// <summary>
        /// Appends the bytes to the file, creating it when needed. A null array is logged and
        /// skipped, and a write failure is logged without being rethrown, so the download continues
        /// even when the file is incomplete.
        /// </summary>
        private static async Task WriteToDatFile(byte[] rawData, string fileName)
        {
            await Task.Run(() =>
            {
                if (rawData == null)
                {
                    Log.Error($"Trying to write empty raw diver data to a file: {fileName}");
                    return;
                }
                try
                {
                    using (var fileStream = new FileStream(fileName, FileMode.Append, FileAccess.Write))
                    {
                        using (var bw = new BinaryWriter(fileStream))
                        {
                            bw.Write(rawData);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error writing raw diver data to a file {fileName}");
                }
            });
        }

        /// <summary>
        /// Requests one block at the given offset. The reply arrives through the monitor's header
        /// or data event, depending on the monitor's mode.
        /// </summary>
        private async static void SendCommandForDownload(BLEDeviceMonitor device, int offset)
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("M80", $"{offset:X5}");
            device.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// The first Bluetooth phase. It stores the shared context, waits, checks for a cancel,
        /// attaches the header handler and requests block zero.
        /// </summary>
        private async void ReadDataHeaderBLE(BLEDeviceMonitor device, Logger logger, DownloadContext context, CancellationToken cancellationToken)
        {
            _offsetBLE = 0;
            _bLEDeviceMonitor = device;
            _logger = logger;
            _downloadContext = context;
            _cancellationToken = cancellationToken;
            await Task.Delay(200);
            if (cancellationToken.IsCancellationRequested)
            {
                OnBluetoothDownloadCompletedWithoutData(true);
                return;
            }

            _bLEDeviceMonitor.DiverHeaderDownloaded += DiverHeaderDownloadHandler;
            SendCommandForDownload(device, _offsetBLE);
        }

        /// <summary>
        /// Handles one header reply. The first reply gives the header length; later replies are
        /// copied into _bytesHeaderBuffer until it is full, and then the data phase starts.
        /// </summary>
        private async void DiverHeaderDownloadHandler(object sender, DiverHeaderDownloadedEventArgs e)
        {
            await Task.Delay(150);
            if (_cancellationToken.IsCancellationRequested)
            {
                _bLEDeviceMonitor.DiverHeaderDownloaded -= DiverHeaderDownloadHandler;
                OnBluetoothDownloadCompletedWithoutData(true);
                return;
            }

            LoggerCommand loggerCommand = new LoggerCommand();
            loggerCommand.Construct("M80", $"{_offsetBLE:X5}");
            int pureDataOffSet = loggerCommand.PureDataOffset;
            int actualSizeForPureData = Utility.CheckActualSizeForPureData(e.HeaderData, loggerCommand.PureDataOffset, loggerCommand.PureDataLength, out _bDataEnd, out _bDataOk, _offsetBLE == 0);
            byte[] pureBytes = new byte[actualSizeForPureData];
            Array.Copy(e.HeaderData, pureDataOffSet, pureBytes, 0, actualSizeForPureData);
            // Only the reply for offset 0 can report an empty Diver, which completes the download
            // as not cancelled and with no data.
            if (_offsetBLE == 0)
            {
                LoggerDataFile loggerDataFile = new LoggerDataFile(pureBytes);
                bool empty = loggerDataFile.IsLoggerDataFileEmpty(out _lengthOfDataHeader);
                if (empty)
                {
                    _bLEDeviceMonitor.DiverHeaderDownloaded -= DiverHeaderDownloadHandler;
                    OnBluetoothDownloadCompletedWithoutData(false);
                    return;
                }
                // For example, a 150-byte header gives (150 + 127) / 128 × 128 = 256, so blocks 0
                // and 128 fill the buffer.
                _bufferSizeForRead = (_lengthOfDataHeader + _bleMemoryBlocksize - 1) / _bleMemoryBlocksize * _bleMemoryBlocksize;
                _bytesHeaderBuffer = new byte[_bufferSizeForRead];
                Array.Copy(pureBytes, 0, _bytesHeaderBuffer, _offsetBLE, _bleMemoryBlocksize);
            }
            // The buffer is still short: the block is copied in at its offset and the next one is
            // requested. Continuing the example, the reply that arrives once _offsetBLE reaches
            // 256 ends the header phase.
            if (_offsetBLE < _bufferSizeForRead)
            {
                Array.Copy(pureBytes, 0, _bytesHeaderBuffer, _offsetBLE, actualSizeForPureData);
                _offsetBLE += _bleMemoryBlocksize;
                SendCommandForDownload(_bLEDeviceMonitor, _offsetBLE);
            }
            else
            {
                _bLEDeviceMonitor.DiverHeaderDownloaded -= DiverHeaderDownloadHandler;
                // The buffer is trimmed to the real header length before being handed to
                // ReadDataBLE.
                byte[] dataHeader = new byte[_lengthOfDataHeader];
                System.Buffer.BlockCopy(_bytesHeaderBuffer, 0, dataHeader, 0, _lengthOfDataHeader);
                ReadDataBLE(dataHeader, _logger, _downloadContext, _cancellationToken, _bLEDeviceMonitor);
            }
        }

        /// <summary>
        /// Reads the header over its own connection. It returns an empty array when the file on the
        /// device is empty, otherwise exactly the header bytes. The connection is closed whether or
        /// not the read succeeds.
        /// </summary>
        private static async Task<byte[]> ReadDataHeader(Logger logger, int memoryBlockSize)
        {
            return await Task.Run(() =>
            {
                int offset = 0;
                byte[] headerBytes = new byte[0];

                try
                {
                    logger.Connect();

                    byte[] dataHeaderForInfo;
                    int dataLengthForInfo;
                    bool dataEnd;

                    // Block zero is enough to learn whether the file is empty and how long its
                    // header is.
                    logger.GetLoggerData(memoryBlockSize, out dataHeaderForInfo, offset, out dataLengthForInfo, out dataEnd);

                    var loggerDataFile = new LoggerDataFile(dataHeaderForInfo);
                    if (loggerDataFile.IsLoggerDataFileEmpty(out int lengthOfDataHeader))
                    {
                        return headerBytes;
                    }

                    // The header length is rounded up to whole blocks, and the loop reads from the
                    // second block until that size is reached.
                    int fileLength = (lengthOfDataHeader + memoryBlockSize - 1) / memoryBlockSize * memoryBlockSize;
                    byte[] dataHeader = new byte[fileLength];
                    Array.Copy(dataHeaderForInfo, 0, dataHeader, offset, memoryBlockSize);
                    offset += memoryBlockSize;
                    while (offset < fileLength)
                    {
                        logger.GetLoggerData(memoryBlockSize, out dataHeaderForInfo, offset, out dataLengthForInfo, out dataEnd);
                        Array.Copy(dataHeaderForInfo, 0, dataHeader, offset, dataLengthForInfo);
                        offset += memoryBlockSize;
                    }

                    headerBytes = new byte[lengthOfDataHeader];
                    Buffer.BlockCopy(dataHeader, 0, headerBytes, 0, lengthOfDataHeader);
                }
                finally
                {
                    logger.Disconnect();
                }
                return headerBytes; 
            });
        }

        /// <summary>
        /// Connects with the default timeout and asks for the requested baud rate. When the device
        /// settles on 19200, it reconnects with the minimum timeout and verifies that link. The
        /// reassigned baudRate is local, so the caller's value is unchanged.
        /// </summary>
        private static async Task ConnectToDiverForDataDownload(Logger logger, Baudrate baudRate)
        {
            await Task.Run(async () =>
            {
                logger.ComportTimeout = logger.DefaultReadingUnitSerialPortTimeOut;
                logger.Connect();
                baudRate = logger.SetBaudRate(baudRate, logger.FirmwareVersion);
                if (baudRate == Baudrate.Bd19200)
                {
                    logger.Disconnect();
                    logger.ComportTimeout = logger.MinimumReadingUnitSerialPortTimeout;
                    logger.ConnectForDataDownload(baudRate);
                    await Test19K2BaudRate(logger);
                }
            });
        }

        /// <summary>
        /// A serial number read serves as the link check. If it fails, the connection is reopened
        /// at 9600.
        /// </summary>
        private static async Task Test19K2BaudRate(Logger logger)
        {
            await Task.Run(() =>
            {
                try
                {
                    logger.GetSerialNumber();
                }
                catch (Exception)
                {
                    logger.Disconnect();
                    logger.ConnectForDataDownload(Baudrate.Bd9600);
                }
            });
        }

        /// <summary>
        /// The baud rate is set back to 9600 before disconnecting. A failure there is logged and
        /// rethrown, and the port is closed in either case.
        /// </summary>
        private static async Task DisconnectFromDiverForDataDownload(Logger logger)
        {
            await Task.Run(() =>
            {
                try
                {
                    logger.SetBaudRate(Baudrate.Bd9600, logger.FirmwareVersion);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error setting baud rate");
                    throw;
                }
                finally
                {
                    logger.Disconnect();
                }
            });
        }

        /// <summary>
        /// The default is 64. DiverHard uses _bleMemoryBlocksize, and UnitSoft returns 64 at once
        /// without the TypeID check. Any device reaching the TypeID check with a value of 19 or
        /// more uses 256, so a DiverHard with TypeID 20 gets 256.
        /// </summary>
        private static async Task<int> GetMemoryBlockSize(Logger logger)
        {
            return await Task.Run(() =>
            {
                int memoryBlockSize = 64;
                switch (logger.ConnectedDevice)
                {
                    case TypeOfConnectedDevice.DiverHard:
                        memoryBlockSize = _bleMemoryBlocksize;
                        break;
                    case TypeOfConnectedDevice.UnitSoft:
                        memoryBlockSize = 64;
                        return memoryBlockSize;
                }
                if (logger.TypeID >= 19)
                {
                    memoryBlockSize = 256;
                }
                return memoryBlockSize;
            });
        }

        /// <summary>
        /// True only when the trimmed location equals the fixed marker string exactly. Callers then
        /// read the real name from the device.
        /// </summary>
        private static async Task<bool> HasSpecialLocationName(string location)
        {
            return await Task.Run(() =>
            {
                return location.Trim().Equals("þþþþþþþþþþþþþþþþþþþþ");
            });
        }

        /// <summary>
        /// Opens its own connection for the read and always closes it again.
        /// </summary>
        private static async Task<string> GetSpecialLocationName(Logger logger, DataDownloadMethod dataDownloadMethod)
        {
            return await Task.Run(() =>
            {
                try
                {
                    logger.Connect();
                    return logger.ReadSpecialLocationForDATHead(dataDownloadMethod);
                }
                finally
                {
                    logger.Disconnect();
                }
            });
        }

        /// <summary>
        /// Opens its own connection, so ReadData calls this before ReadDataHeader connects again.
        /// </summary>
        private static async Task SetDataDownloadMethod(Logger logger, DataDownloadMethod dataDownloadMethod)
        {
            await Task.Run(() =>
            {
                try
                {
                    logger.Connect();
                    logger.SetDataDownloadMethod(dataDownloadMethod);
                }
                finally
                {
                    logger.Disconnect();
                }
            });
        }

        /// <summary>
        /// A failure to disconnect is logged and rethrown. Because Download calls this from its
        /// finally block, that exception ends the retry loop.
        /// </summary>
        private static async Task CloseComPort(Logger logger)
        {
            await Task.Run(() =>
            {
                try
                {
                    logger.Disconnect();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error closing COM port");
                    throw;
                }
            });
        }
    }
}
