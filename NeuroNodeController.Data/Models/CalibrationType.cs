/*
 * Calibration stages, numbered implicitly 0 through 8 in declaration order.
 */
namespace NeuroNodeController.Data.Models
{
    public enum CalibrationType
    {
        Clear,
        Count1,
        Count2,
        Count3,
        Activate,
        Hold,
        Release,
        None,
        End,
    }
}
