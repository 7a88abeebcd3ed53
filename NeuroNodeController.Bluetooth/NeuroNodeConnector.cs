/*
 * Finds nearby devices through a watcher and records each one in a concurrent table keyed by
 * device id. It then takes them one at a time through pairing and connecting. Every discovery
 * calls TryNext, which acts only when the status is NONE. It prefers a paired, not yet failed
 * device whose name matches the saved one, then any such device, then an unpaired device that has
 * not failed pairing. Pairing raises PairingRequest and waits for the caller to answer with
 * PairAsync or RejectPairing. A successful connect hands the device to ConnectionSuccess and stops
 * discovery; nothing here clears the failure flags.
 */
using NeuroNodeController.Bluetooth.EventArgs;
using NeuroNodeController.Bluetooth.Models;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Localization.Extensions;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace NeuroNodeController.Bluetooth
{
    public class NeuroNodeConnector : IDisposable
    {
        /// <summary>
        /// Service UUID that GetService looks up on a connected device.
        /// </summary>
        private readonly Guid _serviceId = new Guid("5a03cbc1-5b93-3a27-a0b1-67694adeda75");
        private readonly Guid _writeId = new Guid("5a03cbc2-5b93-3a27-a0b1-67694adeda75");
        private readonly Guid _notifyId = new Guid("5a03cbc3-5b93-3a27-a0b1-67694adeda75");
        /// <summary>
        /// Entries are created on first discovery and then updated in place, so their failure flags
        /// survive later discoveries.
        /// </summary>
        private ConcurrentDictionary<string, KnownNeuroNode> _knownNeuroNodes = new ConcurrentDictionary<string, KnownNeuroNode>();
        /// <summary>
        /// Gate for TryNext: a new attempt starts only while this is NONE. A connect failure, a
        /// rejected pairing or a confirmed pairing failure set it back to NONE.
        /// </summary>
        private ConnectorStatus _status;
        /// <summary>
        /// Null until Start runs, and reset to null by StopPairedWatcher, so a later Start creates
        /// a fresh watcher.
        /// </summary>
        private NeuroNodeWatcher _pairedWatcher;

        /// <summary>
        /// Must be set before discovery begins, because GetDefaultToConnect calls RetrieveName on
        /// it.
        /// </summary>
        public INeuroNodeInfoDao NeuroNodeInfoDao { get; set; }

        /// <summary>
        /// Makes StopWatchers act once per Start; Start sets it back to false when it creates a
        /// watcher.
        /// </summary>
        private bool IsPairedWatcherStopped
        {
            get;
            set;
        }

        public event EventHandler<ConnectionAttemptSuccessEventArgs> ConnectionSuccess;

        public event EventHandler<ConnectionAttemptFailedEventArgs> ConnectionFailure;

        public event EventHandler<PairingAttemptFailedEventArgs> PairingFailure;

        /// <summary>
        /// If the handler never calls PairAsync or RejectPairing, the status stays PAIRING and
        /// TryNext starts nothing further.
        /// </summary>
        public event EventHandler<BluetoothPairingRequestEventArgs> PairingRequest;

        public event EventHandler<ConnectionProgressChangedEventArgs> ProgressChanged;

        public void Start()
        {
            // A second call while a watcher exists does nothing. Removing the handler before
            // adding it keeps it from being attached twice.
            if (_pairedWatcher == null)
            {
                _pairedWatcher = new NeuroNodeWatcher();
                IsPairedWatcherStopped = false;
                _pairedWatcher.NeuroNodeFound -= OnNeuroNodeFound;
                _pairedWatcher.NeuroNodeFound += OnNeuroNodeFound;
                _pairedWatcher.Start();
                ProgressChanged?.Invoke(this, new ConnectionProgressChangedEventArgs { Status = ConnectorStatus.SEARCHING, Message = ResourceProvider.Get("Searching") });
            }
        }

        private void OnConnectFailure(string message)
        {
            StopWatchers();
            ConnectionFailure?.Invoke(this, new ConnectionAttemptFailedEventArgs { Message = message });
        }

        /// <summary>
        /// The empty catch swallows exceptions from ConnectionSuccess handlers. Without it they
        /// would reach StartConnecting's catch, which would mark the device as failed and try the
        /// next one.
        /// </summary>
        private void OnConnectSuccess(BluetoothLEDevice neuroNode, GattCharacteristic writeCharacteristic, GattCharacteristic notifyCharacteristic)
        {
            try
            {
                Log.Debug("OnConnectSuccess");
                StopWatchers();
                ConnectionSuccess?.Invoke(this, new ConnectionAttemptSuccessEventArgs
                {
                    NeuroNode = neuroNode,
                    WriteCharacteristic = writeCharacteristic,
                    NotifyCharacteristic = notifyCharacteristic
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Synchronized locks on this instance, so discovery callbacks and retry paths run this one
        /// at a time. StartConnecting contains no await, so a failed connect re-enters here on the
        /// same thread, which the reentrant lock allows. Example: saved-name device A and device B
        /// are paired, C is unpaired. A is tried first; if it fails, B is tried; if B also fails, C
        /// goes to pairing.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void TryNext()
        {
            // Progress is reported on every call, even when an attempt is already running and
            // nothing new starts.
            ProgressChanged?.Invoke(this, new ConnectionProgressChangedEventArgs { Status = ConnectorStatus.SEARCHING, Message = ResourceProvider.Get("Searching") });
            if (_status == ConnectorStatus.NONE)
            {
                var connectDefault = GetDefaultToConnect();
                if (connectDefault != null)
                {
                    StartConnecting(connectDefault);
                    return;
                }

                var readyToConnect = GetReadyToConnect();
                if (readyToConnect != null)
                {
                    StartConnecting(readyToConnect);
                    return;
                }

                var readyToPair = GetReadyToPair();
                if (readyToPair != null)
                {
                    StartPairing(readyToPair);
                }
            }
        }

        /// <summary>
        /// If the saved name is null, this behaves exactly like GetReadyToConnect() and matches any
        /// device.
        /// </summary>
        private KnownNeuroNode GetDefaultToConnect()
        {
            return GetReadyToConnect(NeuroNodeInfoDao.RetrieveName());
        }

        private KnownNeuroNode GetReadyToConnect()
        {
            return GetReadyToConnect(null);
        }

        /// <summary>
        /// ConcurrentDictionary enumeration order is not defined, so among several matches the one
        /// returned is arbitrary.
        /// </summary>
        private KnownNeuroNode GetReadyToConnect(string name)
        {
            foreach (var kv in _knownNeuroNodes)
            {
                var knownNeuroNode = kv.Value;
                if (knownNeuroNode != null)
                {
                    if (name == null || (knownNeuroNode.Name.Equals(name)))
                    {
                        if (knownNeuroNode.IsPaired && !knownNeuroNode.IsConnected && !knownNeuroNode.ConnectFailed)
                        {
                            return knownNeuroNode;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Paired devices are skipped here, since the connect lookups above handle them.
        /// </summary>
        private KnownNeuroNode GetReadyToPair()
        {
            foreach (var kv in _knownNeuroNodes)
            {
                var knownPeuroNode = kv.Value;
                if (!knownPeuroNode.IsPaired && !knownPeuroNode.PairingFailed)
                {
                    return knownPeuroNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Setting PAIRING blocks TryNext until the caller answers the request.
        /// </summary>
        private void StartPairing(KnownNeuroNode readyToPair)
        {
            _status = ConnectorStatus.PAIRING;
            PairingRequest?.Invoke(this, new BluetoothPairingRequestEventArgs { Id = readyToPair.Id, Name = readyToPair.Name });
        }

        /// <summary>
        /// Connecting only consults the device cache. A valid cached entry counts as success at
        /// once. A missing or invalid entry, or an exception, marks the device failed and moves on.
        /// </summary>
        private async void StartConnecting(KnownNeuroNode readyToConnect)
        {
            _status = ConnectorStatus.CONNECTING;
            ProgressChanged?.Invoke(this, new ConnectionProgressChangedEventArgs { Status = ConnectorStatus.CONNECTING, Message = ResourceProvider.Get("ConnectTo") + " " + readyToConnect.Name + " ..."});

            try
            {
                var device = NeuroNodeDeviceCache.GetDevice(readyToConnect.Id);
                if (device != null && device.IsValid())
                {
                    OnConnectSuccess(device._device, device._writeCharactericstic, device._notifyCharacteristic);
                    return;
                }

                OnConnectFailed(readyToConnect);
            }
            catch(Exception)
            {
                OnConnectFailed(readyToConnect);
            }
        }

        /// <summary>
        /// The flag keeps GetReadyToPair from choosing this device again. The status stays PAIRING
        /// until PairingFailureConfirmed is called.
        /// </summary>
        private void OnPairingFailed(string id)
        {
            if (_knownNeuroNodes.ContainsKey(id))
            {
                _knownNeuroNodes[id].PairingFailed = true;
            }
            PairingFailure?.Invoke(this, new PairingAttemptFailedEventArgs { Message = ResourceProvider.Get("NeuroNodeUnreachable") });
        }

        /// <summary>
        /// Called by the UI after the pairing failure has been shown; it resumes the search.
        /// </summary>
        public void PairingFailureConfirmed()
        {
            _status = ConnectorStatus.NONE;
            TryNext();
        }

        /// <summary>
        /// If the id is not in the table, nothing happens and the status stays PAIRING.
        /// </summary>
        private void OnPairingSuccess(string id)
        {
            if (_knownNeuroNodes.ContainsKey(id))
            {
                _knownNeuroNodes[id].IsPaired = true;
                StartConnecting(_knownNeuroNodes[id]);
            }
        }

        /// <summary>
        /// ConnectFailed makes GetReadyToConnect skip this device from now on.
        /// </summary>
        private void OnConnectFailed(KnownNeuroNode knownNeuroNode)
        {
            knownNeuroNode.ConnectFailed = true;
            _status = ConnectorStatus.NONE;
            TryNext();
        }

        private void OnNeuroNodeFound(object sender, DeviceAddedEventArgs e)
        {
            AddKnownNeuroNode(e);
            TryNext();
        }

        /// <summary>
        /// On rediscovery the existing entry is kept and only IsPaired is refreshed, so Name and
        /// the failure flags stay as they were. Exceptions are swallowed, so TryNext still runs.
        /// </summary>
        private void AddKnownNeuroNode(DeviceAddedEventArgs args)
        {
            try
            {
                var knownNeuroNode = new KnownNeuroNode
                {
                    Id = args.Id,
                    Name = args.Name,
                    IsPaired = args.IsPaired
                };

                _knownNeuroNodes.AddOrUpdate(args.Id, knownNeuroNode, (id, before) =>
                {
                    before.IsPaired = args.IsPaired;
                    return before;
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The finally block nulls the watcher even if Stop throws.
        /// </summary>
        private void StopPairedWatcher()
        {
            try
            {
                if (_pairedWatcher != null)
                {
                    _pairedWatcher.Stop();
                    _pairedWatcher.NeuroNodeFound -= OnNeuroNodeFound;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _pairedWatcher = null;
            }
        }
        /// <summary>
        /// Called on connect success and failure, and from Dispose.
        /// </summary>
        public void StopWatchers()
        {
            if (!IsPairedWatcherStopped)
            {
                IsPairedWatcherStopped = true;
                StopPairedWatcher();
            }
        }

        /// <summary>
        /// The temporary PairingRequested handler accepts the ConfirmOnly prompt automatically and
        /// is detached after PairAsync returns. A missing cached device, a non-paired result or an
        /// exception all go to OnPairingFailed.
        /// </summary>
        public async void PairAsync(string id)
        {
            try
            {                
                var device = NeuroNodeDeviceCache.GetDevice(id);
                if (device != null && device._device != null)
                {
                    TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> accept = (s, args) =>
                    {
                        args.Accept();
                    };
                    device._device.DeviceInformation.Pairing.Custom.PairingRequested += accept;
                    var result = await device._device.DeviceInformation.Pairing.Custom.PairAsync(DevicePairingKinds.ConfirmOnly);
                    device._device.DeviceInformation.Pairing.Custom.PairingRequested -= accept;
                    // AlreadyPaired counts as success, so a device that was paired in the meantime
                    // still moves on to connecting.
                    if (result.Status != DevicePairingResultStatus.Paired && result.Status != DevicePairingResultStatus.AlreadyPaired)
                    {
                        OnPairingFailed(id);
                        return;
                    }

                    OnPairingSuccess(id);
                }
                else
                {
                    OnPairingFailed(id);
                }                
            }
            catch (Exception)
            {
                OnPairingFailed(id);
            }            
        }

        /// <summary>
        /// Marks the device so it is not offered for pairing again, then resumes the search with
        /// the next candidate.
        /// </summary>
        public void RejectPairing(string id)
        {
            if (_knownNeuroNodes.ContainsKey(id))
            {
                _knownNeuroNodes[id].PairingFailed = true;
            }
            _status = ConnectorStatus.NONE;
            TryNext();
        }

        /// <summary>
        /// Returns the first service matching the service UUID, or null when the result is null or
        /// has no services.
        /// </summary>
        public async Task<GattDeviceService> GetService(BluetoothLEDevice neuroNode)
        {
            GattDeviceServicesResult service = await neuroNode.GetGattServicesForUuidAsync(_serviceId);

            if (service != null && service.Services != null && service.Services.Count > 0)
                return service.Services.First();

            return null;
        }

        /// <summary>
        /// Disposing only stops discovery; the table and event subscribers are left as they are.
        /// </summary>
        public void Dispose()
        {
            StopWatchers();
        }

    }
}
