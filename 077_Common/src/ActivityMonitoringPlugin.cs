/*
 * Registers the plugin's four external event types with the host and builds scheduled activity
 * reports as Excel workbooks. GenerateReportAsync reads each selected channel's plugin settings,
 * keeps the zones whose ids are in the report's zone list, and forms one timeline request for the
 * report period. BuildReportAsync then builds the activity timeline from the archive, fills a
 * workbook and returns its bytes, which are wrapped in an xlsx result with a summary. The report
 * generator is one lazily created instance, and the capability class offers Xlsx as its single
 * report type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Action_;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.ReportResults;
using Localization;
using Strings = Localization.Strings;
using OfficeOpenXml;
using System.Threading.Tasks;
using System.Threading;
using ActivityMonitoring.Common;
using ActivityMonitoring.Common.Report;

// ReSharper disable once CheckNamespace
/// <summary>
/// Плагин мониторинга активности в зонах сцены(и)
/// </summary>
[Guid("b054aba2-7301-4fed-880b-edbb64a5c882")]
public class ActivityMonitoringPlugin : IPlugin
{
    #region Implementation of IPlugin

    /// <summary>
    /// Уникальный идентификатор плагина
    /// </summary>
    public Guid Id => Guid.Parse("b054aba2-7301-4fed-880b-edbb64a5c882");

    public string Name => Strings.Plugins.ActivityMonitoring.PluginName;

    /// <summary>
    /// Инициализация плагина
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(ActivityMonitoringActiveEvent));
        host.RegisterExternalEvent(typeof(ActivityMonitoringInactiveEvent));
        host.RegisterExternalEvent(typeof(ActivityMonitoringVisualisatorEvent));
        host.RegisterExternalEvent(typeof(ActivityMonitoringReportEvent));
    }

    #endregion

    #region Properties

    public string ProductName => "Macroscop SDK";

    #endregion
}


public class ActivityMonitoringSettingsCompatibilityAttribute : AnalystSettingsCompatibilityAttribute
{
    #region Overrides of AnalystSettingsCompatibilityAttribute

    /// <summary>
    /// Rebuilds a settings object from p by handing the bytes and an ActivityMonitoringTypeBinder
    /// to BinarySerializer.Deserialize2.
    /// </summary>
    public override object _IEsBYiMSp9Rdgm4KOy9JWTi99o3(byte[] p)
    {
        var binder = new ActivityMonitoringTypeBinder();

        return BinarySerializer.Deserialize2(p, binder);
    }

    #endregion
}

public class ActivityMonitoringReportGenerator
{
    #region Fields

    /// <summary>
    /// Lazy&lt;T&gt; in its default mode creates the generator once, on the first read of Instance,
    /// even when several threads read it at the same time.
    /// </summary>
    private static readonly Lazy<ActivityMonitoringReportGenerator> _lazyInstance =
        new Lazy<ActivityMonitoringReportGenerator>(() => new ActivityMonitoringReportGenerator());

    #endregion

    #region Properties

    public static ActivityMonitoringReportGenerator Instance => _lazyInstance.Value;

    #endregion

    #region Methods

    public async Task<IScheduledReportResult> GenerateReportAsync(IScheduledReportSettings scheduledReportSettings,
        IArchiveEventsReader archiveEventsReader, IPluginsConfigReader configReader, CancellationToken token)
    {
        // A direct cast, so settings of any other type throw InvalidCastException here.
        var activityMonitoringScheduledReportSettings = (ActivityMonitoringScheduledReportSettings) scheduledReportSettings;
        var rawZones = new List<ActivityZoneInfo>();
        // A fixed GUID, the same on every loop pass, is passed as the first argument of
        // GetFullPluginSettingsForChannel, with the looped channel id as the second.
        var channelId = Guid.Parse("C1E048A3-362B-4902-B588-51EA50A4B497");

        foreach (var currentChannelId in activityMonitoringScheduledReportSettings.ChannelIds)
        {
            var settings = configReader.GetFullPluginSettingsForChannel(channelId, currentChannelId);
            var zones = GetZonesFromChannelSpecificSettings(settings.channelSpecificSettings);
            // Only zones listed in ZoneIds are kept: if a channel has zones A and B and ZoneIds
            // holds only B's id, one ActivityZoneInfo is added, with B's name, this channel and
            // B's id.
            var channelZones = zones.Where(p => activityMonitoringScheduledReportSettings.ZoneIds.Contains(p.Id)).Select(zone => new ActivityZoneInfo(zone.Name, currentChannelId, zone.Id));
            rawZones.AddRange(channelZones);
        }
        var start = scheduledReportSettings.Period.StartTimeUtc;
        var end = scheduledReportSettings.Period.EndTimeUtc;

        var reportParams = new TimelineRequest(start, end, rawZones);
        var summary = ReportSummaryHelper.GetSummary(activityMonitoringScheduledReportSettings, Strings.Plugins.ActivityMonitoring.PluginName);
        var channelInfos = archiveEventsReader.GetChannels(null);

        var reportByteArray = await BuildReportAsync(reportParams, archiveEventsReader, activityMonitoringScheduledReportSettings, channelInfos, token);
        // Checked again after the build so that a cancelled request ends before a result is made.
        token.ThrowIfCancellationRequested();

        // Only Xlsx is handled; any other type throws ArgumentOutOfRangeException with the
        // parameter name "reportType".
        switch (activityMonitoringScheduledReportSettings.ScheduledReportType)
        {
            case ScheduledReportType.Xlsx:
                var xlsxReport = new XlsxReportResult(new List<byte[]>() {reportByteArray}, summary);
                return xlsxReport;
            default:
                throw new ArgumentOutOfRangeException("reportType", activityMonitoringScheduledReportSettings.ScheduledReportType, "Not supported report form");
        }
    }

    private async Task<byte[]> BuildReportAsync(TimelineRequest reportParams, IArchiveEventsReader archiveEventsReader, IActivityMonitoringScheduledReportSettings settings, List<RawChannelInfo> channelInfos, CancellationToken token)
    {
        // The build runs on the thread pool, and the token is checked between the steps so that
        // work stops early; the using block disposes the package even when a cancellation
        // exception is thrown.
        var reportData = await Task.Run(() =>
        {
            using (var builder = new ExcelPackage())
            {
                var archiveActivityData = ActivityTimelineBuilder.Build(reportParams, archiveEventsReader, null);
                token.ThrowIfCancellationRequested();
                var packetGenerator = new ActivityReport(archiveActivityData, channelInfos, settings.Intervals);
                token.ThrowIfCancellationRequested();
                packetGenerator.FillWorkbook(builder);
                token.ThrowIfCancellationRequested();
                // The workbook is written to bytes while the package is still open, before the
                // using block disposes it.
                return builder.GetAsByteArray();
            }
        }, token);
        return reportData;
    }

    private List<VideoAnalystZone> GetZonesFromChannelSpecificSettings(object p)
    {
        var result = new List<VideoAnalystZone>();
        // Settings that are null, of another type or that have no zone list give an empty list, so
        // that channel adds no zones to the report.
        if (!(p is ActivityMonitoringSettings settings) || settings.MonitoringZones == null)
        {
            return result;
        }
        result.AddRange(settings.MonitoringZones.Select(zone => new VideoAnalystZone(zone.Id, zone.Name)));
        return result;
    }

    #endregion
}

public class ActivityMonitoringReportCapability : IScheduledReportCapability
{
    #region Implementation of IScheduledReportCapability

    public IEnumerable<ScheduledReportType> AvailableReportTypes => new[] {ScheduledReportType.Xlsx};

    #endregion
}
