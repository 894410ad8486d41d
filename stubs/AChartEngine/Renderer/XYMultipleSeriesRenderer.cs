// Stand-in for Org.Achartengine.Renderer.XYMultipleSeriesRenderer (AChartEngine): how an XY chart
// is drawn; nothing is drawn here: the settings with values are kept, the purely visual switches
// (grid, margins, zoom, label alignment) are accepted and dropped.
using System.Collections.Generic;

namespace Org.Achartengine.Renderer
{
    public class XYMultipleSeriesRenderer : Java.Lang.Object
    {
        private readonly Dictionary<int, double> yAxisMin = new Dictionary<int, double>();
        private readonly Dictionary<int, double> yAxisMax = new Dictionary<int, double>();

        public bool Antialiasing { get; set; }

        public bool ApplyBackgroundColor { get; set; }

        /// <summary>
        /// Colours as ARGB values.
        /// </summary>
        public int AxesColor { get; set; }

        public int BackgroundColor { get; set; }

        public int MarginsColor { get; set; }

        public float ChartTitleTextSize { get; set; }

        public float LabelsTextSize { get; set; }

        public bool ClickEnabled { get; set; }

        public bool InScroll { get; set; }

        public bool PanEnabled { get; set; }

        public bool ShowLegend { get; set; }

        public bool ZoomButtonsVisible { get; set; }

        public float YLabelsPadding { get; set; }

        public void AddSeriesRenderer(XYSeriesRenderer renderer)
        {
        }

        public void SetYAxisMin(double min, int scale)
        {
            yAxisMin[scale] = min;
        }

        public void SetYAxisMax(double max, int scale)
        {
            yAxisMax[scale] = max;
        }

        public void SetMargins(int[] margins)
        {
        }

        public void SetShowGrid(bool showGrid)
        {
        }

        /// <summary>
        /// The app passes an Android.Graphics.Paint.Align; the parameter is typed object so that this
        /// library does not depend on how the Android stand-in defines it.
        /// </summary>
        public void SetYLabelsAlign(object align)
        {
        }

        public void SetZoomEnabled(bool xEnabled, bool yEnabled)
        {
        }
    }
}
