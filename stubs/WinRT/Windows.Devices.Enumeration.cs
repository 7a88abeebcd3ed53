// Stand-in for Windows.Devices.Enumeration (Windows Runtime): the device watcher, device information and custom pairing,
// finding and pairing the one simulated NeuroNode (see SimulatedNeuroNode).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using WinRT.Simulation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpoint
    }

    /// <summary>
    /// Windows also has Stopping and Aborted statuses, which this watcher never takes.
    /// </summary>
    public enum DeviceWatcherStatus
    {
        Created,
        Started,
        EnumerationCompleted,
        Stopped
    }

    public enum DevicePairingKinds
    {
        ConfirmOnly = 1
    }

    /// <summary>
    /// Only three statuses exist here; Windows defines many more, such as RejectedByHandler and
    /// AuthenticationFailure, which PairAsync here folds into Failed.
    /// </summary>
    public enum DevicePairingResultStatus
    {
        Paired,
        AlreadyPaired,
        Failed
    }

    public sealed class DeviceInformation
    {
        internal const string CanPairKey = "System.Devices.Aep.CanPair";
        internal const string IsConnectedKey = "System.Devices.Aep.IsConnected";
        internal const string IsPairedKey = "System.Devices.Aep.IsPaired";
        internal const string IsPresentKey = "System.Devices.Aep.IsPresent";
        internal const string IsConnectableKey = "System.Devices.Aep.Bluetooth.Le.IsConnectable";

        private static readonly string[] KnownKeys = { CanPairKey, IsConnectedKey, IsPairedKey, IsPresentKey, IsConnectableKey };

        internal DeviceInformation(SimulatedNeuroNode node, IEnumerable<string> requestedProperties)
        {
            Id = node.Id;
            Name = node.Name;
            Pairing = new DeviceInformationPairing(node);

            var properties = new Dictionary<string, object>();
            foreach (var key in (requestedProperties ?? KnownKeys).Where(k => KnownKeys.Contains(k)))
            {
                properties[key] = PropertyOf(node, key);
            }
            Properties = properties;
        }

        public string Id { get; }

        public string Name { get; }

        public DeviceInformationPairing Pairing { get; }

        public IReadOnlyDictionary<string, object> Properties { get; }

        /// <summary>
        /// The selector and kind are not evaluated: the simulated NeuroNode is the only device there is to find.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            // On Windows the AQS filter and the kind decide which devices the watcher reports.
            return new DeviceWatcher(additionalProperties == null ? new List<string>() : additionalProperties.ToList());
        }

        private static bool PropertyOf(SimulatedNeuroNode node, string key)
        {
            switch (key)
            {
                case CanPairKey:
                    return !node.IsPaired;
                case IsConnectedKey:
                    return node.IsConnected;
                case IsPairedKey:
                    return node.IsPaired;
                default:
                    return node.IsReachable;
            }
        }
    }

    public sealed class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public sealed class DeviceInformationPairing
    {
        private readonly SimulatedNeuroNode _node;

        internal DeviceInformationPairing(SimulatedNeuroNode node)
        {
            _node = node;
            Custom = new DeviceInformationCustomPairing(node);
        }

        public bool IsPaired => _node.IsPaired;

        public DeviceInformationCustomPairing Custom { get; }
    }

    public sealed class DeviceInformationCustomPairing
    {
        private readonly SimulatedNeuroNode _node;

        internal DeviceInformationCustomPairing(SimulatedNeuroNode node)
        {
            _node = node;
        }

        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

        /// <summary>
        /// Asks the PairingRequested handlers to confirm; the node is paired only if one of them accepts.
        /// </summary>
        public Task<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported)
        {
            return Task.Run(() =>
            {
                if (_node.IsPaired)
                {
                    return new DevicePairingResult(DevicePairingResultStatus.AlreadyPaired);
                }

                var args = new DevicePairingRequestedEventArgs();
                PairingRequested?.Invoke(this, args);

                if (!args.Accepted || !_node.Pair())
                {
                    return new DevicePairingResult(DevicePairingResultStatus.Failed);
                }

                return new DevicePairingResult(DevicePairingResultStatus.Paired);
            });
        }
    }

    public sealed class DevicePairingRequestedEventArgs
    {
        internal DevicePairingRequestedEventArgs()
        {
        }

        internal bool Accepted { get; private set; }

        public void Accept()
        {
            Accepted = true;
        }
    }

    public sealed class DevicePairingResult
    {
        internal DevicePairingResult(DevicePairingResultStatus status)
        {
            Status = status;
        }

        public DevicePairingResultStatus Status { get; }
    }

    public sealed class DeviceWatcher
    {
        private readonly object _lock = new object();
        private readonly List<string> _requestedProperties;

        internal DeviceWatcher(List<string> requestedProperties)
        {
            _requestedProperties = requestedProperties;
            Status = DeviceWatcherStatus.Created;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;

        // The simulated NeuroNode does not change or go away while it is being watched.
#pragma warning disable CS0067
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
#pragma warning restore CS0067

        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;

        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public DeviceWatcherStatus Status { get; private set; }

        /// <summary>
        /// Starts enumerating on a background thread: the simulated NeuroNode (switched on again if it was powered off
        /// or had dropped its Bluetooth link) is reported through Added, then EnumerationCompleted is raised.
        /// </summary>
        public void Start()
        {
            // Starting a watcher that is already started or enumerated does nothing here; Windows
            // throws InvalidOperationException instead.
            lock (_lock)
            {
                if (Status == DeviceWatcherStatus.Started || Status == DeviceWatcherStatus.EnumerationCompleted)
                {
                    return;
                }
                Status = DeviceWatcherStatus.Started;
            }

            Task.Run(() => Enumerate());
        }

        /// <summary>
        /// Goes straight to Stopped and raises Stopped on the caller's thread, even from Created;
        /// Windows passes through Stopping and raises Stopped later.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (Status == DeviceWatcherStatus.Stopped)
                {
                    return;
                }
                Status = DeviceWatcherStatus.Stopped;
            }

            Stopped?.Invoke(this, null);
        }

        private void Enumerate()
        {
            var node = SimulatedNeuroNode.Instance;
            node.Advertise();

            if (Status == DeviceWatcherStatus.Started)
            {
                Added?.Invoke(this, new DeviceInformation(node, _requestedProperties));
            }

            lock (_lock)
            {
                if (Status != DeviceWatcherStatus.Started)
                {
                    return;
                }
                Status = DeviceWatcherStatus.EnumerationCompleted;
            }

            EnumerationCompleted?.Invoke(this, null);
        }
    }
}
