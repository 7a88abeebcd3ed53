// Stand-in for LiveCharts.Wpf.CartesianChart: a plain control that holds its series and axes (it draws no plot).
// The series and axes are its logical children, so their bindings see the chart's DataContext.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts.Wpf
{
    public class CartesianChart : Control
    {
        public CartesianChart()
        {
            Series = new ObservableCollection<LineSeries>();
            AxisX = new ObservableCollection<Axis>();
            AxisY = new ObservableCollection<Axis>();

            Series.CollectionChanged += OnChildrenChanged;
            AxisX.CollectionChanged += OnChildrenChanged;
            AxisY.CollectionChanged += OnChildrenChanged;
        }

        public bool DisableAnimations { get; set; }

        public bool Hoverable { get; set; } = true;

        public object DataTooltip { get; set; }

        public ObservableCollection<LineSeries> Series { get; }

        public ObservableCollection<Axis> AxisX { get; }

        public ObservableCollection<Axis> AxisY { get; }

        protected override IEnumerator LogicalChildren
        {
            get { return Series.Cast<object>().Concat(AxisX).Concat(AxisY).ToList().GetEnumerator(); }
        }

        /// <summary>
        /// Only asks WPF to redraw this control; in LiveCharts Update recomputes and redraws the
        /// plot, which this stub never draws.
        /// </summary>
        public void Update()
        {
            InvalidateVisual();
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var child in e.OldItems)
                {
                    RemoveLogicalChild(child);
                }
            }

            if (e.NewItems != null)
            {
                foreach (var child in e.NewItems)
                {
                    AddLogicalChild(child);
                }
            }
        }
    }
}
