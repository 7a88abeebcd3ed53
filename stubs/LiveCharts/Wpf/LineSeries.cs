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

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(LineSeries), new PropertyMetadata(null));

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(LineSeries), new PropertyMetadata(null));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(LineSeries), new PropertyMetadata(1.0));

        public static readonly DependencyProperty LineSmoothnessProperty =
            DependencyProperty.Register(nameof(LineSmoothness), typeof(double), typeof(LineSeries), new PropertyMetadata(0.7));

        public static readonly DependencyProperty PointGeometryProperty =
            DependencyProperty.Register(nameof(PointGeometry), typeof(Geometry), typeof(LineSeries), new PropertyMetadata(null));

        public static readonly DependencyProperty ScalesYAtProperty =
            DependencyProperty.Register(nameof(ScalesYAt), typeof(int), typeof(LineSeries), new PropertyMetadata(0));

        public IEnumerable Values
        {
            get { return (IEnumerable)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public double LineSmoothness
        {
            get { return (double)GetValue(LineSmoothnessProperty); }
            set { SetValue(LineSmoothnessProperty, value); }
        }

        public Geometry PointGeometry
        {
            get { return (Geometry)GetValue(PointGeometryProperty); }
            set { SetValue(PointGeometryProperty, value); }
        }

        public int ScalesYAt
        {
            get { return (int)GetValue(ScalesYAtProperty); }
            set { SetValue(ScalesYAtProperty, value); }
        }
    }
}
