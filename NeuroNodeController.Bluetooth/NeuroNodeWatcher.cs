/*
 * Watches Bluetooth LE association endpoints through a WinRT DeviceWatcher and turns them into
 * device events. Each added endpoint whose name starts with one of two prefixes is initialized
 * through NeuroNodeDevice.Init. Only devices that end up valid are cached and reported through
 * NeuroNodeFound. Update and remove notifications are forwarded with just the id and do not touch
 * the cache. Stop is one-way: it detaches every handler, stops the watcher and nulls it, so Start
 * cannot be used again on the same instance.
 */
using System;
using System.Linq;
using Windows.Devices.Enumeration;
using NeuroNodeController.Bluetooth.EventArgs;

namespace NeuroNodeController.Bluetooth
{
    public class NeuroNodeWatcher
    {
        public event EventHandler<DeviceAddedEventArgs> NeuroNodeFound;
        public event EventHandler<DeviceUpdatedEventArgs> DeviceUpdated;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        public event EventHandler<Object> DeviceEnumerationCompleted;
        public event EventHandler<Object> DeviceEnumerationStopped;

        private Guid _serviceId = new Guid("5a03cbc1-5b93-3a27-a0b1-67694adeda75");
        /// <summary>
        /// Guards Stop so the teardown runs once.
        /// </summary>
        private bool IsStopped { get; set; } = false;

        public DeviceWatcher DeviceWatcher { get; set; }

        /// <summary>
        /// Extra endpoint properties the watcher requests for each device; Added reads three of
        /// them from info.Properties.
        /// </summary>
        private string[] requiredProperties = new String[]
        {
            "System.Devices.Aep.CanPair",
            "System.Devices.Aep.IsConnected",
            "System.Devices.Aep.IsPaired",
            "System.Devices.Aep.IsPresent",
            "System.Devices.Aep.Bluetooth.Le.IsConnectable"
        };
        private string deviceSelector = "System.Devices.DevObjectType:=5 AND System.Devices.Aep.ProtocolId:=\"{BB7BB05E-5972-42B5-94FC-76EAA7084D49}\"";

        public NeuroNodeWatcher()
        {
            // The watcher is created once here; a new instance is needed after Stop.
            DeviceWatcher = DeviceInformation.CreateWatcher(deviceSelector, requiredProperties, DeviceInformationKind.AssociationEndpoint);

            // Removing before adding keeps each handler subscribed exactly once.
            DeviceWatcher.Added -= Added;
            DeviceWatcher.Added += Added;

            DeviceWatcher.Updated -= Updated;
            DeviceWatcher.Updated += Updated;

            DeviceWatcher.Removed -= Removed;
            DeviceWatcher.Removed += Removed;

            DeviceWatcher.EnumerationCompleted -= EnumerationCompleted;
            DeviceWatcher.EnumerationCompleted += EnumerationCompleted;

            DeviceWatcher.Stopped -= Stopped;
            DeviceWatcher.Stopped += Stopped;
        }

        private void Stopped(DeviceWatcher watcher, object obj)
        {
            DeviceEnumerationStopped?.Invoke(this, obj);
        }

        private void EnumerationCompleted(DeviceWatcher sender, object obj)
        {
            // Events from any watcher other than the current one are ignored; the same check
            // appears in Added, Updated and Removed.
            if (sender == DeviceWatcher)
            {
                DeviceEnumerationCompleted?.Invoke(this, obj);
            }
        }

        private static readonly string[] RequiredServices = new[] { "180D", "180A", "180F" };

        /// <summary>
        /// Runs as async void, so the watcher does not wait for Init; NeuroNodeFound fires only
        /// after connection and GATT discovery finish, and Init's own catch keeps its failures from
        /// escaping here.
        /// </summary>
        private async void Added(DeviceWatcher sender, DeviceInformation info)
        {
            if (sender == DeviceWatcher)
            {
                // Unnamed endpoints and names without either prefix are skipped without any
                // Bluetooth work.
                if (info.Name != null && (info.Name.StartsWith("NeuroNode") || info.Name.StartsWith("NeuroStrip")))
                {
                    // Each flag is true only if the key exists and its boxed value is the boolean
                    // true; a missing key or a non-bool value gives false.
                    bool IsConnectableObject = info.Properties.Keys.Contains("System.Devices.Aep.Bluetooth.Le.IsConnectable")
                        && info.Properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"] is true;
                    bool IsConnectedObject = info.Properties.Keys.Contains("System.Devices.Aep.IsConnected")
                        && info.Properties["System.Devices.Aep.IsConnected"] is true;
                    bool IsPairedObject = info.Properties.Keys.Contains("System.Devices.Aep.IsPaired")
                        && info.Properties["System.Devices.Aep.IsPaired"] is true;
                    var IsPaired = info.Pairing.IsPaired;
                    NeuroNodeDevice device = new NeuroNodeDevice(info);
                    await device.Init();
                    // An invalid device is neither cached nor reported; Init has already released
                    // its handles.
                    if (device.IsValid())
                    {
                        NeuroNodeDeviceCache.AddDevice(device);
                        NeuroNodeFound?.Invoke(this, new DeviceAddedEventArgs(info));
                    }
                }
            }
        }

        private void Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInformationUpdate)
        {
            if (sender == DeviceWatcher)
            {
                DeviceUpdatedEventArgs deviceUpdatedEventArgs = new DeviceUpdatedEventArgs()
                {
                    Id = deviceInformationUpdate.Id
                };

                DeviceUpdated?.Invoke(this, deviceUpdatedEventArgs);
            }
        }
        private void Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInformationUpdate)
        {
            if (sender == DeviceWatcher)
            {
                DeviceRemovedEventArgs deviceRemovedEventArgs = new DeviceRemovedEventArgs()
                {
                    Id = deviceInformationUpdate.Id
                };

                DeviceRemoved?.Invoke(this, deviceRemovedEventArgs);
            }
        }

        /// <summary>
        /// Throws if called after Stop, because DeviceWatcher is null by then.
        /// </summary>
        public void Start()
        {
            DeviceWatcher.Start();
        }

        public void Stop()
        {
            if (IsStopped == false)
            {
                IsStopped = true;

                if (DeviceWatcher != null)
                {
                    // Handlers are detached before the watcher is stopped, so Stop itself does not
                    // raise DeviceEnumerationStopped.
                    DeviceWatcher.Added -= Added;
                    DeviceWatcher.Updated -= Updated;
                    DeviceWatcher.Removed -= Removed;
                    DeviceWatcher.EnumerationCompleted -= EnumerationCompleted;
                    DeviceWatcher.Stopped -= Stopped;
                    // The watcher is stopped only from its two running states; in any other state
                    // it is just dropped.
                    if (DeviceWatcher.Status == DeviceWatcherStatus.Started || DeviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                    {
                        DeviceWatcher.Stop();
                    }
                    DeviceWatcher = null;
                }
            }
        }
    }
}
