/*
 * Advanced switching options. The values skip 2, so casts can yield unnamed values.
 */
namespace NeuroNodeController.Data.Models
{
    public enum AdvancedSwitchingMode
    {
        Off = 0,
        LongPress = 1,
        UpperLimit = 3,
        SecondHIDKey = 4,
    }
}
