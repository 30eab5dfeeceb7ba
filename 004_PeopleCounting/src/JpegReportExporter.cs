/*
 * Saves the merged chart image as a JPEG. CreateReportImage builds a WPF bitmap, which is
 * converted to a System.Drawing bitmap, saved at the path and disposed.
 */
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using Alrelin.ZalraRo.GUI.Report;

internal class JpegReportExporter : ChartReportExporterBase
{
    /// <summary>
    /// Assigns every field that CreateReportImage reads.
    /// </summary>
    public JpegReportExporter(PcChartData series, Size Size, PcReportType reportType, Chart enteringCounterChart, Chart exitingCounterChart, Chart insideCounterChart)
    {
        Series = series;
        ImageSize = Size;
        ReportType = reportType;
        EnteringChart = enteringCounterChart;
        ExitingChart = exitingCounterChart;
        InsideChart = insideCounterChart;
    }
    public override void SaveReport(string path)
    {
        var img = CreateReportImage();
        using (System.Drawing.Bitmap bitmap = Gardalor.GUI.GUIcommon.ToBitmap(img))
        {
            bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
        }
    }
}
