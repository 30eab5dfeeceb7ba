/*
 * Prints the merged chart image through a PrintDialog that the caller supplies. Print renders the
 * charts with CreateReportImage and places the image in a panel with a margin. It then lays the
 * panel out to the dialog's printable area and sends it as a visual.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;
using Alrelin.ZalraRo.GUI.Report;

internal class PrinterReportExporter : ChartReportExporterBase
{
    private readonly PrintDialog _printDialog;
    public PrinterReportExporter(PrintDialog printDialog, Size size, PcReportType reportType, Chart enteringCounterChart, Chart exitingCounterChart, Chart insideCounterChart)
    {
        _printDialog = printDialog;
        ImageSize = size;
        ReportType = reportType;
        EnteringChart = enteringCounterChart;
        ExitingChart = exitingCounterChart;
        InsideChart = insideCounterChart;
    }
    public override void SaveReport(string path)
    {
        throw new System.NotImplementedException("PeopleCountingExportToPrinter:SaveReport");
    }
    public void Print()
    {
        var printableArea = CreateReportImage();

        StackPanel panel = new StackPanel();
        Image printableAreaDiagramsImage = new Image { Stretch = Stretch.Uniform, Source = printableArea };
        panel.Margin = new Thickness(20, 20, 20, 20);
        panel.Children.Add(printableAreaDiagramsImage);
        // The panel is never shown, so Measure and Arrange must run by hand to give it a size.
        // Measuring against the printable area lets the uniform stretch scale the image to fit.
        panel.Measure(new Size(_printDialog.PrintableAreaWidth, _printDialog.PrintableAreaHeight));
        panel.Arrange(new Rect(new Point(0, 0), panel.DesiredSize));

        _printDialog.PrintVisual(panel, "Brirarel People counting report");
    }
}
