// Stand-in for Org.Achartengine.Model.TimeSeries (AChartEngine): a series whose X values are dates;
// it keeps the points added.
namespace Org.Achartengine.Model
{
    public class TimeSeries : XYSeries
    {
        public TimeSeries(string title)
            : base(title)
        {
        }

        /// <summary>
        /// Adds a point. The app passes a Java.Util.Date; the parameter is typed object so that this
        /// library does not depend on how the Android stand-in defines Java.Util.Date.
        /// </summary>
        public void Add(object date, double value)
        {
            AddPoint(date, value);
        }
    }
}
