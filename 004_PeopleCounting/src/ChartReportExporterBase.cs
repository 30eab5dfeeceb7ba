/*
 * Renders the people-counting charts into one report image and sets out the common shape of report
 * exporters. Each derived exporter fills the protected fields in its constructor and implements
 * SaveReport. The image exporters call CreateReportImage, which reads the size, the report type
 * and all three charts. The CSV exporter uses only Series. Errors that an exporter handles go to
 * listeners through MessageRaised instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gardalor.GUI;
using Gardalor.GUI.Tracker;
using Alrelin.ZalraRo.GUI.Report;
using GUISDK.Themes;

abstract class ChartReportExporterBase
{
    protected Size ImageSize;
    protected PcChartData Series;
    protected PcReportType ReportType;
    protected Chart EnteringChart;
    protected Chart ExitingChart;
    protected Chart InsideChart;
    public abstract void SaveReport(string path);

    public event Action<string> MessageRaised;
    /// <summary>
    /// The null check makes this a no-op when nobody has subscribed.
    /// </summary>
    protected void RaiseMessage(string e)
    {
        if (MessageRaised != null)
            MessageRaised(e);
    }

    /// <summary>
    /// All three chart fields must be assigned first, as the JPEG and printer exporters do. Every
    /// chart is rendered even when the report type uses only some of them.
    /// </summary>
    protected WriteableBitmap CreateReportImage()
    {
        // A gray background is set only for rendering and cleared at the end, so the images get a
        // filled background while the on-screen charts go back to their default.
        var backgroundBrush = new SolidColorBrush(StyleDictionary.LightGrayBrush.Color);
        EnteringChart.Background = backgroundBrush;
        ExitingChart.Background = backgroundBrush;
        InsideChart.Background = backgroundBrush;
        var diagramImage1 = EnteringChart.ToImageSource(ImageSize);
        var diagramImage2 = ExitingChart.ToImageSource(ImageSize);
        var diagramImage3 = InsideChart.ToImageSource(ImageSize);
        var img1 = diagramImage1.CreateBitmapImage();
        var img2 = diagramImage2.CreateBitmapImage();
        var img3 = diagramImage3.CreateBitmapImage();
        WriteableBitmap img = null;
        // All merges the entering, exiting and inside charts. Inside copies only the inside chart
        // into a writable bitmap. Any other type merges entering and exiting.
        if (ReportType == PcReportType.All)
        {
            img = RenderUtils.MergeImages(img1, img2, img3);
        }
        else if (ReportType == PcReportType.Inside)
        {
            img = new WriteableBitmap(img3);
        }
        else
        {
            img = RenderUtils.MergeImages(img1, img2);
        }
        EnteringChart.Background = null;
        ExitingChart.Background = null;
        InsideChart.Background = null;
        return img;
    }
}

class CsvReportExporter : ChartReportExporterBase
{
    private readonly PcDataWriter _dataWriter;

    /// <summary>
    /// Picks one variant for the writer: Entering if every channel is Entering, Exiting if every
    /// channel is Exiting, otherwise Inside. Each id must be a key in pcVariants. At least one
    /// channel is needed, because the writer is built for channelsIds[0].
    /// </summary>
    public CsvReportExporter(
        Gardalor.IPluginsConfigReader pluginsConfigReader,
        PcChartData series,
        List<Guid> channelsIds,
        Dictionary<Guid, Gardalor.Analysis.TrackerNS.PeopleCountingVariant> pcVariants)
    {
        Series = series;
        bool allEnteringChannels = true;
        bool allExitingChannels = true;
        foreach (var channelId in channelsIds)
        {
            if (pcVariants[channelId] != Gardalor.Analysis.TrackerNS.PeopleCountingVariant.Entering) { allEnteringChannels = false; }
            if (pcVariants[channelId] != Gardalor.Analysis.TrackerNS.PeopleCountingVariant.Exiting) { allExitingChannels = false; }
        }
        var variant = Gardalor.Analysis.TrackerNS.PeopleCountingVariant.Inside;
        if (allEnteringChannels) variant = Gardalor.Analysis.TrackerNS.PeopleCountingVariant.Entering;
        if (allExitingChannels) variant = Gardalor.Analysis.TrackerNS.PeopleCountingVariant.Exiting;
        _dataWriter = new PcDataWriter(channelsIds[0], variant, pluginsConfigReader);
    }
    public override void SaveReport(string path)
    {
        System.Text.StringBuilder textToAdd = new System.Text.StringBuilder();
        // The file is opened in append mode below, so the header is written only when the file is
        // new.
        if (!System.IO.File.Exists(path))
        {
            _dataWriter.AppendHeader(textToAdd);
        }

        List<PcData> dataToSave = new List<PcData>();
        // Rows are counted from InSeries, so Times, OutSeries and InsideSeries need at least as
        // many entries.
        for (int i = 0; i < Series.InSeries.Count; i++)
        {
            PcData d = new PcData
            {
                Time = Series.Times[i],
                In = Series.InSeries[i].Value,
                Out = Series.OutSeries[i].Value,
                Inside = Series.InsideSeries[i].Value
            };
            dataToSave.Add(d);
        }

        _dataWriter.AppendData(textToAdd, dataToSave);
        try
        {
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path, true, System.Text.Encoding.UTF8))
            {
                sw.Write(textToAdd.ToString());
                sw.Close();
            }
        }
        catch (System.IO.IOException ex)
        {
            // Only IOException is traced and passed to listeners; other exceptions reach the
            // caller.
            DefaultTracer.TraceException(ex, "SaveReport");
            RaiseMessage(ex.Message);
        }
    }        
}
