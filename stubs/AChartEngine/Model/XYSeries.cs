// Stand-in for Org.Achartengine.Model.XYSeries (AChartEngine): a chart series that keeps its points.
using System.Collections.Generic;

namespace Org.Achartengine.Model
{
    public class XYSeries : Java.Lang.Object
    {
        private readonly List<KeyValuePair<object, double>> points = new List<KeyValuePair<object, double>>();

        public XYSeries(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }

        public int ItemCount
        {
            get
            {
                lock (points)
                {
                    return points.Count;
                }
            }
        }

        public double GetY(int index)
        {
            lock (points)
            {
                return points[index].Value;
            }
        }

        protected void AddPoint(object x, double y)
        {
            lock (points)
            {
                // This stub keeps points in the order added with any X. AChartEngine's XYSeries
                // takes double X values and keeps them sorted by X.
                points.Add(new KeyValuePair<object, double>(x, y));
            }
        }
    }
}
