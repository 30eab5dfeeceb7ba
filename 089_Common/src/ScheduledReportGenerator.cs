/*
 * Produces a scheduled report result for one channel, usually through a shared lazily created
 * instance. GenerateReportAsync reads the channel's data through PeopleCountingChannelReader and
 * caches it along with the settings, channel id and reader it used. A later call that matches all
 * three reuses the cache. The cached data then goes to the HTML table, CSV or chart generator
 * chosen by the report type, and the output is wrapped with a summary description.
 */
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

public sealed class ScheduledReportGenerator
{
    readonly ScheduledReportWriter _pcReportGenerator;
    readonly ChartReportGenerator _pcReportChart;
    readonly CsvReportGenerator _reportCsv;
    /// <summary>
    /// Cached data and the key it was read with; only GenerateReportAsync reads and writes these.
    /// </summary>
    List<PeopleCountingScheduledReportData> _reportCachedData;
    IScheduledReportSettings _lastSettings;
    Guid _lastChannelId;
    IArchiveEventsReader _lastReader;

    /// <summary>
    /// Lazy creates one instance on first access, but the public constructor still allows separate
    /// instances, each with its own cache.
    /// </summary>
    public static ScheduledReportGenerator Instance => _instance.Value;

    static readonly Lazy<ScheduledReportGenerator> _instance =
        new Lazy<ScheduledReportGenerator>(() => new ScheduledReportGenerator());

    public ScheduledReportGenerator()
    {
        _pcReportGenerator = new ScheduledReportWriter();
        _pcReportChart = new ChartReportGenerator();
        _reportCsv = new CsvReportGenerator();
    }

    public async Task<IScheduledReportResult> GenerateReportAsync(IScheduledReportSettings reportSettings, IArchiveEventsReader archiveEventsReader, Guid channelId, CancellationToken token)
    {
        // The reader wrapper is built on every call, even when the cache is reused.
        var reader = new PeopleCountingChannelReader(archiveEventsReader, channelId);
        // The archive is re-read only when the settings, channelId or reader differ from the last call.
        if (!reportSettings.Equals(_lastSettings) || channelId != _lastChannelId || !ReferenceEquals(archiveEventsReader, _lastReader))
        {
            _lastSettings = null;
            _reportCachedData = await reader.ReadDataAsync(reportSettings, token);
        }

        // A cancelled call throws here, before the settings are stored; if the data was re-read,
        // the stored settings were cleared, so the next call reads again.
        token.ThrowIfCancellationRequested();

        // The cast requires a PeopleCountingScheduledReportSettings and throws
        // InvalidCastException for any other type; a new instance built from it becomes the stored
        // key.
        _lastSettings = new PeopleCountingScheduledReportSettings((PeopleCountingScheduledReportSettings)reportSettings);
        _lastChannelId = channelId;
        _lastReader = archiveEventsReader;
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

            default:
                // Any other report type throws here, after the cache key has already been updated.
                throw new ArgumentOutOfRangeException(nameof(reportSettings.ScheduledReportType), reportSettings.ScheduledReportType, @"Not supported report form");
        }
    }
}
