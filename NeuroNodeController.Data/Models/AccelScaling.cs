/*
 * Holds one byte scale factor per accelerometer axis. ToString gives a one-line form: X=1, Y=2,
 * Z=3 gives "x : 1, y : 2, z : 3".
 */
namespace NeuroNodeController.Data.Models
{
    public class AccelScaling
    {
        public byte X { get; set; }

        public byte Y { get; set; }

        public byte Z { get; set; }

        public override string ToString()
        {
            return "x : " + X + ", y : " + Y + ", z : " + Z;
        }
    }
}
