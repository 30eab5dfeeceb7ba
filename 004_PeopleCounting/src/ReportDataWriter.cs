/*
 * Exports people-counting report data in four ways: appended CSV rows, an Excel workbook with one
 * sheet per count kind, a JPEG of the rendered charts, and a printout of those charts. Every
 * exporter derives from ReportExporterBase, which holds the shared chart data, chart controls,
 * page size and report type. Each subclass's constructor fills only the fields its own output
 * reads. The image and printer exporters both go through CreateReportBitmap, which renders the
 * three charts and stacks them by report type. The Excel exporter reports refusals through the
 * StatusMessage event instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using OfficeOpenXml;
using OfficeOpenXml.Style;

using PeopleCounting.Client.GUI.Report;
using Strings = Localization.Strings;

/// <summary>
/// Each subclass sets only the fields it uses: the CSV and Excel exporters fill series, while the
/// image and printer exporters fill ReportSize, ReportType and the three charts that
/// CreateReportBitmap needs.
/// </summary>
internal abstract class ReportExporterBase
{
    /// <summary>
    /// Pixel size each chart is rendered at before the images are stacked.
    /// </summary>
    protected Size ReportSize;
    protected ChartDataSet series;
    protected PcReportType ReportType;
    protected Chart ChartEntering;
    protected Chart ChartExiting;
    protected Chart ChartInside;

    public abstract void SaveReport(string pathToReport);

    public event Action<string> StatusMessage;

    /// <summary>
    /// The handler is copied to a local first so that an unsubscribe between the null test and the
    /// call cannot leave a null delegate to invoke.
    /// </summary>
    protected void RaiseStatusMessage(string message)
    {
        var handler = StatusMessage;
        if (handler != null) handler(message);
    }

    /// <summary>
    /// Renders all three charts even when the report type keeps only some of them, then chooses
    /// which images to combine.
    /// </summary>
    protected WriteableBitmap CreateReportBitmap()
    {
        // JPEG has no alpha channel, so the charts get one opaque background before rendering,
        // which gives the images a defined fill.
        var anySolidColorBrush = new SolidColorBrush(GUISDK.Themes.StyleDictionary.VeryLightBrush.Color);
        ChartEntering.Background = anySolidColorBrush;
        ChartExiting.Background = anySolidColorBrush;
        ChartInside.Background = anySolidColorBrush;

        var rts = ReportBitmapConverter.RenderToBitmap(ChartEntering, ReportSize);
        var rti = ReportBitmapConverter.RenderToBitmap(ChartExiting, ReportSize);
        var rtc = ReportBitmapConverter.RenderToBitmap(ChartInside, ReportSize);
        var bmpEntering = ReportBitmapConverter.ToJpegBitmapImage(rts);
        var bmpExiting = ReportBitmapConverter.ToJpegBitmapImage(rti);
        var bmpInside = ReportBitmapConverter.ToJpegBitmapImage(rtc);

        WriteableBitmap wrt;
        // All stacks entering, exiting and inside top to bottom; Inside keeps just the inside
        // chart; any other value falls back to entering above exiting.
        switch (ReportType)
        {
            case PcReportType.All:
                wrt = ReportBitmapConverter.StackVertically(bmpEntering, bmpExiting, bmpInside);
                break;
            case PcReportType.Inside:
                wrt = new WriteableBitmap(bmpInside);
                break;
            default:
                wrt = ReportBitmapConverter.StackVertically(bmpEntering, bmpExiting);
                break;
        }

        // The backgrounds are set to null afterwards, whatever they were before this call.
        ChartEntering.Background = null;
        ChartExiting.Background = null;
        ChartInside.Background = null;
        return wrt;
    }
}

internal class CsvReportExporter : ReportExporterBase
{
    /// <summary>
    /// Builds the header and rows; this class only gathers the rows and writes them to disk.
    /// </summary>
    private readonly ChannelCsvWriter _csvWriter;

    public CsvReportExporter(
        Gardalor.IPluginsConfigReader pluginsConfigReader,
        ChartDataSet series,
        List<Guid> channelsIds,
        Dictionary<Guid, PeopleCountingVariant> pcVariants)
    {
        this.series = series;

        // These flags record whether every channel is OnlyIn or every channel is OnlyOut. With
        // mixed variants, or a mix including Default, the writer gets Default.
        var allChannelsEntering = true;
        var allChannelsInside = true;

        // Every id must be a key in pcVariants, or the indexer throws KeyNotFoundException.
        foreach (var channelsId in channelsIds)
        {
            if (pcVariants[channelsId] != PeopleCountingVariant.OnlyIn)
                allChannelsEntering = false;
            if (pcVariants[channelsId] != PeopleCountingVariant.OnlyOut)
                allChannelsInside = false;
        }
        var pcVariant = PeopleCountingVariant.Default;
        if (allChannelsEntering) pcVariant = PeopleCountingVariant.OnlyIn;
        if (allChannelsInside) pcVariant = PeopleCountingVariant.OnlyOut;

        // Only the first channel id is passed, so channelsIds must hold at least one entry.
        _csvWriter = new ChannelCsvWriter(channelsIds[0], pcVariant, pluginsConfigReader);
    }

    public override void SaveReport(string path)
    {
        var sb = new StringBuilder();
        // The header is written only when the file does not yet exist. Because the file is opened
        // for appending, later exports add rows under the first header.
        if (!File.Exists(path)) _csvWriter.WriteHeader(sb);

        var listFromDataCollector = new List<ReportRow>();
        // Row count comes from InSeries; the timestamp, out and inside lists are read at the same
        // index and must be at least that long.
        for (var i = 0; i < series.InSeries.Count; i++)
        {
            var dataCollectorStruct = new ReportRow
            {
                Timestamp = series.InSeriesTimestamps[i],
                InCount = series.InSeries[i].Value,
                OutCount = series.OutSeries[i].Value,
                TotalCount = series.InsideSeries[i].Value
            };
            listFromDataCollector.Add(dataCollectorStruct);
        }

        _csvWriter.WriteRows(sb, listFromDataCollector);

        // An IOException is logged and swallowed, so the caller gets no sign that the write
        // failed.
        try
        {
            using (var sw = new StreamWriter(path, true, Encoding.UTF8))
            {
                sw.Write(sb.ToString());
                sw.Close();
            }
        }
        catch (IOException ex)
        {
            ErrorLogger.LogException(ex, "SaveReport");
        }
    }
}

// excel
internal class ExcelReportExporter : ReportExporterBase
{
    private readonly IPluginsConfigReader _pluginsConfigReader;
    private readonly PeopleCountingReportData _reportData;
    private readonly List<Guid> _allSelectedChannels;
    private readonly Dictionary<Guid, PeopleCountingVariant> _pcVariants;
    /// <summary>
    /// Combined variant for all channels. It decides which worksheets exist and which cells are
    /// given dates.
    /// </summary>
    private readonly PeopleCountingVariant _pcVariantsAll;

    public ExcelReportExporter(
        IPluginsConfigReader pluginsConfigReader,
        ChartDataSet series,
        PeopleCountingReportData reportData,
        List<Guid> allSelectedChannels,
        Dictionary<Guid, PeopleCountingVariant> pcVariants)
    {
        if (pluginsConfigReader == null) throw new ArgumentNullException("pluginsConfigReader");

        this.series = series;
        _pluginsConfigReader = pluginsConfigReader;
        _reportData = reportData;
        _allSelectedChannels = allSelectedChannels;
        _pcVariants = pcVariants;
        // The combined variant is fixed here, once, from the dictionary passed in.
        _pcVariantsAll = PcVariantHelper.GetPcVariantForAllChannels(pcVariants);
    }

    /// <summary>
    /// Gives up with a status message when no channels are selected or the path is empty. Otherwise
    /// it clears the target file and builds a new workbook.
    /// </summary>
    public override void SaveReport(string path)
    {
        if (_allSelectedChannels == null || _allSelectedChannels.Count == 0)
        {
            RaiseStatusMessage(Strings.GUI.Tracker.MainWindowPC.ShowMessageNoChannels);
            return;
        }

        if (string.IsNullOrEmpty(path))
        {
            RaiseStatusMessage(Strings.GUI.Tracker.MainWindowPC.ShowMessageUnsuccessfullExport);
            return;
        }

        // ExcelPackage opens an existing file rather than starting empty, so a file already at the
        // path is deleted first. A fresh FileInfo is made because the old instance still reports
        // the file as present.
        var fiSource = new FileInfo(path);
        if (fiSource.Exists)
        {
            try
            {
                fiSource.Delete();
                fiSource = new FileInfo(path);
            }
            catch (IOException)
            {
                RaiseStatusMessage(Strings.GUI.Tracker.MainWindowPC.ShowMessageUnsuccessfullExport);
                return;
            }
        }

        WriteWorkbook(fiSource);
    }

    /// <summary>
    /// Channel values go into columns from B onward, with row 2 as the first time slot. A SUBTOTAL
    /// column follows the last channel on each sheet. The headers, the date column and the styling
    /// are added after the data.
    /// </summary>
    private void WriteWorkbook(FileInfo newFile)
    {
        using (var excelPackage = new ExcelPackage(newFile))
        {
            ExcelWorksheet worksheetEnter = null;
            ExcelWorksheet worksheetExit = null;
            ExcelWorksheet worksheetInside = null;
            if (_pcVariantsAll != PeopleCountingVariant.OnlyOut)
                worksheetEnter = excelPackage.Workbook.Worksheets.Add(Strings.GUI.Tracker.MainWindowPC.Entering);
            if (_pcVariantsAll != PeopleCountingVariant.OnlyIn)
                worksheetExit = excelPackage.Workbook.Worksheets.Add(Strings.GUI.Tracker.MainWindowPC.Exiting);
            if (_pcVariantsAll == PeopleCountingVariant.Default)
                worksheetInside = excelPackage.Workbook.Worksheets.Add(Strings.GUI.Tracker.MainWindowPC.Inside);

            // Headers are looked up for every selected channel, by the same index j used for
            // _reportData.Records, so the records list must follow the channel order.
            var headers = new List<string>();
            for (var i = 0; i < _allSelectedChannels.Count; i++)
            {
                var channelDescr = _pluginsConfigReader.FindChannel(_allSelectedChannels[i]);
                headers.Add(channelDescr.Name);
            }

            // Each counter holds how many channel columns its sheet has received so far. A null
            // record or a variant that excludes the sheet takes no column.
            int currentEnterCol = 0, currentExitCol = 0, currentInsideCol = 0;
            for (var j = 0; j < _allSelectedChannels.Count; j++)
            {
                // The local series is the channel's own record and shadows the base field, so the
                // timestamp count is read through this.series.
                var series = _reportData.Records[j];
                if (series == null) continue;

                var pcVariant = _pcVariants[_allSelectedChannels[j]];

                for (var x = 0; x < this.series.InSeriesTimestamps.Count; x++)
                {
                    // Example: channels A (Default), B (OnlyIn) and C (Default) fill entering
                    // columns B, C, D, exiting columns B, C from A and C, and inside columns B, C
                    // from A and C.
                    if (pcVariant != PeopleCountingVariant.OnlyOut) worksheetEnter.Cells[2 + x, 2 + currentEnterCol].Value = series.InSeries[x].Value;
                    if (pcVariant != PeopleCountingVariant.OnlyIn) worksheetExit.Cells[2 + x, 2 + currentExitCol].Value = series.OutSeries[x].Value;
                    if (pcVariant == PeopleCountingVariant.Default) worksheetInside.Cells[2 + x, 2 + currentInsideCol].Value = series.InsideSeries[x].Value;
                }

                if (pcVariant != PeopleCountingVariant.OnlyOut) currentEnterCol++;
                if (pcVariant != PeopleCountingVariant.OnlyIn) currentExitCol++;
                if (pcVariant == PeopleCountingVariant.Default) currentInsideCol++;
            }

            #region formulas
            // Each row gets a SUBTOTAL in the column just after the last channel. In the example
            // above, row 2 of the entering sheet gets SUBTOTAL(9,B2:D2) in column E. Function 9 is
            // SUM.
            if (currentEnterCol > 0)
            {
                for (var i = 0; i < series.InSeriesTimestamps.Count; i++)
                {
                    var formula = string.Format("SUBTOTAL(9,{0})", new ExcelAddress(2 + i, 2, 2 + i, 1 + currentEnterCol).Address);
                    worksheetEnter.Cells[2 + i, 2 + currentEnterCol].Formula = formula;
                }
            }

            if (currentExitCol > 0)
            {
                for (var i = 0; i < series.InSeriesTimestamps.Count; i++)
                {
                    var formula = string.Format("SUBTOTAL(9,{0})", new ExcelAddress(2 + i, 2, 2 + i, 1 + currentExitCol).Address);
                    worksheetExit.Cells[2 + i, 2 + currentExitCol].Formula = formula;
                }
            }

            if (currentInsideCol > 0)
            {
                for (var i = 0; i < series.InSeriesTimestamps.Count; i++)
                {
                    var formula = string.Format("SUBTOTAL(9,{0})", new ExcelAddress(2 + i, 2, 2 + i, 1 + currentInsideCol).Address);
                    worksheetInside.Cells[2 + i, 2 + currentInsideCol].Formula = formula;
                }
            }
            #endregion

            #region headers
            #region enters
            if (currentEnterCol > 0)
            {
                // Cell A1 labels the time column.
                worksheetEnter.Cells[1, 1].Value = Strings.GUI.Tracker.MainWindowPC.ExcelExportTime;
                // The counter is reset and rebuilt here so that the headers walk the channels with
                // the same null-record and variant tests as the data loop.
                currentEnterCol = 0;
                for (var j = 0; j < _allSelectedChannels.Count; j++)
                {
                    var pcVariant = _pcVariants[_allSelectedChannels[j]];
                    if (_reportData.Records[j] != null && pcVariant != PeopleCountingVariant.OnlyOut)
                    {
                        worksheetEnter.Cells[1, 2 + currentEnterCol].Value = headers[j];
                        currentEnterCol++;
                    }
                }
                // The date format runs from row 2 to row Count+2, one row below the last
                // timestamp.
                worksheetEnter.Cells[2, 1, series.InSeriesTimestamps.Count + 2, 1].Style.Numberformat.Format =
                    "DD-MM-YYYY HH:mm";
                // Labels the SUBTOTAL column, which sits right after the last channel header.
                worksheetEnter.Cells[1, 2 + currentEnterCol].Value =
                    Strings.GUI.Tracker.MainWindowPC.ExcelExportAllChannels;
            }
            #endregion
            #region exits
            if (currentExitCol > 0)
            {
                worksheetExit.Cells[1, 1].Value = Strings.GUI.Tracker.MainWindowPC.ExcelExportTime;
                currentExitCol = 0;
                for (var j = 0; j < _allSelectedChannels.Count; j++)
                {
                    var pcVariant = _pcVariants[_allSelectedChannels[j]];
                    if (_reportData.Records[j] != null && pcVariant != PeopleCountingVariant.OnlyIn)
                    {
                        worksheetExit.Cells[1, 2 + currentExitCol].Value = headers[j];
                        currentExitCol++;
                    }
                }
                worksheetExit.Cells[2, 1, series.InSeriesTimestamps.Count + 2, 1].Style.Numberformat.Format =
                    "DD-MM-YYYY HH:mm";
                worksheetExit.Cells[1, 2 + currentExitCol].Value =
                    Strings.GUI.Tracker.MainWindowPC.ExcelExportAllChannels;
            }
            #endregion
            #region inside
            if (currentInsideCol > 0)
            {
                worksheetInside.Cells[1, 1].Value = Strings.GUI.Tracker.MainWindowPC.ExcelExportTime;
                currentInsideCol = 0;
                for (var j = 0; j < _allSelectedChannels.Count; j++)
                {
                    var pcVariant = _pcVariants[_allSelectedChannels[j]];
                    if (_reportData.Records[j] != null && pcVariant == PeopleCountingVariant.Default)
                    {
                        worksheetInside.Cells[1, 2 + currentInsideCol].Value = headers[j];
                        currentInsideCol++;
                    }
                }
                worksheetInside.Cells[2, 1, series.InSeriesTimestamps.Count + 2, 1].Style.Numberformat.Format =
                    "DD-MM-YYYY HH:mm";
                worksheetInside.Cells[1, 2 + currentInsideCol].Value =
                    Strings.GUI.Tracker.MainWindowPC.ExcelExportAllChannels;
            }
            #endregion
            #endregion

            // Column A of each existing sheet gets the timestamps. The tests use the combined
            // variant, the same one that decided at creation which sheets exist.
            for (var i = 0; i < series.InSeriesTimestamps.Count; i++)
            {
                var date = series.InSeriesTimestamps[i];

                if (_pcVariantsAll != PeopleCountingVariant.OnlyOut)
                    worksheetEnter.Cells[2 + i, 1].Value = date;
                if (_pcVariantsAll != PeopleCountingVariant.OnlyIn)
                    worksheetExit.Cells[2 + i, 1].Value = date;
                if (_pcVariantsAll == PeopleCountingVariant.Default)
                    worksheetInside.Cells[2 + i, 1].Value = date;
            }

            // Row 1 is styled from column A through column Count+2 on every sheet. That is wide
            // enough for the time column, one column per selected channel and the totals column.
            foreach (var worksheet in excelPackage.Workbook.Worksheets)
            {
                using (var range = worksheet.Cells[1, 1, 1, _allSelectedChannels.Count + 2])
                {
                    range.Style.Font.Bold = true;
                    range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.DarkBlue);
                    range.Style.Font.Color.SetColor(System.Drawing.Color.White);
                }
            }

            foreach (var worksheet in excelPackage.Workbook.Worksheets)
            {
                // In Excel header codes, &A prints the worksheet's name in the first page header.
                worksheet.HeaderFooter.FirstHeader.CenteredText = @"&A";
                worksheet.Cells.AutoFitColumns(0);
            }

            excelPackage.Workbook.Properties.Title = "Customer counting report";
            excelPackage.Workbook.Properties.Author = "Vistacam";
            excelPackage.Workbook.Properties.Company = "Northwind Labs";

            // Writes to the FileInfo given to the constructor; the using block then disposes the
            // package.
            excelPackage.Save();
        }
    }
}

// image
internal class JpegReportExporter : ReportExporterBase
{
    public JpegReportExporter(
        ChartDataSet series,
        Size pageSize,
        PcReportType reportType,
        Chart chart2Entering,
        Chart chart2Exiting,
        Chart chart2Inside)
    {
        this.series = series;
        ReportSize = pageSize;
        ReportType = reportType;
        ChartEntering = chart2Entering;
        ChartExiting = chart2Exiting;
        ChartInside = chart2Inside;
    }

    /// <summary>
    /// The WPF bitmap is converted to a System.Drawing bitmap so that it can be saved with
    /// ImageFormat.Jpeg.
    /// </summary>
    public override void SaveReport(string path)
    {
        var wrt = CreateReportBitmap();
        var bit = BitmapSourceExtensions.ToBitmap(wrt);
        bit.Save(path, ImageFormat.Jpeg);
    }
}

// printer
internal class PeopleCountingExportToPrinter : ReportExporterBase
{
    /// <summary>
    /// Supplies the printable area used for layout and performs the print.
    /// </summary>
    private readonly System.Windows.Controls.PrintDialog _printDialog;

    public PeopleCountingExportToPrinter(
        System.Windows.Controls.PrintDialog printDialog,
        Size pageSize,
        PcReportType reportType,
        Chart chart2Entering,
        Chart chart2Exiting,
        Chart chart2Inside)
    {
        _printDialog = printDialog;
        ReportSize = pageSize;
        ReportType = reportType;
        ChartEntering = chart2Entering;
        ChartExiting = chart2Exiting;
        ChartInside = chart2Inside;
    }

    public override void SaveReport(string path)
    {
        throw new NotImplementedException("PeopleCountingExportToPrinter:SaveReport");
    }

    /// <summary>
    /// Places the stacked chart image in a panel with a 20-unit margin on each side. The image is
    /// scaled uniformly to fit the printable area.
    /// </summary>
    public void PrintReport()
    {
        var wrt = CreateReportBitmap();

        var sp = new StackPanel();
        var img = new System.Windows.Controls.Image { Stretch = Stretch.Uniform, Source = wrt };
        sp.Margin = new Thickness(20, 20, 20, 20);
        sp.Children.Add(img);

        // The panel is never shown in a window, so Measure and Arrange must run by hand. Without
        // them it has no layout size and PrintVisual would output an empty visual.
        sp.Measure(new Size(_printDialog.PrintableAreaWidth, _printDialog.PrintableAreaHeight));
        sp.Arrange(new Rect(new Point(0, 0), sp.DesiredSize));
        _printDialog.PrintVisual(sp, "Vistacam People counting report");
    }
}
