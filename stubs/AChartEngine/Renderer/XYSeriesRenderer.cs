// Stand-in for Org.Achartengine.Renderer.XYSeriesRenderer (AChartEngine): how one series is drawn;
// nothing is drawn here, the settings are only kept.
namespace Org.Achartengine.Renderer
{
    public class XYSeriesRenderer : Java.Lang.Object
    {
        /// <summary>
        /// The series colour as an ARGB value.
        /// </summary>
        public int Color { get; set; }

        public bool DisplayBoundingPoints { get; set; }

        public bool DisplayChartValues { get; set; }

        public bool FillPoints { get; set; }

        public float LineWidth { get; set; }
    }
}
