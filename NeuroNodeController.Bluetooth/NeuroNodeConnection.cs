/*
 * Manages one Bluetooth LE link to a NeuroNode device and turns its notifications into events for
 * subscribers. Connect creates a connector that finds and pairs the device; on success this class
 * keeps the device plus a write and a notify GATT characteristic. Outgoing read commands wait in a
 * lock-guarded queue and are written one at a time: the next one goes out only after the handler
 * for the current reply dequeues it, while other commands are written at once. Notifications
 * become handlers through the handler factory, and those handlers call back into the On...
 * methods, which update device info, the settings flags and a reused signal-feed event args
 * object. When RecordTelemetry is set, incoming feeds are also kept in a bounded buffer that the
 * calibration and CSV save methods read; Disconnect, also reached through Dispose, tears the link
 * down.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using Microsoft.Win32;
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.EventArgs;
using NeuroNodeController.Bluetooth.Handlers;
using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;
using Serilog;

namespace NeuroNodeController.Bluetooth
{
    /// <summary>
    /// Members are reached from the caller's thread, from the battery timer's thread-pool callback
    /// and from GATT notification callbacks, so the read-command queue is guarded by
    /// _readCommandQueueLock and the feed buffer is a concurrent queue.
    /// </summary>
    public class NeuroNodeConnection : INeuroNodeConnection, IDisposable
    {
        /// <summary>
        /// Set together with both characteristics in OnConnectSuccess and cleared to null on
        /// connection failure and in Disconnect, so IsConnected reads false outside a live link.
        /// </summary>
        private BluetoothLEDevice _neuroNode;
        /// <summary>
        /// While this is null, WriteCharacteristicValue logs the command and drops it instead of
        /// writing.
        /// </summary>
        private GattCharacteristic _writeCharacteristic;
        private GattCharacteristic _notifyCharacteristic;

        /// <summary>
        /// The head of this queue is the read command whose reply is awaited. The reference is
        /// replaced by an empty queue on every successful connect and on every reconnect, which
        /// discards pending reads.
        /// </summary>
        private Queue<ReadCommand> _readCommandQueue = new Queue<ReadCommand>();
        /// <summary>
        /// A separate lock object is needed because _readCommandQueue itself is swapped for a new
        /// instance, so locking on the queue would not exclude other threads.
        /// </summary>
        private readonly object _readCommandQueueLock = new object();
        public IHandlerFactory HandlerFactory { get; set; }

        public NeuroNodeInfo NeuroNodeInfo { get; set; }

        public INeuroNodeInfoService NeuroNodeInfoService { get; set; }
        public NeuroNodeConnector NeuroNodeConnector { get; set; }
        public INeuroNodeInfoDao NeuroNodeInfoDao { get; set; }
        public INeuroNodeProfileDao NeuroNodeProfileDao { get; set; }

        /// <summary>
        /// One instance is reused for every feed, so values persist between calls: with dynamic
        /// scaling off, Threshold and SignalOff keep what OnStaticSettingsChanged last wrote.
        /// OnSignalFeedChanged raises a clone, while OnStaticSettingsChanged raises this shared
        /// instance.
        /// </summary>
        private readonly SignalFeedChangedEventArgs _signalFeedChangedEventArgs = new SignalFeedChangedEventArgs();
        private readonly ModeChangedEventArgs _modeChangedEventArgs = new ModeChangedEventArgs();

        /// <summary>
        /// Reused for every InfoChanged raise; each raise first copies all four info values into
        /// it, so a subscriber that keeps the object sees it change on the next update.
        /// </summary>
        private readonly InfoChangedEventArgs _infoChangedEventArgs = new InfoChangedEventArgs();

        // Filled on the notification thread and read by the saves: its enumeration is a snapshot.
        private readonly ConcurrentQueue<SignalFeed> _signalFeedBuffer = new ConcurrentQueue<SignalFeed>();
        public Preferences Preferences { get; set; } = new Preferences();

        /// <summary>
        /// NeuroNodeInfo starts as an empty object so the firmware and serial comparisons have
        /// something to read before a device connects; OnConnectSuccess replaces it.
        /// </summary>
        public NeuroNodeConnection(INeuroNodeInfoService neuroNodeInfoService, INeuroNodeInfoDao neuroNodeInfoDao,
            INeuroNodeProfileDao neuroNodeProfileDao, IHandlerFactory handlerFactory)
        {
            this.NeuroNodeInfoDao = neuroNodeInfoDao;
            this.NeuroNodeInfoService = neuroNodeInfoService;
            this.NeuroNodeProfileDao = neuroNodeProfileDao;
            HandlerFactory = handlerFactory;
            this.NeuroNodeInfo = new NeuroNodeInfo();
        }


        /// <summary>
        /// Reads the live status of the stored device object rather than a cached flag, and is
        /// false whenever _neuroNode has been cleared by a failure or Disconnect.
        /// </summary>
        public bool IsConnected => _neuroNode != null && _neuroNode.ConnectionStatus == BluetoothConnectionStatus.Connected;

        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

        public event EventHandler<InfoChangedEventArgs> InfoChanged;
        public event EventHandler<SignalFeedChangedEventArgs> SignalFeedChanged;
        public event EventHandler<ConnectionAttemptFailedEventArgs> ConnectionAttemptFailed;
        public event EventHandler<PairingAttemptFailedEventArgs> PairingAttemptFailed;

        public event EventHandler<AutoBaselineChangedEventArgs> AutoBaselineChanged;

        public event EventHandler<NotificationReceivedEventArgs> NotificationReceived;
        public event EventHandler<BluetoothPairingRequestEventArgs> BluetoothPairingRequest;
        public event EventHandler<ConnectionProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<System.EventArgs> StaticSettingsChanged;
        public event EventHandler<System.EventArgs> ModeChanged;

        public event EventHandler<System.EventArgs> AccelSettingsChanged;
        public event EventHandler<System.EventArgs> DynamicSettingsEnabledChanged;
        public event EventHandler<System.EventArgs> UpperLimitChanged;
        public event EventHandler<SaveSignalFeedFailedEventArgs> SaveSignalFeedFailed;
        public event EventHandler<SaveSignalFeedFailedEventArgs> SaveCalibrationFailed;

        /// <summary>
        /// Acts only when the version differs from the stored one: it stores and persists the
        /// version, raises InfoChanged, then reloads the profile settings for the current firmware
        /// series and reapplies them. Any exception from the DAO or a subscriber is logged and
        /// swallowed, so a failure part way can leave InfoChanged raised but the settings not
        /// reapplied.
        /// </summary>
        public void OnFirmwareVersionChanged(string firmwareVersion)
        {
            try
            {
                // An empty or null stored version counts as a change even when the incoming value
                // is also null or empty.
                if (string.IsNullOrEmpty(NeuroNodeInfo.FirmwareVersion) || NeuroNodeInfo.FirmwareVersion != firmwareVersion)
                {
                    NeuroNodeInfo.FirmwareVersion = firmwareVersion;
                    NeuroNodeInfoDao.UpdateFirmwareVersion(firmwareVersion);

                    _infoChangedEventArgs.BatteryStatus = NeuroNodeInfo.BatteryStatus;
                    _infoChangedEventArgs.FirmwareVersion = NeuroNodeInfo.FirmwareVersion;
                    _infoChangedEventArgs.SerialNumber = NeuroNodeInfo.SerialNumber;
                    _infoChangedEventArgs.MaxMicrovolts = NeuroNodeInfo.MaxMicrovolts;
                    InfoChanged?.Invoke(this, _infoChangedEventArgs);
                    var queryResult = NeuroNodeProfileDao.RetrieveAllSettings(NeuroNodeInfo.FirmwareVersionSeries);
                    
                    // The static settings are applied before the accel and dynamic flags, so
                    // OnStaticSettingsChanged decides whether to raise its events from the
                    // dynamic-scaling flag as it stood before this reload. Accel values go through
                    // ToGs; EMG values are passed on unchanged.
                    if (queryResult.AccelSwitching)
                    {
                        // From mS to Gs
                        OnStaticSettingsChanged(ToGs(queryResult.StaticAccelThreshold), ToGs(queryResult.StaticAccelSignalOff));
                    }
                    else
                    {
                        OnStaticSettingsChanged(queryResult.StaticThreshold, queryResult.StaticSignalOff);
                    }

                    OnAccelSettingsChanged(queryResult.AccelSwitching, queryResult.Sensitivity);
                    OnDynamicSettingsEnabledChanged(queryResult.DynamicScaling);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
        }

        /// <summary>
        /// InfoChanged is raised only when the serial changes, but READ_MODE is requested on every
        /// call for which CanReadMode holds, even when the serial is the same.
        /// </summary>
        public void OnSerialNumberChanged(string serialNumber)
        {
            if (NeuroNodeInfo.SerialNumber != serialNumber)
            {
                NeuroNodeInfo.SerialNumber = serialNumber;

                _infoChangedEventArgs.BatteryStatus = NeuroNodeInfo.BatteryStatus;
                _infoChangedEventArgs.FirmwareVersion = NeuroNodeInfo.FirmwareVersion;
                _infoChangedEventArgs.SerialNumber = NeuroNodeInfo.SerialNumber;
                _infoChangedEventArgs.MaxMicrovolts = NeuroNodeInfo.MaxMicrovolts;
                InfoChanged?.Invoke(this, _infoChangedEventArgs);
            }

            if (CanReadMode(serialNumber))
            {
                // READ_MODE goes through the read queue, so it is written at once only if no other
                // read is awaiting a reply.
                Send(Command.READ_MODE);
            }
        }

        /// <summary>
        /// Unlike the firmware and serial updates there is no change check: every reading is
        /// persisted and raised. The battery timer requests a reading every 60 seconds.
        /// </summary>
        public void OnBatteryStatusChanged(double status)
        {
            NeuroNodeInfo.BatteryStatus = status;
            NeuroNodeInfoDao.UpdateBatteryStatus(status);

            _infoChangedEventArgs.BatteryStatus = NeuroNodeInfo.BatteryStatus;
            _infoChangedEventArgs.FirmwareVersion = NeuroNodeInfo.FirmwareVersion;
            _infoChangedEventArgs.SerialNumber = NeuroNodeInfo.SerialNumber;
            _infoChangedEventArgs.MaxMicrovolts = NeuroNodeInfo.MaxMicrovolts;
            InfoChanged?.Invoke(this, _infoChangedEventArgs);
        }

        public void OnAutoBaselineChanged(bool isEnabled)
        {
            AutoBaselineChanged?.Invoke(this, new AutoBaselineChangedEventArgs(isEnabled));
        }

        /// <summary>
        /// Buffers the raw feed first when telemetry is on, then converts it into the shared args
        /// for display. With accel switching on, Amplitude shows the scaled AccelDelta; for
        /// example, sensitivity 2 and AccelDelta 500 give 500 / 250 = 2.0. With it off, Amplitude
        /// is the EMG amplitude converted to microvolts.
        /// </summary>
        public void OnSignalFeedChanged(SignalFeed signalFeed)
        {
            if (RecordTelemetry)
            {
                _signalFeedBuffer.Enqueue(signalFeed);

                //20Hz * 60s * 1m = 1200, last 1 minute ignore the rest
                if (_signalFeedBuffer.Count > 1200)
                {
                    // Drops the oldest entry so the buffer keeps only the newest feeds; the raw,
                    // unconverted feed is what gets stored.
                    _signalFeedBuffer.TryDequeue(out _);
                }
            }

            // Captures the previous feed's AccelAverage before it is overwritten further down,
            // which is why AccelAverage is assigned last.
            _signalFeedChangedEventArgs.LastAccelAverage = _signalFeedChangedEventArgs.AccelAverage;

            _signalFeedChangedEventArgs.Amplitude =
                _accelSwitchingIsEnabled ? Scaled(signalFeed.AccelDelta) : ToMicrovolts(signalFeed.Amplitude);
            _signalFeedChangedEventArgs.AccelX = Scaled(signalFeed.AccelXCoord);
            _signalFeedChangedEventArgs.AccelY = Scaled(signalFeed.AccelYCoord);
            _signalFeedChangedEventArgs.AccelZ = Scaled(signalFeed.AccelZCoord);
            _signalFeedChangedEventArgs.AccelActivity = Scaled(signalFeed.AccelActivity);
            _signalFeedChangedEventArgs.AccelDelta = Scaled(signalFeed.AccelDelta);

            // With dynamic scaling the device reports its own threshold and signal-off in every
            // feed, and these replace the stored static values. Without it, Threshold and
            // SignalOff are left as OnStaticSettingsChanged set them.
            if (_dynamicScalingIsEnabled)
            {
                // For accel switching the feed threshold goes through ToGs while the amplitude
                // above goes through Scaled, so the two conversions differ.
                _signalFeedChangedEventArgs.Threshold =
                    _accelSwitchingIsEnabled ? ToGs(signalFeed.Threshold) : ToMicrovolts(signalFeed.Threshold);
                _signalFeedChangedEventArgs.SignalOff =
                    _accelSwitchingIsEnabled ? ToGs(signalFeed.SignalOff) : ToMicrovolts(signalFeed.SignalOff);

                if (!_accelSwitchingIsEnabled)
                {
                    Log.Verbose($"EMG dynamic threshold: {signalFeed.Threshold} (from feed) / {_signalFeedChangedEventArgs.Threshold} (microvolts) ; amplitude: {signalFeed.Amplitude} (from feed) / {_signalFeedChangedEventArgs.Amplitude} (microvolts)");
                }
            }
            
            _signalFeedChangedEventArgs.AccelAverage = Scaled(signalFeed.AccelAverage);

            //make a copy of EventArgs for SignalFeedChanged subscriber to analyze without it being overwritten in next poll
            var copyArgs = (SignalFeedChangedEventArgs) _signalFeedChangedEventArgs.Clone();
            SignalFeedChanged?.Invoke(this, copyArgs);
        }

        /// <summary>
        /// The values are always written into the shared args, so a later feed carries them, but
        /// the events fire only while dynamic scaling is off. LastAccelAverage is reset to 0 so the
        /// next feed does not compare against a stale average.
        /// </summary>
        public void OnStaticSettingsChanged(double threshold, double signalOff)
        {
            _signalFeedChangedEventArgs.Threshold = threshold;
            _signalFeedChangedEventArgs.SignalOff = signalOff;
            _signalFeedChangedEventArgs.LastAccelAverage = 0;

            if (!_dynamicScalingIsEnabled)
            {
                // This raises the shared instance rather than a clone, so the next feed overwrites
                // what the subscriber received.
                SignalFeedChanged?.Invoke(this, _signalFeedChangedEventArgs);
                StaticSettingsChanged?.Invoke(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// The mode string is stored in a reused args object that is overwritten by the next mode
        /// change.
        /// </summary>
        public void OnModeChanged(string mode)
        {
            _modeChangedEventArgs.Mode = mode;
            ModeChanged?.Invoke(this, _modeChangedEventArgs);
        }

        public void OnUperLimitChanged(double upperLimit)
        {
            UpperLimitChanged?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// The sensitivity chooses the divisor in Scaled for every later conversion; the switching
        /// flag chooses whether Amplitude comes from AccelDelta or from the EMG reading, both in
        /// live feeds and in calibration.
        /// </summary>
        public void OnAccelSettingsChanged(bool accelSwitchingIsEnabled, byte sensitivity)
        {
            _accelSwitchingIsEnabled = accelSwitchingIsEnabled;
            _accelSensitivity = sensitivity;

            AccelSettingsChanged?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// This flag decides in OnSignalFeedChanged whether feed thresholds override the stored
        /// ones, and in OnStaticSettingsChanged whether static values are raised.
        /// </summary>
        public void OnDynamicSettingsEnabledChanged(bool enabled)
        {
            _dynamicScalingIsEnabled = enabled;

            DynamicSettingsEnabledChanged?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Peeks the head without removing it; that is the command the next notification is matched
        /// against in the handler factory. An empty queue gives null. Monitor locks are re-entrant,
        /// so this is safe to call from SendNextCommand while Send or OnNotificationHandled already
        /// holds the lock.
        /// </summary>
        public ReadCommand GetCurrentReadCommand()
        {
            try
            {
                lock (_readCommandQueueLock)
                {
                    return _readCommandQueue.Count > 0 ? _readCommandQueue.Peek() : null;
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());

                return null;
            }
        }

        /// <summary>
        /// Sends in the given order; each read command is queued on its own, so only the first can
        /// be written if the queue was empty.
        /// </summary>
        public void Send(params Command[] commands)
        {
            foreach (var command in commands)
            {
                Send(command);
            }
        }

        /// <summary>
        /// A read command is written only when it becomes the sole queue entry. For example, if a
        /// battery read awaits a reply and READ_MODE is sent, the count is 2 and nothing is
        /// written; once the battery reply is handled, it is dequeued and READ_MODE is written.
        /// Commands of any other type bypass the queue and are written at once, even while a read
        /// awaits its reply.
        /// </summary>
        public void Send(Command command)
        {
            if (command is ReadCommand readCommand)
            {
                lock (_readCommandQueueLock)
                {
                    _readCommandQueue.Enqueue(readCommand);

                    if (_readCommandQueue.Count == 1)
                    {
                        SendNextCommand();
                    }
                }
            }
            else
            {
                WriteCharacteristicValue(command);
            }
        }

        public void SendStaticSignalOn(ushort signalOn)
        {
            Send(new SendThreshold(signalOn));
        }

        public void SendStaticSignalOff(ushort signalOff)
        {
            Send(new SendSignalOff(signalOff));
        }

        public void SendDynamicSignalOn(ushort signalOn)
        {
            Send(new SendDynamicThreshold(signalOn));
        }

        public void SendUpperLimit(ushort upperLimit)
        {
            Send(new SendUpperLimit(upperLimit));
        }

        /// <summary>
        /// Callers hold the queue lock and call this only when the queue is non-empty, so the head
        /// is the command to write.
        /// </summary>
        private void SendNextCommand()
        {
            WriteCharacteristicValue(GetCurrentReadCommand());
        }

        /// <summary>
        /// Logs the command and its hex bytes, copies them into a WinRT buffer and starts the GATT
        /// write with the command's own write option. The returned async operation is not awaited,
        /// so this returns before the write completes and its outcome is not seen here.
        /// </summary>
        private void WriteCharacteristicValue(Command command)
        {
            Log.Debug($"COMMAND: {command} ({ByteUtils.ToHex(command.Bytes)})");

            var writer = new DataWriter();
            writer.WriteBytes(command.Bytes);

            if (_writeCharacteristic != null)
            {
                _writeCharacteristic.WriteValueAsync(writer.DetachBuffer(), command.GattWriteOption);
            }
            else
            {
                Log.Debug("unable to send command : write Characteristic is NULL");
            }
        }

        /// <summary>
        /// Status events from any device object other than the stored one are ignored, so a stale
        /// device cannot report for the current link.
        /// </summary>
        private void DeviceConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            if (_neuroNode == null || sender == null || _neuroNode != sender)
                return;

            var connected = sender.ConnectionStatus == BluetoothConnectionStatus.Connected;

            if (connected)
            {
                lock (_readCommandQueueLock)
                {
                    // On a reconnect the queue starts empty, so reads that were sent before the
                    // drop cannot hold back new ones waiting for replies.
                    _readCommandQueue = new Queue<ReadCommand>();
                }
            }

            ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(connected));
        }

        /// <summary>
        /// Used for both the due time and the period, so the first battery request goes out 60
        /// seconds after the timer starts, not at once.
        /// </summary>
        private static readonly TimeSpan UPDATE_BATTERY_STATUS_INTERVAL = TimeSpan.FromSeconds(60);
        private Timer _batteryStatusTimer;
        private bool _dynamicScalingIsEnabled = false;
        private bool _accelSwitchingIsEnabled = false;
        private byte _accelSensitivity = 0;

        /// <summary>
        /// Stopping first means at most one timer runs; the callback runs on a thread-pool thread,
        /// which is one reason Send locks the queue.
        /// </summary>
        private void StartBatteryStatusUpdate()
        {
            StopBatteryStatusUpdate();

            _batteryStatusTimer = new Timer(state =>
            {
                Send(Command.READ_BATTERY_STATUS);
            }, null, UPDATE_BATTERY_STATUS_INTERVAL, UPDATE_BATTERY_STATUS_INTERVAL);
        }

        private void StopBatteryStatusUpdate()
        {
            if (_batteryStatusTimer != null)
            {
                _batteryStatusTimer.Dispose();
                _batteryStatusTimer = null;
            }
        }

        /// <summary>
        /// Every notification is raised to NotificationReceived with its raw bytes, even one the
        /// factory finds no handler for. A handler's exception is logged, and the finally block
        /// still advances the read queue, so a failed reply does not stall later reads.
        /// </summary>
        private void OnNotificationReceived(GattCharacteristic sender,
            GattValueChangedEventArgs e)
        {
            var bytes = ByteUtils.ToBytes(e.CharacteristicValue);
            // The current read command is passed so the factory can tell which request the reply
            // answers.
            var handler = HandlerFactory.Get(bytes, GetCurrentReadCommand(), this);

            NotificationReceived?.Invoke(this, new NotificationReceivedEventArgs
            {
                Bytes = bytes
            });

            if (handler != null)
            {
                try
                {
                    handler.Handle();
                }
                catch (Exception ex)
                {
                    Log.Error(ex.ToString());
                }
                finally
                {
                    OnNotificationHandled(handler);
                }
            }
        }

        /// <summary>
        /// Only handlers that report a read reply remove the queue head; unsolicited notifications
        /// leave the awaited read in place. When more reads are waiting, the next one is written
        /// under the same lock, so a concurrent Send cannot write out of turn.
        /// </summary>
        private void OnNotificationHandled(INotificationHandler handler)
        {
            if (handler.HandlesReadCommand())
            {
                lock (_readCommandQueueLock)
                {
                    _readCommandQueue.Dequeue();

                    if (_readCommandQueue.Count > 0)
                    {
                        SendNextCommand();
                    }
                }
            }
        }

        /// <summary>
        /// A new connector is created on each call. PairingAttemptFailed and
        /// BluetoothPairingRequest are attached by copying their current invocation lists, so
        /// subscribers to those two events must be added before Connect to be reached.
        /// </summary>
        public void Connect()
        {
            NeuroNodeConnector = new NeuroNodeConnector();
            NeuroNodeConnector.NeuroNodeInfoDao = NeuroNodeInfoDao;
            NeuroNodeConnector.ConnectionFailure += OnConnectFailure;
            NeuroNodeConnector.ConnectionSuccess += OnConnectSuccess;
            NeuroNodeConnector.PairingFailure += PairingAttemptFailed;
            NeuroNodeConnector.PairingRequest += BluetoothPairingRequest;
            NeuroNodeConnector.ProgressChanged += OnConnectorProgressChanged;
            NeuroNodeConnector.Start();
        }

        /// <summary>
        /// The last progress message is kept in Status before being forwarded with the same args
        /// object.
        /// </summary>
        private void OnConnectorProgressChanged(object sender,
            ConnectionProgressChangedEventArgs args)
        {
            Status = args.Message;

            ProgressChanged?.Invoke(this, args);
        }

        /// <summary>
        /// The pairing call is not awaited and is skipped when no connector exists.
        /// </summary>
        public void Pair(string id)
        {
            NeuroNodeConnector?.PairAsync(id);
        }

        public void RejectPairing(string id)
        {
            NeuroNodeConnector.RejectPairing(id);
        }
        
        public void PairingFailureConfirmed()
        {
            NeuroNodeConnector.PairingFailureConfirmed();
        }

        /// <summary>
        /// The connector is released before failure subscribers are told, and any exception from
        /// them is swallowed. The finally block clears the device and both characteristics either
        /// way.
        /// </summary>
        private void OnConnectFailure(object sender, ConnectionAttemptFailedEventArgs args)
        {
            try
            {
                DisposeOfConnector();

                ConnectionAttemptFailed?.Invoke(this, args);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                _neuroNode = null;
                _writeCharacteristic = null;
                _notifyCharacteristic = null;
            }
        }


        public string RetrieveFirmwareVersion()
        {
            return this.NeuroNodeInfo.FirmwareVersion;
        }

        public FirmwareVersionSeries RetrieveFirmwareVersionSeries() 
        {
            return this.NeuroNodeInfo.FirmwareVersionSeries;
        }
        

        /// <summary>
        /// The order matters: the connector is released, the read queue is emptied, then the device
        /// and characteristics are stored and hooked before the settings are applied and
        /// ConnectionStatusChanged is raised. The battery timer starts before the write
        /// characteristic is stored, but its first tick is 60 seconds away.
        /// </summary>
        private void OnConnectSuccess(object sender, ConnectionAttemptSuccessEventArgs args)
        {
            DisposeOfConnector();
            lock (_readCommandQueueLock)
            {
                _readCommandQueue = new Queue<ReadCommand>();
            }

            StartBatteryStatusUpdate();
            _neuroNode = args.NeuroNode;
            _neuroNode.ConnectionStatusChanged += DeviceConnectionStatusChanged;
            _writeCharacteristic = args.WriteCharacteristic;

            _notifyCharacteristic = args.NotifyCharacteristic;
            _notifyCharacteristic.ValueChanged += OnNotificationReceived;

            // A fresh info object drops the serial and battery values of any earlier device. The
            // firmware version is set before the settings query because the query uses the
            // firmware series.
            NeuroNodeInfo = new NeuroNodeInfo();
            NeuroNodeInfo.FirmwareVersion = NeuroNodeInfoService.RetrieveFirmwareVersion();
            var queryResult = NeuroNodeProfileDao.RetrieveAllSettings(RetrieveFirmwareVersionSeries());
            
            // As in OnFirmwareVersionChanged, the static values are applied while the
            // dynamic-scaling flag still holds its previous value.
            if (queryResult.AccelSwitching)
            {
                // From mS to Gs
                OnStaticSettingsChanged(ToGs(queryResult.StaticAccelThreshold), ToGs(queryResult.StaticAccelSignalOff));
            }
            else
            {
                OnStaticSettingsChanged(queryResult.StaticThreshold, queryResult.StaticSignalOff);
            }
            
            OnAccelSettingsChanged(queryResult.AccelSwitching, queryResult.Sensitivity);
            OnDynamicSettingsEnabledChanged(queryResult.DynamicScaling);

            ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(true)
            {
                NeuroNodeName = args.NeuroNode.Name
            });
        }

        /// <summary>
        /// Forward scaling divides by 1000, 500 or 250 for sensitivity 0 (or any other value), 1 or
        /// 2; reverse multiplies by 1, 2 or 4. Reverse is forward times 1000: with sensitivity 1, a
        /// value of 750 becomes 1.5 forward and 1500 reversed.
        /// </summary>
        private double Scaled(double accelValue, bool reverse = false)
        {
            if (!reverse)
            {
                switch (_accelSensitivity)
                {
                    //4
                    case 1:
                        return accelValue / 500.0;
                    //8
                    case 2:
                        return accelValue / 250.0;
                    //2
                    default:
                        return accelValue / 1000.0;
                }
            }

            switch (_accelSensitivity)
            {
                //4
                case 1:
                    return accelValue * 2;
                //8
                case 2:
                    return accelValue * 4;
                //2
                default:
                    return accelValue;
            }
        }

        /// <summary>
        /// The conversion is given the current NeuroNodeInfo, so it reflects the info of the
        /// connected device at the time of the call.
        /// </summary>
        private double ToMicrovolts(double adUnits)
        {
            return SignalFeedUtils.ToMicrovolts(adUnits, NeuroNodeInfo);
        }

        private double ToGs(double milliGs)
        {
            return SignalFeedUtils.ToGs(milliGs);
        }

        /// <summary>
        /// These feature checks read the current info object, so before a device connects they see
        /// the empty NeuroNodeInfo from the constructor.
        /// </summary>
        public bool SupportsAdvancedSwitching()
        {
            return FirmwareFeature.SupportsAdvancedSwitching(this.NeuroNodeInfo.FirmwareVersionSeries);
        }

        public bool SupportsAccelSwitching()
        {
            return FirmwareFeature.SupportsAccelSwitching(this.NeuroNodeInfo.FirmwareVersionSeries);
        }
        public bool SupportsSwitchTracing()
        {
            return FirmwareFeature.SupportsSwitchTracing(this.NeuroNodeInfo.FirmwareVersionSeries);
            
        }

        /// <summary>
        /// Compares characters by code: "G12" and "H00" give false, "H01" and "J05" give true. A
        /// lower-case first letter also passes, because its code is above 'H'.
        /// </summary>
        public bool SupportsInstantaneousSaves()
        {
            if (string.IsNullOrEmpty(NeuroNodeInfo.FirmwareVersion) ||
                NeuroNodeInfo.FirmwareVersion.Length == 0 ||
                NeuroNodeInfo.FirmwareVersion.First() < 'H' ||
                NeuroNodeInfo.FirmwareVersion == "H00")
            {
                return false;
            }

            return true;
        }

        // If the firmware version and serial are both greater than or equal to HJ, then the switch mode can be read
        // Note that firmware HJ will no longer be released, so this function can likely be simplified to only check >= H sometime in the future
        public bool CanReadMode(String serialNumber)
        {
            // The serial's last character and the firmware's first character are both checked by
            // code; for example, serial ending in 'K' with firmware "H03" gives true, while serial
            // ending in 'I' gives false whatever the firmware.
            return !string.IsNullOrEmpty(serialNumber) &&
                serialNumber.Length > 0 &&
                serialNumber.Last() >= 'J' &&
                !string.IsNullOrEmpty(NeuroNodeInfo.FirmwareVersion) &&
                NeuroNodeInfo.FirmwareVersion.Length > 0 &&
                NeuroNodeInfo.FirmwareVersion.First() >= 'H';
        }

        /// <summary>
        /// Returns an empty result when telemetry is off. Otherwise it counts switch runs in the
        /// instructions, marks the buffered feeds that match each instruction's time, and computes
        /// average and maximum amplitudes inside each switch run and outside all runs. The CSV is
        /// written when requested, or when there are no runs or the overall inside average is 0.
        /// Errors raise SaveCalibrationFailed and return the partly filled result.
        /// </summary>
        public AutoCalibrationResult SaveCalibration(List<CalibrationInstruction> instructions, DateTime startTime, bool SaveToCsv)
        {
            var result = new AutoCalibrationResult();
            if (!RecordTelemetry)
            {
                return result;
            }

            int switchInstructions = 0;
            bool waitForOff = true;

            // Counts rising edges of Switch: the sequence 0, 1, 1, 0, 2, 0 gives 2, since a run of
            // positive values counts once until a 0 ends it.
            foreach (var instruction in instructions) //count switch instructions
            {
                if (waitForOff && instruction.Switch > 0)
                {
                    waitForOff = false;
                    switchInstructions++;
                }

                if (!waitForOff && instruction.Switch == 0)
                {
                    waitForOff = true;
                }
            }

            double totalOutside = 0.0;
            int ampCountOutside = 0;
            double maximumOutside = 0.0;
            // One slot per switch run for the average and maximum, filled in run order in the
            // second pass.
            double[] averageInside = new double[switchInstructions];
            int insideCount = 0;
            double insideAccumulator = 0.0;
            double[] maximumInside = new double[switchInstructions];
            // Starts at -1 so that the first run increments it to 0.
            int switchIndex = -1;

            int countZeros = 0;
            List<SignalFeed> selectedFeeds = new List<SignalFeed>();
            var filename = "";
            try
            {
                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "CSV file (*.csv)|*.csv| All Files (*.*)|*.*";

                // When SaveToCsv is false the dialog is skipped and the calculation still runs,
                // with the filename read from the unshown dialog; SaveLinesToCsv falls back to its
                // default folder if that name is empty.
                if (!SaveToCsv || saveFileDialog.ShowDialog() == true)
                {
                    filename = saveFileDialog.FileName;

                    // AccelAverage is reused as the per-feed switch marker, so it is cleared to 0
                    // first; Amplitude is put into the same units OnSignalFeedChanged shows.
                    var selected = _signalFeedBuffer.Select(s => s.ToSignalFeed()).ToList();
                    foreach (var line in selected)
                    {
                        line.AccelAverage = 0;
                        line.Amplitude = _accelSwitchingIsEnabled ? Scaled(line.AccelDelta) : ToMicrovolts(line.Amplitude);
                    }

                    foreach (var instruction in instructions)
                    {
                        // Each instruction's offset from startTime is converted to local time, and
                        // the first feed stamped at or after that moment gets the instruction's
                        // Switch value. Instructions that fall after the last feed mark nothing.
                        var spanTime = startTime.Add(instruction.Span);


                        var dtFirst = spanTime.ToLocalTime();

                        var index = selected.FindIndex(x => x.Timestamp >= dtFirst);
                        if (index >= 0)
                        {
                            // Remembers where the first matched instruction lands, so feeds
                            // recorded before the calibration began are left out of the
                            // calculation.
                            if (countZeros == 0)
                            {
                                countZeros = index;
                            }

                            selected[index].AccelAverage = instruction.Switch;
                            // Only a single unmarked feed is bridged: if feed 10 and the current
                            // feed 12 both carry switch 1 and feed 11 is 0, feed 11 is set to 1 so
                            // the run is not split in two.
                            if (selected[index].AccelAverage > 0  && index > 2 && selected[index-2].AccelAverage == instruction.Switch && selected[index-1].AccelAverage == 0)
                            {
                                //Force overlap when not overlapping (unlikely)
                                selected[index-1].AccelAverage = instruction.Switch;
                            }
                        }
                    }


                    // Keeps the feeds from the first matched one to the end of the buffer.
                    for (int i = countZeros; i < selected.Count; i++)
                    {
                        selectedFeeds.Add(selected[i]);
                    }

                    //PART 2: Execute calculation.

                    waitForOff = true;
                    // A positive marker opens or continues a run; the first non-positive feed
                    // after a run closes it and stores its average. For example, inside amplitudes
                    // 4 and 6 followed by an outside feed of 1 give an average of 5 and a maximum
                    // of 6 for that run, and 1 counts toward the outside totals.
                    foreach (var feed in selectedFeeds)
                    {
                        if (feed.AccelAverage > 0)
                        {
                            if (waitForOff)
                            {
                                switchIndex++;
                            }

                            if (feed.Amplitude > maximumInside[switchIndex])
                            {
                                maximumInside[switchIndex] = feed.Amplitude;
                            }
                            insideAccumulator += feed.Amplitude;
                            insideCount++;
                            waitForOff = false;
                        }
                        else
                        {
                            if (!waitForOff)
                            {
                                averageInside[switchIndex] = insideCount > 0 ? insideAccumulator / insideCount : 0;
                                insideAccumulator = 0.0;
                                insideCount = 0;
                                waitForOff = true;
                            }

                            if (feed.Amplitude > maximumOutside)
                            {
                                maximumOutside = feed.Amplitude;
                            }

                            totalOutside += feed.Amplitude;
                            ampCountOutside++;
                        }
                    }

                    // Average of amplitudes outside of switches
                    var averageOutside = ampCountOutside > 0 ? totalOutside / ampCountOutside : 0;

                    result.SwitchRequests = switchInstructions;
                    result.AverageOutsideSwitch = averageOutside;
                    result.MaximumOutsideSwitch = maximumOutside;
                    foreach (var me in averageInside)
                    {
                        result.AverageInsideSwitches.Add(me);
                    }

                    foreach (var ma in maximumInside)
                    {
                        result.MaximumInsideSwitches.Add(ma);
                    }

                    if (result.SwitchRequests > 0)
                    {
                        // The overall figure is the mean of the per-run averages and the lowest
                        // per-run maximum: averages 5 and 7 give 6, and maxima 6 and 9 give 6.
                        result.AverageOfAllInsideSwitches = result.AverageInsideSwitches.Sum() / result.SwitchRequests;

                        result.LowestOfAllMaximumInsideSwitches = result.MaximumInsideSwitches.Min();

                       
                    }

                    // A file is also written when there were no runs or the overall average is
                    // zero, so a calibration without a usable result still leaves a record.
                    if (result.SwitchRequests == 0 || result.AverageOfAllInsideSwitches == 0 || SaveToCsv)
                    {
                        //Save after all calculations are done, so that we know that there was no error when saving file.
                        SaveLinesToCsv(selectedFeeds, result, filename);
                    }
                }
            }
            catch (Exception e)
            {
                SaveCalibrationFailed?.Invoke(this, new SaveSignalFeedFailedEventArgs
                {
                    Message = e.Message
                });

                Log.Error(e.ToString());

                return result;
            }

            return result;
        }


        /// <summary>
        /// This function will write sent instructions as lines in CSV, along with result at the end. If user dont select any file - Program will save to its home folder for tracing.
        /// </summary>
        public void SaveLinesToCsv(List<SignalFeed> calibrationList, AutoCalibrationResult result, string filename)
        {
            // With no name, the file goes under local application data in a
            // NeuroNodeController/AutocalibrationResults folder, created if missing, named from
            // the current date and time parts.
            if (string.IsNullOrEmpty(filename))
            {
                var autoCalibration = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NeuroNodeController", "AutocalibrationResults");
                if (!System.IO.Directory.Exists(autoCalibration))
                {
                    System.IO.Directory.CreateDirectory(autoCalibration);
                }

                var date = DateTime.Now;

                filename = System.IO.Path.Combine(autoCalibration, $"Auto{date.Year}{date.Month}{date.Day}{date.Hour}{date.Minute}{date.Second}");
            }

            var output = new List<string>();
            // Rows follow the SignalFeed ToCsv layout, then five summary rows put each result
            // value in the Hex field of an otherwise blank feed.
            output.Add("Date,Time,Hex,Amplitude,SignalOn,AccelXCoord,AccelYCoord,AccelZCoord,SignalOff,AccelActivity,SwitchInstruction,SpatialDelta");
            output.AddRange(calibrationList.Select(s => s.ToCsv()));
            output.Add(new SignalFeed { Hex = result.SwitchRequests.ToString() }.ToCsv());
            // Invariant culture keeps the decimal separator a period whatever the machine's
            // regional settings.
            output.Add(new SignalFeed { Hex = result.AverageOutsideSwitch.ToString(CultureInfo.InvariantCulture)}.ToCsv());
            output.Add(new SignalFeed { Hex = result.MaximumOutsideSwitch.ToString(CultureInfo.InvariantCulture)}.ToCsv());
            // The per-run values are joined with commas into that one Hex value.
            output.Add(new SignalFeed { Hex = string.Join(",", result.AverageInsideSwitches.Select(v => v.ToString(CultureInfo.InvariantCulture)))}.ToCsv());
            output.Add(new SignalFeed { Hex = string.Join(",", result.MaximumInsideSwitches.Select(v => v.ToString(CultureInfo.InvariantCulture))) }.ToCsv());
            System.IO.File.WriteAllLines(filename, output.ToArray());
        }

        /// <summary>
        /// Runs the same matching and calculation as SaveCalibration but shows no dialog and writes
        /// no file. An exception raises SaveCalibrationFailed but does not return early, so the
        /// overall figures below are still derived from whatever the try block filled in.
        /// </summary>
        public AutoCalibrationResult GetCalibrationInfo(List<CalibrationInstruction> instructions, DateTime startTime, bool SaveToFile)
        {
            var result = new AutoCalibrationResult();
            if (!RecordTelemetry)
            {
                return result;
            }

            int switchInstructions = 0;
            bool waitForOff = true;

            foreach (var instruction in instructions) //count switch instructions
            {
                if (waitForOff && instruction.Switch > 0)
                {
                    waitForOff = false;
                    switchInstructions++;
                }

                if (!waitForOff && instruction.Switch == 0)
                {
                    waitForOff = true;
                }
            }

            double totalOutside = 0.0;
            int ampCountOutside = 0;
            double maximumOutside = 0.0;
            double[] averageInside = new double[switchInstructions];
            int insideCount = 0;
            double insideAccumulator = 0.0;
            double[] maximumInside = new double[switchInstructions];
            int switchIndex = -1;

            int countZeros = 0;
            List<SignalFeed> selectedFeeds = new List<SignalFeed>();
            try
            {
                // Works on converted copies from a snapshot of the buffer, with AccelAverage
                // cleared for use as the switch marker and Amplitude in display units.
                var selected = _signalFeedBuffer.Select(s => s.ToSignalFeed()).ToList();
                foreach (var line in selected)
                {
                    line.AccelAverage = 0;
                    line.Amplitude = _accelSwitchingIsEnabled ? Scaled(line.AccelDelta) : ToMicrovolts(line.Amplitude);
                }

                foreach (var instruction in instructions)
                {
                    var spanTime = startTime.Add(instruction.Span);


                    var dtFirst = spanTime.ToLocalTime();

                    // Each instruction marks the first feed at or after its local-time moment;
                    // later instructions can overwrite a mark on the same feed.
                    var index = selected.FindIndex(x => x.Timestamp >= dtFirst);
                    if (index >= 0)
                    {
                        if (countZeros == 0)
                        {
                            countZeros = index;
                        }

                        selected[index].AccelAverage = instruction.Switch;
                        if (selected[index].AccelAverage > 0 && index > 2 && selected[index - 2].AccelAverage == instruction.Switch && selected[index - 1].AccelAverage == 0)
                        {
                            //Force overlap when not overlapping (unlikely)
                            selected[index - 1].AccelAverage = instruction.Switch;
                        }
                    }
                }


                // Feeds before the first matched instruction are dropped from the calculation.
                for (int i = countZeros; i < selected.Count; i++)
                {
                    selectedFeeds.Add(selected[i]);
                }

                //PART 2: Execute calculation.

                waitForOff = true;
                // Run detection as in SaveCalibration: consecutive positive markers form one run,
                // indexed in the order the runs occur.
                foreach (var feed in selectedFeeds)
                {
                    if (feed.AccelAverage > 0)
                    {
                        if (waitForOff)
                        {
                            switchIndex++;
                        }

                        if (feed.Amplitude > maximumInside[switchIndex])
                        {
                            maximumInside[switchIndex] = feed.Amplitude;
                        }
                        insideAccumulator += feed.Amplitude;
                        insideCount++;
                        waitForOff = false;
                    }
                    else
                    {
                        if (!waitForOff)
                        {
                            // The run's average is stored only when a non-positive feed closes it,
                            // after which the accumulators restart for the next run.
                            averageInside[switchIndex] = insideCount > 0 ? insideAccumulator / insideCount : 0;
                            insideAccumulator = 0.0;
                            insideCount = 0;
                            waitForOff = true;
                        }

                        if (feed.Amplitude > maximumOutside)
                        {
                            maximumOutside = feed.Amplitude;
                        }

                        totalOutside += feed.Amplitude;
                        ampCountOutside++;
                    }
                }

                // Average of amplitudes outside of switches
                double averageOutside = ampCountOutside > 0 ? totalOutside / ampCountOutside : 0;

                result.SwitchRequests = switchInstructions;
                result.AverageOutsideSwitch = averageOutside;
                result.MaximumOutsideSwitch = maximumOutside;
                foreach (var me in averageInside)
                {
                    result.AverageInsideSwitches.Add(me);
                }

                foreach (var ma in maximumInside)
                {
                    result.MaximumInsideSwitches.Add(ma);
                }



            }
            catch (Exception e)
            {
                SaveCalibrationFailed?.Invoke(this, new SaveSignalFeedFailedEventArgs
                {
                    Message = e.Message
                });

                Log.Error(e.ToString());

            }

            // Computed outside the try, so it also runs after an exception; with no switch runs
            // both overall figures stay at their defaults.
            if (result.SwitchRequests > 0)
            {
                result.AverageOfAllInsideSwitches = result.AverageInsideSwitches.Sum() / result.SwitchRequests;

                result.LowestOfAllMaximumInsideSwitches = result.MaximumInsideSwitches.Min();


            }

            return result;
        }
        /// <summary>
        /// The two header lines differ only in the label of the second-to-last column. Failures
        /// raise SaveSignalFeedFailed with the message and are not logged.
        /// </summary>
        public void SaveSignalFeed(bool SwitchTracing)
        {
            if (!RecordTelemetry)
            {
                return;
            }

            try
            {
                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "CSV file (*.csv)|*.csv| All Files (*.*)|*.*";

                if (saveFileDialog.ShowDialog() == true)
                {
                    var filename = saveFileDialog.FileName;

                    var lines = new List<string>();
                    if (SwitchTracing == true)
                    {
                        lines.Add("Date,Time,Hex,Amplitude,SignalOn,AccelXCoord,AccelYCoord,AccelZCoord,SignalOff,AccelActivity,SwitchTracing,SpatialDelta");
                    }
                    else
                    {
                        lines.Add("Date,Time,Hex,Amplitude,SignalOn,AccelXCoord,AccelYCoord,AccelZCoord,SignalOff,AccelActivity,AccelAverage,SpatialDelta");
                    }

                    // AccelSwitch V3 - scales the Amplitude to bring the maximum possible value to the same output as EMG sensitivity 8
                    // Could incorrectly misrepresent data worst case because firmware buffer does not discard old data when AccelSwitch V3 changes AccelSensitivity
                    if (!_accelSwitchingIsEnabled)
                    {
                        // With EMG switching the buffered feeds are written as stored, without
                        // conversion.
                        lines.AddRange(_signalFeedBuffer.Select(s => s.ToCsv()));
                        System.IO.File.WriteAllLines(filename, lines.ToArray());
                    }
                    else
                    {
                        // With accel switching, Amplitude is rebuilt from AccelDelta and the three
                        // axis values are reverse scaled; for example, at sensitivity 2 an
                        // AccelDelta of 300 becomes an Amplitude of 1200.
                        var selectedLines = _signalFeedBuffer.Select(s => s.ToSignalFeed()).ToList();
                        foreach (var line in selectedLines)
                        {
                            line.Amplitude = Scaled(line.AccelDelta, reverse: true);
                            line.SignalOff = line.SignalOff;
                            line.Threshold = line.Threshold;
                            line.AccelXCoord = Scaled(line.AccelXCoord, reverse: true);
                            line.AccelYCoord = Scaled(line.AccelYCoord, reverse: true);
                            line.AccelZCoord = Scaled(line.AccelZCoord, reverse: true);
                            line.AccelActivity = line.AccelActivity;
                            line.AccelDelta = line.AccelDelta;
                            line.AccelAverage = line.AccelAverage;
                        }

                        lines.AddRange(selectedLines.Select(s => s.ToCsv()));
                        System.IO.File.WriteAllLines(filename, lines.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                SaveSignalFeedFailed?.Invoke(this, new SaveSignalFeedFailedEventArgs
                {
                    Message = e.Message
                });
            }
        }

        /// <summary>
        /// The connector is released and the battery timer stopped before STOP_FEED is sent, which
        /// must happen before the finally block clears the write characteristic that Send needs.
        /// Errors are logged, and the finally block clears the device and characteristics either
        /// way, so IsConnected becomes false.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                DisposeOfConnector();

                StopBatteryStatusUpdate();
                Send(Command.STOP_FEED);

                if (_neuroNode != null)
                {
                    // Event handlers are unhooked before the device is disposed, so late status or
                    // value events do not reach this object.
                    _neuroNode.ConnectionStatusChanged -= DeviceConnectionStatusChanged;
                    NeuroNodeDeviceCache.DisposeAndRemoveDevice(_neuroNode.DeviceId);
                }

                if (_notifyCharacteristic != null)
                {
                    _notifyCharacteristic.ValueChanged -= OnNotificationReceived;
                }

                DisposeOfNeuroNode(_neuroNode);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            finally
            {
                _neuroNode = null;
                _writeCharacteristic = null;
                _notifyCharacteristic = null;
            }
        }

        /// <summary>
        /// Unhooks all five connector events before disposing it, so callbacks from a connector
        /// being torn down stop reaching this object. Errors are ignored and the reference is
        /// cleared either way; this is also called from inside the connector's own success and
        /// failure events.
        /// </summary>
        private void DisposeOfConnector()
        {
            try
            {
                if (NeuroNodeConnector != null)
                {
                    NeuroNodeConnector.ConnectionFailure -= OnConnectFailure;
                    NeuroNodeConnector.ConnectionSuccess -= OnConnectSuccess;
                    NeuroNodeConnector.PairingFailure -= PairingAttemptFailed;
                    NeuroNodeConnector.PairingRequest -= BluetoothPairingRequest;
                    NeuroNodeConnector.ProgressChanged -= OnConnectorProgressChanged;
                    NeuroNodeConnector.Dispose();
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                NeuroNodeConnector = null;
            }
        }

        /// <summary>
        /// Disposes the given device and ignores any error; the caller's own reference is cleared
        /// separately.
        /// </summary>
        private void DisposeOfNeuroNode(BluetoothLEDevice neuroNode)
        {
            try
            {
                if (neuroNode != null)
                {
                    neuroNode.Dispose();
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                neuroNode = null;
            }
        }

        /// <summary>
        /// Holds the last progress message reported by the connector.
        /// </summary>
        public string Status { get; set; }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Gates feed buffering, SaveCalibration, GetCalibrationInfo and SaveSignalFeed. Nothing in
        /// this class clears the buffer, so turning it off and on again keeps earlier feeds.
        /// </summary>
        public bool RecordTelemetry { get; set; }
    }
}
