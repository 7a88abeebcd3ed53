/*
 * Exposes the active profile's id as read-only configuration.
 */
namespace NeuroNodeController.Data.Interfaces
{
    public interface IAppConfiguration
    {
        int CurrentActiveProfileId { get; }
    }
}
