/*
 * Declares no members. App registers it as a container singleton, so one instance is shared.
 */
namespace NeuroNodeController.UI.Navigation
{
    public class NavigationService
    {
    }
}
