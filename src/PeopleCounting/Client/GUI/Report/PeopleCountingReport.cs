/*
 * Provides a people counting report plugin. The settings view supplies the time range, a time mode
 * index and the checked channels. IsInvalidInputParams checks these, and CreateReportState rounds
 * the range to time-mode buckets, limits it to 100 buckets and converts it to UTC. It also
 * resolves the counting variant for each channel and packs everything into a ReportRequest.
 * BuildReportInBackgroundThread then fills _peopleCountingReportData, which the export handler
 * writes to CSV, Excel or JPEG. Initialize must run before a report is created, because
 * CreateReportState and export both read _pluginClientToolSet.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Linq;
using GUISDK;
using Microsoft.Win32;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using GUISDK.Reports;
using System.Windows.Controls;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Localization;
using Gardalor.Archiving;

namespace PeopleCounting.Client.GUI.Report
{
    [ReportLocalizedName("Plugins.PeopleCounting.GUI.Report.ShortName")]
    [ReportAttachToPlugin("3FD6A594-8795-44F9-B1E1-8D53112E518C")]
    [ReportAttachToPlugin("19E81851-F745-4F71-AE70-1D4B7BC3900B")]
    public class PeopleCountingReport : BasePluginReport<ReportRequest>
    {
        private readonly PeopleCountingSettingsView _peopleCountingReportSettings;
        private readonly PeopleCountingReportView _peopleCountingReportPresentation;
        private readonly PeopleCountingChartWrapper _peopleCountingChartWrapper;

        /// <summary>
        /// These analyst ids equal the two GUIDs in the attach attributes; InitializeChannelTree
        /// offers a channel only if either one is attached to it.
        /// </summary>
        private readonly Guid _analystId;
        private readonly Guid _analyst3DId;
        private readonly CheckableChannelTreeBuilder _channelsTreeBuilder;
        /// <summary>
        /// Refilled by FillChannelList on each CreateReportState call, so export uses the channels
        /// of the last built report, not the tree's current checks.
        /// </summary>
        private readonly List<IChannelDescription> _channelDescriptions = new List<IChannelDescription>();

        /// <summary>
        /// Null until a background build succeeds; export reads Primary from it.
        /// </summary>
        private PeopleCountingReportData _peopleCountingReportData;
        private IPluginClientToolSet _pluginClientToolSet;
        /// <summary>
        /// Per-channel variants from the last CreateReportState, passed on to the CSV and Excel
        /// exporters.
        /// </summary>
        private Dictionary<Guid, PeopleCountingVariant> _pcVariants;

        public PeopleCountingReport()
        {
            _analystId = new Guid("3fd6a594-8795-44f9-b1e1-8d53112e518c");
            _analyst3DId = new Guid("19e81851-f745-4f71-ae70-1d4b7bc3900b");
            _channelsTreeBuilder = new CheckableChannelTreeBuilder();
            _peopleCountingReportPresentation = new PeopleCountingReportView();
            _peopleCountingReportPresentation.SetPcVariant(PeopleCountingVariant.Default);
            _peopleCountingReportSettings = new PeopleCountingSettingsView();
            // The wrapper gets the view's own series, so the builder's output shows up in the
            // displayed charts.
            _peopleCountingChartWrapper = new PeopleCountingChartWrapper(_peopleCountingReportPresentation.InOutSeries,
                _peopleCountingReportPresentation.InsideSeries, _peopleCountingReportPresentation.PrimarySeries);
            // The view raises this when the user asks to export; the handler opens a save dialog.
            _peopleCountingReportPresentation.ReportRequested += OnExportOccured;
        }

        public override void Dispose()
        {
            base.Dispose();
            _channelsTreeBuilder.Dispose();
        }

        public override object GetSettingsControl()
        {
            return _peopleCountingReportSettings;
        }

        public override object GetPresentationControl()
        {
            return _peopleCountingReportPresentation;
        }

        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            // The start must be strictly earlier than the end, so equal times are rejected.
            if (_peopleCountingReportSettings.DateTimeLocalStart >= _peopleCountingReportSettings.DateTimeLocalEnd)
            {
                exception =
                    new ReportBuildingException(
                        LocalizationManager.Instance.Translate("GUI.Report.MessageWrongTime"));
                return true;
            }

            // At least one channel must be checked in the tree.
            int channelCount = _channelsTreeBuilder.GetCheckedChannelsGuids().Count;
            if (channelCount == 0)
            {
                exception =
                    new ReportBuildingException(
                        LocalizationManager.Instance.Translate("GUI.Report.MessageNoZones"));
                return true;
            }

            exception = null;
            return false;
        }

        protected override ReportRequest CreateReportState()
        {
            DateTime t0 = _peopleCountingReportSettings.DateTimeLocalStart;
            DateTime t1 = _peopleCountingReportSettings.DateTimeLocalEnd;
            int timeMode = _peopleCountingReportSettings.TimeModeIndex;

            // Both ends are truncated to the start of their bucket, for example in hour mode (1)
            // 10:25 becomes 10:00 and 12:40 becomes 12:00.
            DateTime tt0 = Round(t0, timeMode);
            DateTime tt1 = Round(t1, timeMode);
            // Moves past the bucket that holds the end time, giving 13:00 in the hour example, so
            // that bucket is included.
            DateTime tt1_next = GetNextTime(tt1, timeMode);

            // Ensures the requested span covers at least two buckets; in the hour example 13:00 −
            // 10:00 = 3h is not under 2h, so tt1_d stays 13:00.
            DateTime tt1_d = ExpandTime(tt0, tt1_next, timeMode);

            TimeSpan dt = tt1_d - tt0;
            TimeSpan step = GetDeltaTime(timeMode);

            TimeSpan dt0 = t1 - t0;
            TimeSpan step0 = GetDeltaTime(timeMode);

            // Counts buckets in the expanded span: 3h / 1h = 3 in the example. More than 100
            // buckets is refused before any other check.
            double deltaN = dt.TotalMilliseconds / step.TotalMilliseconds;
            if (deltaN > 100)
            {
                string msgText = LocalizationManager.Instance.Translate("GUI.Report.MessageBigTime");
                throw new ReportBuildingException(msgText);
            }

            // Round builds values with unspecified kind, and ToUniversalTime treats those as
            // local, so the request and chart get UTC bounds.
            tt0 = tt0.ToUniversalTime();
            tt1_d = tt1_d.ToUniversalTime();
            tt1_next = tt1_next.ToUniversalTime();

            // Uses the raw unrounded span: 10:25 to 10:50 in hour mode is 25 min, less than one 1h
            // step, so it is rejected even though the rounded span passed.
            if (dt0 < step0)
            {
                string msgText = LocalizationManager.Instance.Translate("GUI.Report.WrongStep");
                throw new ReportBuildingException(msgText);
            }

            // Duplicate channel ids are dropped while keeping the first-seen order.
            FillChannelList();
            var channelGuids = new List<Guid>();
            foreach (IChannelDescription channelDescription in _channelDescriptions)
            {
                if (!channelGuids.Contains(channelDescription.Id)) channelGuids.Add(channelDescription.Id);
            }

            var pcVariants = PcVariantHelper.GetPcVariants(_pluginClientToolSet.ConfigReader, channelGuids);
            var pcVariant = PcVariantHelper.GetPcVariantForAllChannels(pcVariants);
            _peopleCountingReportPresentation.SetPcVariant(pcVariant);
            _pcVariants = pcVariants;

            // The chart axis gets tt1_next, while the request below gets the possibly expanded
            // tt1_d.
            _peopleCountingReportPresentation.UpdateChart(timeMode, tt0, tt1_next);

            var pluginReportState = new ReportRequest(tt0, tt1_d, timeMode, channelGuids,
                pcVariants, pcVariant);

            return pluginReportState;
        }

        protected override void BuildReportInBackgroundThread(ReportRequest pluginReportState,
            IReportBuildingContext reportBuildingContext)
        {
            var archive = _pluginClientToolSet.ArchiveEventsReader;
            var reportBuilder = new PeopleCountReportBuilder(archive, _peopleCountingChartWrapper);

            // Clearing first means a build that throws leaves no data from an earlier report.
            _peopleCountingReportData = null;
            _peopleCountingReportData = reportBuilder.BuildReport(pluginReportState, reportBuildingContext);
            // A null result is reported as "no data" rather than an empty report.
            if (_peopleCountingReportData == null)
            {
                var msgText = LocalizationManager.Instance.Translate("GUI.Report.MessageNoData");
                throw new ReportBuildingException(msgText);
            }

            // Success is signalled only after the data field has been set.
            RaiseSuccesCompletedSync();
        }

        public override void Initialize(IPluginClientToolSet pluginClientReportSettings, IPluginReportSettings pluginReportSettings,
            IFullScreenController fullScreenController)
        {
            // Stored for later use by CreateReportState (config reader) and the background build
            // (archive reader).
            _pluginClientToolSet = pluginClientReportSettings;
            ISecObjectDescription rootSecObjectDescription = _pluginClientToolSet.ConfigReader.RootSecObjectDescription;
            InitializeChannelTree(rootSecObjectDescription);
        }

        public override Guid PluginId
        {
            // Returns the same GUID as _analystId.
            get { return new Guid("3fd6a594-8795-44f9-b1e1-8d53112e518c"); }
        }

        private void InitializeChannelTree(ISecObjectDescription rootSecObjectDescription)
        {
            List<IChannelDescription> allChildrenChannelDescriptions = rootSecObjectDescription.GetAllChildrenChannelDescriptions();
            var trackedCahnnelsGuids = new List<Guid>();

            foreach (IChannelDescription channelDescription in allChildrenChannelDescriptions)
            {
                // Channels with neither analyst attached are left out of the tree.
                if (!channelDescription.AttachedAnalysts.Contains(_analyst3DId)
                    && !channelDescription.AttachedAnalysts.Contains(_analystId))
                {
                    continue;
                }
                Guid channelId = channelDescription.Id;
                trackedCahnnelsGuids.Add(channelId);
            }

            _channelsTreeBuilder.BuildChannelsTree(_peopleCountingReportSettings.ChannelTree,
                rootSecObjectDescription, trackedCahnnelsGuids, false);
            // The tree starts with no channels checked, so the user must pick at least one before
            // IsInvalidInputParams passes.
            _channelsTreeBuilder.SetCheckedChannelsByGuid(new List<Guid>());
            _channelsTreeBuilder.ExpandAllTree(true);
        }

        private void FillChannelList()
        {
            _channelDescriptions.Clear();
            List<CheckableChannelTreeViewModel> checkedChannels = _channelsTreeBuilder.GetCheckedChannels();
            foreach (var item in checkedChannels)
            {
                // Checked tree items whose Description is not an IChannelDescription are skipped.
                IChannelDescription channelDescription = item.Description as IChannelDescription;
                if (channelDescription != null) _channelDescriptions.Add(channelDescription);
            }
        }

        /// <summary>
        /// Every failure here, including a missing report or an unknown extension, is caught and
        /// logged, so nothing reaches the view.
        /// </summary>
        private void OnExportOccured(string fileName, string filter)
        {
            try
            {
                Window window = GUISDK.Helpers.AncestorHelper.FindAncestor<Window>(_peopleCountingReportPresentation);

                var dialog = new SaveFileDialog { FileName = fileName, Filter = filter };
                bool? result = dialog.ShowDialog(window);
                // A cancelled or closed dialog writes nothing.
                if (result != true) return;
                string path = dialog.FileName;

                var channelGuids = new List<Guid>();
                foreach (IChannelDescription channelDescription in _channelDescriptions)
                {
                    if (!channelGuids.Contains(channelDescription.Id)) channelGuids.Add(channelDescription.Id);
                }

                ReportExporterBase reportSaver = null;
                // The extension is compared lower-cased, so ".CSV" and ".csv" both pick the CSV
                // exporter. A path without an extension leaves reportSaver null.
                string extension = Path.GetExtension(path);
                if (extension != null)
                {
                    extension = extension.ToLower();

                    var report = _peopleCountingReportData.Primary;
                    if (extension == ".csv")
                    {
                        reportSaver = new CsvReportExporter(_pluginClientToolSet.ConfigReader, report, channelGuids, _pcVariants);
                    }
                    else if (extension == ".xlsx" || extension == ".xls")
                    {
                        reportSaver = new ExcelReportExporter(_pluginClientToolSet.ConfigReader, report,
                            _peopleCountingReportData, channelGuids, _pcVariants);
                    }
                    else if (extension == ".jpg")
                    {
                        // If the in/out chart has about zero height (under 0.1), the image takes
                        // the primary chart's size instead.
                        var size = Math.Abs(_peopleCountingReportPresentation.InOutChart.ActualHeight) < 0.1 ?
                            new Size(_peopleCountingReportPresentation.PrimaryChart.ActualWidth, _peopleCountingReportPresentation.PrimaryChart.ActualHeight) :
                            new Size(_peopleCountingReportPresentation.InOutChart.ActualWidth, _peopleCountingReportPresentation.InOutChart.ActualHeight);
                        reportSaver = new JpegReportExporter(report, size,
                            _peopleCountingReportPresentation.ReportTypeIndex, _peopleCountingReportPresentation.InOutChart,
                            _peopleCountingReportPresentation.InsideChart, _peopleCountingReportPresentation.PrimaryChart);
                    }
                }

                // An unmatched extension ends up here, and the exception is then caught and logged
                // below.
                if (reportSaver == null)
                {
                    var msgText = LocalizationManager.Instance.Translate("GUI.Report.MessageNoSaveFileDialog");
                    throw new ReportBuildingException(msgText);
                }

                reportSaver.SaveReport(path);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "PeopleCountingReport:OnExportOccured");
            }
        }

        /// <summary>
        /// Maps the time mode index to a bucket length: 0 minute, 1 hour, 2 day, 3 week, and any
        /// other value 30 days as an approximate month.
        /// </summary>
        private static TimeSpan GetDeltaTime(int timeModeIndex)
        {
            switch (timeModeIndex)
            {
                case 0:
                    return TimeSpan.FromMinutes(1);
                case 1:
                    return TimeSpan.FromHours(1);
                case 2:
                    return TimeSpan.FromDays(1);
                case 3:
                    return TimeSpan.FromDays(7);
                default:
                    return TimeSpan.FromDays(30);
            }
        }

        /// <summary>
        /// Returns midnight of the Monday on or before t; for example, Wednesday (3) goes back 2
        /// days and Sunday goes back 6.
        /// </summary>
        private static DateTime GetFirstDayOfWeek(DateTime t)
        {
            DateTime res = t.Date;
            int delta;
            if (res.DayOfWeek == DayOfWeek.Sunday)
            {
                delta = 6;
            }
            else
            {
                delta = ((int)res.DayOfWeek) - 1;
            }

            res = res - TimeSpan.FromDays(delta);
            return res;
        }

        /// <summary>
        /// Truncates to the bucket start for the mode: minute, hour, day, Monday of the week, or
        /// the first of the month for any other index.
        /// </summary>
        private static DateTime Round(DateTime time, int timeModeIndex)
        {
            DateTime res = time;
            res -= TimeSpan.FromSeconds(res.Second);

            switch (timeModeIndex)
            {
                case 0:
                    {
                        res = new DateTime(res.Year, res.Month, res.Day, res.Hour, res.Minute, 0);
                    }
                    break;
                case 1:
                    {
                        res = new DateTime(res.Year, res.Month, res.Day, res.Hour, 0, 0);
                    }
                    break;
                case 2:
                    {
                        res = new DateTime(res.Year, res.Month, res.Day, 0, 0, 0);
                    }
                    break;
                case 3:
                    {
                        res = GetFirstDayOfWeek(res);
                    }
                    break;
                default:
                    {
                        res = new DateTime(res.Year, res.Month, 1, 0, 0, 0);
                    }
                    break;
            }

            return res;
        }

        /// <summary>
        /// Adds one fixed step for modes 0 to 3. Month mode instead jumps to midnight of the first
        /// of the next month, so December rolls to January of the next year.
        /// </summary>
        private static DateTime GetNextTime(DateTime time, int timeModeIndex)
        {
            DateTime res = time;

            switch (timeModeIndex)
            {
                case 0:
                    res = res + TimeSpan.FromMinutes(1);
                    return res;
                case 1:
                    res = res + TimeSpan.FromHours(1);
                    return res;
                case 2:
                    res = res + TimeSpan.FromDays(1);
                    return res;
                case 3:
                    res = res + TimeSpan.FromDays(7);
                    return res;
                default:
                    // The month arithmetic is done in local time, and the result is converted back
                    // to UTC only if the input was UTC.
                    res = res.Kind == DateTimeKind.Utc ? res.ToLocalTime() : res;
                    if (res.Month + 1 < 13)
                    {
                        res = new DateTime(res.Year, res.Month + 1, 1, 0, 0, 0);
                    }
                    else
                    {
                        res = new DateTime(res.Year + 1, 1, 1, 0, 0, 0);
                    }

                    res = time.Kind == DateTimeKind.Utc ? res.ToUniversalTime() : res;
                    return res;
            }
        }

        /// <summary>
        /// Adds one more step when time − time0 is under two steps, so the span holds at least two
        /// buckets. In month mode 31 days are added when the span is at most 31 days: 1 March to 1
        /// April becomes 1 March to 2 May.
        /// </summary>
        private static DateTime ExpandTime(DateTime time0, DateTime time, int timeModeIndex)
        {
            DateTime res = time;

            switch (timeModeIndex)
            {
                case 0:
                    if (res - time0 < TimeSpan.FromMinutes(2))
                    {
                        res = res + TimeSpan.FromMinutes(1);
                    }
                    return res;
                case 1:
                    if (res - time0 < TimeSpan.FromHours(2))
                    {
                        res = res + TimeSpan.FromHours(1);
                    }
                    return res;
                case 2:
                    if (res - time0 < TimeSpan.FromDays(2))
                    {
                        res = res + TimeSpan.FromDays(1);
                    }
                    return res;
                case 3:
                    if (res - time0 < TimeSpan.FromDays(14))
                    {
                        res = res + TimeSpan.FromDays(7);
                    }
                    return res;
                default:
                    if (res - time0 <= TimeSpan.FromDays(31))
                    {
                        res = res + TimeSpan.FromDays(31);
                    }
                    return res;
            }
        }
    }
}
