using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.ReportResults;
using Gardalor.Archiving;
using Localization;
using Strings = Localization.Strings;
using PeopleCounting.Common;

/// <summary>
/// Holds one shared instance that caches interval data between calls; the cache is keyed only by
/// the last settings seen.
/// </summary>
public sealed class ScheduledReportGenerator
{
    readonly ScheduledReportWriter _pcReportGenerator;
    readonly ChartReportGenerator _pcReportChart;
    readonly CsvReportGenerator _reportCsv;
    List<PeopleCountingScheduledReportData> _reportCachedData;
    IScheduledReportSettings _lastSettings;

    public static ScheduledReportGenerator Instance => _instance.Value;

    static readonly Lazy<ScheduledReportGenerator> _instance =
        new Lazy<ScheduledReportGenerator>(() => new ScheduledReportGenerator());

    public ScheduledReportGenerator()
    {
        _pcReportGenerator = new ScheduledReportWriter();
        _pcReportChart = new ChartReportGenerator();
        _reportCsv = new CsvReportGenerator();
    }

    /// <summary>
    /// Settings are cast to PeopleCountingScheduledReportSettings, so any other settings type
    /// throws InvalidCastException.
    /// </summary>
    public async Task<IScheduledReportResult> GenerateReportAsync(IScheduledReportSettings reportSettings, IArchiveEventsReader archiveEventsReader, Guid channelId, CancellationToken token)
    {
        var reader = new PeopleCountingChannelReader(archiveEventsReader, channelId);
        // The archive is re-read only when the settings differ from the last call; equal settings
        // reuse the cached data even for a different channelId or reader.
        if (!reportSettings.Equals(_lastSettings))
        {
            _reportCachedData = await reader.ReadDataAsync(reportSettings, token);
        }

        // A cancelled call throws here, before the settings are stored, so the next call still
        // compares against the previous settings.
        token.ThrowIfCancellationRequested();

        // A copy is stored so later changes to the caller's settings object cannot make it compare
        // equal to the cached state.
        _lastSettings = new PeopleCountingScheduledReportSettings((PeopleCountingScheduledReportSettings)reportSettings);
        var reportDescription = ReportTextBuilder.GetSummary(reportSettings, Strings.Tracker.Plugins.PCCountingPluginName);
        switch (reportSettings.ScheduledReportType)
        {
            case ScheduledReportType.HtmlTable:
                var bitMaps = _pcReportGenerator.GetReportPresentation(reportSettings, _reportCachedData, archiveEventsReader);
                return new HtmlTableReportResult(bitMaps, reportDescription);

            case ScheduledReportType.Csv:
                var reportParts = _reportCsv.GetReportPresentation(reportSettings, _reportCachedData, archiveEventsReader);
                return new CsvReportResult(reportParts, reportDescription);

            case ScheduledReportType.Chart:
                var chartImages = _pcReportChart.GetReportPresentation(reportSettings, _reportCachedData, archiveEventsReader);
                return new ChartReportResult(chartImages, reportDescription);

            // Html, Csv and Chart are the only types handled; this matches the types the
            // capability advertises.
            default:
                throw new ArgumentOutOfRangeException(nameof(reportSettings.ScheduledReportType), reportSettings.ScheduledReportType, @"Not supported report form");
        }
    }
}
