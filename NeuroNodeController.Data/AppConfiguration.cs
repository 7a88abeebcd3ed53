/*
 * Exposes the saved active profile id, read-only, from the per-user Data settings, where it
 * defaults to 0.
 */
using NeuroNodeController.Data.Interfaces;

namespace NeuroNodeController.Data
{
    public class AppConfiguration : IAppConfiguration
    {
        public int CurrentActiveProfileId => Settings.Default.CurrentActiveProfileId;
    }
}
