/*
 * Firmware series ordered by value. CURRENT equals M (4), so the two compare equal.
 */
namespace NeuroNodeController.Data.Models
{
    public enum FirmwareVersionSeries
    {
        PRE_H = 0,
        H = 1,
        K = 2,
        L = 3,
        M = 4,
        CURRENT = 4,
        NEXT = 5,
    }
}
