/*
 * Lets the user tick detection zones of channels in a checkable tree, reads queue count events for
 * those channels from the archive over a time range, and draws them as a column chart, either one
 * series per zone or one summed series. Initialize builds the tree, with the zones of each channel
 * added as child nodes, and ticking a node refills the shared list of selected zones. Validation
 * and CreateReportState read that list, and the copy in the ReportRequest is what the background
 * build uses. GetReportData gathers events through GetEventsFromDb and ParseChannelEvent and thins
 * them into one CountHistory per zone. RedrawChart then runs on the UI thread. A zone's position
 * in the request's Channels list is the key that links parsed events, chart histories and drawn
 * series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using Gardalor.RealTimeFrameProviding;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using GUISDK;
using GUISDK.Reports;
using Localization;
using QueueCounter.Common;
using Strings = Localization.Strings;

namespace QueueCounter.Client.GUI.Report
{
    [ReportLocalizedName("Plugins.QueueCounter.GUI.Report.ShortName")]
    [ReportAttachToPlugin("35FC4843-AE5F-4954-8C38-B899224ED576")]
    public class QueueCounterReport : BasePluginReport<ReportRequest>
    {
        #region Поля

        /// <summary>
        /// Same GUID as the plugin attributes and PluginId. It selects the channels with this
        /// analyst attached and is the key for reading each channel's plugin settings.
        /// </summary>
        private readonly Guid _analystId;

        /// <summary>
        /// Билдер дерева каналов.
        /// </summary>
        private readonly CheckableChannelTreeBuilder _channelsTreeBuilder;

        /// <summary>
        /// Контрол показывающий весь интерфейс отчета.
        /// </summary>
        private readonly QueueCounterReportPresentationControl _reportPresentationControl;

        /// <summary>
        /// Контрол для задания настроек отчета.
        /// </summary>
        private readonly QueueCounterReportSettingsControl _reportSettingsControl;

        /// <summary> Полный набор интерфейсов для работы с ядром. </summary>
        private IPluginClientToolSet _pluginClientToolSet;

        /// <summary>
        /// Zones currently ticked in the tree. CheckedStateChanged rebuilds this list,
        /// IsInvalidInputParams checks that it is not empty, and CreateReportState copies it into
        /// the request.
        /// </summary>
        private readonly List<ChannelDescription> _channelZoneNumDescritions = new List<ChannelDescription>();

        #endregion

        #region Не открытые методы

        /// <summary>
        /// Builds the controls and the tree builder only; the tree is filled later in Initialize,
        /// once the tool set is available.
        /// </summary>
        public QueueCounterReport()
        {
            _analystId = new Guid("35FC4843-AE5F-4954-8C38-B899224ED576");

            _reportPresentationControl = new QueueCounterReportPresentationControl();
            _reportSettingsControl = new QueueCounterReportSettingsControl();
            _channelsTreeBuilder = new CheckableChannelTreeBuilder();
        }

        #endregion

        #region BasePluginReport properties

        /// <inheritdoc />
        public override bool IsAutoBuildReportAtStartup
        {
            get { return true; }
        }

        /// <inheritdoc />
        public override Guid PluginId
        {
            get { return new Guid("35FC4843-AE5F-4954-8C38-B899224ED576"); }
        }

        #endregion

        #region BasePluginReport methods

        /// <inheritdoc />
        public override void Dispose()
        {
            base.Dispose();
            // The tree builder holds the CheckedStateChanged subscription, so it is released along
            // with the report.
            _channelsTreeBuilder.Dispose();
        }

        /// <inheritdoc />
        public override object GetSettingsControl()
        {
            return _reportSettingsControl;
        }

        /// <inheritdoc />
        public override object GetPresentationControl()
        {
            return _reportPresentationControl;
        }

        /// <inheritdoc />
        public override void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings,
            IFullScreenController reportFullScreenController)
        {
            // Kept for later archive and config reads; AddZonesToChannelInTree needs it while the
            // tree is being built on the next line.
            _pluginClientToolSet = pluginToolSet;

            var mainNodeDesc = pluginToolSet.ConfigReader.RootSecObjectDescription;
            InitializeChannelTree(mainNodeDesc);
        }

        /// <inheritdoc />
        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            // Start must be strictly earlier than end; equal times are rejected too.
            if (_reportSettingsControl.DateTimeLocalStart >= _reportSettingsControl.DateTimeLocalEnd)
            {
                exception = new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageWrongTime"));
                return true;
            }
            // Needs at least one ticked zone node; ticking only a channel node adds nothing,
            // because CheckedStateChanged keeps only Merger nodes.
            if (!_channelZoneNumDescritions.Any())
            {
                exception = new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageNoZones"));
                return true;
            }

            exception = null;
            return false;
        }

        /// <inheritdoc />
        protected override ReportRequest CreateReportState()
        {
            var startTime = _reportSettingsControl.DateTimeLocalStart;
            var endTime = _reportSettingsControl.DateTimeLocalEnd;
            var aggregated = _reportSettingsControl.AggregateReport;
            // A copy, so ticking boxes while the background build runs cannot change the zones or
            // their indices in the request.
            var channelZoneDescritions = new List<ChannelDescription>(_channelZoneNumDescritions);

            return new ReportRequest(
                startTime,
                endTime,
                aggregated,
                channelZoneDescritions);
        }

        /// <inheritdoc />
        protected override void BuildReportInBackgroundThread(ReportRequest pluginReportState, IReportBuildingContext reportBuildingContext)
        {
            // Archive reads and thinning run on the background thread; only the chart update below
            // is sent to the UI thread, because it touches WPF controls.
            var dataContexts = GetReportData(pluginReportState, reportBuildingContext);
            reportBuildingContext.InvokeUiSync(() =>
            {
                RedrawChart(dataContexts, pluginReportState);
                // Completion is raised after the chart is drawn, inside the same UI-thread call.
                RaiseSuccesCompletedSync();
            });
        }

        #endregion

        /// <summary>
        /// Returns a CountHistory for every requested zone, keyed by its index in Channels, even
        /// when the zone gets no points. The key that groups counts within a window is taken from
        /// each event's Count property.
        /// </summary>
        private Dictionary<int, CountHistory> GetReportData(ReportRequest pluginReportState, IReportBuildingContext reportBuildingContext)
        {
            var channelZoneDescritions = pluginReportState.Channels;
            // Идентификаторы каналов
            var channels = new List<Guid>();
            // Several zones of one channel share the channel Id, so duplicates are dropped and
            // each channel is queried only once.
            foreach (var desc in channelZoneDescritions)
            {
                if (!channels.Contains(desc.Id))
                    channels.Add(desc.Id);
            }

            // Словарь с индексом и контекстом данных для зоны
            var dataContexts = new Dictionary<int, CountHistory>();
            for (var i = 0; i < channelZoneDescritions.Count; i++)
            {
                var dataContext = new CountHistory {label = channelZoneDescritions[i].Name};
                dataContexts.Add(i, dataContext);
            }

            // Counts inside the current window, keyed like zoneKey. Each key keeps only the
            // largest count seen before the window closes.
            var windowPosition = 0;
            var eventsContext = new Dictionary<int, int>();
            var eventsFromDb = GetEventsFromDb(pluginReportState, reportBuildingContext, channels);
            // Integer division; events left after the last full window are emitted after the loop.
            var stepCount = eventsFromDb.Count / 100;
            foreach (var item in eventsFromDb)
            {
                var eventContext = item.Key;
                var count = item.Value;
                var zoneKey = eventContext.Count;

                if (!eventsContext.ContainsKey(zoneKey))
                    eventsContext.Add(zoneKey, count);
                else
                {
                    if (count > eventsContext[zoneKey])
                        eventsContext[zoneKey] = count;
                }

                // Thins the stream to about 100 chart points. stepCount is the event count divided
                // by 100, so 2500 events give 25, and a point is emitted on every 26th event,
                // because windowPosition runs from 0 to 25 before it resets. With fewer than 100 events
                // stepCount is 0 and every event is emitted. Each emitted point carries the
                // largest count seen per zone in that window, stamped with the time of the event
                // that closes the window.
                if (windowPosition >= stepCount)
                {
                    foreach (var l in eventsContext.Keys)
                    {
                        // Each key in the window is written with the channel Id and local time of
                        // the event that closes the window, not of the event that gave the
                        // maximum.
                        QueueReportHelpers.AddCounterValue(eventContext.ChannelId, l, eventContext.EventTime.ToLocalTime(), eventsContext[l], pluginReportState.Channels, dataContexts);
                    }
                    eventsContext.Clear();
                    windowPosition = 0;
                }
                else
                    windowPosition++;
            }

            // Leftover counts from an unfinished window. For example, 250 events give stepCount 2,
            // so windows close on every third event; after 249 events one event is still pending
            // and is written here.
            if (eventsContext.Count > 0)
            {
                // The pending values are stamped with the last key in the dictionary's
                // enumeration.
                var lastEventContext = eventsFromDb.Keys.Last();
                foreach (var l in eventsContext.Keys)
                {
                    QueueReportHelpers.AddCounterValue(lastEventContext.ChannelId, l, lastEventContext.EventTime.ToLocalTime(), eventsContext[l], pluginReportState.Channels, dataContexts);
                }
            }

            return dataContexts;
        }

        /// <summary>
        /// Issues one archive query per channel and merges the results. Each event can yield
        /// several entries, one per parsed zone, and each entry maps a QueueCountEvent to its
        /// count.
        /// </summary>
        private Dictionary<QueueCountEvent, int> GetEventsFromDb(
            ReportRequest pluginReportState,
            IReportBuildingContext reportBuildingContext,
            List<Guid> channels)
        {
            var startPeriodToSelect = pluginReportState.StartTime;
            var endPeriodToSelect = pluginReportState.EndTime;

            var result = new Dictionary<QueueCountEvent, int>();
            foreach (var eventDescription in channels)
            {
                // Restricts the query to this single channel and to the QueueCountEvent event type
                // across all categories, within the requested period.
                var searchParam = new SpecialEventsSearchParams(
                    SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid>
                    {
                        eventDescription
                    }),
                    typeof(QueueCounter.Common.QueueCountEvent).GUID,
                    SelectedItems<EventCategories>.CreateAll(),
                    startPeriodToSelect,
                    endPeriodToSelect,
                    true,
                    0,
                    100000,
                    null,
                    null,
                    true,
                    null);

                // Cancellation is checked before each channel's query, so a cancelled build stops
                // between channels rather than in the middle of a read.
                reportBuildingContext.ThrowIfCancellationRequested();
                var inputData = _pluginClientToolSet.ArchiveEventsReader.FindSpecialEvents(searchParam);

                foreach (var ev in inputData.Events)
                {
                    var res = ParseChannelEvent(ev, eventDescription, pluginReportState.Channels);
                    foreach (var i in res)
                    {
                        var queueCounterEventContext = new QueueCountEvent(ev.RawEvent.EventTime.ToLocalTime(), i.Key, eventDescription);
                        // Dictionary.Add throws if an equal QueueCountEvent key is already
                        // present.
                        result.Add(queueCounterEventContext, i.Value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps zone keys parsed from the event comment to indices in the selected zone list,
        /// keeping the count for each. Only descriptions of the same channel are searched.
        /// </summary>
        private Dictionary<int, int> ParseChannelEvent(IArchiveEvent ev, Guid channel, List<ChannelDescription> channelZoneNumDescritions)
        {
            var eventContext = new Dictionary<int, int>();
            var infos = QueueReportHelpers.ParseQueueCounts(ev.RawEvent.Comment, channelZoneNumDescritions);

            // Может быть несколько зон в одном событии
            foreach (var info in infos)
                //получаем индекс зоны, чтоб перенести его в DataContext
            {
                // FindIndex gives -1 when no selected description matches, so such a count is
                // stored under -1. Two parsed zones that resolve to the same index make Add throw.
                var descriptionIndex = channelZoneNumDescritions.FindIndex(e =>
                    e.Id == channel && e.ZoneMaxAllowedCount == info.Key);
                eventContext.Add(descriptionIndex, info.Value);
            }

            return eventContext;
        }

        /// <summary>
        /// Fills the settings tree with the channels that have this analyst attached, adds zone
        /// child nodes, expands everything and ticks the first allowed channel.
        /// </summary>
        private void InitializeChannelTree(ISecObjectDescription rootSecObjectDescription)
        {
            var allChannels = rootSecObjectDescription.GetAllChildrenChannelDescriptions();
            var allowChannel = new List<Guid>();
            foreach (var channel in allChannels)
            {
                // Channels without this analyst stay out of the allowed list and so out of the
                // tree's allowed set.
                if (!channel.AttachedAnalysts.Contains(_analystId)) continue;
                var id = channel.Id;
                allowChannel.Add(id);
            }
            // Subscribed before the tree is built, so the programmatic ticking below also
            // refreshes the selected zone list.
            _channelsTreeBuilder.CheckedStateChanged += CheckedStateChanged;
            _channelsTreeBuilder.BuildChannelsTree(_reportSettingsControl.ChannelTree, rootSecObjectDescription,
                allowChannel, false);
            // Zone nodes come from AddZonesToChannelInTree for each channel node.
            _channelsTreeBuilder.BuildContentForChannelNode(AddZonesToChannelInTree);
            _channelsTreeBuilder.ExpandAllTree(true);
            // Clears every tick first, so only the first allowed channel ends up ticked.
            _channelsTreeBuilder.SetCheckedChannelsByGuid(new List<Guid>());
            var nodes = _channelsTreeBuilder.TopVisibleNode.GetAllNodes(true, false);
            foreach (var node in nodes)
            {
                var channelNode = node as CheckableChannelTreeViewModel;
                // A node that is not a CheckableChannelTreeViewModel ends the whole method, so the
                // nodes after it are not visited.
                if (channelNode == null)
                    return;
                if (channelNode.Description.Id.Equals(allowChannel.FirstOrDefault())) channelNode.IsChecked = true;
            }
        }

        /// <summary>
        /// Makes one child node per detection zone in the channel's plugin settings. Each node
        /// carries the channel Id and the zone's position i in the DetectionZones list.
        /// </summary>
        private IEnumerable<CheckableChannelTreeViewModel> AddZonesToChannelInTree(
            CheckableChannelTreeViewModel checkableChannelTreeViewModel)
        {
            var result = new List<CheckableChannelTreeViewModel>();
            var channelDescription = checkableChannelTreeViewModel.Description;
            // Falls back to default settings when the channel has none stored. A stored object of
            // another type makes the cast throw.
            var pluginConfig =
                (ChannelSpecificSettings)_pluginClientToolSet.ConfigReader
                    .GetFullPluginSettingsForChannel(_analystId, channelDescription.Id)
                    .channelSpecificSettings ?? ChannelSpecificSettings.GetDefaultSettings();
            var queueDetectionZones = pluginConfig.DetectionZones;

            for (var i = 0; i < queueDetectionZones.Count; i++)
            {
                var queueDetectionZone = queueDetectionZones[i];
                var queueCounterReportChannelZoneDescription =
                    new ChannelDescription(queueDetectionZone.Name, channelDescription.Id, i);

                // Zone nodes are marked Merger; CheckedStateChanged selects by that type, which is
                // what separates zones from channel nodes.
                result.Add(new CheckableChannelTreeViewModel(TreeItemType.Merger,
                    queueCounterReportChannelZoneDescription, false)
                {
                    Name = queueCounterReportChannelZoneDescription.Name
                });
            }
            return result;
        }

        /// <summary>
        /// Ignores which node changed and rebuilds the whole selection from every checked Merger
        /// node, so the order follows the tree builder's GetCheckedChannels order.
        /// </summary>
        private void CheckedStateChanged(CheckableChannelTreeViewModel checkableChannelTreeViewModel)
        {
            _channelZoneNumDescritions.Clear();
            var typeList = new List<TreeItemType> { TreeItemType.Merger };
            var checkedChannels = _channelsTreeBuilder.GetCheckedChannels(typeList);
            var selectedChannels =
                checkedChannels.Select(channelTreeViewModel => channelTreeViewModel.Description);
            // Keeps only descriptions of type ChannelDescription; any others are dropped silently.
            var graphBoxTreeDescriptions = selectedChannels.OfType<ChannelDescription>();
            foreach (var desc in graphBoxTreeDescriptions)
                _channelZoneNumDescritions.Add(desc);
        }

        /// <summary>
        /// Replaces all series with new ones built from the data, on the UI thread, then sets the
        /// time axis to the requested range.
        /// </summary>
        private void RedrawChart(IReadOnlyDictionary<int, CountHistory> dataContexts, ReportRequest reportState)
        {
            // Чистим
            _reportPresentationControl.ColumnSeries.SeriesDefinitions.Clear();

            // Полный набор биннов
            var bins = QueueReportHelpers.CreateTimeBins(reportState.StartTime, reportState.EndTime);

            var channelZoneDescriptions = reportState.Channels;
            // Цветовая палетка
            var palette =
                _reportPresentationControl.FindResource("ChartPalette") as ResourceDictionaryCollection;
            // The chart cannot be styled without the ChartPalette resource, so drawing stops here
            // with an exception.
            if (palette == null) throw new NullReferenceException("RedrawChart: Palette not found!");
            if (reportState.IsAggregate)
                DrawChartMerged(dataContexts, reportState, bins, channelZoneDescriptions, palette);
            else
                DrawChartSeparate(dataContexts, reportState, bins, channelZoneDescriptions, palette);

            // Диапазон осей
            _reportPresentationControl.MinTime = reportState.StartTime.ToLocalTime();
            _reportPresentationControl.MaxTime = reportState.EndTime.ToLocalTime();
        }

        /// <summary>
        /// One series per selected zone, titled with the channel name and the zone name. Colours
        /// cycle through the palette: with 5 styles, zone index 5 reuses style 0 and zone 6 reuses
        /// style 1.
        /// </summary>
        private void DrawChartSeparate(IReadOnlyDictionary<int, CountHistory> dataContexts,
            ReportRequest reportState,
            IReadOnlyList<DateTime> bins,
            IReadOnlyList<ChannelDescription> channelZoneDescriptions,
            ResourceDictionaryCollection palette)
        {
            // Нарисуем серии данных: по дате и времени.
            // Преобразуем биннированные данные в распределение по колонкам для отображения в графике
            for (var i = 0; i < channelZoneDescriptions.Count; i++)
            {
                var queueCounterReportChannelZoneDescription = channelZoneDescriptions[i];
                var channelDescription =
                    _pluginClientToolSet.ConfigReader.FindChannel(queueCounterReportChannelZoneDescription.Id);
                // Имя серии данных
                var channelName = channelDescription.Name;
                var zoneName = queueCounterReportChannelZoneDescription.Name;
                var seriesName = $"{channelName} {zoneName}";
                // A zone index missing from dataContexts draws no series, but the palette index
                // still advances with i.
                if (!dataContexts.ContainsKey(i)) continue;
                // Данные
                var dataContext = dataContexts[i];
                // Бинируем, ресемплируем, делаем все, что нужно сделать, чтобы данные стали на одной оси с биннами
                var binnedDataContexts = QueueReportHelpers.PadSeriesToRange(reportState.StartTime, reportState.EndTime, dataContext);
                // Готовим серию для отображения
                var seriesItem =
                    QueueReportHelpers.BuildSeriesItems(bins, binnedDataContexts, channelName, zoneName);
                // Добавляем данные на график и в легенду
                var seriesDefinition = new SeriesDefinition
                {
                    IndependentValuePath = "PlotTime",
                    DependentValuePath = "Count",
                    ItemsSource = seriesItem,
                    Title = seriesName,
                    DataPointStyle = palette[i % palette.Count]["DataPointStyle"] as Style
                };
                _reportPresentationControl.ColumnSeries.SeriesDefinitions.Add(seriesDefinition);
            }
        }

        /// <summary>
        /// Pads every zone's data to the full range, lays it out on the shared bins, and sums the
        /// counts that share a PlotTime into a single series using the first palette style.
        /// </summary>
        private void DrawChartMerged(IReadOnlyDictionary<int, CountHistory> dataContexts,
            ReportRequest reportState,
            IReadOnlyList<DateTime> bins,
            IReadOnlyList<ChannelDescription> channelZoneDescriptions,
            ResourceDictionaryCollection palette)
        {
            var binCountsForDates = new Dictionary<DateTime, List<SeriesItem>>();
            // Нарисуем серии данных: по дате и времени.
            // Преобразуем биннированные данные в распределение по колонкам для отображения в графике
            for (var i = 0; i < channelZoneDescriptions.Count; i++)
            {
                if (!dataContexts.ContainsKey(i)) continue;
                // Данные
                var dataContext = dataContexts[i];
                // Бинируем, ресемплируем, делаем все, что нужно сделать, чтобы данные стали на одной оси с биннами
                var binnedDataContexts = QueueReportHelpers.PadSeriesToRange(reportState.StartTime, reportState.EndTime, dataContext);
                // Готовим серию для отображения. Отбрасываем имя, чтобы при слиянии было как одна серия
                var seriesItem =
                    QueueReportHelpers.BuildSeriesItems(bins, binnedDataContexts, string.Empty, string.Empty);
                foreach (var item in seriesItem)
                {
                    // Groups items by their PlotTime across all zones; for example, zone A with 3
                    // and zone B with 5 at the same time become one list that sums to 8 below.
                    if (binCountsForDates.ContainsKey(item.PlotTime))
                        binCountsForDates[item.PlotTime].Add(item);
                    else
                        binCountsForDates.Add(item.PlotTime, new List<SeriesItem> {item});
                }
            }

            var mergedSeriesItems = new List<SeriesItem>();
            foreach (var keyValue in binCountsForDates)
            {
                if (keyValue.Value == null || keyValue.Value.Count == 0)
                    continue;
                var count = keyValue.Value.Sum(e => e.Count);
                // Bin bounds are taken from the first item in the group, so all zones are assumed
                // to share the same bins from CreateTimeBins.
                var mergedSeriesItem = new SeriesItem(keyValue.Key, count, keyValue.Value[0].BinStartTime,
                    keyValue.Value[0].BinEndTime, string.Empty, string.Empty);
                mergedSeriesItems.Add(mergedSeriesItem);
            }

            // Добавляем данные на график и в легенду
            var seriesDefinition = new SeriesDefinition
            {
                IndependentValuePath = "PlotTime",
                DependentValuePath = "Count",
                ItemsSource = mergedSeriesItems,
                Title = Strings.Plugins.QueueCounter.GUI.Report.AggregatedData,
                DataPointStyle = palette[0]["DataPointStyle"] as Style
            };
            _reportPresentationControl.ColumnSeries.SeriesDefinitions.Add(seriesDefinition);
        }
    }
}
