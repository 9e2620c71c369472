/*
 * Talks to a logger over a Bluetooth LE serial characteristic. ConnectAsync opens the device,
 * finds one service and one characteristic by fixed UUIDs, writes an opening byte and subscribes
 * to notifications, then starts a PnP watcher that writes the notification setting again when a
 * device container reports it is connected. Each command goes through SendValueToCharacteristic,
 * which writes the bytes and blocks on a shared AutoResetEvent. Replies arrive in
 * Charac_ValueChanged, are length- and checksum-checked, and ParseResponse stores the payload in
 * DiverSettings or DiverConnectionStatus, or raises a download event, before setting that event to
 * release the sender. Commands therefore run strictly one at a time, and the settings batch must
 * run before actual-data reads because the channel count it stores picks later command strings.
 */
namespace DiverField.BLECommunicator
{
    using DiverField.BLEAdapter.Events;
    using DiverField.BLEAdapter.Schema;
    using DiverOffice.BL;
    using DiverOffice.BLEAdapter.Schema;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Windows.Devices.Bluetooth;
    using Windows.Devices.Bluetooth.GenericAttributeProfile;
    using Windows.Devices.Enumeration.Pnp;
    using Windows.Foundation;
    using Windows.Storage.Streams;

    public partial class BLEDeviceMonitor
    {
        #region Variables
        /// <summary>
        /// Milliseconds that SendValueToCharacteristic waits for one reply before it writes the
        /// command again.
        /// </summary>
        private const int BLESerialTimeOut = 1000;

        /// <summary>
        /// Handshake between sender and receiver: ParseResponse sets it once a reply is handled,
        /// and SendValueToCharacteristic waits on it. It also serves as the lock object in
        /// Charac_ValueChanged and Handle_e1Response, so parsing a reply and updating the status
        /// never overlap.
        /// </summary>
        private AutoResetEvent _autoResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Null whenever no connection is open; IsConnected, DisconnectAsync and every DeviceId
        /// read depend on it.
        /// </summary>
        private BluetoothLEDevice _diverLinkDevice;

        /// <summary>
        /// The one characteristic used both to write commands and to receive replies as
        /// notifications. DisconnectAsync sets it back to null.
        /// </summary>
        private GattCharacteristic _tx_charac;

        /// <summary>
        /// Created by StartDeviceConnectionWatcher; stopped and cleared on disconnect or once
        /// notifications are re-enabled after a reconnect.
        /// </summary>
        private PnpObjectWatcher _watcher;

        /// <summary>
        /// Minimum notification length, in bytes, that Charac_ValueChanged accepts. It is set per
        /// command just before the write, so shorter packets are dropped and the sender keeps
        /// waiting.
        /// </summary>
        private int _expectedDataLength = 0;

        /// <summary>
        /// GetDeviceServicesAsync appends to this list on each connect, and only DisconnectAsync
        /// replaces it with an empty one. Repeated connects without a disconnect therefore
        /// accumulate entries.
        /// </summary>
        private List<BluetoothAttribute> _serviceCollection = new List<BluetoothAttribute>();

        /// <summary>
        /// True while Charac_ValueChanged is attached to _tx_charac. AddValueChangedHandler checks
        /// it to avoid a double subscription, and ConnectToUartServiceCharacteristic uses it to
        /// decide whether to subscribe or unsubscribe.
        /// </summary>
        private bool subscribedForNotifications = false;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the Diver Settings from the Diver Logger via Bluetooth.
        /// </summary>
        public DiverSettingsResponse DiverSettings { get; private set; } = new DiverSettingsResponse();

        /// <summary>
        /// Gets the Diver Settings for making a Baro Link via Bluetooth.
        /// </summary>
        public DiverSettingsResponse BaroLinkSettings { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a Diver Logger is connected via Bluetooth.
        /// </summary>
        public bool IsConnected => _diverLinkDevice != null && _diverLinkDevice.ConnectionStatus == BluetoothConnectionStatus.Connected;

        /// <summary>
        /// Gets or sets if data is being donawloaded from the Diver Logger via Bluetooth.
        /// </summary>
        public bool IsDataDownload { get; set; }

        /// <summary>
        /// Gets or sets SIP Offset.
        /// </summary>
        public int OffSet { get; set; }

        /// <summary>
        /// Gets the Diver connection status from bluetooth.
        /// </summary>
        public DiverConnectedEventArgs DiverConnectionStatus { get; private set; } = new DiverConnectedEventArgs();
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the Diver Logger's Bluetooth Connection Status changes.
        /// </summary>
        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Occurs when the Diver Logger responds to a Diver Connected status via Bluetooth.
        /// </summary>
        public event EventHandler<DiverConnectedEventArgs> DiverConnected;

        /// <summary>
        /// Occurs when the Diver Logger Actual Data is downloaded via Bluetooth.
        /// </summary>
        public event EventHandler<DiverActualDataDownloadedEventArgs> DiverActualDataDownloaded;

        /// <summary>
        /// Occurs when the Baro Logger Actual Data is downloaded via Bluetooth.
        /// </summary>
        public event EventHandler<DiverActualDataDownloadedEventArgs> ActualBaroPressureDataDownloaded;

        /// <summary>
        /// Occurs when the Diver Logger responds to a query for Header Data for all Readouts via Bluetooth.
        /// </summary>
        public event EventHandler<DiverHeaderDownloadedEventArgs> DiverHeaderDownloaded;

        /// <summary>
        /// Occurs when the Diver Logger responds to a query for all readouts on the Diver Logger via Bluetooth.
        /// </summary>
        public event EventHandler<DiverDataDownloadedEventArgs> DiverDataDownloaded;

        /// <summary>
        /// Occurs when a deviceConnection is updated.
        /// </summary>
        public event EventHandler<DeviceConnectionUpdatedEventArgs> DeviceConnectionUpdated;
        #endregion

        #region Protected Methods
        protected virtual void OnDeviceConnectionUpdated(DeviceConnectionUpdatedEventArgs e)
        {
            this.DeviceConnectionUpdated?.Invoke(this, e);
        }

        protected virtual void OnConnectionStatusChanged(ConnectionStatusChangedEventArgs e)
        {
            this.ConnectionStatusChanged?.Invoke(this, e);
        }

        protected virtual void OnDiverConnected(DiverConnectedEventArgs e)
        {
            this.DiverConnected?.Invoke(this, e);
        }

        protected virtual void OnActualDataDownloaded(DiverActualDataDownloadedEventArgs e)
        {
            this.DiverActualDataDownloaded?.Invoke(this, e);
        }

        protected virtual void OnHeaderDataDownloaded(DiverHeaderDownloadedEventArgs e)
        {
            this.DiverHeaderDownloaded?.Invoke(this, e);
        }

        protected virtual void OnDiverDataDownloaded(DiverDataDownloadedEventArgs e)
        {
            this.DiverDataDownloaded?.Invoke(this, e);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Resolves the device id, releases any earlier characteristic subscription, then looks up
        /// the UART characteristic. On success it starts the reconnect watcher and stamps the local
        /// time; on failure it tears everything down through DisconnectAsync.
        /// </summary>
        public async Task<ConnectionResult> ConnectAsync(string deviceId)
        {
            // FromIdAsync yields null when the id cannot be resolved, which the next check turns
            // into a failed result without touching any other state.
            _diverLinkDevice = await BluetoothLEDevice.FromIdAsync(deviceId);

            if (_diverLinkDevice == null)
            {
                return new ConnectionResult()
                {
                    IsSuccess = false,
                    Message = "Failed to connect to device.",
                };
            }

            // The handler is detached only when clearing the CCCD succeeded. If the write fails,
            // subscribedForNotifications stays true, and ConnectToUartServiceCharacteristic then
            // takes its unsubscribe branch instead.
            if (_tx_charac != null && await ClearBluetoothLEDeviceAsync())
            {
                RemoveValueChangedHandler();
            }

            // Fills _serviceCollection. The returned status is not checked here; the UART lookup
            // below queries the device directly by UUID.
            await GetDeviceServicesAsync();

            CharacteristicResult connectResult = await ConnectToUartServiceCharacteristic();
            if (connectResult.IsSuccess)
            {
                StartDeviceConnectionWatcher();

                return new ConnectionResult()
                {
                    IsSuccess = true,
                    Message = $"Success! Attribute Type: {_diverLinkDevice.Name}.",
                    ConnectedTime = DateTime.Now
                };
            }
            else
            {
                // EnableNotifications may already have disconnected by this point. That is
                // harmless, because DisconnectAsync does nothing once _diverLinkDevice is null.
                await DisconnectAsync();
                return new ConnectionResult()
                {
                    IsSuccess = false,
                    Message = "Error while make connection to Device Information Service characteristics.",
                };
            }
        }

        /// <summary>
        /// Steps run in reverse order of setup: detach the handler and clear the CCCD while the
        /// characteristic still exists, drop the cached services, stop the watcher, then dispose
        /// the device.
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (_diverLinkDevice != null)
            {
                if (_tx_charac != null)
                {
                    RemoveValueChangedHandler();
                    await _tx_charac.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);
                    _tx_charac.Service?.Dispose();
                    _tx_charac = null;
                }

                _serviceCollection = new List<BluetoothAttribute>();

                _watcher?.Stop();
                _watcher = null;
                _diverLinkDevice.Dispose();
                _diverLinkDevice = null;
                // _diverLinkDevice is null by now, so the handler computes IsConnected as false
                // and subscribers learn the link is gone.
                DeviceConnectionStatusChanged(_diverLinkDevice, null);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Turns the device's connection state into a ConnectionStatusChanged event; a null sender
        /// counts as not connected.
        /// </summary>
        private void DeviceConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            ConnectionStatusChangedEventArgs connectionStatusChangedEventArgs = new ConnectionStatusChangedEventArgs()
            {
                IsConnected = sender != null && sender.ConnectionStatus == BluetoothConnectionStatus.Connected
            };
            this.OnConnectionStatusChanged(connectionStatusChangedEventArgs);
        }

        /// <summary>
        /// Returns false without changing the list when the GATT query does not report Success;
        /// otherwise it wraps every returned service in a BluetoothAttribute.
        /// </summary>
        private async Task<bool> GetDeviceServicesAsync()
        {
            GattDeviceServicesResult result = await _diverLinkDevice.GetGattServicesAsync();

            if (result.Status == GattCommunicationStatus.Success)
            {
                _serviceCollection.AddRange(result.Services.Select(a => new BluetoothAttribute(a)));
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes None to the client characteristic configuration descriptor so the device stops
        /// sending notifications for the current _tx_charac. It returns true only on Success.
        /// </summary>
        private async Task<bool> ClearBluetoothLEDeviceAsync()
        {
            GattCommunicationStatus result = await _tx_charac.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);
            return result == GattCommunicationStatus.Success;
        }

        /// <summary>
        /// Walks service, then characteristic, then notification setup, returning a failed
        /// CharacteristicResult at the first step that does not succeed. Only the final path stores
        /// _tx_charac and touches the subscription.
        /// </summary>
        private async Task<CharacteristicResult> ConnectToUartServiceCharacteristic()
        {
            GattDeviceServicesResult result = null;

            Guid uartServiceUUID = new Guid("49535343-fe7d-4ae5-8fa9-9fafd205e455");
            Guid uartTxCharacteristicUUID = new Guid("49535343-1e4d-4bd9-ba61-23c647249616");

            // Queries only the service with this UUID rather than searching the list that
            // GetDeviceServicesAsync just filled.
            result = await _diverLinkDevice.GetGattServicesForUuidAsync(uartServiceUUID);

            if (result.Status != GattCommunicationStatus.Success)
            {
                return new CharacteristicResult()
                {
                    IsSuccess = false,
                    Message = "No services found",
                };
            }

            if (result.Services.Count == 0)
            {
                return new CharacteristicResult()
                {
                    IsSuccess = false,
                    Message = "No services found",
                };
            }
            else
            {
                // Single throws if the device reports more than one service with this UUID; the
                // zero case is handled just above.
                GattCharacteristicsResult uartTxCharResult = await result.Services.Single().GetCharacteristicsForUuidAsync(uartTxCharacteristicUUID);

                if (uartTxCharResult.Status != GattCommunicationStatus.Success)
                {
                    return new CharacteristicResult()
                    {
                        IsSuccess = false,
                        Message = string.Format("Error on getting Uart TX characteristic. Status: {0}.", uartTxCharResult.Status),
                    };
                }
                else
                {
                    if (uartTxCharResult.Characteristics.Count == 0)
                    {
                        return new CharacteristicResult()
                        {
                            IsSuccess = false,
                            Message = "No characteristics found",
                        };
                    }
                    else
                    {
                        // Picks the characteristic by UUID and also by attribute handle;
                        // SingleOrDefault yields null when none matches both.
                        _tx_charac = uartTxCharResult.Characteristics.SingleOrDefault(c => c.Uuid == uartTxCharacteristicUUID && c.AttributeHandle == 81);
                        // The one-byte write goes out before the notification setup below, and
                        // only if the characteristic advertises Write.
                        await WriteToCharacteristicForStreamOpen(_tx_charac);
                        // If a handler is still attached from an earlier connection, this call
                        // unsubscribes rather than subscribes, leaving subscribedForNotifications
                        // false on success.
                        if (!subscribedForNotifications)
                        {
                            CharacteristicResult enablenotifications = await EnableNotifications(_tx_charac);
                            if (!enablenotifications.IsSuccess)
                            {
                                return enablenotifications;
                            }
                        }
                        else
                        {
                            CharacteristicResult disablenotifications = await DisableNotifications(_tx_charac);
                            if (!disablenotifications.IsSuccess)
                            {
                                return disablenotifications;
                            }
                        }

                        return new CharacteristicResult()
                        {
                            IsSuccess = true,
                            Message = "",
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Method to send a command to the Diver Logger and wait for its response.
        /// </summary>
        /// <param name="command">Command Data</param>
        /// <param name="expectedDataLength">Expected length of the response</param>
        public void SendValueToCharacteristic(string command, int expectedDataLength)
        {
            // sendCounter counts timed-out attempts. The loop stops once a reply arrives or the
            // counter passes 3, so a command is written at most four times and the caller can
            // block for up to about four seconds.
            int sendCounter = 0;
            bool isCharResponseOk = false;
            // This must be stored before the write so that Charac_ValueChanged can filter the
            // reply by length.
            _expectedDataLength = expectedDataLength;
            // If the characteristic lacks Write, nothing is sent, isCharResponseOk stays false,
            // and the method goes straight to the failure status and exception.
            var properties = _tx_charac.CharacteristicProperties;
            if (properties.HasFlag(GattCharacteristicProperties.Write))
            {
                // Each char is cast to a byte, keeping only its low eight bits. This matches ASCII
                // for command text; for example "e1" becomes 0x65 0x31.
                byte[] data = new byte[command.Length];
                for (int i = 0; i < command.Length; i++)
                {
                    data[i] = (byte)command[i];
                }

                do
                {
                    using (DataWriter writer = new DataWriter())
                    {
                        writer.WriteBytes(data);
                        // The returned operation is not awaited. The wait below is what paces each
                        // attempt and detects a missing reply.
                        _tx_charac.WriteValueAsync(writer.DetachBuffer());
                    }

                    // Returns true once ParseResponse sets the event for a reply that passed the
                    // length and checksum checks; returns false after BLESerialTimeOut
                    // milliseconds.
                    if (_autoResetEvent.WaitOne(BLESerialTimeOut))
                    {
                        isCharResponseOk = true;
                    }
                    else
                    {
                        sendCounter++;
                    }
                }
                while (!isCharResponseOk && sendCounter <= 3);
            }

            // After every attempt has timed out, the status is recorded as ErrorResponse and
            // CommunicationException is thrown. This aborts any batch of commands in progress.
            if (!isCharResponseOk)
            {
                DiverConnectionStatus = new DiverConnectedEventArgs()
                {
                    IsConnected = false,
                    DeviceId = _diverLinkDevice.DeviceId,
                    E1StatusCode = E1StatusCodes.ErrorResponse,
                };
                throw new CommunicationException();
            }
        }

        /// <summary>
        /// Writes the single byte 0x01, and only when the characteristic supports Write; otherwise
        /// it does nothing and reports nothing.
        /// </summary>
        private async Task WriteToCharacteristicForStreamOpen(GattCharacteristic characteristic)
        {
            var properties = characteristic.CharacteristicProperties;
            if (properties.HasFlag(GattCharacteristicProperties.Write))
            {
                using (DataWriter writer = new DataWriter())
                {
                    writer.WriteByte(0x01);
                    await characteristic.WriteValueAsync(writer.DetachBuffer());
                }
            }
        }

        /// <summary>
        /// Invokes the CCCD to stop notifications from the device.
        /// </summary>
        /// <returns>Task to return status upon CCCD invocation.</returns>
        private async Task<CharacteristicResult> DisableNotifications(GattCharacteristic characteristic)
        {
            try
            {
                var result = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);
                if (result != GattCommunicationStatus.Success)
                {
                    return new CharacteristicResult()
                    {
                        IsSuccess = false,
                        Message = $"Error un-registering for notifications: {result}. ",
                    };
                }
                else
                {
                    // The flag and the handler are changed only after the device accepts the CCCD
                    // write, so a failed write leaves the subscription untouched.
                    subscribedForNotifications = false;
                    RemoveValueChangedHandler();

                    return new CharacteristicResult()
                    {
                        IsSuccess = true,
                        Message = "Successfully un-registered for notifications",
                    };
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // This usually happens when a device reports that it support indicate, but it actually doesn't.
                return new CharacteristicResult()
                {
                    IsSuccess = false,
                    Message = $"Error UnauthorizedAccessException: {ex} ",
                };
            }
        }

        /// <summary>
        /// Waits 600 ms and then writes the CCCD. It asks for Notify only when the characteristic
        /// advertises it, and writes None otherwise. On a failed write it starts the watcher and
        /// disconnects; on success it attaches the value handler.
        /// </summary>
        private async Task<CharacteristicResult> EnableNotifications(GattCharacteristic characteristic)
        {
            var properties = characteristic.CharacteristicProperties;
            var cccdValue = GattClientCharacteristicConfigurationDescriptorValue.None;

            await Task.Delay(600);
            if (properties.HasFlag(GattCharacteristicProperties.Notify))
            {
                cccdValue = GattClientCharacteristicConfigurationDescriptorValue.Notify;
            }

            try
            {

                var result = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(cccdValue);
                if (result != GattCommunicationStatus.Success)
                {
                    StartDeviceConnectionWatcher();
                    await DisconnectAsync();
                    return new CharacteristicResult()
                    {
                        IsSuccess = false,
                        Message = "Cannot write to CCCD for server to send notification",
                    };
                }
                else
                {
                    // Attaching the handler after a successful CCCD write means replies are only
                    // routed into ParseResponse once the device has agreed to send them.
                    AddValueChangedHandler();

                    return new CharacteristicResult()
                    {
                        IsSuccess = true,
                        Message = "Successfully subscribed for notifications",
                    };
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // This usually happens when a device reports that it support notify, but it actually doesn't.
                return new CharacteristicResult()
                {
                    IsSuccess = false,
                    Message = $"Error UnauthorizedAccessException: {ex}",
                };
            }
        }

        /// <summary>
        /// Method used to Add the value changed handler for incoming response.
        /// </summary>
        private void AddValueChangedHandler()
        {
            if (!subscribedForNotifications)
            {
                // Every notification from this characteristic now flows into Charac_ValueChanged
                // and from there into ParseResponse.
                _tx_charac.ValueChanged += Charac_ValueChanged;
                subscribedForNotifications = true;
            }
        }

        /// <summary>
        /// Method used to Remove the value changed handler for incoming response.
        /// </summary>
        private void RemoveValueChangedHandler()
        {
            // Clears the flag regardless, so the next ConnectToUartServiceCharacteristic call
            // takes the subscribe branch.
            _tx_charac.ValueChanged -= Charac_ValueChanged;
            subscribedForNotifications = false;
        }

        /// <summary>
        /// Runs on the notification thread. Short packets are ignored, so the waiting sender
        /// neither wakes nor fails immediately; it times out and resends. Packets that fail the
        /// checksum are also dropped without a signal.
        /// </summary>
        private void Charac_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs e)
        {
            lock (_autoResetEvent)
            {
                if (e.CharacteristicValue.Length < _expectedDataLength)
                {
                    return;
                }

                byte[] data = new byte[e.CharacteristicValue.Length];
                // Copies the whole notification buffer into a byte array so that the checksum and
                // the parser see the same bytes.
                DataReader.FromBuffer(e.CharacteristicValue).ReadBytes(data);
                if (ChecksumOk(data))
                {
                    ParseResponse(data);
                }
            }
        }

        #region Send Commands
        /// <summary>
        /// Method to send all commands to Read Setting from Diver via Bluetooth.
        /// </summary>
        public void SendCommandsToReadSettings()
        {
            // Order matters. Each call blocks until its reply is parsed, and the N24 reply sets
            // DiverSettings.NumberOfChannels, which SendCommandStartDateTime reads last. Any
            // timeout throws and skips the remaining commands.
            SendCommandTypeAndFirmware();
            SendCommandSerialNumberBatteryUsedNumberOfChannels();
            SendCommandLowBatteryVoltageFlag();
            SendCommandLocation();
            SendCommandSampleRate();
            SendCommandSampleMethod();
            SendCommandStatusAndMemory();
            SendCommandPresureRange();
            SendCommandConductivityRange();
            SendCommandConductivityType();
            SendCommandClock();
            SendCommandStartDateTime();
        }

        /// <summary>
        /// Method to send all Commands to Read Actual data from Diver via Bluetooth.
        /// </summary>
        public void SendCommandsToReadActualData()
        {
            // SendCommandActualPressure chooses its command from NumberOfChannels, so the settings
            // batch should have run first.
            SendCommandActualPressure();
            SendCommandActualBarometricPressure();
        }

        /// <summary>
        /// Method to send e1 command to ask Diver E1 Status via Bluetooth.
        /// </summary>
        public void SendCommandToReadE1Status()
        {
            // Its reply is handled by Handle_e1Response, which updates DiverConnectionStatus
            // rather than DiverSettings.
            LoggerCommand command = new LoggerCommand();
            command.Construct("e1");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send Type and Firmware Command.
        /// </summary>
        private void SendCommandTypeAndFirmware()
        {
            // The reply's first field is "C14"; ParseResponse stores the payload in
            // TypeAndFirmwareVersion.
            LoggerCommand command = new LoggerCommand();
            command.Construct("C14");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send SerialNumberBatteryUsedNumberOfChannels Command.
        /// </summary>
        private void SendCommandSerialNumberBatteryUsedNumberOfChannels()
        {
            // The reply also sets NumberOfChannels from the payload, so later commands that branch
            // on the channel count depend on this one.
            LoggerCommand command = new LoggerCommand();
            command.Construct("N24");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send LowBatteryVoltageFlag Command.
        /// </summary>
        private void SendCommandLowBatteryVoltageFlag()
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("!5");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send SendCommandLocation Command.
        /// </summary>
        private void SendCommandLocation()
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("L14");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send SampleRate Command.
        /// </summary>
        private void SendCommandSampleRate()
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("S3");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send SampleMethod Command.
        /// </summary>
        private void SendCommandSampleMethod()
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("P4");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send Status And Memory Command.
        /// </summary>
        private void SendCommandStatusAndMemory()
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("#14");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send PresureRange Command.
        /// </summary>
        private void SendCommandPresureRange()
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("T10");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send Conductivity Range Command.
        /// </summary>
        private void SendCommandConductivityRange()
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("t10");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send SampleMethod And Rate Data Series Command.
        /// </summary>
        private void SendCommandSampleMethodAndRateDataSeries()
        {
            string data = 192.ToString("X5");
            LoggerCommand command = new LoggerCommand();
            command.Construct("M40", data);
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send Conductivity Type Command.
        /// </summary>
        private void SendCommandConductivityType()
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("i14");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send Clock Command.
        /// </summary>
        private void SendCommandClock()
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("D11");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send Actual Pressure Command.
        /// </summary>
        private void SendCommandActualPressure()
        {
            // Only a value of exactly 2 selects "G28"; any other count, including one never read,
            // selects "G32". ParseResponse treats both replies the same way.
            string comm = this.DiverSettings.NumberOfChannels == 2 ? "G28" : "G32";
            LoggerCommand command = new LoggerCommand();
            command.Construct(comm);
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send Start Date Time Command.
        /// </summary>
        private void SendCommandStartDateTime()
        {
            // The start address is written as five uppercase hex digits: 244 gives "000F4" and 328
            // gives "00148". The choice depends on NumberOfChannels from the N24 reply.
            string startAddress = this.DiverSettings.NumberOfChannels == 2 ? 244.ToString("X5") : 328.ToString("X5");

            LoggerCommand command = new LoggerCommand();
            command.Construct("M11", startAddress);
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send Actual Barometric Pressure Command.
        /// </summary>
        private void SendCommandActualBarometricPressure()
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("p14");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send b1 Command to Bind Baro Logger with Channel 2.
        /// </summary>
        public void SelectBaroLogger()
        {
            LoggerCommand command = new LoggerCommand();
            // Both selection commands send "b1" and differ only in their argument, "2" here and
            // "0" for the diver logger.
            command.Construct("b1", "2");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Method to send b1 Command to Bind Diver Logger.
        /// </summary>
        public void SelectDiverLogger()
        {
            LoggerCommand command = new LoggerCommand();
            command.Construct("b1", "0");
            this.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }
        #endregion

        /// <summary>
        /// Verifies if the CheckSum matches with CheckSum in Response.
        /// </summary>
        /// <param name="data">Response</param>
        /// <returns>If the CheckSum is ok</returns>
        private bool ChecksumOk(byte[] data)
        {
            // Adds up the bytes from the first 0x01 up to, but not including, the last byte,
            // modulo 256, and compares the total with the last byte. Bytes before the first 0x01
            // are ignored. For example, 0x01 0x41 0x42 0x84 passes, because 1 + 65 + 66 = 132 =
            // 0x84.
            int packetIndex = 0;
            bool foundSTX = false;

            ushort checksum = 0;
            int lastIndex = data.Length - 1;
            for (; packetIndex < lastIndex; packetIndex++)
            {
                if (data[packetIndex] == 0x01)
                {
                    foundSTX = true;
                }

                // Once set, foundSTX stays true, so every later byte counts, including any further
                // 0x01 bytes.
                if (foundSTX)
                {
                    checksum += data[packetIndex];
                    // Keeps the running sum in 0..255, matching the single checksum byte at the
                    // end.
                    checksum %= 256;
                }
            }

            return checksum == data[lastIndex];
        }

        /// <summary>
        /// Method to parse the response from bluetooth.
        /// </summary>
        /// <param name="dataFromRead">Response from Bluetooth</param>
        private void ParseResponse(byte[] dataFromRead)
        {
            // Control characters 1, 2 and 3 act as separators, and empty pieces are removed.
            // fields[0] is the echoed command and fields[1] its payload, so the checksum byte at
            // the end may form part of a further field.
            string[] fields = (Encoding.ASCII.GetString(dataFromRead)).Split(new[] { (char)1, (char)2, (char)3 }, StringSplitOptions.RemoveEmptyEntries);

            if (fields.Length > 0)
            {
                switch (fields[0])
                {
                    case "e1":
                        this.Handle_e1Response(fields[1]);
                        break;

                    case "p14":
                        this.DiverSettings.ActualBaroData = fields[1];
                        break;
                    case "N24":
                        this.DiverSettings.SerialNumber = fields[1];
                        // The serial number's 13th character, at index 12, is read as the channel
                        // count; for example, a '2' there sets NumberOfChannels to 2. A non-digit
                        // leaves the old value in place, and a serial shorter than 13 characters
                        // throws.
                        bool result = int.TryParse(this.DiverSettings.SerialNumber.Substring(12, 1), out int data);
                        if (result)
                        {
                            this.DiverSettings.NumberOfChannels = data;
                        }

                        break;
                    case "!5":
                        this.DiverSettings.LowBattery = fields[1];
                        break;
                    case "L14":
                        this.DiverSettings.Location = fields[1];
                        break;
                    case "S3":
                        this.DiverSettings.SampleRate = fields[1];
                        break;
                    case "P4":
                        this.DiverSettings.SampleMethod = fields[1];
                        break;
                    case "#14":
                        this.DiverSettings.StatusAndMemory = fields[1];
                        break;
                    case "T10":
                        this.DiverSettings.PresureRange = fields[1];
                        break;
                    case "t10":
                        this.DiverSettings.ConductivityRange = fields[1];
                        break;
                    case "M40":
                        this.DiverSettings.SampleMethodAndRateDataSeries = fields[1];
                        break;
                    case "i14":
                        this.DiverSettings.ConductivityType = fields[1];
                        break;
                    case "D11":
                        this.DiverSettings.Clock = fields[1];
                        break;
                    case "C14":
                        this.DiverSettings.TypeAndFirmwareVersion = fields[1];
                        break;
                    case "G28":
                    case "G32":
                        this.DiverSettings.ActualData = fields[1];
                        break;
                    case "M11":
                        this.DiverSettings.StartDateTime = fields[1];
                        break;
                    case "b1":
                        var baroLoggerResponse = fields[1];
                        break;
                    case "M80":
                        // IsDataDownload alone decides which event the M80 payload raises. Both
                        // events receive the whole raw packet, not the split field.
                        if (this.IsDataDownload)
                        {
                            DiverDataDownloadedEventArgs diverDataDownloadedEventArgs = new DiverDataDownloadedEventArgs()
                            {
                                DiverData = dataFromRead,
                                Command = "M80",
                            };
                            this._autoResetEvent.Set();
                            this.OnDiverDataDownloaded(diverDataDownloadedEventArgs);
                        }
                        else
                        {
                            DiverHeaderDownloadedEventArgs diverHeaderDownloadedEventArgs = new DiverHeaderDownloadedEventArgs()
                            {
                                HeaderData = dataFromRead,
                                Command = "M80",
                            };

                            this._autoResetEvent.Set();
                            this.OnHeaderDataDownloaded(diverHeaderDownloadedEventArgs);
                        }

                        // The early return keeps the shared Set at the end of the method from
                        // running a second time for M80.
                        return;
                }
            }

            // The reply to an M80 request released its sender before its event; any other reply releases it once parsed.
            this._autoResetEvent.Set();
        }

        /// <summary>
        /// Method to handle e1 Response.
        /// </summary>
        /// <param name="response">E1 Response via Bluetooth.</param>
        private void Handle_e1Response(string response)
        {
            // This method runs inside the lock taken by Charac_ValueChanged on the same thread.
            // Monitor locks are re-entrant, so this nested lock does not block.
            lock (_autoResetEvent)
            {
                try
                {
                    if (response == "0")
                    {
                        // Diver logger connected.
                        DiverConnectionStatus = new DiverConnectedEventArgs()
                        {
                            IsConnected = true,
                            DeviceId = _diverLinkDevice.DeviceId,
                        };
                    }
                    else if (response == "1")
                    {
                        // Diver logger in deployed state.
                        DiverConnectionStatus = new DiverConnectedEventArgs()
                        {
                            IsConnected = false,
                            DeviceId = _diverLinkDevice.DeviceId,
                            E1StatusCode = E1StatusCodes.DXTCableNotConnected,
                        };
                    }
                    else if (response == "2")
                    {
                        // Diver logger not responding.
                        DiverConnectionStatus = new DiverConnectedEventArgs()
                        {
                            IsConnected = false,
                            DeviceId = _diverLinkDevice.DeviceId,
                            E1StatusCode = E1StatusCodes.DXTCableConnectedDiverNotConnected,
                        };
                    }
                    else if (response == "3")
                    {
                        // Diver logger tag is empty or bad.
                        DiverConnectionStatus = new DiverConnectedEventArgs()
                        {
                            IsConnected = false,
                            DeviceId = _diverLinkDevice.DeviceId,
                            E1StatusCode = E1StatusCodes.DXTCableLeakageCurrent,
                        };
                    }
                    else
                    {
                        // Diver logger uninitialized or Invalid Response.
                        DiverConnectionStatus = new DiverConnectedEventArgs()
                        {
                            IsConnected = false,
                            DeviceId = _diverLinkDevice.DeviceId,
                            E1StatusCode = E1StatusCodes.ErrorResponse,
                        };
                    }
                }
                catch (Exception)
                {
                    // Any exception while building the status, such as a null _diverLinkDevice, is
                    // turned into ErrorResponse instead of escaping into the notification handler.
                    DiverConnectionStatus = new DiverConnectedEventArgs()
                    {
                        IsConnected = false,
                        DeviceId = _diverLinkDevice.DeviceId,
                        E1StatusCode = E1StatusCodes.ErrorResponse,
                    };
                }
            }
        }

        /// <summary>
        /// Method to set Baro Link Setting.
        /// </summary>
        public void SetBaroLinkSettings()
        {
            // Derives the baro link's identity from the connected device's name with "Diver Link"
            // removed and trimmed. For example, a device named "Diver Link 12345" yields "12345".
            string baroLinkName = _diverLinkDevice.Name.Replace("Diver Link", "").Trim();
            // This needs a serial number of at least ten characters. The five characters at
            // indexes 5 to 9 are replaced, everywhere they occur, by the link name; for example,
            // "ABCDE67890XY" with link name "12345" becomes "ABCDE12345XY".
            string lastFiveDigitOfBaroLoggerSerial = DiverSettings.SerialNumber.Substring(5, 5);
            BaroLinkSettings = new DiverSettingsResponse()
            {
                SampleRate = "M15",
                SampleMethod = "T   ",
                PresureRange = "750.0     CMH2O ",
                NumberOfChannels = 2,
                TypeAndFirmwareVersion = "23: Diver    : V1.24",
                Location = DiverSettings.Location.Trim() + "-B", // Added "-B" to indicate this is a Baro Jobsite Name
                SerialNumber = this.DiverSettings.SerialNumber.Replace(lastFiveDigitOfBaroLoggerSerial, baroLinkName),
                StatusAndMemory = DiverSettings.StatusAndMemory,
                ActualData = DiverSettings.ActualBaroData,
            };
        }

        /// <summary>
        /// Stops any previous watcher first, so only one is running. The watcher reports updates to
        /// the System.Devices.Connected property of device containers.
        /// </summary>
        private void StartDeviceConnectionWatcher()
        {
            _watcher?.Stop();
            _watcher = PnpObject.CreateWatcher(PnpObjectType.DeviceContainer, new string[] { "System.Devices.Connected" }, string.Empty);
            _watcher.Updated += DeviceConnection_Updated;
            _watcher.Start();
        }

        /// <summary>
        /// When the device reconnects, notifications are enabled again and the watcher is stopped.
        /// </summary>
        /// <param name="sender">The watcher object that sent the event</param>
        /// <param name="args">The updated properties of the device</param>
        private async void DeviceConnection_Updated(PnpObjectWatcher sender, PnpObjectUpdate args)
        {
            // A missing or unparsable value leaves isConnected false, so that update is ignored.
            bool.TryParse(args.Properties["System.Devices.Connected"].ToString(), out bool isConnected);

            if (isConnected)
            {
                if (_tx_charac == null)
                {
                    return;
                }

                // Re-enables notifications on the existing characteristic without going through
                // EnableNotifications, so the handler and flag stay as they were.
                var result = await _tx_charac.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                if (result == GattCommunicationStatus.Success)
                {
                    // The watcher is kept only while this write keeps failing, so later connected
                    // updates retry it.
                    _watcher.Stop();
                    _watcher = null;
                }

                // Raised on every connected update once a characteristic exists, whether or not
                // the CCCD write succeeded.
                if (this.DeviceConnectionUpdated != null)
                {
                    this.OnDeviceConnectionUpdated(new DeviceConnectionUpdatedEventArgs());
                }
            }
        }
        #endregion
    }
}
