/*
 * Lists the four advanced-menu entries, numbered 0 to 3 in declaration order.
 */
namespace NeuroNodeController.UI.Models
{
    public enum AdvancedMenuSelection
    {
        ADVANCED_SETTINGS,
        COMMANDS,
        BETA,
        BLUETOOTH
    }
}
