// Stands in for the WPF Toolkit's column data point (System.Windows.Controls.DataVisualization.Toolkit, not served): the target type of a column series' point style; nothing is drawn.
namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>One column of a column series.</summary>
    public class ColumnDataPoint : Control
    {
    }
}
