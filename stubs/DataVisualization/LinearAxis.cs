// Stands in for the WPF Toolkit's linear axis (System.Windows.Controls.DataVisualization.Toolkit, not served): a number axis (its orientation from Axis); nothing is drawn.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public class LinearAxis : Axis
    {
        public double? Minimum { get; set; }

        public double? Interval { get; set; }

        public object Title { get; set; }
    }
}
