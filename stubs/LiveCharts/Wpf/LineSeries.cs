// Stand-in for LiveCharts.Wpf.LineSeries: one line of a CartesianChart, holding its values and how it is drawn.
using System.Collections;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public class LineSeries : FrameworkElement
    {
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register(nameof(Values), typeof(IEnumerable), typeof(LineSeries), new PropertyMetadata(null));

        public IEnumerable Values
        {
            get { return (IEnumerable)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        /// <summary>
        /// Plain properties from here on; in LiveCharts these are dependency properties that accept
        /// bindings.
        /// </summary>
        public Brush Stroke { get; set; }

        public Brush Fill { get; set; }

        public double StrokeThickness { get; set; } = 1.0;

        public double LineSmoothness { get; set; } = 0.7;

        public Geometry PointGeometry { get; set; }

        public int ScalesYAt { get; set; }
    }
}
