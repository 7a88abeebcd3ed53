/*
 * Defines the command frames the controller writes to a NeuroNode over a GATT characteristic. Each
 * Command pairs a display name with the raw bytes to send and the GattWriteOption to write them
 * with. WriteCommand and ReadCommand fix that option, so the static fields here form a catalogue
 * of ready-made frames, while the Send* subclasses build frames from values at construction. Every
 * frame in this table ends with 0x0D, which the existing comment in Send16BitValue says signifies
 * a carriage return.
 */
using Windows.Devices.Bluetooth.GenericAttributeProfile;

using NeuroNodeController.Bluetooth.Utils;

namespace NeuroNodeController.Bluetooth.Commands
{
    /// <summary>
    /// Base for every frame. Subclasses only choose the write option or rebuild Bytes, and nothing
    /// here checks the array's length or terminator.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// The protected setter lets a subclass replace the frame after the base constructor has
        /// stored the prefix, as Send16BitValue does when it appends its value and terminator.
        /// </summary>
        public byte[] Bytes { get; protected set; }
        /// <summary>
        /// Fixed at construction: WriteCommand passes WriteWithoutResponse and ReadCommand passes
        /// WriteWithResponse, so the subclass chosen decides whether the GATT write waits for the
        /// device's acknowledgement.
        /// </summary>
        public GattWriteOption GattWriteOption { get; }
        /// <summary>
        /// In the table below this holds a padded description followed by a code in parentheses,
        /// and ToString returns it unchanged.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Stores the array reference as given without copying it, so a caller that later changes
        /// its array also changes the frame.
        /// </summary>
        public Command(string name, byte[] bytes, GattWriteOption gattWriteOption)
        {
            Name = name;
            Bytes = bytes;
            GattWriteOption = gattWriteOption;
        }

        /// <summary>
        /// Because this returns Name, any list that shows commands through ToString shows the
        /// padded description, spaces and tabs included.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Both helpers render the current Bytes, so for a Send* subclass they show the completed
        /// frame, value and terminator included.
        /// </summary>
        public string BytesToAscii()
        {
            return ByteUtils.ToAscii(Bytes);
        }

        /// <summary>
        /// Hex is the readable form when the frame holds non-printing bytes, such as 0x0D or a
        /// binary 16-bit value.
        /// </summary>
        public string BytesToHex()
        {
            return ByteUtils.ToHex(Bytes);
        }

        /// <summary>
        /// Each static field is created once when Command is first used and is then shared by every
        /// caller, so its byte array is shared as well.
        /// </summary>
        public static readonly WriteCommand POWER_OFF = new WriteCommand(
            "Power Off                     (POL)",
            new byte[] { 0x50, 0x4F, 0x4C, 0x0D });

        /// <summary>
        /// START_FEED and STOP_FEED are identical except for the second byte, 0x31 versus 0x30.
        /// </summary>
        public static readonly WriteCommand START_FEED = new WriteCommand(
            "Send Feed On                  (#1N)",
            new byte[] { 0x23, 0x31, 0x4E, 0x0D });

        public static readonly WriteCommand STOP_FEED = new WriteCommand(
            "Send Feed Off                 (#0N)",
            new byte[] { 0x23, 0x30, 0x4E, 0x0D });

        public static readonly WriteCommand ANALOG_OFF = new WriteCommand(
            "Analog Off                    (POT)",
            new byte[] { 0x50, 0x4F, 0x54, 0x0D });

        public static readonly WriteCommand ANALOG_ON = new WriteCommand(
            "Analog On                     (POP)",
            new byte[] { 0x50, 0x4F, 0x50, 0x0D });

        public static readonly WriteCommand RESET_BLUETOOTH = new WriteCommand(
            "Reset Bluetooth               (POB)",
            new byte[] { 0x50, 0x4F, 0x42, 0x0D });

        public static readonly WriteCommand SAVE_SETTINGS = new WriteCommand(
            "Save Settings                 (PIW)",
            new byte[] { 0x50, 0x49, 0x57, 0x0D });

        public static readonly WriteCommand BLINK_LED = new WriteCommand(
            "Blink LED                     (PLB)",
            new byte[] { 0x50, 0x4C, 0x42, 0x0D });

        public static readonly WriteCommand RETURN_LED_CONTROL = new WriteCommand(
            "LED Control                   (PLN)",
            new byte[] { 0x50, 0x4C, 0x4E, 0x0D });

        /// <summary>
        /// The On/Off pairs from here to ACCELEROMETER_SWITCHING_OFF differ in one byte: 0x31 for
        /// on and 0x30 for off. For HID and accelerometer switching that is the first byte; for
        /// dynamic scaling and auto baseline it is the byte before 0x0D.
        /// </summary>
        public static readonly WriteCommand HID_OFF = new WriteCommand(
            "HID Off                       (0HID)",
            new byte[] { 0x30, 0x48, 0x49, 0x44, 0x0D });

        public static readonly WriteCommand HID_ON = new WriteCommand(
            "HID On                        (1HID)",
            new byte[] { 0x31, 0x48, 0x49, 0x44, 0x0D });

        public static readonly WriteCommand DYNAMIC_SCALING_ON = new WriteCommand(
            "Turn On Dynamic Scaling       (PSF1)",
            new byte[] { 0x50, 0x53, 0x46, 0x31, 0x0D });

        public static readonly WriteCommand DYNAMIC_SCALING_OFF = new WriteCommand(
            "Turn Off Dynamic Scaling      (PSF0)",
            new byte[] { 0x50, 0x53, 0x46, 0x30, 0x0D });

        public static readonly WriteCommand AUTO_BASELINE_ON = new WriteCommand(
            "Turn On Auto Baseline         (PRZ1)",
            new byte[] { 0x50, 0x52, 0x5A, 0x31, 0x0D });

        public static readonly WriteCommand AUTO_BASELINE_OFF = new WriteCommand(
            "Turn Off Auto Baseline        (PRZ0)",
            new byte[] { 0x50, 0x52, 0x5A, 0x30, 0x0D });

        public static readonly WriteCommand ACCELEROMETER_SWITCHING_ON = new WriteCommand(
            "Accelerometer Switching On    (1ACC)",
            new byte[] { 0x31, 0x41, 0x43, 0x43, 0x0D });

        public static readonly WriteCommand ACCELEROMETER_SWITCHING_OFF = new WriteCommand(
            "Accelerometer Switching Off   (0ACC)",
            new byte[] { 0x30, 0x41, 0x43, 0x43, 0x0D });

        /// <summary>
        /// These four share the same six leading bytes and the same label in parentheses. Only the
        /// byte before 0x0D differs (0x01, 0x00, 0x03, 0x04), so in a list they are told apart only
        /// by their descriptions.
        /// </summary>
        public static readonly WriteCommand LONG_PRESS_ON = new WriteCommand(
            "Turn On Long Press            (PSLP)",
            new byte[] { 0x50, 0x53, 0x4C, 0x50, 0x57, 0x00, 0x01, 0x0D });

        public static readonly WriteCommand LONG_PRESS_OFF = new WriteCommand(
            "Turn Off Long Press           (PSLP)",
            new byte[] { 0x50, 0x53, 0x4C, 0x50, 0x57, 0x00, 0x00, 0x0D });

        public static readonly WriteCommand UPPER_LIMIT_ON = new WriteCommand(
            "Turn On Upper Limit           (PSLP)",
            new byte[] { 0x50, 0x53, 0x4C, 0x50, 0x57, 0x00, 0x03, 0x0D });

        public static readonly WriteCommand ADVANCED_SWITCH_ON = new WriteCommand(
            "Turn On Advanced Switch       (PSLP)",
            new byte[] { 0x50, 0x53, 0x4C, 0x50, 0x57, 0x00, 0x04, 0x0D });

        /// <summary>
        /// Longest entry in the table; like the rest, it ends with 0x0D.
        /// </summary>
        public static readonly WriteCommand LED_BLUE = new WriteCommand(
            "LED Blue                      (PLW)",
            new byte[] { 0x50, 0x4C, 0x57, 0x2C, 0x00, 0x2C, 0x00, 0x2C, 0xFF, 0x0D });

        /// <summary>
        /// The read commands below use WriteWithResponse. A handler's base constructor takes the
        /// matching one, as StaticSettingsHandler does with READ_STATIC_SETTINGS.
        /// </summary>
        public static readonly ReadCommand READ_MODE = new ReadCommand(
            "Read Mode                      (PWR)",
            new byte[] { 0x50, 0x57, 0x52, 0x0D });

        public static readonly ReadCommand READ_STATIC_SETTINGS = new ReadCommand(
            "Read Static Settings           (PIR)",
            new byte[] { 0x50, 0x49, 0x52, 0x0D });

        public static readonly ReadCommand READ_FIRMWARE_VERSION = new ReadCommand(
            "Read Firmware Version          (PIV)",
            new byte[] { 0x50, 0x49, 0x56, 0x0D });

        public static readonly ReadCommand READ_SERIAL_NUMBER = new ReadCommand(
            "Read Serial Number             (PIS)",
            new byte[] { 0x50, 0x49, 0x53, 0x0D });

        public static readonly ReadCommand READ_BATTERY_STATUS = new ReadCommand(
            "Read Battery Status            (PJB)",
            new byte[] { 0x50, 0x4A, 0x42, 0x0D });

        public static readonly ReadCommand READ_DYNAMIC_SETTINGS = new ReadCommand(
            "Read Dynamic Settings          (PIRD)",
            new byte[] { 0x50, 0x49, 0x52, 0x44, 0x0D });

        public static readonly ReadCommand READ_DYNAMIC_SCALING = new ReadCommand(
            "Read Dynamic Scaling           (PSFR)",
            new byte[] { 0x50, 0x53, 0x46, 0x52, 0x0D });

        public static readonly ReadCommand READ_AUTO_BASELINE = new ReadCommand(
            "Read Auto Baseline             (PRZR)",
            new byte[] { 0x50, 0x52, 0x5A, 0x52, 0x0D });

        public static readonly ReadCommand READ_ACCEL_SWITCH_SETTINGS = new ReadCommand(
            "Read Accelerometer Settings    (RACC)",
            new byte[] { 0x52, 0x41, 0x43, 0x43, 0x0D });

        public static readonly ReadCommand READ_LONG_PRESS = new ReadCommand(
            "Read Long Press                (PSLPR)",
            new byte[] { 0x50, 0x53, 0x4C, 0x50, 0x52, 0x0D });

        public static readonly ReadCommand READ_IGNORE_REPEAT = new ReadCommand(
            "Read Ignore Repeat             (PSDBR)",
            new byte[] { 0x50, 0x53, 0x44, 0x42, 0x52, 0x0D });

        public static readonly ReadCommand READ_HID_KEY = new ReadCommand(
            "Read HID Key                   (PHIDR)",
            new byte[] { 0x50, 0x48, 0x49, 0x44, 0x52, 0x0D });

        /// <summary>
        /// A few names pad with tab characters instead of spaces, so how they line up depends on
        /// the control that displays them.
        /// </summary>
        public static readonly ReadCommand READ_HID_KEY_ADVANCED = new ReadCommand(
            "Read Advanced HID Key\t\t\t(PHIDRU)",
            new byte[] { 0x50, 0x48, 0x49, 0x44, 0x52, 0x55, 0x0D });

        public static readonly ReadCommand READ_KEYPRESS_DELAY = new ReadCommand(
            "Read Keypress Delay            (PSLPFR)",
            new byte[] { 0x50, 0x53, 0x4C, 0x50, 0x46, 0x52, 0x0D });

        public static readonly ReadCommand READ_SHAKE_TO_WAKE = new ReadCommand(
            "Read Shake To Wake\t\t\t\t(PGNAWR)",
            new byte[] { 0x50, 0x47, 0x4E, 0x41, 0x57, 0x52, 0x0D });

        public static readonly ReadCommand READ_DYNAMIC_SCALING_WINDOW = new ReadCommand(
            "Read Dynamic Scaling Window    (PGNTWDR)",
            new byte[] { 0x50, 0x47, 0x4E, 0x54, 0x57, 0x44, 0x52, 0x0D });

        public static readonly ReadCommand READ_ACCEL_SCALING = new ReadCommand(
            "Read Accelerometer Scaling     (PGNASFR)",
            new byte[] { 0x50, 0x47, 0x4E, 0x41, 0x53, 0x46, 0x52, 0x0D });

        /// <summary>
        /// UpperLimitHandler is constructed with this command.
        /// </summary>
        public static readonly ReadCommand READ_UPPER_LIMIT = new ReadCommand(
            "Read Upper Limit\t\t\t\t(PIRU)",
            new byte[] { 0x50, 0x49, 0x52, 0x55, 0x0D });
    }
}
