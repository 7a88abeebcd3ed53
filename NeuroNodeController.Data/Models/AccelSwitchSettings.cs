/*
 * Groups the accel switching flag with its byte sample rate and sensitivity. ToString renders all
 * three, for example "accel switching : True, sample rate : 0, sensitivity : 0".
 */
namespace NeuroNodeController.Data.Models
{
    public class AccelSwitchSettings
    {
        public bool AccelSwitching { get; set; }

        public byte SampleRate { get; set; }

        public byte Sensitivity { get; set; }

        public override string ToString()
        {
            return "accel switching : " + AccelSwitching + ", sample rate : " + SampleRate + ", sensitivity : " + Sensitivity;
        }
    }
}
