/*
 * Turns each channel's report data into either a chart image or a CSV text report, producing one
 * result per list entry in input order. Both generators get the channel name from the archive
 * reader through ReportTextBuilder. The chart path renders a 600 by 400 bitmap, converts it to
 * image data and attaches an HTML header showing the channel name and the summed interval totals.
 * The CSV path writes a description line, a header row and one semicolon-separated row per
 * interval into a UTF-8 memory stream, then decodes it to a string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Gardalor.ScheduledReports;
using Gardalor.Archiving;
using Localization;
using Strings = Localization.Strings;

internal class ChartReportGenerator
{
    private const int Width = 600;
    private const int Height = 400;

    /// <summary>
    /// These static readonly captions are read once, when the class is first used, so they keep the
    /// localization in effect at that moment.
    /// </summary>
    private static readonly string ChannelNameCaption = Strings.AutoVPRSPlugin.Archive.ChannelName;
    private static readonly string OutCaption = Strings.Tracker.AutoSave.Out;
    private static readonly string InCaption = Strings.Tracker.AutoSave.In;
    private static readonly string TotalCaption = Strings.Plugins.PeopleCounting.GUI.Report.Total;

    public ScheduledReportType ScheduledReportForm => ScheduledReportType.Chart;

    public List<ImageAsset> GetReportPresentation(IScheduledReportSettings settings, List<PeopleCountingScheduledReportData> scheduledReportDates, IArchiveEventsReader archiveEventsReader)
    {
        var result = new List<ImageAsset>();
        foreach (var data in scheduledReportDates)
        {
            // Each channel entry gets its own renderer and the fixed size; an empty input list
            // gives an empty result.
            var reportGenerator = new ReportChartRenderer();
            var bitmapSize = new Size(Width, Height);

            var bitMap = reportGenerator.CreateBitmap(settings, data, bitmapSize);

            // default(DateTime) is DateTime.MinValue and is passed as the timestamp.
            var img = ImageDataTools.ToImageData(bitMap, default(DateTime));
            var head = GetReportHead(settings, data, archiveEventsReader);

            // The asset is sized from the converted image data, not from the requested bitmap
            // size, and carries the HTML header text.
            var reportBitMap = new ImageAsset(img.Data, new Size(img.Width, img.Height), head);
            result.Add(reportBitMap);
        }

        return result;
    }

    public string GetDescription(IScheduledReportSettings settings)
    {
        return ReportTextBuilder.GetSummary(settings, Strings.Tracker.Plugins.PCCountingPluginName);
    }

    private string GetReportHead(IScheduledReportSettings settings,
        PeopleCountingScheduledReportData scheduledReportData, IArchiveEventsReader archiveEventsReader)
    {
        // This is only the initial StringBuilder capacity; the builder grows if the header is
        // longer.
        const int heapSize = 1000;
        var sb = new StringBuilder(heapSize);

        var channelName = ReportTextBuilder.GetChannelName(scheduledReportData.ChannelId, archiveEventsReader);

        // The header totals come from the intervals, not from the usage records.
        var totalIn = scheduledReportData.SumIntervalInCount();
        var totalOut = scheduledReportData.SumIntervalOutCount();

        sb.Append("<font face=\"Open Sans\">\n");
        sb.Append(string.Format("{0}: <b>{1}</b><br>\n", ChannelNameCaption, channelName));
        sb.Append(string.Format("{0} {1}: <b>{2}</b><br>\n", InCaption, TotalCaption, totalIn));
        sb.Append(string.Format("{0} {1}: <b>{2}</b><p>\n", OutCaption, TotalCaption, totalOut));
        sb.Append("</font>");

        return sb.ToString();
    }
}

internal class CsvReportGenerator
{
    /// <summary>
    /// Estimated bytes per CSV row, used only for the memory stream's initial capacity: 10
    /// intervals start it at 300 bytes, and it grows as needed.
    /// </summary>
    private const int UsageHeapAvrSizeBytesOnRow = 30;

    public ScheduledReportType ScheduledReportForm => ScheduledReportType.Csv;

    public List<Gardalor.ScheduledReports.ReportResults.CsvReport> GetReportPresentation(IScheduledReportSettings settings, List<PeopleCountingScheduledReportData> scheduledReportDates, IArchiveEventsReader archiveEventsReader)
    {
        var result = new List<Gardalor.ScheduledReports.ReportResults.CsvReport>();
        foreach (var data in scheduledReportDates)
        {
            // The channel name is also passed as the name of each CsvReport.
            var reportPart = GenerateReportAsCsvAggregate(settings, data, archiveEventsReader, data.ChannelId);
            var reportFileName = ReportTextBuilder.GetChannelName(data.ChannelId, archiveEventsReader);
            var newAggregatedPart = new Gardalor.ScheduledReports.ReportResults.CsvReport(reportFileName, reportPart);
            result.Add(newAggregatedPart);
        }

        return result;
    }

    public string GetDescription(IScheduledReportSettings settings)
    {
        return ReportTextBuilder.GetSummary(settings, Strings.Tracker.Plugins.PCCountingPluginName);
    }

    private static string GenerateReportAsCsvAggregate(IScheduledReportSettings settings,
        PeopleCountingScheduledReportData scheduledReportData, IArchiveEventsReader archiveEventsReader, Guid cameraId)
    {
        var sumData = new CountBucket();
        // The guard keeps an empty interval list from being indexed out of range.
        if (scheduledReportData.Intervals.Count > 0)
        {
            sumData.StartTime = scheduledReportData.Intervals[0].StartTime;
            sumData.EndTime = scheduledReportData.Intervals[0].EndTime;
        }

        sumData.InCount = 0;
        sumData.OutCount = 0;

        using (var memory = new System.IO.MemoryStream(UsageHeapAvrSizeBytesOnRow * scheduledReportData.Intervals.Count))
        using (var writer = new System.IO.StreamWriter(memory, Encoding.UTF8))
        {
            var description = ReportTextBuilder.GetUnformattedDescription(settings, Strings.Tracker.Plugins.PCCountingPluginName, archiveEventsReader, cameraId);

            writer.WriteLine(description);
            writer.WriteLine("From;To;In;Out");

            foreach (var data in scheduledReportData.Intervals)
            {
                sumData.InCount += data.InCount;
                sumData.OutCount += data.OutCount;

                var dateTimeFrom = data.StartTime;
                // One second is subtracted so the row shows an inclusive end: an interval ending
                // at 10:00:00 prints 09:59:59.
                var dateTimeTo = data.EndTime - TimeSpan.FromSeconds(1);
                // Times are converted to local time and formatted with the current culture's "G"
                // pattern, so the output depends on the machine's time zone and culture.
                writer.WriteLine(dateTimeFrom.ToLocalTime().ToString("G") + ';' + dateTimeTo.ToLocalTime().ToString("G") + ';' + data.InCount + ';' + data.OutCount);
            }

            // The flush has to come before the stream is read, or text still buffered in the
            // writer would be missing.
            writer.Flush();

            // The bytes include the UTF-8 preamble that StreamWriter writes for Encoding.UTF8, so
            // the decoded string starts with U+FEFF.
            var part = Encoding.UTF8.GetString(memory.ToArray(), 0, (int)memory.Length);
            return part;
        }
    }
}
