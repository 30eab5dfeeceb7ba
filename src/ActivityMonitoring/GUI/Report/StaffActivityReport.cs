/*
 * Implements the staff activity report plugin. It builds a channel tree of the channels that have
 * this analyst attached, with one checkable leaf per monitoring zone, and validates the chosen
 * interval and zones. Initialize must run first, because it stores the tool set that tree building
 * and report building read. CreateReportState collects the checked zones,
 * BuildReportInBackgroundThread reads and converts the archive data through ActivityReportBuilder,
 * and the chart is then redrawn on the UI thread. The last built report data is kept so the
 * presentation control's export request can write it to a file.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using Gardalor;
using Gardalor.Archiving;
using GUISDK.Trees;
using Gardalor.Analysis.ActivityMonitoring;
using Microsoft.Win32;
using GUISDK;
using GUISDK.Reports;
using ActivityMonitoring.Common;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows;

namespace ActivityMonitoring.GUI.Report
{
    [PluginShortName("Plugins.ActivityMonitoring.GUI.Report.ShortName")]
    [PluginId("C1E048A3-362B-4902-B588-51EA50A4B497")]
    public class StaffActivityReport : BasePluginReport<ActivityReportState>
    {
        /// <summary>
        /// Holds the result of the last successful build; the export handler writes this object.
        /// </summary>
        private ActivityReportData _actMonReportData;

        /// <summary>
        /// Holds the same GUID as PluginId. Channels are listed only if this id is among their
        /// attached analysts, and it also selects this plugin's settings for each channel.
        /// </summary>
        private readonly Guid _analystId;
        private IPluginClientToolSet _pluginClientToolSet;
        private readonly StaffActivityReportSettings _reportSettingsControl;
        private readonly StaffActivityReportPresentation _reportPresentationControl;
        private readonly ChannelsTreeBuilder _channelsTreeBuilder;
        /// <summary>
        /// One list object is reused for every report: GetZoneList clears and refills it on each
        /// CreateReportState call.
        /// </summary>
        private readonly List<ActivityZoneDescription> _oneZoneChannelContentDescriptions = new List<ActivityZoneDescription>();

        public override Guid PluginId
        {
            get { return new Guid("C1E048A3-362B-4902-B588-51EA50A4B497"); }
        }

        public StaffActivityReport()
        {
            _analystId = new Guid("C1E048A3-362B-4902-B588-51EA50A4B497");
            _channelsTreeBuilder = new ChannelsTreeBuilder();
            _reportSettingsControl = new StaffActivityReportSettings();
            _reportPresentationControl = new StaffActivityReportPresentation();
            // Export requests from the presentation control arrive in OnExportOccured with a
            // suggested file name and a dialog filter.
            _reportPresentationControl.ExportRequested += new Action<string, string>(OnExportOccured);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The tree builder is created in the constructor, so this report disposes it after the
            // base class.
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

        public override void Initialize(
            IPluginClientToolSet pluginToolSet,
            IPluginReportSettings pluginReportSettings,
            IFullScreenController reportFullScreenController)
        {
            _pluginClientToolSet = pluginToolSet;

            ISecObjectDescription systemDescription =
                _pluginClientToolSet.ConfigReader.RootSecObjectDescription;

            InitializeChannelTree(systemDescription);
        }

        private void InitializeChannelTree(ISecObjectDescription rootSecObjectDescription)
        {
            List<IChannelDescription> allChannelDescriptions = rootSecObjectDescription.GetAllChildrenChannelDescriptions();
            List<Guid> allChannelIds = new List<Guid>();

            foreach (var channelDescription in allChannelDescriptions)
            {
                // Channels without this analyst attached are left out of the tree.
                if (channelDescription.AttachedAnalysts.Contains(_analystId) == false) continue;

                var channelId = ((ISecObjectOrChanelDescription)channelDescription).Id;
                allChannelIds.Add(channelId);
            }

            _channelsTreeBuilder.BuildChannelsTree(
                _reportSettingsControl.ChannelTree,
                rootSecObjectDescription,
                allChannelIds,
                false);

            // Registers the callback that supplies the zone leaves under each channel node.
            _channelsTreeBuilder.BuildContentForChannelNode(ChannelContentNodeCreate);
        }

        /// <summary>
        /// Reads the channel's settings for this analyst and makes one tree leaf per monitoring
        /// zone. Each leaf carries an ActivityZoneDescription with the channel id and zone id,
        /// which GetZoneList later reads back from the checked leaves.
        /// </summary>
        private IEnumerable<ChannelsTreeNode> ChannelContentNodeCreate(
            ChannelsTreeNodeChannel channelsTreeNodeChannel)
        {
            var resultList = new List<ChannelsTreeNode>();
            var channelDescription = channelsTreeNodeChannel.Description;
            var channelId = ((ISecObjectOrChanelDescription)channelDescription).Id;

            // When a channel has no settings of its own,
            // ActivityMonitoringSettings.DefaultSettings() is used instead of the null value.
            ActivityMonitoringSettings analysisSettings =
                (ActivityMonitoringSettings)_pluginClientToolSet.ConfigReader
                .GetFullPluginSettingsForChannel(
                    _analystId,
                    channelId)
                    .channelSpecificSettings
                    ?? ActivityMonitoringSettings.DefaultSettings();

            for (int i = 0; i < analysisSettings.MonitoringZones.Count; i++)
            {
                var mzone = analysisSettings.MonitoringZones[i];

                var desc = new ActivityZoneDescription(mzone.Name, channelId, mzone.Id);

                //create and add TreeLeaf
                var leaf = new ChannelsTreeNode(desc);
                leaf.Name = desc.Name;
                resultList.Add(leaf);
            }

            return resultList;
        }

        /// <summary>
        /// Returns true with a translated message when the start is not before the end (checked
        /// first) or when no zone leaf is checked; otherwise it returns false with a null
        /// exception.
        /// </summary>
        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            if (_reportSettingsControl.DateTimeLocalStart >= _reportSettingsControl.DateTimeLocalEnd)
            {
                exception = new ReportBuildingException(
                    Localization.LocalizationManager.Instance.Translate("GUI.Report.MessageWrongTime"));
                return true;
            }

            else if (_reportSettingsControl.ChannelTree.CheckedLeafs.Count == 0)
            {
                exception = new ReportBuildingException(
                    Localization.LocalizationManager.Instance.Translate("GUI.Report.MessageNoZones"));
                return true;
            }

            exception = null;
            return false;
        }

        private void GetZoneList(ExtendedTree tree)
        {
            _oneZoneChannelContentDescriptions.Clear();

            var zoneNodes = tree.CheckedLeafs;
            foreach (ChannelsTreeNode node in zoneNodes)
            {
                // The cast relies on the checked leaves being the zone nodes made by
                // ChannelContentNodeCreate.
                var description = (ActivityZoneDescription)node.BaseDescription;
                _oneZoneChannelContentDescriptions.Add(description);
            }
        }

        /// <summary>
        /// Takes the interval and the checked zones from the settings control, and the resulting
        /// state is what BuildReportInBackgroundThread receives.
        /// </summary>
        protected override ActivityReportState CreateReportState()
        {
            DateTime reportIntervalBeginLocal = _reportSettingsControl.DateTimeLocalStart;
            DateTime reportIntervalEndLocal = _reportSettingsControl.DateTimeLocalEnd;

            GetZoneList(_reportSettingsControl.ChannelTree);

            return new ActivityReportState(
                reportIntervalBeginLocal,
                reportIntervalEndLocal,
                _oneZoneChannelContentDescriptions);
        }

        protected override void BuildReportInBackgroundThread(
            ActivityReportState pluginReportState,
            IReportBuildingContext reportBuildingContext)
        {
            IArchiveEventsReader archiveEventsReader = _pluginClientToolSet.ArchiveEventsReader;

            _actMonReportData = ActivityReportBuilder.BuildReportData(pluginReportState, archiveEventsReader, reportBuildingContext);

            if (_actMonReportData == null)
            {
                string msgNoData = Localization.LocalizationManager.Instance.Translate("GUI.Report.MessageNoData");
                throw new ReportBuildingException(msgNoData);
            }

            // Redrawing the chart and signalling completion are UI work, so both run synchronously
            // on the UI thread, with the chart first.
            reportBuildingContext.InvokeUiSync(() =>
            {
                RedrawChart(_actMonReportData.ZoneActivities);
                RaiseSuccesCompletedSync();
            });
        }

        /// <summary>
        /// Replaces all series with one line series per zone, bound to ChartPoints with the date as
        /// Key and the lane level as Value.
        /// </summary>
        private void RedrawChart(Dictionary<Guid, ActivityMonitoringDataContext> dataContexts)
        {
            _reportPresentationControl.ReportChart.Series.Clear();

            foreach (Guid guid in dataContexts.Keys)
            {
                ActivityMonitoringDataContext currentContext = dataContexts[guid];
                LineSeries lSeries = new LineSeries
                {
                    IndependentValuePath = "Key",
                    DependentValuePath = "Value",
                    Title = currentContext.Title,
                    ItemsSource = currentContext.ChartPoints
                };

                _reportPresentationControl.ReportChart.Series.Add(lSeries);
            }
        }

        private void OnExportOccured(string fileName, string filter)
        {
            try
            {
                Window window = GUIcommon.FindAncestor<Window>(_reportPresentationControl.RootView);
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    FileName = fileName,
                    Filter = filter
                };
                // A cancelled or closed dialog returns false or null, and nothing is written.
                if (saveFileDialog.ShowDialog(window) != true) return;

                var exporter = new ExcelReportWriter(_actMonReportData);
                exporter.SaveToFile(saveFileDialog.FileName);
            }
            catch (ReportBuildingException ex)
            {
                // A ReportBuildingException's message is shown to the user as it is.
                string msg = ex.Message;
                GUIcommon.ShowInfo(_reportPresentationControl.RootView, msg);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a failing dialog or write, is logged and shown with a
                // generic translated message.
                string msgWrongPath = Localization.LocalizationManager.Instance.Translate("GUI.Report.MessageNoSaveFileDialog");
                ErrorLogger.LogError(ex, "SaveFileDialog" + msgWrongPath);
                GUIcommon.ShowInfo(_reportPresentationControl.RootView, msgWrongPath);
            }
        }
    }
}
