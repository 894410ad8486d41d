// Stand-in for Org.Achartengine.Model.XYMultipleSeriesDataset (AChartEngine): the series of a chart.
using System.Collections.Generic;

namespace Org.Achartengine.Model
{
    public class XYMultipleSeriesDataset : Java.Lang.Object
    {
        private readonly List<XYSeries> series = new List<XYSeries>();

        public int SeriesCount
        {
            get
            {
                lock (series)
                {
                    return series.Count;
                }
            }
        }

        public void AddSeries(XYSeries series)
        {
            lock (this.series)
            {
                this.series.Add(series);
            }
        }

        public XYSeries GetSeriesAt(int index)
        {
            lock (series)
            {
                return series[index];
            }
        }
    }
}
