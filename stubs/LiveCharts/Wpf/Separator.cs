// Stand-in for LiveCharts.Wpf.Separator: the spacing of an axis' grid lines and labels.
namespace LiveCharts.Wpf
{
    public class Separator
    {
        public double Step { get; set; } = double.NaN;
    }
}
