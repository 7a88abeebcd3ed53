/*
 * Carries a single upper limit value and formats it as text.
 */
namespace NeuroNodeController.Bluetooth.Models
{
    public class UpperLimitSettings
    {
        public double UpperLimit { get; set; }

        public override string ToString()
        {
            return "upper limit : " + UpperLimit;
        }
    }
}
