/*
 * Holds three display preferences: the visual-signal flag and two y-axis maxima. NeuroNodeProfile
 * also carries these under the same names.
 */
namespace NeuroNodeController.Data.Models
{
    public class Preferences
    {
        public bool VisualSignal { get; set; }

        public double SpatialYAxisMax { get; set; }

        public double YAxisMax { get; set; }
    }
}
