/*
 * Adds an activity report to the host's report framework, supplying its settings and presentation
 * controls. It builds a checkable tree of the channels that have this analyst attached, with one
 * child node per monitoring zone, and validates the input before building. CreateReportState
 * collects the checked zone nodes into a ReportState, and the background build turns archive
 * events into ActivityReportData. The result is drawn as line series on the UI thread and kept in
 * a field, so that a later export request from the presentation control can write it to a chosen
 * file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using Gardalor;
using Gardalor.Action_;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using Gardalor.GUI.Reports.ReportMeta;
using ActivityMonitoring.Common;
using GUISDK;
using GUISDK.Helpers;
using GUISDK.Reports;
using Localization;
using Microsoft.Win32;

namespace ActivityMonitoring.Client.GUI.Report
{
	/// <summary>
	/// The attribute, PluginId and _analystId all use this same GUID; _analystId filters channels
	/// and looks up their plugin settings.
	/// </summary>
	[ReportAttachToPlugin("C1E048A3-362B-4902-B588-51EA50A4B497")]
	[ReportLocalizedName("Plugins.ActivityMonitoring.GUI.Report.ShortName")]
	public class StaffActivityReport : BasePluginReport<ReportState>
	{
		private ActivityReportData _actMonReportData;
		private readonly Guid _analystId;
		/// <summary>
		/// Cleared and refilled on every CreateReportState, and this list is what is handed to the
		/// new ReportState.
		/// </summary>
		private readonly List<ZoneChannelContentDescription> _oneZoneChannelContentDescriptions = new List<ZoneChannelContentDescription>();
		private IPluginClientToolSet _pluginClientToolSet;
		private readonly StaffActivityReportSettings _reportSettingsControl;
		private readonly StaffActivityReportPresentation _reportPresentationControl;
		private readonly CheckableChannelTreeBuilder _channelsTreeBuilder;

		public override Guid PluginId
		{
			get { return new Guid("C1E048A3-362B-4902-B588-51EA50A4B497"); }
		}

		public StaffActivityReport()
		{
			_analystId = new Guid("C1E048A3-362B-4902-B588-51EA50A4B497");
			_channelsTreeBuilder = new CheckableChannelTreeBuilder();
			_reportSettingsControl = new StaffActivityReportSettings();
			_reportPresentationControl = new StaffActivityReportPresentation();
			// Export requests from the presentation control are handled by OnExportOccured for the
			// lifetime of the report.
			_reportPresentationControl.ExportRequested += OnExportOccured;
		}

		public override void Dispose()
		{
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

		public override void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings,
			IFullScreenController reportFullScreenController)
		{
			// The toolset stored here is used later by CreateChannelNodes, the background build
			// and export, so Initialize must run before them.
			_pluginClientToolSet = pluginToolSet;
			var rootSecObjectDescription = _pluginClientToolSet.ConfigReader.RootSecObjectDescription;
			InitializeChannelTree(rootSecObjectDescription);
		}

		private void InitializeChannelTree(ISecObjectDescription rootSecObjectDescription)
		{
			var children = rootSecObjectDescription.GetAllChildrenChannelDescriptions();
			var guids = new List<Guid>();
			foreach (var channelDescription in children)
			{
				// Channels without this analyst attached are left out of the tree.
				if (!channelDescription.AttachedAnalysts.Contains(_analystId))
					continue;
				var id = channelDescription.Id;
				guids.Add(id);
			}

			_channelsTreeBuilder.BuildChannelsTree(_reportSettingsControl.ChannelTree, rootSecObjectDescription, guids,
				false);
			// The callback supplies the zone children of each channel node.
			_channelsTreeBuilder.BuildContentForChannelNode(CreateChannelNodes);
			// Passing an empty list starts the report with nothing checked; the tree is then fully
			// expanded.
			_channelsTreeBuilder.SetCheckedChannelsByGuid(new List<Guid>());
			_channelsTreeBuilder.ExpandAllTree(true);
		}

		private IEnumerable<CheckableChannelTreeViewModel> CreateChannelNodes(
			CheckableChannelTreeViewModel channelsTreeNodeChannel)
		{
			var checkableChannelTreeViewModelList = new List<CheckableChannelTreeViewModel>();
			var description = channelsTreeNodeChannel.Description;
			var id = description.Id;
			var monitoringSettings =
				(ActivityMonitoringSettings)
				(_pluginClientToolSet.ConfigReader.GetFullPluginSettingsForChannel(_analystId, id).channelSpecificSettings ??
				 ActivityMonitoringSettings.DefaultSettings());
			for (var index = 0; index < monitoringSettings.MonitoringZones.Count; ++index)
			{
				var monitoringZone = monitoringSettings.MonitoringZones[index];
				var oneZoneChannelContentDescription = new ZoneChannelContentDescription(monitoringZone.Name, id, monitoringZone.Id);
				// Each zone node starts unchecked and carries the zone name, channel id and zone
				// id used later to build the report.
				var checkableChannelTreeViewModel = new CheckableChannelTreeViewModel(TreeItemType.Zone, oneZoneChannelContentDescription, false)
				{
					Name = oneZoneChannelContentDescription.Name
				};
				checkableChannelTreeViewModelList.Add(checkableChannelTreeViewModel);
			}

			return checkableChannelTreeViewModelList;
		}

		protected override bool IsInvalidInputParams(out ReportBuildingException exception)
		{
			// Equal start and end times are rejected as well as a start after the end.
			if (_reportSettingsControl.DateTimeLocalStart >= _reportSettingsControl.DateTimeLocalEnd)
			{
				exception =
					new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageWrongTime"));
				return true;
			}
			var treeItemTypeList = new List<TreeItemType>
			{
				TreeItemType.Zone
			};
			// Only checked nodes of type Zone are counted.
			var count = _channelsTreeBuilder.GetCheckedChannels(treeItemTypeList).Count;
			if (count == 0)
			{
				exception =
					new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageNoZones"));
				return true;
			}
			exception = null;
			return false;
		}

		private void FilZoneList()
		{
			_oneZoneChannelContentDescriptions.Clear();
			var treeItemTypeList = new List<TreeItemType>
			{
				TreeItemType.Zone
			};
			var checkedChannels = _channelsTreeBuilder.GetCheckedChannels(treeItemTypeList);
			foreach (var checkableChannelTreeViewModel in checkedChannels)
			{
				// Checked nodes whose description is not a zone description are skipped.
				var freeContentDescriptions = checkableChannelTreeViewModel.Description as ZoneChannelContentDescription;
				if (freeContentDescriptions == null)
					continue;
				_oneZoneChannelContentDescriptions.Add(freeContentDescriptions);
			}
		}

		protected override ReportState CreateReportState()
		{
			var startTime = _reportSettingsControl.DateTimeLocalStart;
			var endTime = _reportSettingsControl.DateTimeLocalEnd;
			FilZoneList();
			return new ReportState(startTime, endTime, _oneZoneChannelContentDescriptions);
		}

		protected override void BuildReportInBackgroundThread(ReportState pluginReportState,
			IReportBuildingContext reportBuildingContext)
		{
			var archiveEventsReader = _pluginClientToolSet.ArchiveEventsReader;
			// The cancellation check is passed in as a delegate so the builder can stop a long
			// build.
			_actMonReportData = ActivityReportBuilder.Build(pluginReportState, archiveEventsReader, reportBuildingContext.ThrowIfCancellationRequested);
			if (_actMonReportData == null)
			{
				var message = LocalizationManager.Instance.Translate("GUI.Report.MessageNoData");
				throw new ReportBuildingException(message);
			}
			// The chart redraw and the completion signal run synchronously on the UI thread, since
			// the build itself runs in the background.
			reportBuildingContext.InvokeUiSync(() =>
			{
				RedrawChart(_actMonReportData.DataContexts);
				RaiseSuccesCompletedSync();
			});
		}

		private void RedrawChart(Dictionary<Guid, Dictionary<Guid, ZoneActivityDataContext>> dataContexts)
		{
			_reportPresentationControl.ReportChart.Series.Clear();
			// One line series is added for every inner entry of the nested dictionary. Each series
			// plots Key against Value of that entry's chart points and is titled with the entry's
			// Title.
			foreach (var guid in dataContexts.Keys)
			{
				foreach (var key in dataContexts[guid].Keys)
				{
					var dataContextSingleZone = dataContexts[guid][key];
					var source = new LineSeries {IndependentValuePath = "Key", DependentValuePath = "Value", Title = dataContextSingleZone.Title, ItemsSource = dataContextSingleZone.GetChartPoints() };
					_reportPresentationControl.ReportChart.Series.Add(source);
				}
			}
		}

		private void OnExportOccured(string fileName, string filter)
		{
			try
			{
				var window = AncestorHelper.FindAncestor<Window>(_reportPresentationControl.RootView);
				var saveFileDialog = new SaveFileDialog {FileName = fileName, Filter = filter};
				// Closing the dialog without choosing a file exports nothing.
				if (saveFileDialog.ShowDialog(window) != true)
					return;
				var channels = _pluginClientToolSet.ArchiveEventsReader.GetChannels();
				new ActivityReportExporter(_actMonReportData, channels).Export(saveFileDialog.FileName);
			}
			catch (ArgumentNullException)
			{
				var message = LocalizationManager.Instance.Translate("GUI.Report.MessageNoData");
				ShowInfo(_reportPresentationControl.RootView, message);
			}
			catch (Exception exception)
			{
				var message = LocalizationManager.Instance.Translate("GUI.Report.MessageNoSaveFileDialog");
				ActivityMonitoringPlugin.Logger.LogException(exception, "SaveFileDialog" + message);
				ShowInfo(_reportPresentationControl.RootView, message);
			}
		}
	}
}
