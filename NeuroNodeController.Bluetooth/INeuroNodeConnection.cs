/*
 * Declares the connection surface shared by the UI, services and notification handlers. Callers
 * send Command frames through Send, and handlers call back into the On… methods:
 * StaticSettingsHandler calls OnStaticSettingsChanged and UpperLimitHandler calls
 * OnUperLimitChanged. Those methods sit beside the events declared here. GetCurrentReadCommand
 * exposes the current read command, the same kind of value IHandlerFactory.Get takes when it
 * chooses a handler. Handlers read NeuroNodeInfo while they run, so it must describe the connected
 * device by then.
 */
using System.Collections.Generic;

using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

using NeuroNodeController.Data.Models;
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Models;

using NeuroNodeController.Bluetooth.EventArgs;
using NeuroNodeController.Bluetooth.Utils;

namespace NeuroNodeController.Bluetooth
{
    public interface INeuroNodeConnection
    {
        /// <summary>
        /// Handlers pass this to SignalFeedUtils.ToMicrovolts, so it must be set before microvolt
        /// conversions happen.
        /// </summary>
        NeuroNodeController.Bluetooth.Models.NeuroNodeInfo NeuroNodeInfo { get; set; }

        bool IsConnected { get; }
        string Status { get; set; }

        bool RecordTelemetry { get; set; }
        Preferences Preferences { get; set; }

        event System.EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;
        event System.EventHandler<InfoChangedEventArgs> InfoChanged;
        event System.EventHandler<SignalFeedChangedEventArgs> SignalFeedChanged;
        event System.EventHandler<ConnectionAttemptFailedEventArgs> ConnectionAttemptFailed;
        event System.EventHandler<PairingAttemptFailedEventArgs> PairingAttemptFailed;
        event System.EventHandler<AutoBaselineChangedEventArgs> AutoBaselineChanged;
        event System.EventHandler<NotificationReceivedEventArgs> NotificationReceived;
        event System.EventHandler<BluetoothPairingRequestEventArgs> BluetoothPairingRequest;
        event System.EventHandler<ConnectionProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// These five events use plain System.EventArgs, so subscribers get no payload and must
        /// read the new values from elsewhere.
        /// </summary>
        event System.EventHandler<System.EventArgs> StaticSettingsChanged;
        event System.EventHandler<System.EventArgs> AccelSettingsChanged;
        event System.EventHandler<System.EventArgs> DynamicSettingsEnabledChanged;
        event System.EventHandler<System.EventArgs> ModeChanged;
        event System.EventHandler<System.EventArgs> UpperLimitChanged;

        event System.EventHandler<SaveSignalFeedFailedEventArgs> SaveSignalFeedFailed;
        event System.EventHandler<SaveSignalFeedFailedEventArgs> SaveCalibrationFailed;

        /// <summary>
        /// A call with a single Command binds to this overload rather than the params one, because
        /// C# prefers the normal form.
        /// </summary>
        void Send(Command command);
        void Send(params Command[] commands);

        /// <summary>
        /// These take raw 16-bit values, the same width that Send16BitValue frames.
        /// </summary>
        void SendStaticSignalOn(ushort threshold);
        void SendDynamicSignalOn(ushort signalOn);
        void SendStaticSignalOff(ushort signalOff);
        void SendUpperLimit(ushort upperLimit);

        string RetrieveFirmwareVersion();
        FirmwareVersionSeries RetrieveFirmwareVersionSeries();

        void OnFirmwareVersionChanged(string firmareversion);
        void OnSerialNumberChanged(string serialNumber);
        void OnBatteryStatusChanged(double status);
        void OnAutoBaselineChanged(bool isEnabled);
        void OnSignalFeedChanged(SignalFeed signalFeed);
        void OnStaticSettingsChanged(double threshold, double signalOff);
        void OnModeChanged(string mode);
        void OnUperLimitChanged(double upperLimit);
        void OnDynamicSettingsEnabledChanged(bool enabled);
        void OnAccelSettingsChanged(bool accelSwitchingIsEnabled, byte sensitivity);
        void Connect();
        void Disconnect();

        ReadCommand GetCurrentReadCommand();

        void Pair(string Id);
        void RejectPairing(string id);
        void PairingFailureConfirmed();

        AutoCalibrationResult SaveCalibration(List<CalibrationInstruction> instructions, System.DateTime startTime, bool SaveToCsv);
        void SaveSignalFeed(bool SwitchTracing);

        bool SupportsInstantaneousSaves();
        bool SupportsSwitchTracing();
        bool SupportsAdvancedSwitching();
        bool SupportsAccelSwitching();
    }
}
