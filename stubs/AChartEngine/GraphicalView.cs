// Stand-in for Org.Achartengine.GraphicalView (AChartEngine): the view that draws a chart; nothing
// is drawn here, the view keeps the dataset it was built with.
using System.Globalization;
using System.Text;
using Android.Content;
using Android.Views;
using Org.Achartengine.Model;

namespace Org.Achartengine
{
    public class GraphicalView : View
    {
        internal GraphicalView(Context context, XYMultipleSeriesDataset dataset)
            : base(context)
        {
            Dataset = dataset;
        }

        /// <summary>
        /// The series the chart shows (the same object the app built, so points added later show).
        /// </summary>
        public XYMultipleSeriesDataset Dataset { get; private set; }

        /// <summary>
        /// The number of points of each series, e.g. "chart: 3 points" (one number per series).
        /// </summary>
        public override string ScreenText
        {
            get
            {
                var text = new StringBuilder("chart:");
                for (int i = 0; i < Dataset.SeriesCount; i++)
                {
                    text.Append(i == 0 ? " " : ", ");
                    int count = Dataset.GetSeriesAt(i).ItemCount;
                    text.Append(count.ToString(CultureInfo.InvariantCulture));
                    text.Append(count == 1 ? " point" : " points");
                }
                return text.ToString();
            }
        }
    }
}
