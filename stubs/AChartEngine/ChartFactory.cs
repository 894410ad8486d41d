// Stand-in for Org.Achartengine.ChartFactory (AChartEngine): builds the chart views; nothing is
// drawn here, so a chart view keeps what it was built from.
using Android.Content;
using Org.Achartengine.Model;
using Org.Achartengine.Renderer;

namespace Org.Achartengine
{
    public class ChartFactory : Java.Lang.Object
    {
        /// <summary>
        /// A time chart of the dataset's series; a null format lets the library choose the date
        /// format of the X axis labels.
        /// </summary>
        public static GraphicalView GetTimeChartView(Context context, XYMultipleSeriesDataset dataset, XYMultipleSeriesRenderer renderer, string format)
        {
            return new GraphicalView(context, dataset);
        }
    }
}
