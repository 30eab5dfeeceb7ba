/*
 * Builds a people-counting report from the time range, time mode and checked channels chosen in
 * the settings control. Initialize must run first: it stores the tool set that later steps read
 * and checks every channel carrying this report's analyst id. CreateReportState checks the input,
 * rounds and widens the range to whole display buckets, works out the counting variant of each
 * channel, and sets the chart axes. BuildReportInBackgroundThread then fills the presentation's
 * series through the shared chart binder and keeps the result. Exports use that stored result
 * together with the channel list and variants from the latest CreateReportState call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.GUI.Reports;
using GUISDK;
using GUISDK.Trees;
using Localization;
using Microsoft.Win32;
using Gardalor.GUI;
using Gardalor;
using System.IO;

namespace Alrelin.ZalraRo.GUI.Report
{
    [ReportShortName("Plugins.PeopleCounting.GUI.Report.ShortName")]
    [ReportId("3FD6A594-8795-44F9-B1E1-8D53112E518C")]
    public class PeopleCountingReport : BasePluginReport<PeopleCountingReportParams>
    {
        #region Fields
        /// <summary>
        /// Settings control that supplies start and end time, the time mode index and the channel
        /// tree read by validation and by CreateReportState.
        /// </summary>
        private readonly PeopleCountingSettings _peopleCountingReportSettings;

        private readonly PeopleCountingPresentation _peopleCountingReportPresentation;

        /// <summary>
        /// Wraps the presentation's entering, exiting and inside series, so the report builder
        /// writes chart points straight into the displayed charts.
        /// </summary>
        private readonly PcChartBinder _peopleCountingChartWrapper;

        /// <summary>
        /// Holds the same literal as ReportId and PluginId; a channel is pre-checked in the tree
        /// only when this id is among its attached analysts.
        /// </summary>
        private readonly Guid _analystId;

        private readonly ChannelsTreeBuilder _channelsTreeBuilder;

        /// <summary>
        /// Written by the background build and read by the export handler, so an export shows
        /// whatever the last build produced.
        /// </summary>
        private PeopleCountingReportData _peopleCountingReportData;

        private IPluginClientToolSet _pluginClientToolSet;

        /// <summary>
        /// Refilled from the checked tree leaves on each CreateReportState call; the export handler
        /// reads it again to rebuild the channel id list.
        /// </summary>
        private readonly List<IChannelDescription> _channelDescriptions = new List<IChannelDescription>();

        /// <summary>
        /// Variant per channel id from the last CreateReportState call, passed to the CSV and Excel
        /// exporters.
        /// </summary>
        private Dictionary<Guid, PeopleCountingVariant> _pcVariants;
        #endregion Fields

        #region Constructors
        public PeopleCountingReport()
        {
            _analystId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");
            _channelsTreeBuilder = new ChannelsTreeBuilder();

            _peopleCountingReportPresentation = new PeopleCountingPresentation();
            // Starts with the Standard variant until a report state picks the variant shared by
            // the selected channels.
            _peopleCountingReportPresentation.SetPcVariant(PeopleCountingVariant.Standard);
            _peopleCountingReportSettings = new PeopleCountingSettings();

            _peopleCountingChartWrapper = new PcChartBinder(
                _peopleCountingReportPresentation.EnteringSeries,
                _peopleCountingReportPresentation.ExitingSeries,
                _peopleCountingReportPresentation.InsideSeries);
            // The presentation raises this with a suggested file name and a dialog filter; the
            // handler shows the dialog and chooses an exporter.
            _peopleCountingReportPresentation.ExportOccurred += OnExportOccured;
        }
        public override void Dispose()
        {
            // The base is disposed before the channel tree builder.
            base.Dispose();
            _channelsTreeBuilder.Dispose();
        }
        #endregion Constructors

        #region Public Methods
        public override object GetSettingsControl()
        {
            return _peopleCountingReportSettings;
        }
        public override object GetPresentationControl()
        {
            return _peopleCountingReportPresentation;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Returns true and sets the exception when the input cannot produce a report: an empty or
        /// reversed time range (start equal to end also fails) or no checked leaf in the channel
        /// tree. Otherwise it returns false with a null exception.
        /// </summary>
        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            if (_peopleCountingReportSettings.StartTime >= _peopleCountingReportSettings.EndTime)
            {
                exception = new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageWrongTime"));
                return true;
            }
            if (_peopleCountingReportSettings.ChannelTree.CheckedLeafs.Count == 0)
            {
                exception = new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageNoZones"));
                return true;
            }
            exception = null;
            return false;
        }

        /// <summary>
        /// Each bound is snapped to the start of its bucket, the end moves one bucket on, and the
        /// span is widened to at least two buckets. Example in hour mode with 10:37:45 to 12:05:
        /// t00 is 10:00, t11 is 12:00, t22 is 13:00, and since 3 h is not below 2 h, t33 stays
        /// 13:00, so the ratio is 3.
        /// </summary>
        protected override PeopleCountingReportParams CreateReportState()
        {
            var t0 = _peopleCountingReportSettings.StartTime;
            var t1 = _peopleCountingReportSettings.EndTime;
            var timeMode = _peopleCountingReportSettings.TimeModeIndex;
            var t00 = Round(t0, timeMode);
            var t11 = Round(t1, timeMode);
            var t22 = GetNextTime(t11, timeMode);
            var t33 = ExpandTime(t00, t22, timeMode);
            var wideInterval = t33 - t00;
            var deltaTime = GetDeltaTime(timeMode);
            // Number of display buckets in the widened span; the report is refused above 100, for
            // example more than 100 minutes in minute mode.
            var ratio = wideInterval.TotalMilliseconds / deltaTime.TotalMilliseconds;

            if (ratio > 100)
            {
                string msg = LocalizationManager.Instance.Translate("GUI.Report.MessageBigTime");
                throw new ReportBuildingException(msg);
            }

            // Round builds new DateTime values of Kind Unspecified, which ToUniversalTime treats
            // as local time.
            t00 = t00.ToUniversalTime();
            t33 = t33.ToUniversalTime();
            t22 = t22.ToUniversalTime();
            // The text is the literal the code throws, not a localization key. ExpandTime widens
            // every mode except the month mode to at least two buckets, so in those modes this
            // check cannot fire.
            if (wideInterval < deltaTime)
            {
                throw new ReportBuildingException("Выбранный период времени меньше интервала отображения");
            }

            GetChannelList(_peopleCountingReportSettings.ChannelTree);

            // Drops repeated channel ids and keeps the order of first appearance.
            List<Guid> channelIdList = new List<Guid>();
            foreach (var channel in _channelDescriptions)
            {
                if (!channelIdList.Contains(channel.Id))
                    channelIdList.Add(channel.Id);
            }

            // Reads the variant of each selected channel from the configuration and reduces them
            // to one common variant, which decides how the presentation lays out its charts.
            var pcVariants = PcVariantHelper.GetPcVariants(_pluginClientToolSet.ConfigReader, channelIdList);
            PeopleCountingVariant commonPcVariant = PcVariantHelper.GetPcVariantForAllChannels(pcVariants);
            _peopleCountingReportPresentation.SetPcVariant(commonPcVariant);

            _pcVariants = pcVariants;

            // The presentation gets t22, the end of the last rounded bucket, while the report
            // params get the wider t33.
            _peopleCountingReportPresentation.SetInterval(timeMode, t00, t22); // сетим интервал для того, чтобы построить оси и установить пределы

            return new PeopleCountingReportParams(t00, t33, timeMode, channelIdList, pcVariants, commonPcVariant);
        }

        /// <summary>
        /// Runs off the UI thread; a null result from the builder becomes a localized "no data"
        /// ReportBuildingException, and success is reported only after the data has been stored.
        /// </summary>
        protected override void BuildReportInBackgroundThread(PeopleCountingReportParams pluginReportState, IReportBuildingContext reportBuildingContext)
        {
            IArchiveEventsReader archiveEventsReader = _pluginClientToolSet.ArchiveEventsReader;
            var pcReportBuilder = 
                new PeopleCountingReportBuilder(archiveEventsReader, _peopleCountingChartWrapper);

            _peopleCountingReportData = null;
            _peopleCountingReportData = pcReportBuilder.BuildReportData(pluginReportState, reportBuildingContext);
            if (_peopleCountingReportData == null)
            {
                string msg = LocalizationManager.Instance.Translate("GUI.Report.MessageNoData");
                throw new ReportBuildingException(msg);
            }

            RaiseSuccesCompletedSync();
        }

        public override void Initialize(IPluginClientToolSet pluginClientReportSettings, IPluginReportSettings pluginReportSettings, IFullScreenController fullScreenController)
        {
            // Must be stored before CreateReportState or any export runs, because both read its
            // ConfigReader and the archive events reader.
            _pluginClientToolSet = pluginClientReportSettings;
            ISecObjectDescription rootSecObjectDescription = pluginClientReportSettings.ConfigReader.RootSecObjectDescription;
            InitializeChannelTree(rootSecObjectDescription);
        }

        public override Guid PluginId
        {
            get
            {
                return new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");
            }
        }

        /// <summary>
        /// Gathers every channel under the root that has this report's analyst attached, builds the
        /// tree with them, and then marks them checked by id.
        /// </summary>
        private void InitializeChannelTree(ISecObjectDescription rootSecObjectDescription)
        {
            List<IChannelDescription> allChannels = rootSecObjectDescription.GetAllChildrenChannelDescriptions();
            List<Guid> checkedChannelsId = new List<Guid>();
            foreach (IChannelDescription channel in allChannels)
            {
                if (!channel.AttachedAnalysts.Contains(_analystId))
                {
                    continue;
                }
                Guid channelId = channel.Id;
                checkedChannelsId.Add(channelId);
            }

            _channelsTreeBuilder.BuildChannelsTree(_peopleCountingReportSettings.ChannelTree, rootSecObjectDescription, checkedChannelsId, false);
            _channelsTreeBuilder.SetCheckedChannelsByGuid(checkedChannelsId);
        }

        /// <summary>
        /// Only leaves that are channel nodes are kept; other checked leaf types are skipped. A
        /// channel can appear more than once, which is why callers drop repeated ids.
        /// </summary>
        private void GetChannelList(ExtendedTree tree)
        {
            _channelDescriptions.Clear();

            List<TreeViewModel> checkedLeafs = tree.CheckedLeafs;
            foreach (TreeViewModel i in checkedLeafs)
            {
                ChannelsTreeNodeChannel treeNodeChannel = i as ChannelsTreeNodeChannel;
                if (treeNodeChannel != null)
                {
                    ChannelsTreeNodeChannel channelsTreeNodeChannel = treeNodeChannel;
                    IChannelDescription channelDescription = channelsTreeNodeChannel.Description;
                    _channelDescriptions.Add(channelDescription);
                }
            }
        }

        /// <summary>
        /// Any failure, including an unsupported extension, is caught and handed to
        /// ExceptionSubmitter, so nothing reaches the presentation that raised the event.
        /// </summary>
        private void OnExportOccured(string fileName, string filter)
        {
            try
            {
                Window window =
                    GUIcommon.FindAncestor<Window>(_peopleCountingReportPresentation);
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    FileName = fileName,
                    Filter = filter
                };

                // A cancelled or closed dialog ends the export without writing anything.
                if (saveFileDialog.ShowDialog(window) != true) return;

                string saveFileName = saveFileDialog.FileName;

                List<Guid> channelIdList = new List<Guid>();
                foreach (var channel in _channelDescriptions)
                {
                    if (!channelIdList.Contains(channel.Id))
                        channelIdList.Add(channel.Id);
                }

                ChartReportExporterBase exporter = null;

                string extension = Path.GetExtension(saveFileName);

                if (extension != null)
                {
                    // Lowercasing makes the match case-insensitive, so ".CSV" picks the CSV
                    // exporter.
                    extension = extension.ToLower();

                    // The summary record is the chart data shared by all three exporters; only the
                    // Excel exporter also gets the full report data with its per-record list.
                    PcChartData rdata = _peopleCountingReportData.SummaryRecord;

                    if (extension == ".csv")
                    {
                        exporter = new CsvReportExporter(
                            _pluginClientToolSet.ConfigReader,
                            rdata,
                            channelIdList,
                            _pcVariants);
                    }
                    else if (extension == ".xlsx" || extension == ".xls")
                    {
                        exporter = new ExcelReportExporter(
                            _pluginClientToolSet.ConfigReader,
                            rdata,
                            _peopleCountingReportData,
                            channelIdList,
                            _pcVariants);
                    }
                    else if (extension == ".jpg")
                    {
                        Size s;
                        // An entering chart with near-zero height is taken as not laid out, so the
                        // image size comes from the inside chart instead.
                        if (Math.Abs(_peopleCountingReportPresentation.EnteringChart.ActualHeight) < 0.1)
                            s = new Size(
                                _peopleCountingReportPresentation.InsideChart.ActualWidth,
                                _peopleCountingReportPresentation.InsideChart.ActualHeight);
                        else
                            s = new Size(
                                _peopleCountingReportPresentation.EnteringChart.ActualWidth,
                                _peopleCountingReportPresentation.EnteringChart.ActualHeight);
                        exporter = new JpegReportExporter(
                            rdata,
                            s,
                            _peopleCountingReportPresentation.ReportTypeIndex,
                            _peopleCountingReportPresentation.EnteringChart,
                            _peopleCountingReportPresentation.ExitingChart,
                            _peopleCountingReportPresentation.InsideChart);
                    }
                }

                // Reached for any extension other than csv, xlsx, xls or jpg; the localized
                // exception is caught below.
                if (exporter == null)
                {
                    string msg = LocalizationManager.Instance.Translate("GUI.Report.MessageNoSaveFileDialog");
                    throw new ReportBuildingException(msg);
                }

                exporter.SaveToFile(saveFileName);
            }
            catch (Exception e)
            {
                ExceptionSubmitter.SubmitException(e, "PeopleCountingReport:OnExportOccured");
            }
        }

        /// <summary>
        /// Length of one display bucket: modes 0 to 3 map to minute, hour, day and week, and any
        /// other index gives 30 days.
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
        /// Finds the Monday of the week holding t, at midnight. Sunday goes back 6 days and other
        /// days go back DayOfWeek minus 1, so a Wednesday (3) goes back 2 days and a Monday goes
        /// back 0.
        /// </summary>
        private static DateTime GetFirstDayOfWeek(DateTime t)
        {
            var t2 = t.Date;
            int daysOffset;
            if (t2.DayOfWeek == DayOfWeek.Sunday)
            {
                daysOffset = 6;
            }
            else
            {
                daysOffset = (int) t2.DayOfWeek - 1;
            }
            t2 -= TimeSpan.FromDays(daysOffset);
            return t2;
        }

        /// <summary>
        /// Snaps a time to the start of its bucket. For example, 14:37:45 becomes 14:37:00 in
        /// minute mode, 14:00 in hour mode and midnight in day mode; week mode moves to Monday and
        /// other modes to the first of the month.
        /// </summary>
        private static DateTime Round(DateTime time, int timeModeIndex)
        {
            var result = time;
            // Week mode depends on this only for the seconds, because GetFirstDayOfWeek then drops
            // the whole time of day through Date.
            result -= TimeSpan.FromSeconds(result.Second);
            switch (timeModeIndex)
            {
                case 0:
                    result = new DateTime(result.Year, result.Month, result.Day, result.Hour, result.Minute, 0);
                    break;
                case 1:
                    result = new DateTime(result.Year, result.Month, result.Day, result.Hour, 0, 0);
                    break;
                case 2:
                    result = new DateTime(result.Year, result.Month, result.Day, 0, 0, 0);
                    break;
                case 3:
                    result = GetFirstDayOfWeek(result);
                    break;
                default:
                    result = new DateTime(result.Year, result.Month, 1, 0, 0, 0);
                    break;
            }
            return result;
        }
        /// <summary>
        /// Moves a bucket start one bucket later. Fixed steps cover minute to week, and the default
        /// mode steps to the first of the next calendar month, so its length follows the month.
        /// </summary>
        private static DateTime GetNextTime(DateTime time, int timeModeIndex)
        {
            var result = time;
            switch (timeModeIndex)
            {
                case 0:
                    result += TimeSpan.FromMinutes(1);
                    return result;
                case 1:
                    result += TimeSpan.FromHours(1);
                    return result;
                case 2:
                    result += TimeSpan.FromDays(1);
                    return result;
                case 3:
                    result += TimeSpan.FromDays(7);
                    return result;
                default:
                    // The month step is done in local time and converted back to UTC when the time
                    // was given in UTC. December rolls over to January of the next year.
                    result = result.Kind == DateTimeKind.Utc ? result.ToLocalTime() : result;
                    if (result.Month + 1 < 13)
                    {
                        result = new DateTime(result.Year, result.Month + 1, 1, 0, 0, 0);
                    }
                    else
                    {
                        result = new DateTime(result.Year + 1, 1, 1, 0, 0, 0);
                    }
                    result = time.Kind == DateTimeKind.Utc ? result.ToUniversalTime() : result;
                    return result;
            }
        }

        /// <summary>
        /// Pushes the end one bucket further when it lies less than two buckets after time0. For
        /// example, day mode with 00:00 to 24:00 gives 1 day, below 2, so the end becomes 48:00.
        /// The default mode instead adds 31 days when the span is at most 31 days.
        /// </summary>
        private static DateTime ExpandTime(DateTime time0, DateTime time, int timeModeIndex)
        {
            var result = time;
            switch (timeModeIndex)
            {
                case 0:
                    if (result - time0 < TimeSpan.FromMinutes(2))
                        result += TimeSpan.FromMinutes(1);
                    return result;
                case 1:
                    if (result - time0 < TimeSpan.FromHours(2))
                        result += TimeSpan.FromHours(1);
                    return result;
                case 2:
                    if (result - time0 < TimeSpan.FromDays(2))
                        result += TimeSpan.FromDays(1);
                    return result;
                case 3:
                    if (result - time0 < TimeSpan.FromDays(14))
                        result += TimeSpan.FromDays(7);
                    return result;
                default:
                    if (result - time0 <= TimeSpan.FromDays(31))
                        result += TimeSpan.FromDays(31);
                    return result;
            }
        }
        #endregion Private Methods
    }
}

/// <summary>
/// Result of one report build: a summary chart record plus a list of chart records.
/// </summary>
internal class PeopleCountingReportData
{
    public PcChartData SummaryRecord;
    public List<PcChartData> Records;
    /// <summary>
    /// Creates the summary and exactly count empty records, each a separate PcChartData; a count of
    /// zero or less leaves the list empty.
    /// </summary>
    public PeopleCountingReportData(int count)
    {
        SummaryRecord = new PcChartData();
        Records = new List<PcChartData>();
        for (int i = 0; i < count; i++)
        {
            Records.Add(new PcChartData());
        }
    }
}
