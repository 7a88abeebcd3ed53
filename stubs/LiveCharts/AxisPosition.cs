// Stand-in for LiveCharts.AxisPosition: the side of the chart an axis is drawn on.
namespace LiveCharts
{
    public enum AxisPosition
    {
        LeftBottom,
        RightTop
    }
}
