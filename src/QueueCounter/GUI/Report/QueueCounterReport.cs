/*
 * Builds a report that charts queue counts for the selected detection zones over a chosen time
 * range. Initialize fills the settings tree with the channels that have this analyst attached,
 * each expanded into its configured zones, and checking nodes replaces the selected zone list. A
 * build validates and copies that selection, then reads archived QueueCountEvent records for those
 * channels on a background thread. Each event's comment is parsed into per-zone counts, which are
 * reduced to the maximum in each bucket of events and drawn on the UI thread as one line series
 * per zone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using Gardalor.RealTimeFrameProviding;
using GUISDK;
using GUISDK.Trees;
using GUISDK.Reports;
using Localization;
using System.Windows.Controls.DataVisualization.Charting;

namespace QueueCounter.GUI.Report
{
    using System.Linq;
    using System.Windows.Controls.DataVisualization;

    /// <summary>
    /// Отчет о подсчете количества людей в зоне
    /// </summary>
    [ReportPluginAttribute("AFB97843-1E21-432D-92D7-B7A8E271B321")]
    [ReportShortNameAttribute("Plugins.QueueCounter.GUI.Report.ShortName")]
    public class QueueCounterReport : BasePluginReport<QueueReportPeriod>
    {
        #region Settings

        /// <summary>
        /// The same GUID as the plugin class and the analyst id set in the constructor.
        /// </summary>
        public override Guid PluginId
        {
            get { return new Guid("AFB97843-1E21-432D-92D7-B7A8E271B321"); }
        }

        /// <summary>
        /// Current zone selection from the tree, rebuilt on each check change and copied when a
        /// build starts.
        /// </summary>
        private readonly List<DetectionZoneDescription> _channelZoneNumDescritions = new List<DetectionZoneDescription>();

        #endregion

        private readonly QueueCounterReportPresentation _reportPresentationControl;
        private readonly QueueCounterReportSettings _reportSettingsControl;
        private readonly Guid _analystId;
        private readonly ChannelsTreeBuilder _channelsTreeBuilder;
        private IPluginClientToolSet _pluginClientToolSet;

        public QueueCounterReport()
        {
            // Channels are kept in the tree only if this id is among their attached analysts, and
            // channel settings are read with it.
            _analystId = new Guid("AFB97843-1E21-432D-92D7-B7A8E271B321");

            _reportPresentationControl = new QueueCounterReportPresentation();
            _reportSettingsControl = new QueueCounterReportSettings();
            _channelsTreeBuilder = new ChannelsTreeBuilder();
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _channelsTreeBuilder.Dispose();
        }

        #region void GetSettingsControl(), GetPresentationControl()

        /// <summary>
        /// Возможность запросить контрол с настройками
        /// </summary>
        public override object GetSettingsControl()
        {
            return _reportSettingsControl;
        }

        /// <summary>
        /// Возможность запросить контрол представления результата
        /// </summary>
        public override object GetPresentationControl()
        {
            return _reportPresentationControl;
        }

        #endregion

        #region void Initialize()

        /// <summary>
        /// Вызывается перед началом выполнения объектом отчета
        /// </summary>
        /// <param name="pluginToolSet">Набор сервисов передаваемых плагинам для взаимодействия с Клиентом
        /// через обратные вызовы.</param>
        /// <param name="pluginReportSettings">Настройки плагина для отчета</param>
        public override void Initialize(IPluginClientToolSet pluginToolSet,
           IPluginReportSettings pluginReportSettings, IFullScreenController reportFullScreenController)
        {
            // Must be stored before the tree is built, because zone nodes read channel settings
            // through its ConfigReader.
            _pluginClientToolSet = pluginToolSet;

            var rootSecObjectDescription = _pluginClientToolSet.ConfigReader.RootSecObjectDescription;
            InitializeChannelTree(rootSecObjectDescription);
        }


        #endregion

        #region bool IsInvalidInputParams(), CreateReportState()

        /// <summary>
        /// Проверка входных параметров
        /// </summary>
        /// <param name="exception">Сообщение об ошибке и ошибочный параметр</param>
        /// <returns>Неверны ли входные параметры</returns>
        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            // Equal start and end times are rejected as well as a reversed range.
            if (_reportSettingsControl.LocalStart >= _reportSettingsControl.LocalEnd)
            {
                exception = new ReportBuildingException(LocalizationManager.Instance
                    .Translate("GUI.Report.MessageWrongTime"));

                return true;
            }

            // At least one zone must be checked.
            if (!_channelZoneNumDescritions.Any())
            {
                exception = new ReportBuildingException(LocalizationManager.Instance
                    .Translate("GUI.Report.MessageNoZones"));

                return true;
            }

            exception = null;
            return false;
        }

        /// <summary>
        /// Создает вспомогательный объект для построения отчета
        /// </summary>
        protected override QueueReportPeriod CreateReportState()
        {
            var startTime = _reportSettingsControl.LocalStart;
            var endTime = _reportSettingsControl.LocalEnd;
            // The copy keeps the background build apart from later check changes, which clear and
            // refill the field.
            var zoneParametrs = new List<DetectionZoneDescription>(_channelZoneNumDescritions);
            return new QueueReportPeriod(startTime, endTime, zoneParametrs);
        }

        #endregion

        #region void BuildReportInBackgroundThread()

        /// <summary>
        /// Построение отчета в фоновом потоке
        /// </summary>
        /// <param name="pluginReportState">Параметры, введенные пользователем</param>
        /// <param name="reportBuildingContext">Методы взаимодействия сервиса плагина</param>
        protected override void BuildReportInBackgroundThread(QueueReportPeriod pluginReportState,
			IReportBuildingContext reportBuildingContext)
        {
            #region Запрос из архива

            var archiveEventsReader = _pluginClientToolSet.ArchiveEventsReader;

            var start = pluginReportState.StartTime;
            var end = pluginReportState.EndTime;

            var channelZoneNumberDescritions = pluginReportState.Entries;

            // Distinct channel ids for the archive query; several zones on one channel add their
            // id once.
            var channelIds = new List<Guid>();
            foreach (var channelZoneNumberDescrition in channelZoneNumberDescritions)
            {
                if (!channelIds.Contains(channelZoneNumberDescrition.Id))
                {
                    channelIds.Add(channelZoneNumberDescrition.Id);
                }
            }

            // Series keys are positions in the zone list, so series i belongs to entry i;
            // AddDataToSeries and RedrawChart rely on the same index.
            var dataContexts = new Dictionary<int, QueueSeriesData>();
            for (var i = 0; i < channelZoneNumberDescritions.Count; i++)
            {
                var itemSourceData = new QueueSeriesData {Label = channelZoneNumberDescritions[i].Name};

                dataContexts.Add(i, itemSourceData);
            }

            var eventType = typeof (QueueCountEvent).GUID;

			// Asks for QueueCountEvent records from the selected channels within start to end, in
			// all event categories.
			SpecialEventsSearchParams searchParams = new SpecialEventsSearchParams(
						SelectedItemsStrict<Guid>.CreateStrictSelective(channelIds),
						eventType,
						SelectedItems<EventCategories>.CreateAll(),
						start, end, 
						true, 0, 100000,
						null, null);

            // A cancelled build stops here, before the archive is queried.
            reportBuildingContext.ThrowIfCancellationRequested();
            var reportResult = archiveEventsReader.FindSpecialEvents(searchParams);

            var events = reportResult.Events;

            int curStep = 0;
            // Each bucket spans stepLen + 1 events, e.g. 250 events give stepLen 2, so every third
            // event emits points; below 100 events stepLen is 0 and every event emits points.
            int stepLen = (events.Length / 100);
            // Highest count per (channel, zone) within the current bucket.
            var sortedZoneCount = new Dictionary<Tuple<Guid, int>, int>();
            foreach (var ev in events)
            {
                var eventComment = ev.RawEvent.Comment;
                // Zone numbers are kept if any selected zone on any channel has that number;
                // AddDataToSeries later drops pairs not selected for this event's channel.
                var zonesCountDictionary = ParseEvComment(eventComment, channelZoneNumberDescritions);
                foreach (var zoneNumber in zonesCountDictionary.Keys)
                {
                    var cnt = zonesCountDictionary[zoneNumber];
                    var zoneKey = Tuple.Create(ev.ChannelId, zoneNumber);
                    if (!sortedZoneCount.ContainsKey(zoneKey))
                    {
                        sortedZoneCount.Add(zoneKey, cnt);
                    }
                    else
                    {
                        // Keeps the bucket's peak, e.g. counts 3, 5 and 4 for one zone give 5.
                        if (cnt > sortedZoneCount[zoneKey])
                            sortedZoneCount[zoneKey] = cnt;
                    }
                }

                // Trailing events after the last full bucket are emitted after the loop.
                if (curStep >= stepLen)
                {
                    foreach (var zoneKey in sortedZoneCount.Keys)
                    {
                        // Each point takes the time of the event that closes the bucket and is
                        // placed on the zone of the channel it was counted for.
                        var channelId = zoneKey.Item1;
                        var eventLocalTime = ev.RawEvent.EventTime.ToLocalTime();
                        var cnt = sortedZoneCount[zoneKey];
                        AddDataToSeries(channelId, zoneKey.Item2, eventLocalTime, cnt, channelZoneNumberDescritions, dataContexts);
                    }

                    // Clearing starts a new bucket, so a zone missing from the next bucket's
                    // events gets no point there.
                    sortedZoneCount.Clear();
                    curStep = 0;
                }
                else
                    curStep++;
            }

            // Emits a partial last bucket stamped with the final event's time; the map can only be
            // filled if events exist, so the index is valid.
            if (sortedZoneCount.Count > 0)
            {
                var lastEventLocalTime = events[events.Length - 1].RawEvent.EventTime.ToLocalTime();
                foreach (var zoneKey in sortedZoneCount.Keys)
                {
                    AddDataToSeries(zoneKey.Item1, zoneKey.Item2, lastEventLocalTime, sortedZoneCount[zoneKey], channelZoneNumberDescritions, dataContexts);
                }
            }

            #endregion

            // Chart controls are changed only on the UI thread, and success is raised after the
            // chart is drawn.
            reportBuildingContext.InvokeUiSync(() =>
            {
                RedrawChart(dataContexts, channelZoneNumberDescritions);
                RaiseSuccesCompletedSync();
            });
        }

        #endregion

        #region Элементы вспомогательных методов

        private void InitializeChannelTree(ISecObjectDescription rootSecObjectDescription)
        {
            var channelsDescriptions = rootSecObjectDescription.GetAllChildrenChannelDescriptions();
            var analystChannels = new List<Guid>();
            foreach (var channelDescription in channelsDescriptions)
            {
                // Only channels with this analyst attached appear in the tree.
                if (!channelDescription.AttachedAnalysts.Contains(_analystId))
                    continue;

                var channelId = channelDescription.Id;
                analystChannels.Add(channelId);
            }

            _channelsTreeBuilder.BuildChannelsTree(
                _reportSettingsControl.ChannelTree,
                rootSecObjectDescription,
                analystChannels,
                false);

            // Each channel node gets one child node per zone from ChannelContentNodeCreate.
            _channelsTreeBuilder.BuildContentForChannelNode(
                channelsTreeNodeChannel => ChannelContentNodeCreate(channelsTreeNodeChannel));

            _reportSettingsControl.ChannelTree.CheckedStateChanged += CheckedStateChanged;
        }

        private IEnumerable<ChannelsTreeNode> ChannelContentNodeCreate(ChannelsTreeNodeChannel channelsTreeNodeChannel)
        {
            var channelsTreeNodesId = new List<ChannelsTreeNode>();

            var channelDescription = channelsTreeNodeChannel.Description;
            var channelId = channelDescription.Id;
            var cstDef = _pluginClientToolSet.ConfigReader.GetFullPluginSettingsForChannel(_analystId, channelId);
            var channelSpecificSettings = (QueueCounterSettings)cstDef.channelSpecificSettings;
            // Channels without their own stored settings fall back to the defaults, so their
            // default zones still appear.
            var zoneNumberDescritions = channelSpecificSettings ?? QueueCounterSettings.DefaultSettings();

            for (var i = 0; i < zoneNumberDescritions.DetectionAreas.Count; i++)
            {
                var detectZoneDef = zoneNumberDescritions.DetectionAreas[i];
                // The zone number is the area's index in DetectionAreas, which is matched against
                // the number before ':' in event comments.
                var zoneNumberDescription = new DetectionZoneDescription(detectZoneDef.Name, channelId, i);

                var channelsTreeNode = new ChannelsTreeNode(zoneNumberDescription) { Name = zoneNumberDescription.Name };

                channelsTreeNodesId.Add(channelsTreeNode);
            }

            return channelsTreeNodesId;
        }

        /// <summary>
        /// Действия перед построением запроса
        /// </summary>
        private void CheckedStateChanged(List<TreeViewModel> bindableTreeViewItems)
        {
            // The selection is rebuilt from the checked items, and each one is cast to a zone
            // node, so the list is expected to hold zone leaves only.
            _channelZoneNumDescritions.Clear();
            foreach (var bindableTreeViewItem in bindableTreeViewItems)
            {
                var channelsTreeNode = (ChannelsTreeNode) bindableTreeViewItem;
                DetectionZoneDescription bd = (DetectionZoneDescription) channelsTreeNode.BaseDescription;
                _channelZoneNumDescritions.Add(bd);
            }
        }

        private void RedrawChart(Dictionary<int, QueueSeriesData> dataContexts, List<DetectionZoneDescription> zoneParams)
        {
            // Old series are removed so the chart shows only this build.
            _reportPresentationControl.ReportChart.Series.Clear();

            for (var i = 0; i < zoneParams.Count; i++)
            {
                var zoneParam = zoneParams[i];
                var title = zoneParam.Name;
                // dataContexts was filled for every index of this same list, so each zone gets a
                // line, which is empty if it has no points.
                if (dataContexts.ContainsKey(i))
                {
                    var dataContext = dataContexts[i];
                    var lineSeries = new LineSeries
                    {
                        IndependentValuePath = "Key",
                        DependentValuePath = "Value",
                        Title = title,
                        ItemsSource = dataContext.Points
                    };
                    _reportPresentationControl.ReportChart.Series.Add(lineSeries);
                }
            }
        }

        /// <summary>
        /// Reads items separated by ';' as zone:count, ignoring any text after '/' in the count;
        /// e.g. "0:3;1:7;x" gives {0: 3, 1: 7}, and "x" is skipped because it has no colon. For a
        /// repeated zone the first count is kept, and zones that no selected entry has are dropped.
        /// </summary>
        private static Dictionary<int, int> ParseEvComment(string eventComment, List<DetectionZoneDescription> channelZoneNumDescritions)
        {
            var zoneCountDictionary = new Dictionary<int, int>();
            var itemsStr = eventComment.Split(';');
            for (int i = 0; i < itemsStr.Length; i++)
            {
                var paramsStr = itemsStr[i].Split(':');
                if (paramsStr.Length != 2)
                    continue;

                try
                {
                    var zoneNumber = Convert.ToInt32(paramsStr[0]);
                    if (channelZoneNumDescritions.Any(e => e.ZoneNumber == zoneNumber))
                    {
                        int cnt = 0;
                        var cntStr = paramsStr[1].Split('/');
                        if (cntStr.Length != 0)
                            cnt = Convert.ToInt32(cntStr[0]);

                        if (!zoneCountDictionary.ContainsKey(zoneNumber))
                        {
                            zoneCountDictionary.Add(zoneNumber, cnt);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A non-numeric zone or count, e.g. "2:", is logged and only that item is
                    // skipped.
                    ExceptionLogger.
                        LogException(ex, "QueueCounterReport:ParseEvComment");
                    continue;
                }
            }
            return zoneCountDictionary;
        }

        /// <summary>
        /// Appends the point to the series at the index of the first selected entry with this
        /// channel and zone; nothing is added when the pair was not selected.
        /// </summary>
        private static void AddDataToSeries(Guid channelId, int zoneNumber, DateTime eventLocalTime, int cnt, List<DetectionZoneDescription> zoneNumDescritions, Dictionary<int, QueueSeriesData> dataContexts)
        {
            for (var i = 0; i < zoneNumDescritions.Count; i++)
            {
                var zoneParam = zoneNumDescritions[i];
                if (channelId == zoneParam.Id && zoneNumber == zoneParam.ZoneNumber)
                {
                    var dataValue = new KeyValuePair<DateTime, int>(eventLocalTime, cnt);
                    dataContexts[i].Points.Add(dataValue);
                    return;
                }
            }
        }

        #endregion
    }
}
