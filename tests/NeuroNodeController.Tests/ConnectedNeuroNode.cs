/*
 * Test fixture that builds the application's service graph, connects to the NeuroNode and offers
 * helpers for driving it. Before any instance sets up, a one-time pairing sequence runs through
 * ConnectFirstTime, with its own services and connection, and its outcome is kept in
 * FirstConnection. Each instance then resets Settings.Default and hooks three events:
 * notifications are sorted into feed packets and replies, and each signal-feed event is paired
 * with the last feed packet seen. It then connects, reads, loads the default profile and reads
 * again. Tests call ReadAll, Play and WaitUntil, and Dispose disconnects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using NeuroNodeController.Bluetooth;
using NeuroNodeController.Bluetooth.EventArgs;
using NeuroNodeController.Bluetooth.Interfaces;
using NeuroNodeController.Bluetooth.ServiceCollectionExtensions;
using NeuroNodeController.Data;
using NeuroNodeController.Data.Interfaces;
using NeuroNodeController.Data.Models;

namespace NeuroNodeController.Tests
{
    /// <summary>
    /// What the first connection of this process saw: the NeuroNode starts unpaired, so the first search asks to pair.
    /// </summary>
    internal sealed class FirstConnection
    {
        public string PairingRequestName;
        public bool ConnectedAfterRejection;
        public string ConnectedName;
    }

    /// <summary>
    /// The NeuroNode reached through the classes joined as App joins them, connected the way MainWindow does it:
    /// connect, make the working copy current, read the settings.
    /// </summary>
    internal sealed class ConnectedNeuroNode : IDisposable
    {
        /// <summary>
        /// Lazy runs ConnectFirstTime once per process, on the first constructor call or the first
        /// read of FirstConnection, whichever comes first.
        /// </summary>
        private static readonly Lazy<FirstConnection> First = new Lazy<FirstConnection>(ConnectFirstTime);

        public readonly ServiceProvider Services;
        public readonly INeuroNodeConnection Connection;
        public readonly INeuroNodeService Service;
        public readonly INeuroNodeProfileDao ProfileDao;
        /// <summary>
        /// Filled on the connection's event threads and read by the test thread, so each access
        /// locks the list itself.
        /// </summary>
        public readonly List<byte[]> Replies = new List<byte[]>();
        /// <summary>
        /// Each entry pairs the feed packet last seen with the event args. The key is null when a
        /// feed event fired before any feed packet had arrived.
        /// </summary>
        public readonly List<KeyValuePair<byte[], SignalFeedChangedEventArgs>> Feed = new List<KeyValuePair<byte[], SignalFeedChangedEventArgs>>();
        public bool? IsConnected;
        /// <summary>
        /// Written by NotificationReceived and read by the SignalFeedChanged handler, which pairs
        /// whatever is here at that moment with its args.
        /// </summary>
        private byte[] _lastPacket;

        public static FirstConnection FirstConnection => First.Value;

        public ConnectedNeuroNode()
        {
            // Forces the pairing sequence to finish first, because it resets Settings.Default and
            // connects and disconnects on its own.
            _ = First.Value;
            Settings.Default.Reset();
            Services = new ServiceCollection().AddNeuroNodeController().BuildServiceProvider();
            Connection = Services.GetRequiredService<INeuroNodeConnection>();
            Service = Services.GetRequiredService<INeuroNodeService>();
            ProfileDao = Services.GetRequiredService<INeuroNodeProfileDao>();
            Connection.ConnectionStatusChanged += (s, e) => IsConnected = e.IsConnected;
            Connection.SignalFeedChanged += (s, e) => { lock (Feed) { Feed.Add(new KeyValuePair<byte[], SignalFeedChangedEventArgs>(_lastPacket, e)); } };
            Connection.NotificationReceived += (s, e) =>
            {
                if (IsFeedPacket(e.Bytes))
                {
                    _lastPacket = e.Bytes;
                }
                else
                {
                    lock (Replies) { Replies.Add(e.Bytes); }
                }
            };

            Connection.Connect();
            // WaitUntil throws TimeoutException after 10 s, which fails the test from inside the
            // constructor.
            WaitUntil(() => IsConnected == true, "the connection");
            ProfileDao.SetCurrentProfile(new KeyValuePair<string, int>("Working Copy", Constants.WorkingCopyId));
            ReadAll(Service.ReadSettings);

            // Put the NeuroNode back to the default profile, whatever an earlier test left on it.
            Service.SendAllSettings(ProfileDao.RetrieveProfileList().Single(p => p.Id == Constants.DefaultId));
            ReadAll(Service.ReadSettings);
            ReadAll(Service.ReadAdvancedSettings);
        }

        /// <summary>
        /// Exactly 20 bytes starting 0x80 0x80; any other notification is stored as a reply.
        /// </summary>
        public static bool IsFeedPacket(byte[] bytes)
        {
            return bytes.Length == 20 && bytes[0] == 0x80 && bytes[1] == 0x80;
        }

        /// <summary>Sends read commands and waits until every reply has been handled.</summary>
        public void ReadAll(Action send)
        {
            send();
            // The replies count as handled once the connection reports no read command in
            // progress.
            WaitUntil(() => Connection.GetCurrentReadCommand() == null, "the replies");
        }

        public NeuroNodeProfile WorkingCopy => ProfileDao.RetrieveWorkingCopy(Connection.RetrieveFirmwareVersionSeries());

        /// <summary>Plays the signal and returns the next feed packets with what the connection made of each.</summary>
        public List<KeyValuePair<byte[], SignalFeedChangedEventArgs>> Play(int count)
        {
            // Clearing first means only packets from this playback are counted. Entries with a
            // null key are skipped both in the count and in the result, so the list can hold more
            // than count entries.
            lock (Feed) { Feed.Clear(); }
            Service.Play();
            WaitUntil(() => { lock (Feed) { return Feed.Count(f => f.Key != null) >= count; } }, "the signal feed");
            lock (Feed) { return Feed.Where(f => f.Key != null).ToList(); }
        }

        /// <summary>Value number <paramref name="index"/> (0 = amplitude) of a feed packet.</summary>
        public static double FeedValue(byte[] packet, int index, bool signed = false)
        {
            // Value i sits big-endian at bytes 2+2i and 3+2i, after the two-byte header. For
            // example, index 0 reads bytes 2 and 3, so 0x01 0x00 gives 256. With signed set, 0xFF
            // 0xFF gives -1 instead of 65535.
            var value = (packet[2 + 2 * index] << 8) | packet[3 + 2 * index];
            return signed ? (short)value : value;
        }

        public static void WaitUntil(Func<bool> condition, string what, int seconds = 10)
        {
            // SpinUntil polls the condition until it holds or the time runs out, returning false
            // on timeout.
            if (!SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(seconds)))
            {
                throw new TimeoutException("Timed out waiting for " + what);
            }
        }

        /// <summary>Runs <paramref name="action"/> on this thread under a culture whose decimal separator is a comma.</summary>
        public static void InCommaCulture(Action action)
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma. Only this thread's CurrentCulture changes, and
            // the finally block restores it even if the action throws.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        private static FirstConnection ConnectFirstTime()
        {
            Settings.Default.Reset();
            var first = new FirstConnection();
            using (var services = new ServiceCollection().AddNeuroNodeController().BuildServiceProvider())
            {
                var connection = services.GetRequiredService<INeuroNodeConnection>();
                string pairingId = null;
                var accept = false;
                // While accept is false, the request's Id is stored for RejectPairing. Once accept
                // is set, the next request is paired at once.
                connection.BluetoothPairingRequest += (s, e) =>
                {
                    first.PairingRequestName = e.Name;
                    if (accept)
                    {
                        connection.Pair(e.Id);
                    }
                    else
                    {
                        pairingId = e.Id;
                    }
                };
                // Holds the name from the latest status change, and null once a change reports
                // disconnected.
                connection.ConnectionStatusChanged += (s, e) => first.ConnectedName = e.IsConnected ? e.NeuroNodeName : null;

                connection.Connect();
                WaitUntil(() => pairingId != null, "the pairing request");
                connection.RejectPairing(pairingId);
                // Gives any status change that follows the rejection time to arrive. A connection
                // seen either way sets ConnectedAfterRejection.
                Thread.Sleep(500);
                first.ConnectedAfterRejection = connection.IsConnected || first.ConnectedName != null;
                connection.Disconnect();

                // Set before Connect, so the pairing request raised by this connect is accepted.
                accept = true;
                connection.Connect();
                WaitUntil(() => first.ConnectedName != null, "the paired connection");
                connection.Disconnect();
            }

            return first;
        }

        public void Dispose()
        {
            Connection.Disconnect();
            Services.Dispose();
        }
    }
}
