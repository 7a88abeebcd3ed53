/*
 * Three switching modes with explicit values 0, 1 and 2.
 */
namespace NeuroNodeController.Data.Models
{
    public enum SwitchingMode
    {
        SPATIAL = 0,
        EMG = 1,
        OTHER = 2
    }
}
