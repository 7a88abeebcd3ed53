/*
 * Lists the four chart-tab choices, numbered 0 to 3 in declaration order.
 */
namespace NeuroNodeController.UI.Models
{
    public enum ChartTabSelection
    {
        MAIN_MENU,
        GRAPH_SETTINGS,
        PROFILE,
        CALIBRATE
    }
}
