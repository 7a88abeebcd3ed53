/*
 * Higher-level device operations: saving, reading settings and mode, playing, resetting the
 * resting level, and pushing a NeuroNodeProfile either in full or as thresholds only.
 */
using NeuroNodeController.Data.Models;

namespace NeuroNodeController.Bluetooth.Interfaces
{
    public interface INeuroNodeService
    {
        void SaveSettings();
        void ResetRestingLevel();
        void Play();
        void ReadSettings();
        void ReadAdvancedSettings();
        void ReadMode();
        void SendAllSettings(NeuroNodeProfile profile);
        void SendThresholdSettings(NeuroNodeProfile profile);
    }
}
