/*
 * Lists the four main-menu entries, numbered 0 to 3 in declaration order.
 */
namespace NeuroNodeController.UI.Models
{
    public enum MainMenuSelection
    {
        GRAPH,
        ABOUT,
        ADVANCED,
        POWER
    }
}
