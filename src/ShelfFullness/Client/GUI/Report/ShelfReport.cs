/*
 * Plugin report that lets the user pick shelf zones and a period, then charts how long each zone
 * stayed empty. Initialize builds a tree of the channels that carry this plugin's analyst, with
 * one checkable leaf per detection zone. IsInvalidInputParams checks the period and selection.
 * CreateReportState snaps the period to whole hours or days and gathers the checked zones.
 * BuildReportInBackgroundThread pulls data through ReportDataExtractor, and RedrawCharts then adds
 * one chart per zone series on the UI thread. The checked-zone list is shared by the state, the
 * charts and the CSV export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using GUISDK;
using GUISDK.Helpers;
using GUISDK.Reports;
using Microsoft.Win32;
using ShelfFullness.Common;

namespace ShelfFullness.Client.GUI.Report
{
    /// <summary>
    /// The same GUID literal also appears in _analystId and PluginId. _analystId selects which
    /// channels the tree lists and whose settings supply the zones.
    /// </summary>
    [ReportAttachToPlugin("4DB4D1D7-1F67-440F-9ED2-182C78184105")]
    [ReportLocalizedName("Plugins.ShelfFullness.PluginName")]
    internal class ShelfReport : BasePluginReport<PluginReportState>
    {
        /// <summary>
        /// Passed to PluginReportState and also read by RedrawCharts and the CSV export.
        /// FillZoneList clears and refills this list in place.
        /// </summary>
        private readonly List<ZoneDescription> _shelfFullnessZoneContentDescriptions = new List<ZoneDescription>();

        private readonly Guid _analystId;
        private readonly ShelfReportSettings _reportSettingsControl;
        private readonly ReportViewModel _reportSettingsVm;
        private readonly ShelfReportPresentation _reportPresentationControl;
        private readonly CheckableChannelTreeBuilder _channelsTreeBuilder;

        private ShelfReadingStore _shelfReportData;


        private ReportDataExtractor _reportDataExtractor;
        private IPluginClientToolSet _pluginClientToolSet;

        /// <summary>
        /// Subscribes to the view model's export request. Dispose removes the handler again.
        /// </summary>
        public ShelfReport()
        {
            _analystId = new Guid("4DB4D1D7-1F67-440F-9ED2-182C78184105");
            _channelsTreeBuilder = new CheckableChannelTreeBuilder();
            _reportSettingsControl = new ShelfReportSettings();
            _reportSettingsVm = new ReportViewModel();
            _reportSettingsVm.ExportRequested += OnReportExported;
            _reportSettingsControl.DataContext = _reportSettingsVm;
            _reportPresentationControl = new ShelfReportPresentation();
        }

        public override Guid PluginId
        {
            get { return new Guid("4DB4D1D7-1F67-440F-9ED2-182C78184105"); }
        }

        public override void Dispose()
        {
            _reportSettingsVm.ExportRequested -= OnReportExported;
            base.Dispose();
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

        /// <summary>
        /// Must run before any build: it stores the toolset used by the background build and
        /// CreateChannelNodes, and it creates the extractor that the export reads.
        /// </summary>
        public override void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings,
            IFullScreenController reportFullScreenController)
        {
            _pluginClientToolSet = pluginToolSet;
            _reportDataExtractor = new ReportDataExtractor();
            ISecObjectDescription rootSecObjectDescription = _pluginClientToolSet.ConfigReader.RootSecObjectDescription;

            InitializeChannelTree(rootSecObjectDescription);
        }

        /// <summary>
        /// Returns true when the input is invalid. A true result from TryValidate, given the local
        /// period and the count of checked zone leaves, clears any shown charts and hands back its
        /// message as the exception.
        /// </summary>
        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            DateTime startTime = _reportSettingsVm.LocalStartTime;
            DateTime endTime = _reportSettingsVm.LocalEndTime;
            List<TreeItemType> checkedLeafTypes = new List<TreeItemType> { TreeItemType.ChannelZoneWithContent };
            int zoneCounter = _channelsTreeBuilder.GetCheckedChannels(checkedLeafTypes).Count;
            ReportPeriodValidator parameters = new ReportPeriodValidator(startTime, endTime, zoneCounter);
            string messageText;

            if (parameters.TryValidate(out messageText))
            {
                ClearReports();
                exception = new ReportBuildingException(messageText);
                return true;
            }

            exception = null;

            return false;
        }

        /// <summary>
        /// Snaps the local period outward. Over 24 hours it covers whole days, so 1st 15:00 to 3rd
        /// 08:00 becomes 1st 00:00 to 4th 00:00. Otherwise it covers whole hours, so 09:40 to 11:15
        /// becomes 09:00 to 12:00. The end always moves past its own hour or day, so 10:00 to 11:00
        /// becomes 10:00 to 12:00.
        /// </summary>
        protected override PluginReportState CreateReportState()
        {
            DateTime localStartTime = _reportSettingsVm.LocalStartTime;
            DateTime localEndTime = _reportSettingsVm.LocalEndTime;
            TimeSpan diff = localEndTime - localStartTime;

            // Нужно покрыть весь день чтобы получить посуточный отчет, либо тот час чтобы получить ежечасный отчет
            if (diff.TotalHours > 24)
            {
                localStartTime = new DateTime(localStartTime.Year, localStartTime.Month, localStartTime.Day);
                DateTime dEnd = new DateTime(localEndTime.Year, localEndTime.Month, localEndTime.Day);
                localEndTime = dEnd.AddDays(1);
            }
            else
            {
                localStartTime = new DateTime(localStartTime.Year, localStartTime.Month, localStartTime.Day, localStartTime.Hour, 0, 0);
                DateTime dEnd = new DateTime(localEndTime.Year, localEndTime.Month, localEndTime.Day, localEndTime.Hour, 0, 0);
                localEndTime = dEnd.AddHours(1);
            }

            // Utc для запросов в архив
            DateTime reportBegin = localStartTime.ToUniversalTime();
            // These DateTimes have Kind Unspecified, which ToUniversalTime treats as local time.
            DateTime reportEnd = localEndTime.ToUniversalTime();
            // GetReportStep reads the unsnapped times, but its one-day cutoff matches the 24-hour
            // test above. Hour snapping therefore pairs with an hourly step, and day snapping with
            // a daily one.
            TimeSpan reportStep = GetReportStep();
            // Refreshes the shared zone list from the tree's current check state just before it
            // goes into the state object.
            FillZoneList();
            return new PluginReportState(reportBegin, reportEnd, reportStep, _shelfFullnessZoneContentDescriptions);
        }

        /// <summary>
        /// Each build replaces _shelfReportData and the extractor's EventStore. Chart work touches
        /// WPF controls, so it goes through InvokeUiSync instead of running on this thread.
        /// </summary>
        protected override void BuildReportInBackgroundThread(PluginReportState pluginReportState,
            IReportBuildingContext reportBuildingContext)
        {
            ClearReports();
            IArchiveEventsReader archiveEventsReader = _pluginClientToolSet.ArchiveEventsReader;
            _shelfReportData = _reportDataExtractor.GetReportDataHandler(pluginReportState, archiveEventsReader, reportBuildingContext);
            if (_shelfReportData == null)
            {
                throw new ReportBuildingException(Localization.LocalizationManager.Instance.Translate("GUI.Report.MessageNoData"));
            }

            reportBuildingContext.InvokeUiSync(
                () => {
                            RedrawCharts(_shelfReportData);
                            RaiseSuccesCompletedSync();
                      });
        }

        /// <summary>
        /// Lists only channels whose AttachedAnalysts contain this plugin's analyst Id and fills
        /// each channel node with zone leaves through CreateChannelNodes. The tree starts with
        /// nothing checked and fully expanded.
        /// </summary>
        private void InitializeChannelTree(ISecObjectDescription rootSecObjectDescription)
        {
            ClearReports();
            List<IChannelDescription> allChannels = rootSecObjectDescription.GetAllChildrenChannelDescriptions();

            List<Guid> resultChannels = new List<Guid>();

            foreach (IChannelDescription channelDescription in allChannels)
            {
                if (channelDescription.AttachedAnalysts.Contains(_analystId))
                {
                    Guid channelId = channelDescription.Id;
                    resultChannels.Add(channelId);
                }
            }

            _channelsTreeBuilder.BuildChannelsTree(_reportSettingsControl.ChannelTree, rootSecObjectDescription, resultChannels, false);
            _channelsTreeBuilder.BuildContentForChannelNode(CreateChannelNodes);
            _channelsTreeBuilder.SetCheckedChannelsByGuid(new List<Guid>());
            _channelsTreeBuilder.ExpandAllTree(true);
        }

        /// <summary>
        /// Builds one unchecked leaf per detection zone of the channel. When the channel's settings
        /// are missing or are not ShelfFullnessSettings, the default settings supply the zones
        /// instead.
        /// </summary>
        private IEnumerable<CheckableChannelTreeViewModel> CreateChannelNodes(CheckableChannelTreeViewModel channelsTreeNodeChannel)
        {
            List<CheckableChannelTreeViewModel> channelTreeViewModelsList = new List<CheckableChannelTreeViewModel>();

            ISecObjectOrChanelDescription secObjectDescription = channelsTreeNodeChannel.Description;
            Guid channelId = secObjectDescription.Id;

            ShelfFullnessSettings shelfFullnessSettings = _pluginClientToolSet.ConfigReader.GetFullPluginSettingsForChannel(_analystId, channelId).channelSpecificSettings as ShelfFullnessSettings;
            if (shelfFullnessSettings == null)
                shelfFullnessSettings = ShelfFullnessSettings.DefaultSettings();

            foreach (ShelfFullnessZone shelfFullnessZone in shelfFullnessSettings.DetectionZones)
            {
                // Carries the channel's name and Id together with the zone. FillZoneList later
                // reads these descriptions back from the checked leaves.
                ZoneDescription zoneContent = new ZoneDescription(
                    secObjectDescription.Name, channelId, shelfFullnessZone);

                CheckableChannelTreeViewModel checkableChannel = new CheckableChannelTreeViewModel(TreeItemType.ChannelZoneWithContent, zoneContent, false)
                {
                    Name = shelfFullnessZone.Name
                };
                channelTreeViewModelsList.Add(checkableChannel);
            }

            return channelTreeViewModelsList;
        }

        /// <summary>
        /// Clearing first keeps zones that were unchecked since the previous build out of the list.
        /// </summary>
        private void FillZoneList()
        {
            _shelfFullnessZoneContentDescriptions.Clear();
            List<TreeItemType> checkedLeafTypes = new List<TreeItemType> { TreeItemType.ChannelZoneWithContent };
            List<CheckableChannelTreeViewModel> checkedZones = _channelsTreeBuilder.GetCheckedChannels(checkedLeafTypes);
            foreach (CheckableChannelTreeViewModel check in checkedZones)
            {
                ZoneDescription shelfFullnessZoneContent = check.Description as ZoneDescription;
                if (shelfFullnessZoneContent != null) 
                    // Этого не должно быть, т.к. по заданному условию из дерева достаются только листки, содержащие зоны. Проверка оставлена для профилактики
                    _shelfFullnessZoneContentDescriptions.Add(shelfFullnessZoneContent);
            }
        }

        /// <summary>
        /// Creates one ZoneChartControl per zone series in the store and stacks them in the
        /// presentation panel. The builder works on the unsnapped local period from the view model,
        /// while the store was built from the snapped UTC period.
        /// </summary>
        private void RedrawCharts(ShelfReadingStore shelfReportData)
        {
            Style columnStyle = _reportPresentationControl.FindResource(@"ColumnSeriesStyle") as Style;

            ShelfReportBuilder shelfReportDataCalculator = new ShelfReportBuilder(
                _reportSettingsVm.LocalStartTime,
                _reportSettingsVm.LocalEndTime,
                _shelfFullnessZoneContentDescriptions);

            foreach (KeyValuePair<Guid, ReportResult> dataPair in shelfReportData.ZoneSeries)
            {
                ZoneChartControl reportChart = new ZoneChartControl();
                Guid channelId = dataPair.Key;
                List<ReportBucket> dataItems = dataPair.Value.Items;

                ChannelChartViewModel reportDataCalculatorChannel;
                try
                {
                    reportDataCalculatorChannel = shelfReportDataCalculator.SelectReportBlock(channelId);
                }
                catch (NullReferenceException)
                {
                    // No zones for the channel
                    continue;
                }

                List<ShelfReportDataItem> reportSeriesData = shelfReportDataCalculator.GetChartItems(dataItems, reportDataCalculatorChannel.IntervalTypeX);

                // для вычисления максимального значения по оси Y
                reportDataCalculatorChannel.MaxValueY = reportSeriesData.Max(item => item.Value);
                // Values below 0.001 count as zero. A chart is all-full only when every item has
                // data, and no-data only when every item lacks it.
                reportDataCalculatorChannel.IsAllTimeFull = reportSeriesData.All(item => item.Value < 0.001 && !item.IsNoData);
                reportDataCalculatorChannel.IsNoDataForPeriod = reportSeriesData.All(item => item.IsNoData);

                reportChart.DataContext = reportDataCalculatorChannel;
                // The paths name ShelfReportDataItem properties as strings, so renaming those
                // properties breaks the binding without a compile error.
                SeriesDefinition seriesDefinition = new SeriesDefinition
                {
                    IndependentValuePath = @"EventTimeUtc",
                    DependentValuePath = @"Value",
                    ItemsSource = reportSeriesData,
                    DataPointStyle = columnStyle
                };
                reportChart.StackedSeries.SeriesDefinitions.Add(seriesDefinition);
                _reportPresentationControl.reportPanel.Children.Add(reportChart);
            }

            // Set only after all charts are added. ClearReports resets it.
            _reportSettingsVm.IsReportCreated = true;
        }

        /// <summary>
        /// Called from BuildReportInBackgroundThread, IsInvalidInputParams and
        /// InitializeChannelTree. The panel clear goes through Invoking.InvokeIfRequired, while
        /// IsReportCreated is set directly.
        /// </summary>
        private void ClearReports()
        {
            Invoking.InvokeIfRequired(ClearChartsControl);
            _reportSettingsVm.IsReportCreated = false;
        }

        /// <summary>
        /// A span of one day or less gives hourly buckets, and anything longer gives daily ones.
        /// Exactly 24 hours, 10:00 to 10:00, is snapped to 25 hours and so gives 25 hourly buckets.
        /// </summary>
        private TimeSpan GetReportStep()
        {
            DateTime startTime = _reportSettingsVm.LocalStartTime;
            DateTime endTime = _reportSettingsVm.LocalEndTime;

            TimeSpan difference = endTime - startTime;
            TimeSpan reportStep = TimeSpan.FromDays(1);

            if (difference.TotalDays <= 1)
            {
                reportStep = TimeSpan.FromHours(1);
            }

            return reportStep;
        }
        
        private void ClearChartsControl()
        {
            _reportPresentationControl.reportPanel.Children.Clear();
        }

        /// <summary>
        /// Exports the raw event log of the latest build, not the bucketed chart data, for the
        /// zones checked at the latest CreateReportState. Any dialog result other than true returns
        /// without writing.
        /// </summary>
        private void OnReportExported()
        {
            try
            {
                Window window = AncestorHelper.FindActiveWindow();

                // Configure save file dialog box
                var dialog = new SaveFileDialog
                {
                    FileName = "Report",
                    Filter = "CSV documents (*.csv)|*.csv"
                };

                // Show save file dialog box
                bool? result = dialog.ShowDialog(window);

                // Process save file dialog box results
                if (!result.HasValue || !result.Value)
                {
                    return;
                }

                ShelfCsvReportExporter.SaveCsv(_reportDataExtractor.EventStore, _shelfFullnessZoneContentDescriptions, dialog.FileName);
            }
            catch (ReportBuildingException are)
            {
                // A ReportBuildingException's own message is shown as is. Any other failure is
                // logged with the translated text, which is all the user sees.
                string errorMessageText = are.Message;
                GUIcommon.ShowInfo(_reportPresentationControl.View, errorMessageText);
            }
            catch (Exception e)
            {
                string errorMessageText = Localization.LocalizationManager.Instance.Translate("GUI.Report.MessageNoSaveFileDialog");
                ShelfFullnessClientPlugin.Logger.LogException(e, "SaveFileDialog" + errorMessageText);
                GUIcommon.ShowInfo(_reportPresentationControl.View, errorMessageText);
            }
        }
    }
}
