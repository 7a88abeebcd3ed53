// Stand-in for LiveCharts.Geared.GearedValues<T>: the observable list of points a series plots.
using System;
using System.Collections.ObjectModel;

namespace LiveCharts.Geared
{
    public class GearedValues<T> : ObservableCollection<T>, IDisposable
    {
        public void Dispose()
        {
            Clear();
        }
    }
}
