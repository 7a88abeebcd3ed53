// Stand-in for a real NeuroNode: the one Bluetooth LE device that the Windows API stand-in finds, pairs and opens.
// It keeps its own settings, applies each write command to them without answering, answers each read command with
// one notification in the format the connection's handlers parse, streams 20 signal-feed packets a second between
// START_FEED and STOP_FEED, and drops its Bluetooth link on POWER_OFF and RESET_BLUETOOTH. Commands are processed and
// notifications delivered in order, on one background thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace WinRT.Simulation
{
    /// <summary>
    /// The settings a NeuroNode keeps. Thresholds, signal off and upper limit are AD counts with EMG switching and
    /// milli-g with accelerometer switching; the dynamic signal off is in tenths of a percent.
    /// </summary>
    internal sealed class NodeSettings
    {
        public string Mode { get; set; } = "032";
        public ushort StaticThreshold { get; set; } = 256;
        public ushort StaticSignalOff { get; set; } = 154;
        public ushort DynamicThreshold { get; set; } = 256;
        public ushort DynamicSignalOff { get; set; } = 1000;
        public ushort UpperLimit { get; set; } = 768;
        public bool DynamicScaling { get; set; }
        public ushort DynamicScalingWindow { get; set; } = 20000;
        public bool AutoBaseline { get; set; }
        public ushort LongPress { get; set; }
        public ushort IgnoreRepeat { get; set; } = 500;
        public ushort KeypressDelay { get; set; }
        public byte[] HIDKey { get; set; } = Encoding.ASCII.GetBytes("044");
        public byte[] AdvancedHIDKey { get; set; } = Encoding.ASCII.GetBytes("040");
        public bool AccelSwitching { get; set; }
        public byte SampleRate { get; set; }
        public byte Sensitivity { get; set; }
        public byte XScaling { get; set; } = 1;
        public byte YScaling { get; set; } = 1;
        public byte ZScaling { get; set; } = 1;
        public ushort ShakeToWakeLow { get; set; } = 525;
        public ushort ShakeToWakeHigh { get; set; } = 800;

        public NodeSettings Clone()
        {
            var clone = (NodeSettings)MemberwiseClone();
            clone.HIDKey = (byte[])HIDKey.Clone();
            clone.AdvancedHIDKey = (byte[])AdvancedHIDKey.Clone();
            return clone;
        }
    }

    internal sealed class SimulatedNeuroNode
    {
        internal static readonly Guid ServiceUuid = new Guid("5a03cbc1-5b93-3a27-a0b1-67694adeda75");
        internal static readonly Guid WriteUuid = new Guid("5a03cbc2-5b93-3a27-a0b1-67694adeda75");
        internal static readonly Guid NotifyUuid = new Guid("5a03cbc3-5b93-3a27-a0b1-67694adeda75");

        internal static readonly SimulatedNeuroNode Instance = new SimulatedNeuroNode();

        private const long ReplyDelayMillis = 10;
        private const long FeedIntervalMillis = 50;
        private const double FeedRate = 1000.0 / FeedIntervalMillis;
        private const int MaxAdCounts = 4095;

        private readonly object _lock = new object();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Queue<KeyValuePair<long, byte[]>> _inbox = new Queue<KeyValuePair<long, byte[]>>();
        private readonly List<BluetoothLEDevice> _openDevices = new List<BluetoothLEDevice>();
        private readonly List<GattCharacteristic> _listeners = new List<GattCharacteristic>();
        private readonly Random _noise = new Random(17);

        private NodeSettings _settings = new NodeSettings();
        private NodeSettings _savedSettings = new NodeSettings();
        private bool _paired;
        private bool _reachable = true;
        private bool _poweredOff;
        private bool _analogOn = true;
        private bool _feedOn;
        private long _nextFeedAt;
        private long _feedSample;
        private double _activityAverage;

        private SimulatedNeuroNode()
        {
            var worker = new Thread(Run) { IsBackground = true, Name = "Simulated NeuroNode" };
            worker.Start();
        }

        internal string Id => "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c8:2b:96:4e:0b:17";

        internal string Name => "NeuroNode 4E0B17";

        internal string FirmwareVersion => "M01";

        // Ends neither in A, B nor G (so 4095 AD counts full scale), and at or after J (so the mode can be read).
        internal string SerialNumber => "NN2104037K";

        internal double BatteryVoltage => 3.85;

        internal bool IsPaired
        {
            get { lock (_lock) { return _paired; } }
        }

        internal bool IsReachable
        {
            get { lock (_lock) { return _reachable; } }
        }

        internal bool IsConnected
        {
            get { lock (_lock) { return _paired && _reachable; } }
        }

        /// <summary>
        /// Called when a device watcher starts: a node that was powered off comes back with its saved settings, and a
        /// node that had dropped its link can be reached again (connected again, if paired).
        /// </summary>
        internal void Advertise()
        {
            List<BluetoothLEDevice> devices;
            lock (_lock)
            {
                if (_reachable)
                {
                    return;
                }
                if (_poweredOff)
                {
                    _settings = _savedSettings.Clone();
                    _analogOn = true;
                    _poweredOff = false;
                }
                _reachable = true;
                devices = _paired ? _openDevices.ToList() : new List<BluetoothLEDevice>();
            }
            RaiseConnectionStatusChanged(devices);
        }

        /// <summary>
        /// Pairs the node (for the rest of the process); false if it cannot be reached.
        /// </summary>
        internal bool Pair()
        {
            List<BluetoothLEDevice> devices;
            lock (_lock)
            {
                if (!_reachable)
                {
                    return false;
                }
                if (_paired)
                {
                    return true;
                }
                _paired = true;
                devices = _openDevices.ToList();
            }
            RaiseConnectionStatusChanged(devices);
            return true;
        }

        internal void Open(BluetoothLEDevice device)
        {
            lock (_lock)
            {
                _openDevices.Add(device);
            }
        }

        /// <summary>
        /// A closed device gets no more notifications; once no device is open the feed stops.
        /// </summary>
        internal void Close(BluetoothLEDevice device)
        {
            lock (_lock)
            {
                _openDevices.Remove(device);
                _listeners.RemoveAll(listener => !listener.IsOpen);
                if (_openDevices.Count == 0)
                {
                    _feedOn = false;
                }
            }
        }

        internal void SetNotifications(GattCharacteristic characteristic, bool enabled)
        {
            lock (_lock)
            {
                _listeners.Remove(characteristic);
                if (enabled)
                {
                    _listeners.Add(characteristic);
                }
            }
        }

        /// <summary>
        /// Takes one written command; it is executed on the node's thread shortly after. False if the node cannot be reached.
        /// </summary>
        internal bool Receive(byte[] command)
        {
            lock (_lock)
            {
                if (!_reachable)
                {
                    return false;
                }
                _inbox.Enqueue(new KeyValuePair<long, byte[]>(_clock.ElapsedMilliseconds + ReplyDelayMillis, command));
                Monitor.Pulse(_lock);
                return true;
            }
        }

        private void Run()
        {
            while (true)
            {
                byte[] command = null;
                byte[] packet = null;

                lock (_lock)
                {
                    while (command == null && packet == null)
                    {
                        var now = _clock.ElapsedMilliseconds;
                        if (_inbox.Count > 0 && _inbox.Peek().Key <= now)
                        {
                            command = _inbox.Dequeue().Value;
                        }
                        else if (_feedOn && _nextFeedAt <= now)
                        {
                            packet = NextFeedPacket();
                            _nextFeedAt = Math.Max(_nextFeedAt + FeedIntervalMillis, now);
                        }
                        else
                        {
                            var wait = long.MaxValue;
                            if (_inbox.Count > 0)
                            {
                                wait = _inbox.Peek().Key - now;
                            }
                            if (_feedOn)
                            {
                                wait = Math.Min(wait, _nextFeedAt - now);
                            }
                            Monitor.Wait(_lock, wait == long.MaxValue ? Timeout.Infinite : (int)wait);
                        }
                    }
                }

                if (command != null)
                {
                    Execute(command);
                }
                if (packet != null)
                {
                    Notify(packet);
                }
            }
        }

        private void Execute(byte[] command)
        {
            if (Matches(command, "POL") || Matches(command, "POB"))
            {
                DropLink(Matches(command, "POL"));
                return;
            }

            byte[] reply;
            lock (_lock)
            {
                if (!_reachable)
                {
                    return;
                }
                reply = Answer(command);
            }

            if (reply != null)
            {
                Notify(reply);
            }
        }

        /// <summary>
        /// Applies a write command (no reply: null) or builds the one reply to a read command. A command is matched on
        /// its mnemonic, the exact number of value bytes after it and the closing carriage return; anything else is ignored.
        /// </summary>
        private byte[] Answer(byte[] c)
        {
            var s = _settings;

            // Write commands
            if (Matches(c, "#1N"))
            {
                if (!_feedOn)
                {
                    _feedOn = true;
                    _nextFeedAt = _clock.ElapsedMilliseconds;
                    _feedSample = 0;
                    _activityAverage = 0;
                }
                return null;
            }
            if (Matches(c, "#0N"))
            {
                _feedOn = false;
                return null;
            }
            if (Matches(c, "POP") || Matches(c, "POT"))
            {
                _analogOn = Matches(c, "POP");
                return null;
            }
            if (Matches(c, "PIW"))
            {
                _savedSettings = s.Clone();
                return null;
            }
            if (Matches(c, "PSF1") || Matches(c, "PSF0"))
            {
                s.DynamicScaling = Matches(c, "PSF1");
                return null;
            }
            if (Matches(c, "PRZ1") || Matches(c, "PRZ0"))
            {
                s.AutoBaseline = Matches(c, "PRZ1");
                return null;
            }
            if (Matches(c, "1ACC") || Matches(c, "0ACC"))
            {
                s.AccelSwitching = Matches(c, "1ACC");
                return null;
            }
            if (Matches(c, "PSLPW", 2))
            {
                s.LongPress = ValueAt(c, 5);
                return null;
            }
            if (Matches(c, "PGNTA", 2))
            {
                s.StaticThreshold = ValueAt(c, 5);
                return null;
            }
            if (Matches(c, "PGNTSO", 2))
            {
                s.StaticSignalOff = ValueAt(c, 6);
                return null;
            }
            if (Matches(c, "PGNTAD", 2))
            {
                s.DynamicThreshold = ValueAt(c, 6);
                return null;
            }
            if (Matches(c, "PGNTAU", 2))
            {
                s.UpperLimit = ValueAt(c, 6);
                return null;
            }
            if (Matches(c, "PGNTSOD", 2))
            {
                s.DynamicSignalOff = ValueAt(c, 7);
                return null;
            }
            if (Matches(c, "PGNTWD", 2))
            {
                s.DynamicScalingWindow = ValueAt(c, 6);
                return null;
            }
            if (Matches(c, "PSDB", 2))
            {
                s.IgnoreRepeat = ValueAt(c, 4);
                return null;
            }
            if (Matches(c, "PSLPFW", 2))
            {
                s.KeypressDelay = ValueAt(c, 6);
                return null;
            }
            if (Matches(c, "PGNASFW", 3))
            {
                s.XScaling = c[7];
                s.YScaling = c[8];
                s.ZScaling = c[9];
                return null;
            }
            if (Matches(c, "PGNAGS", 1))
            {
                s.Sensitivity = c[6];
                return null;
            }
            if (Matches(c, "PHIDW", 3))
            {
                s.HIDKey = c.Skip(5).Take(3).ToArray();
                return null;
            }
            if (Matches(c, "PHIDWU", 3))
            {
                s.AdvancedHIDKey = c.Skip(6).Take(3).ToArray();
                return null;
            }
            if (Matches(c, "PGNAW", 8))
            {
                if (ushort.TryParse(Encoding.ASCII.GetString(c, 5, 4), NumberStyles.None, CultureInfo.InvariantCulture, out var low) &&
                    ushort.TryParse(Encoding.ASCII.GetString(c, 9, 4), NumberStyles.None, CultureInfo.InvariantCulture, out var high))
                {
                    s.ShakeToWakeLow = low;
                    s.ShakeToWakeHigh = high;
                }
                return null;
            }

            // Read commands
            if (Matches(c, "PWR"))
            {
                return Ascii(s.Mode + "\r");
            }
            if (Matches(c, "PIV"))
            {
                return Ascii(FirmwareVersion + "\r");
            }
            if (Matches(c, "PIS"))
            {
                return Ascii(SerialNumber);
            }
            if (Matches(c, "PJB"))
            {
                return Ascii("BAT=" + BatteryVoltage.ToString("0.00", CultureInfo.InvariantCulture) + "\r");
            }
            if (Matches(c, "PIR"))
            {
                return Concat(BigEndian(s.StaticThreshold), new byte[2], BigEndian(s.StaticSignalOff));
            }
            if (Matches(c, "PIRD"))
            {
                return Concat(BigEndian(s.DynamicThreshold), new byte[2], BigEndian(s.DynamicSignalOff));
            }
            if (Matches(c, "PIRU"))
            {
                return BigEndian(s.UpperLimit);
            }
            if (Matches(c, "PSFR"))
            {
                return new byte[] { 0x00, (byte)(s.DynamicScaling ? 1 : 0) };
            }
            if (Matches(c, "PRZR"))
            {
                return new byte[] { 0x00, (byte)(s.AutoBaseline ? 1 : 0) };
            }
            if (Matches(c, "RACC"))
            {
                return new byte[] { 0x00, (byte)(s.AccelSwitching ? 1 : 0), 0x00, s.SampleRate, 0x00, s.Sensitivity };
            }
            if (Matches(c, "PSLPR"))
            {
                return BigEndian(s.LongPress);
            }
            if (Matches(c, "PSDBR"))
            {
                return BigEndian(s.IgnoreRepeat);
            }
            if (Matches(c, "PHIDR"))
            {
                return (byte[])s.HIDKey.Clone();
            }
            if (Matches(c, "PHIDRU"))
            {
                return (byte[])s.AdvancedHIDKey.Clone();
            }
            if (Matches(c, "PSLPFR"))
            {
                return BigEndian(s.KeypressDelay);
            }
            if (Matches(c, "PGNAWR"))
            {
                return Ascii(s.ShakeToWakeLow.ToString("D4", CultureInfo.InvariantCulture) + s.ShakeToWakeHigh.ToString("D4", CultureInfo.InvariantCulture));
            }
            if (Matches(c, "PGNTWDR"))
            {
                return BigEndian(s.DynamicScalingWindow);
            }
            if (Matches(c, "PGNASFR"))
            {
                return new byte[] { s.XScaling, s.YScaling, s.ZScaling };
            }

            return null;
        }

        /// <summary>
        /// POWER_OFF and RESET_BLUETOOTH: the link drops (Disconnected), the feed stops and pending commands are lost.
        /// After a power off the node comes back with its saved settings.
        /// </summary>
        private void DropLink(bool powerOff)
        {
            List<BluetoothLEDevice> devices;
            lock (_lock)
            {
                if (!_reachable)
                {
                    return;
                }
                _reachable = false;
                _feedOn = false;
                _inbox.Clear();
                _listeners.Clear();
                _poweredOff = _poweredOff || powerOff;
                devices = _paired ? _openDevices.ToList() : new List<BluetoothLEDevice>();
            }
            RaiseConnectionStatusChanged(devices);
        }

        private void Notify(byte[] bytes)
        {
            List<GattCharacteristic> listeners;
            lock (_lock)
            {
                _listeners.RemoveAll(listener => !listener.IsOpen);
                listeners = _listeners.ToList();
            }

            foreach (var listener in listeners)
            {
                try
                {
                    listener.OnValueChanged((byte[])bytes.Clone());
                }
                catch (Exception e)
                {
                    // A failing subscriber must not stop the node.
                    Trace.WriteLine(e);
                }
            }
        }

        private static void RaiseConnectionStatusChanged(List<BluetoothLEDevice> devices)
        {
            foreach (var device in devices)
            {
                try
                {
                    device.OnConnectionStatusChanged();
                }
                catch (Exception e)
                {
                    // A failing subscriber must not stop the node.
                    Trace.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// One signal-feed packet: 80 80, then nine big-endian 16-bit values: amplitude, threshold, accelerometer X, Y, Z
        /// (signed), signal off, activity, activity average and activity delta. The generated signal rests well below the
        /// threshold in effect and rises to about twice it in a burst of 1.2 s every 5 s; the accelerometer is the
        /// gravity vector turning slowly, shaken during each burst.
        /// </summary>
        private byte[] NextFeedPacket()
        {
            var s = _settings;
            var t = _feedSample++ / FeedRate;
            var phase = t % 5.0;
            var burst = phase >= 2.0 && phase < 3.2 ? Math.Sin(Math.PI * (phase - 2.0) / 1.2) : 0.0;

            var threshold = s.DynamicScaling ? s.DynamicThreshold : s.StaticThreshold;
            var signalOff = s.DynamicScaling ? s.DynamicThreshold * s.DynamicSignalOff / 1000.0 : s.StaticSignalOff;

            // EMG amplitude, AD counts
            var emgReference = s.AccelSwitching ? 256 : Math.Max((int)threshold, 40);
            var amplitude = _analogOn ? Math.Min(MaxAdCounts, emgReference * (0.25 + 0.05 * Noise() + 1.75 * burst)) : 0.0;

            // Accelerometer, counts (1000, 500 or 250 per g by sensitivity); its reference level in g
            var countsPerG = s.Sensitivity == 1 ? 500.0 : s.Sensitivity == 2 ? 250.0 : 1000.0;
            var accelReference = s.AccelSwitching ? Math.Max((int)threshold, 100) / 1000.0 : 0.5;
            var shake = 2.0 * accelReference * burst * Math.Sin(2.0 * Math.PI * 2.5 * t);
            var x = 0.2 * Math.Sin(0.3 * t) + shake;
            var y = 0.2 * Math.Cos(0.3 * t) + 0.5 * shake;
            var z = 0.98 - 0.5 * shake;
            var activity = accelReference * (0.25 + 0.05 * Noise() + 1.75 * burst);
            _activityAverage += (activity - _activityAverage) * 0.02;
            var delta = Math.Max(0.0, activity - _activityAverage);

            var values = new[]
            {
                Unsigned(amplitude),
                Unsigned(threshold),
                Signed(x * countsPerG),
                Signed(y * countsPerG),
                Signed(z * countsPerG),
                Unsigned(signalOff),
                Unsigned(activity * countsPerG),
                Unsigned(_activityAverage * countsPerG),
                Unsigned(delta * countsPerG)
            };

            var packet = new byte[20];
            packet[0] = 0x80;
            packet[1] = 0x80;
            for (int i = 0; i < values.Length; i++)
            {
                packet[2 + 2 * i] = (byte)(values[i] >> 8);
                packet[3 + 2 * i] = (byte)values[i];
            }
            return packet;
        }

        private double Noise()
        {
            return _noise.NextDouble() * 2.0 - 1.0;
        }

        private static int Unsigned(double value)
        {
            return (int)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(value)));
        }

        private static int Signed(double value)
        {
            return (int)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(value)));
        }

        private static bool Matches(byte[] command, string mnemonic, int valueLength = 0)
        {
            if (command.Length != mnemonic.Length + valueLength + 1 || command[command.Length - 1] != 0x0D)
            {
                return false;
            }
            for (int i = 0; i < mnemonic.Length; i++)
            {
                if (command[i] != mnemonic[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static ushort ValueAt(byte[] command, int index)
        {
            return (ushort)((command[index] << 8) | command[index + 1]);
        }

        private static byte[] BigEndian(ushort value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(part => part).ToArray();
        }
    }
}
