/*
 * Calibration progress states with explicit numeric values, from None = 0 to FinishedWithErrors =
 * 7.
 */
namespace NeuroNodeController.Bluetooth.Models
{
    public enum CalibrationStatus
    {
        None = 0,
        ValidFile = 1,
        Starting = 2,
        Processing = 3,
        Countdown = 4,
        Activate = 5,
        Finished = 6,
        FinishedWithErrors = 7
    }
}
