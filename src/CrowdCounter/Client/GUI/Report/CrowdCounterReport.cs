/*
 * Builds a line chart of crowd count events for each selected detection zone over a chosen time
 * range. The settings control supplies the range, and a checkable channel tree supplies the zones;
 * every checked-state change rebuilds the list of selected zones. Before a build,
 * IsInvalidInputParams checks the range and the zone selection, and CreateReportState takes a copy
 * of both. The background build then reads matching events from the archive, parses each event's
 * comment into per-zone counts, keeps points no closer together than a computed interval, and
 * redraws the chart on the UI thread. Initialize must run first because it stores the tool set
 * that the tree and the build both use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using Gardalor.RealTimeFrameProviding;
using GUISDK;
using GUISDK.Reports;
using Localization;
using CrowdCounter.Common;

namespace CrowdCounter.Client.GUI.Report
{
    [ReportLocalizedName("Plugins.CrowdCounter.GUI.Report.ShortName")]
    [ReportAttachToPlugin("65051ABD-6493-4078-A187-628A1E04FCEF")]
    public class CrowdCounterReport : BasePluginReport<CrowdCounterReportState>
    {
        /// <summary>
        /// Holds the same Guid as the plugin attributes; it selects channels that have this analyst
        /// attached and is the key for reading their plugin settings.
        /// </summary>
        private readonly Guid _analystId;
        /// <summary>
        /// Zones currently checked in the tree; it is cleared and refilled on every checked-state
        /// change and copied into each report state.
        /// </summary>
        private readonly List<DetectionZoneDescription> _channelZoneNumDescritions = new List<DetectionZoneDescription>();

        private IPluginClientToolSet _pluginClientToolSet;
        private readonly ReportPresentationControl _reportPresentationControl;
        private readonly ReportSettingsControl _reportSettingsControl;
        private readonly CheckableChannelTreeBuilder _channelsTreeBuilder;

        /// <summary>
        /// Time of the last point added to the chart; it is reset at the start of each build and
        /// advanced as points are accepted.
        /// </summary>
        private DateTime _lastPointTime;
        private TimeSpan _pointInterval;
        /// <summary>
        /// Target number of chart points, passed to GetPointInterval to size the spacing between
        /// points.
        /// </summary>
        private const int TotalPointCount = 60;
        

        public CrowdCounterReport()
        {
            _analystId = new Guid("65051ABD-6493-4078-A187-628A1E04FCEF");

            _reportSettingsControl = new ReportSettingsControl();
            _reportPresentationControl = new ReportPresentationControl();
            _channelsTreeBuilder = new CheckableChannelTreeBuilder();
            _channelsTreeBuilder.CheckedStateChanged += CheckedStateChanged;
        }

        
        public override Guid PluginId
        {
            get { return new Guid("65051ABD-6493-4078-A187-628A1E04FCEF"); }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribe before disposing so the builder no longer calls back into this report.
            _channelsTreeBuilder.CheckedStateChanged -= CheckedStateChanged;
            _channelsTreeBuilder.Dispose();
        }

        public override object GetSettingsControl()
        {
            return _reportSettingsControl;
        }

        public override object GetPresentationControl()
        {
            return _reportPresentationControl;
        }

        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            // Both values are compared in UTC through the getters, so an equal start and end also
            // counts as invalid.
            if (_reportSettingsControl.DateTimeLocalStart >= _reportSettingsControl.DateTimeLocalEnd)
            {
                exception = new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageWrongTime"));
                return true;
            }

            if (!_channelZoneNumDescritions.Any())
            {
                exception = new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageNoZones"));
                return true;
            }

            exception = null;
            return false;
        }

        protected override CrowdCounterReportState CreateReportState()
        {
            DateTime endTime = _reportSettingsControl.DateTimeLocalEnd;
            DateTime startTime = _reportSettingsControl.DateTimeLocalStart;
            // Copy the list so that checkbox changes made while the background build runs do not
            // alter the state it reads.
            var channelZoneNumDescritions = new List<DetectionZoneDescription>(_channelZoneNumDescritions);

            return new CrowdCounterReportState(startTime, endTime, channelZoneNumDescritions);
        }

        public override void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings, IFullScreenController reportFullScreenController)
        {
            _pluginClientToolSet = pluginToolSet;

            ISecObjectDescription correctRootForChannels = _pluginClientToolSet.ConfigReader.RootSecObjectDescription;
            InitializeChannelTree(correctRootForChannels);
        }

        /// <summary>
        /// Builds the tree from the channels under the root that have this analyst attached, adds
        /// zone children through CreateChannelNodes, starts with nothing checked and expands every
        /// node.
        /// </summary>
        private void InitializeChannelTree(ISecObjectDescription rootSecObjectDescription)
        {
            List<IChannelDescription> channelDescriptions = rootSecObjectDescription.GetAllChildrenChannelDescriptions();
            var channelIds = new List<Guid>();
            foreach (IChannelDescription channelDescription in channelDescriptions)
            {
                // Channels without this analyst attached are left out of the tree.
                if (!channelDescription.AttachedAnalysts.Contains(_analystId))
                    continue;

                Guid idChannel = channelDescription.Id;
                channelIds.Add(idChannel);
            }

            _channelsTreeBuilder.BuildChannelsTree(_reportSettingsControl.ChannelTree, rootSecObjectDescription, channelIds, false);
            _channelsTreeBuilder.BuildContentForChannelNode(CreateChannelNodes);
            _channelsTreeBuilder.SetCheckedChannelsByGuid(new List<Guid>());
            _channelsTreeBuilder.ExpandAllTree(true);
        }

        /// <summary>
        /// Returns one ObjectZone child per detection area of the channel, each holding a
        /// DetectionZoneDescription whose zone index is the area's list position; for example,
        /// three areas give indices 0, 1 and 2.
        /// </summary>
        private IEnumerable<CheckableChannelTreeViewModel> CreateChannelNodes(CheckableChannelTreeViewModel channelsTreeNodeChannel)
        {
            var channelTreeViewModelHardwareZones = new List<CheckableChannelTreeViewModel>();
            ISecObjectOrChanelDescription channelDescription = channelsTreeNodeChannel.Description;
            Guid idChannel = channelDescription.Id;

            // The direct cast throws if the settings object is of another type; a null value
            // passes through and is replaced by the defaults below.
            var settings = (CrowdCounterSettings)_pluginClientToolSet.ConfigReader.GetFullPluginSettingsForChannel(_analystId, idChannel).channelSpecificSettings;

            if (settings == null)
                settings = CrowdCounterSettings.DefaultSettings();

            for (int i = 0; i < settings.DetectionAreas.Count; i++)
            {
                DetectZoneDef zoneDescription = settings.DetectionAreas[i];

                // The index i must match the zone numbers that appear in event comments, because
                // AddDataToSeries matches points on this index.
                var channelShowCamShotResult = new DetectionZoneDescription(zoneDescription.Name, idChannel, i);
                var channelTreeViewModelHardwareZone = new CheckableChannelTreeViewModel(TreeItemType.ObjectZone, channelShowCamShotResult, false)
                {
                    Name = channelShowCamShotResult.Name
                };
                channelTreeViewModelHardwareZones.Add(channelTreeViewModelHardwareZone);
            }

            return channelTreeViewModelHardwareZones;
        }

        /// <summary>
        /// Ignores which node changed and rebuilds the whole selection from every checked
        /// ObjectZone node, skipping nodes whose description is not a DetectionZoneDescription.
        /// </summary>
        private void CheckedStateChanged(CheckableChannelTreeViewModel checkableChannelTreeViewModel)
        {
            _channelZoneNumDescritions.Clear();

            var channelTypes = new List<TreeItemType> { TreeItemType.ObjectZone };
            List<CheckableChannelTreeViewModel> channelsTreeNodes = _channelsTreeBuilder.GetCheckedChannels(channelTypes);
            foreach (var channelsTreeNode in channelsTreeNodes)
            {
                var hardwareZoneEventDescription = channelsTreeNode.Description as DetectionZoneDescription;
                if (hardwareZoneEventDescription == null)
                    continue;

                _channelZoneNumDescritions.Add(hardwareZoneEventDescription);
            }
        }

        protected override void BuildReportInBackgroundThread(CrowdCounterReportState pluginReportState,
                                                              IReportBuildingContext reportBuildingContext)
        {
            IArchiveEventsReader archiveEventsReader = _pluginClientToolSet.ArchiveEventsReader;
            DateTime endTime = pluginReportState.DateTimeEnd;
            DateTime startTime = pluginReportState.DateTimeStart;
            List<DetectionZoneDescription> zoneNumDescritions = pluginReportState.ZoneDescriptions;

            // One data context per selected zone, at the same index as zoneNumDescritions;
            // AddDataToSeries and RedrawChart both depend on this parallel order.
            var dataContexts = new ZoneDataContext[zoneNumDescritions.Count];
            for (int i = 0; i < dataContexts.Length; i++)
            {
                dataContexts[i] = new ZoneDataContext();
            }

            // The type Guid of CrowdCountEvent serves as the event filter, so only crowd count
            // events on the selected channels are returned.
            Guid guidProperty = typeof (CrowdCountEvent).GUID;

            List<Guid> channelIds = pluginReportState.ChannelIds;
            // Ascending order is needed for the interval thinning below, and at most 100000 events
            // are returned, so later events in a busier range are not read.
            var searchParams = new SpecialEventsSearchParams
                                   (
                                       SelectedItemsStrict<Guid>.CreateStrictSelective(channelIds),
                                       guidProperty,
                                       SelectedItems<EventCategories>.CreateAll(),
                                       startTime,
                                       endTime,
                                       ascendingOrder: true,
                                       startIndex: 0,
                                       limit: 100000
                                   );
            // Cancellation is checked once, before the archive query, and not again inside the
            // event loop.
            reportBuildingContext.ThrowIfCancellationRequested();
            FindSpecialEventsResult findSpecialEventsResult = archiveEventsReader.FindSpecialEvents(searchParams);

            // Starting from the range start means the first point is added only once at least one
            // interval has passed after the start.
            _lastPointTime = startTime;


            IArchiveEvent[] resultEvents = findSpecialEventsResult.Events;
            if (resultEvents.Any())
            {
                // The interval is computed only when events exist; with no events the chart is
                // drawn with empty series.
                _pointInterval = GetPointInterval(findSpecialEventsResult, TotalPointCount);


                foreach (IArchiveEvent archiveEvent in resultEvents)
                {
                    // Keys are zone numbers and values are counts parsed from this event's
                    // comment.
                    var resultMap = ParseEvComment(archiveEvent.RawEvent.Comment);
                    var resultMax = new int[resultMap.Keys.Count];
                    foreach (var k in resultMap.Keys)
                    {
                        if (resultMap[k] > resultMax[k])
                            resultMax[k] = resultMap[k];
                    }

                    // An event becomes a point only if at least one interval has passed since the
                    // last accepted point, and the events in between are dropped. For example,
                    // with a one-minute interval and a last point at 10:00:00, an event at
                    // 10:00:30 is skipped, while one at 10:01:05 is added and becomes the new last
                    // point.
                    if ((archiveEvent.RawEvent.EventTime - _lastPointTime) >= _pointInterval)
                    {
                        foreach (var k in resultMap.Keys)
                        {
                            // The time is converted to local for the chart axis; zone numbers in
                            // the comment that match no selected zone on this channel are ignored
                            // by AddDataToSeries.
                            AddDataToSeries(archiveEvent.ChannelId, k, archiveEvent.RawEvent.EventTime.ToLocalTime(), resultMax[k], dataContexts,
                                            zoneNumDescritions);
                        }
                        _lastPointTime = archiveEvent.RawEvent.EventTime;
                    }
                }
            }

                // Drawing touches WPF controls, so it runs on the UI thread together with the
                // completion signal, which is raised after the chart is drawn.
                reportBuildingContext.InvokeUiSync(()=>
                                                       {
                                                           RedrawChart(dataContexts, zoneNumDescritions);
                                                           RaiseSuccesCompletedSync();
                                                       });
        }




        /// <summary>
        /// Splits the comment into entries at ';' and each entry at ':' into a zone number and a
        /// value, keeping only the part of the value before '/'. For example, "0:5/10;1:3/8" gives
        /// {0:5, 1:3}. Entries without exactly one ':' are skipped, entries that are not numeric
        /// are logged and skipped, and for a repeated zone number the first value is kept.
        /// </summary>
        private static Dictionary<int, int> ParseEvComment(string com)
        {
            var result = new Dictionary<int, int>();
            string[] res = com.Split(';');
            for (int i = 0; i < res.Length; i++)
            {
                string[] res2 = res[i].Split(':');
                if (res2.Length == 2)
                {
                    try
                    {
                        int max = 0;
                        int zNum = Convert.ToInt32(res2[0]);
                        string[] numMax = res2[1].Split('/');
                        if (numMax.Length != 0)
                            max = Convert.ToInt32(numMax[0]);
                        if (!result.ContainsKey(zNum))
                            result.Add(zNum, max);
                    }
                    catch (Exception ex)
                    {
                        PluginLogger.GetLogger().LogException(ex, "CrowdCounterReport:ParseEvComment");
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Appends the point to the data context of the first selected zone that has the same
        /// channel and zone index; if no zone matches, the point is dropped.
        /// </summary>
        private void AddDataToSeries(Guid channelId, int zNum, DateTime dt, int cnt, ZoneDataContext[] dataContexts,
                                     List<DetectionZoneDescription>
                                         zoneNumDescritions)
        {
            for (int i = 0; i < zoneNumDescritions.Count; i++)
            {
                DetectionZoneDescription zoneNumDescrition = zoneNumDescritions[i];
                if (channelId != zoneNumDescrition.Id) continue;
                if (zNum != zoneNumDescrition.ZoneIndex) continue;
                {
                    dataContexts[i].Points.Add(new KeyValuePair<DateTime, int>(dt, cnt));
                    break;
                }
            }
        }

        /// <summary>
        /// Replaces every series with one line series per selected zone, titled with the zone's
        /// name; "Key" and "Value" bind the axes to the time and count of each KeyValuePair.
        /// </summary>
        private void RedrawChart(ZoneDataContext[] dataContexts, List<DetectionZoneDescription> zoneNumDescritions)
        {
            _reportPresentationControl.PeopleCountChart.Series.Clear();
            for (int i = 0; i < dataContexts.Length; i++)
            {
                ZoneDataContext dataContext = dataContexts[i];
                var series = new LineSeries
                {
                    IndependentValuePath = "Key",
                    DependentValuePath = "Value",
                    Title = zoneNumDescritions[i].Name,
                    ItemsSource = dataContext.Points
                };
                _reportPresentationControl.PeopleCountChart.Series.Add(series);
            }
        }
    }
}


/// <summary>
/// Collects the (local time, count) points for one zone's chart series.
/// </summary>
internal class ZoneDataContext
{
    public string Title;
    public int Index;

    public List<KeyValuePair<DateTime, int>> Points { set; get; }

    public ZoneDataContext()
    {
        Points = new List<KeyValuePair<DateTime, int>>();
    }
}


/// <summary>
/// Snapshot of the inputs that the background build reads: the time range, the selected zones and
/// their channels.
/// </summary>
public class CrowdCounterReportState
{
    public readonly DateTime DateTimeStart;
    public readonly DateTime DateTimeEnd;
    public readonly List<DetectionZoneDescription> ZoneDescriptions;
    public readonly List<Guid> ChannelIds;

    public CrowdCounterReportState(DateTime startTime, DateTime endTime, List<DetectionZoneDescription> zoneNumDescriptions)
    {
        DateTimeStart = startTime;
        DateTimeEnd = endTime;
        ZoneDescriptions = zoneNumDescriptions;

        // Distinct channel ids in order of first appearance; for example, zones (A,0), (A,1) and
        // (B,0) give [A, B], which are the channels the archive query searches.
        ChannelIds = new List<Guid>();
        foreach (var report in ZoneDescriptions)
        {
            if (!ChannelIds.Contains(report.Id))
                ChannelIds.Add(report.Id);
        }
    }
}
