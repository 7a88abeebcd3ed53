/*
 * Holds one point as a pair of X and Y values.
 */
namespace NeuroNodeController.Bluetooth.Models
{
    public class MeasureModel
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
