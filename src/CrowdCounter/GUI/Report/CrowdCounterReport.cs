/*
 * A report plugin that charts peak crowd counts for each selected detection zone over a time
 * window. Initialize builds a channel tree from the channels that have this analyst attached, with
 * one child node for each detection area, and each check change rebuilds the selected-zone list.
 * IsInvalidInputParams rejects a bad window or an empty selection. CreateReportState snapshots the
 * window and zones, and BuildReportInBackgroundThread reads CrowdCountEvent archive events. It
 * turns each event's comment into zone counts, keeps a running peak per channel and zone, and
 * emits a point once a time interval has passed. It then draws one line per zone on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.DataVisualization.Charting;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using Gardalor.RealTimeFrameProviding;
using GUISDK;
using GUISDK.Trees;
using GUISDK.Reports;
using CrowdCounter.Common;
using Localization;

namespace CrowdCounter.GUI.Report
{
	[PluginShortName("Plugins.CrowdCounter.GUI.Report.ShortName")]
	[PluginGuid("65051ABD-6493-4078-A187-628A1E04FCEF")]
	public class CrowdCounterReport : BasePluginReport<ReportState>
	{
		/// <summary>
		/// The same GUID as PluginId. It selects the channels that have this analyst attached and
		/// reads their per-channel settings.
		/// </summary>
		private readonly Guid _analystId;
		private IPluginClientToolSet _pluginClientToolSet;
		private readonly ReportPresentationControl _reportPresentationControl;
		private readonly ReportSettingsControl _reportSettingsControl;
		private readonly ChannelsTreeBuilder _channelsTreeBuilder;
		/// <summary>
		/// The zones currently checked in the tree. CheckedStateChanged refills it, and validation
		/// and state creation read it.
		/// </summary>
		private readonly List<ChannelContentDescriptor> _channelZoneNumDescritions = new List<ChannelContentDescriptor>();
		/// <summary>
		/// This field and _pointInterval are written during the background build and carry state
		/// from event to event within one build.
		/// </summary>
		private DateTime _lastPointTime;
		private TimeSpan _pointInterval;
		/// <summary>
		/// The span of the found events is cut into this many parts. For example, a two-hour span
		/// gives a two-minute interval.
		/// </summary>
		private const int TotalPointCount = 60;

		public override Guid PluginId
		{
			get { return new Guid("65051ABD-6493-4078-A187-628A1E04FCEF"); }
		}

		public CrowdCounterReport()
		{
			_analystId = new Guid("65051ABD-6493-4078-A187-628A1E04FCEF");
			_reportSettingsControl = new ReportSettingsControl();
			_reportPresentationControl = new ReportPresentationControl();
			_channelsTreeBuilder = new ChannelsTreeBuilder();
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

		/// <summary>
		/// Returns true, with a translated message, when the window is empty or reversed (equal
		/// times count as invalid) or when no zone is selected.
		/// </summary>
		protected override bool IsInvalidInputParams(out ReportBuildingException exception)
		{
			if (_reportSettingsControl.StartTime >= _reportSettingsControl.EndTime)
			{
				exception = new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageWrongTime"));
				return true;
			}
			if (!_channelZoneNumDescritions.Any() || _reportSettingsControl.ChannelTree.CheckedLeafs.Count == 0)
			{
				exception = new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageNoZones"));
				return true;
			}

			exception = null;
			return false;
		}

		protected override ReportState CreateReportState()
		{
			DateTime endDateTimeLocal = _reportSettingsControl.EndTime;
			DateTime startDateTimeLocal = _reportSettingsControl.StartTime;
			// The list is copied so that checking nodes while a build runs does not change the
			// zones that build uses. The times are the UTC values the settings properties return.
			var channelZoneNumDescritions = new List<ChannelContentDescriptor>(_channelZoneNumDescritions);

			return new ReportState(
				startDateTimeLocal,
				endDateTimeLocal,
				channelZoneNumDescritions);
		}

		public override void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings,
			IFullScreenController reportFullScreenController)
		{
			// The tool set must be stored before the tree is built, because
			// ChannelContentNodeCreate and the background build read it.
			_pluginClientToolSet = pluginToolSet;
			ISecObjectDescription rootSecObjectDescription = _pluginClientToolSet.ConfigReader.RootSecObjectDescription;
			InitializeChannelTree(rootSecObjectDescription);
		}

		private void InitializeChannelTree(ISecObjectDescription rootSecObjectDescription)
		{
			List<IChannelDescription> channelDescriptions = rootSecObjectDescription.GetAllChildrenChannelDescriptions();

			var channelsWithAnalyst = new List<Guid>();

			foreach (IChannelDescription channelDescription in channelDescriptions)
			{
				// Channels without this analyst attached are left out of the tree and are never
				// checked.
				if (!channelDescription.AttachedAnalysts.Contains(_analystId))
					continue;

				Guid channelGuid = channelDescription.Id;
				channelsWithAnalyst.Add(channelGuid);
			}

			_channelsTreeBuilder.BuildChannelsTree(_reportSettingsControl.ChannelTree, rootSecObjectDescription, channelsWithAnalyst, false);

			_channelsTreeBuilder.BuildContentForChannelNode(ChannelContentNodeCreate);

			// The handler is attached before the channels are checked, so any change the initial
			// checking reports reaches the zone list.
			_reportSettingsControl.ChannelTree.CheckedStateChanged += CheckedStateChanged;

			_channelsTreeBuilder.SetCheckedChannelsByGuid(channelsWithAnalyst);
		}

		private IEnumerable<ChannelsTreeNode> ChannelContentNodeCreate(ChannelsTreeNodeChannel channelsTreeNodeChannel)
		{
			var channelContentNodes = new List<ChannelsTreeNode>();

			IChannelDescription channelDescription = channelsTreeNodeChannel.Description;
			Guid channelGuid = channelDescription.Id;
			var fullPluginSettings = _pluginClientToolSet.ConfigReader.GetFullPluginSettingsForChannel(_analystId, channelGuid);
			// The cast runs before ??, so a channel with no specific settings falls back to the
			// default settings.
			var cs = (CrowdCounterSettings)(object)fullPluginSettings.channelSpecificSettings ?? CrowdCounterSettings.DefaultSettings();

			// Each detection area becomes a zone node whose index i is the zone number that event
			// comments refer to.
			for (int i = 0; i < cs.DetectionAreas.Count; i++)
			{
				var zoneDef = cs.DetectionAreas[i];
				var zoneDescription = new ChannelContentDescriptor(zoneDef.Name, channelGuid, i);
				var channelContentNode = new ChannelsTreeNode(zoneDescription) { Name = zoneDescription.Name };
				channelContentNodes.Add(channelContentNode);
			}

			return channelContentNodes;
		}

		private void CheckedStateChanged(List<TreeViewModel> bindableTreeViewItems)
		{
			// The list is cleared and refilled, so it mirrors exactly the items passed in. Each
			// item must be a channel tree node that carries a ChannelContentDescriptor, or the
			// casts throw.
			_channelZoneNumDescritions.Clear();
			foreach (TreeViewModel bindableTreeViewItem in bindableTreeViewItems)
			{
				var channelsTreeNode = (ChannelsTreeNode)bindableTreeViewItem;
				var zoneDescription = (ChannelContentDescriptor)channelsTreeNode.BaseDescription;

				_channelZoneNumDescritions.Add(zoneDescription);
			}
		}
		
		protected override void BuildReportInBackgroundThread(ReportState pluginReportState, IReportBuildingContext reportBuildingContext)
		{
			IArchiveEventsReader archiveEventsReader = _pluginClientToolSet.ArchiveEventsReader;
			DateTime startDateTimeLocal = pluginReportState.StartTime;
			DateTime endDateTimeLocal = pluginReportState.EndTime;
			List<ChannelContentDescriptor> channelZoneNumDescritions = pluginReportState.Zones;
			List<Guid> channelGuids = pluginReportState.ChannelIds;

			// The series share indexes with the zone list, which lets AddDataToSeries and
			// RedrawChart pair them by position.
			var graphDataContexts = new SeriesData[channelZoneNumDescritions.Count];
			for (int i = 0; i < graphDataContexts.Length; ++i)
			{
				graphDataContexts[i] = new SeriesData();
			}

			Guid eventType = typeof(CrowdCountEvent).GUID;
			// The search is limited to the state's channels and the CrowdCountEvent type within
			// the window.
			var specialEventsSearchParams = new SpecialEventsSearchParams(
				SelectedItemsStrict<Guid>.CreateStrictSelective(channelGuids),
				eventType,
				SelectedItems<EventCategories>.CreateAll(),
				startDateTimeLocal,
				endDateTimeLocal,
				true,
				0,
				100000);

			// Cancellation is checked once, before the archive query. After that, the event loop
			// runs to the end.
			reportBuildingContext.ThrowIfCancellationRequested();

			FindSpecialEventsResult findRecordsResult = archiveEventsReader.FindSpecialEvents(specialEventsSearchParams);

			// Starting at the window start means the first point appears only once an event
			// arrives at least one interval later.
			_lastPointTime = startDateTimeLocal;
			var storedOccupancies = new Dictionary<Tuple<Guid, int>, int>();
			IArchiveEvent[] events = findRecordsResult.Events;
			// With no events, no interval is computed, which keeps Max and Min off an empty
			// sequence, and the chart is redrawn with empty series.
			if (events.Any())
			{
				_pointInterval = GetPointInterval(findRecordsResult, TotalPointCount);
				foreach (IArchiveEvent archiveEvent in events)
				{
					var parsedData = ParseEvComment(archiveEvent.RawEvent.Comment, channelZoneNumDescritions);

					// Peaks are kept per channel and zone number, each with its own running
					// maximum between points.
					foreach (int key in parsedData.Keys)
					{
						var occupancy = parsedData[key];
						var storedKey = Tuple.Create(archiveEvent.ChannelId, key);
						if (!storedOccupancies.ContainsKey(storedKey))
							storedOccupancies.Add(storedKey, occupancy);
						else if(occupancy > storedOccupancies[storedKey])
							storedOccupancies[storedKey] = occupancy;
					}

					// A point is emitted when the gap since the last point reaches the interval.
					// For example, with a one-minute interval and the last point at 10:00, counts
					// of 5 at 10:00:20, 8 at 10:00:40 and 3 at 10:01:05 emit a single point of 8
					// at 10:01:05. A zero interval emits a point on every event.
					if (archiveEvent.RawEvent.EventTime - _lastPointTime >= _pointInterval)
					{
						// Only the keys found in this event get a point, and the Clear below drops
						// every stored peak, including those of other channels and zones.
						foreach (int key in parsedData.Keys)
							AddDataToSeries(archiveEvent.ChannelId, key, archiveEvent.RawEvent.EventTime.ToLocalTime(), storedOccupancies[Tuple.Create(archiveEvent.ChannelId, key)], graphDataContexts, channelZoneNumDescritions);

						_lastPointTime = archiveEvent.RawEvent.EventTime;
						storedOccupancies.Clear();
					}
				}
			}

			// Redrawing and signalling success run synchronously on the UI thread, because the
			// chart belongs to it.
			reportBuildingContext.InvokeUiSync(() =>
			{
				RedrawChart(graphDataContexts, channelZoneNumDescritions);
				RaiseSuccesCompletedSync();
			});
		}

		/// <summary>The spacing of the chart's points: the found events' time span cut into pointCount parts.</summary>
		private static TimeSpan GetPointInterval(FindSpecialEventsResult result, int pointCount)
		{
			var times = result.Events.Select(e => e.RawEvent.EventTime).ToList();
			// Integer tick division truncates. A span of less than pointCount ticks gives a zero
			// interval.
			return TimeSpan.FromTicks((times.Max() - times.Min()).Ticks / pointCount);
		}

		/// <summary>
		/// Parses statements such as "0:5/10;1:3" into {0: 5, 1: 3}. A statement counts only when
		/// its zone number equals the Index of some selected zone on any channel. Statements that
		/// do not have exactly one ':' are skipped, and the first value for a zone number wins.
		/// </summary>
		private static Dictionary<int, int> ParseEvComment(string com, List<ChannelContentDescriptor> zoneNumDescritions)
		{
			var factOccupancies = new Dictionary<int, int>();
			var zoneStatements = com.Split(';');
			for (int i = 0; i < zoneStatements.Length; i++)
			{
				var zoneOccupancy = zoneStatements[i].Split(':');
				if (zoneOccupancy.Length == 2)
				{
					try
					{
						var factOccupancy = 0;
						// A non-numeric zone number or count throws here. The exception is logged,
						// and only that statement is skipped.
						var zNum = Convert.ToInt32(zoneOccupancy[0]);
						foreach (ChannelContentDescriptor zoneDean in zoneNumDescritions)
						{
							if (zoneDean.Index != zNum)
								continue;

							// The count is the part before the first '/'.
							var cForZNum = zoneOccupancy[1].Split('/');
							if (cForZNum.Length != 0)
								factOccupancy = Convert.ToInt32(cForZNum[0]);

							if(!factOccupancies.ContainsKey(zNum))
								factOccupancies.Add(zNum, factOccupancy);
						}
					}
					catch (Exception e)
					{
						ErrorLogger.LogException(e, "CrowdCounterReport:ParseEvComment");
					}
				}
			}
				
			return factOccupancies;
		}

		/// <summary>
		/// Appends the point to the series of the first selected zone that matches both the channel
		/// and the zone number. If no zone matches, nothing is added.
		/// </summary>
		private void AddDataToSeries(Guid channelId, int zNum, DateTime dt, int cnt, SeriesData[] dataContexts, List<ChannelContentDescriptor> zoneNumDescritions)
		{
			for (int i = 0; i < zoneNumDescritions.Count; i++)
			{
				ChannelContentDescriptor znd = zoneNumDescritions[i];
				if (channelId != znd.Id || zNum != znd.Index)
					continue;

				dataContexts[i].Points.Add(new KeyValuePair<DateTime, int>(dt, cnt));
				return;
			}
		}


		private void RedrawChart(SeriesData[] dataContexts, List<ChannelContentDescriptor> zoneNumDescritions)
		{
			// Old series are removed, so each build shows only its own zones.
			_reportPresentationControl.LineChart.Series.Clear();

			for (int i = 0; i < dataContexts.Length; i++)
			{
				SeriesData dataContext = dataContexts[i];
				// Key supplies the time for the x axis and Value the count for the y axis, and the
				// series is titled with the zone's name.
				var series = new LineSeries
				{
					IndependentValuePath = "Key",
					DependentValuePath = "Value",
					Title = zoneNumDescritions[i].Name,
					ItemsSource = dataContext.Points
				};

				_reportPresentationControl.LineChart.Series.Add(series);
			}
		}
	}
}
