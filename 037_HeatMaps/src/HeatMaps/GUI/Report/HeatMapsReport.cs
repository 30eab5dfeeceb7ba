/*
 * Builds heat map reports for the channels that have this plugin's analyst attached, and shows
 * them on a plan. Initialize must run first: it creates the picture loader, the settings and
 * presentation view models, the settings control and the channel tree that every other member
 * uses. CreateReportState turns the settings and the checked channels into a ReportSettings.
 * BuildReportInBackgroundThread gives that to the main loader and rebuilds a list of per-interval
 * loaders under a lock it shares with the plan view model, then hands the results to the UI.
 * Channels with no data are reported by throwing after the view has been updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.GUI.Reports;
using GUISDK;
using GUISDK.Reports;
using HeatMaps.Common.Presentation;
using HeatMaps.Common.ReportSettings;
using Localization;

namespace HeatMaps.GUI.Report
{
    /// <summary>
    ///     Визуальный класс для генерации отчета Тепловые карты
    /// </summary>
    [ReportLocalizedName("Plugins.HeatMaps.GUI.Report.ShortName")]
    [ReportAttachToPlugin("EDF48EE0-78B0-45C0-93A0-98E739996124")]
    public class HeatMapsReport : BasePluginReport<ReportSettings>
    {
        /// <summary>
        /// Passed to every PictureLoader created here, both the main one and each per-interval one.
        /// </summary>
        private readonly ChannelFilter _archiveIntervalsReceiver;
        private readonly Guid _analystId;
        /// <summary>
        /// Shared with HeatMapPlanViewModel so the per-interval loader list is never read while
        /// GenerateDynamicBitmaps or Dispose replaces or clears it.
        /// </summary>
        private readonly object _dynamicPicturesGeneratorsLock;
        /// <summary>
        /// Filled only by FillChannelList, so it holds the check state from the last
        /// CreateReportState, not the tree's current state.
        /// </summary>
        private readonly List<IChannelDescription> _channelDescriptions = new List<IChannelDescription>();
        private readonly CheckableChannelTreeBuilder _channelsTreeBuilder;

        /// <summary>
        /// Result of FillRequest; a null result makes CreateReportState return null.
        /// </summary>
        private HeatMapRequest _lastHeatMapRequest;
        private IPluginClientToolSet _clientToolSet;
        private ChannelSelection _picturesGenerator;
        /// <summary>
        /// Each entry pairs a loader for one time interval with its label, the interval's local end
        /// time.
        /// </summary>
        private List<Tuple<ChannelSelection, string>> _dynamicPicturesGenerators;
        private HeatMapsReportSettingsViewModel _heatMapsReportSettingsViewModel;
        private HeatMapPlanViewModel _heatMapsReportPresentationViewModel;
        private HeatMapsReportPresentation _heatMapsReportPresentation;
        private HeatMapsReportSettings _heatMapsReportSettings;

        public HeatMapsReport(ChannelFilter archiveIntervalsReceiver) : base()
        {
            _archiveIntervalsReceiver = archiveIntervalsReceiver;

            // Same value as the attach attribute and PluginId; InitializeChannelTree offers only
            // channels whose attached analysts include it.
            _analystId = new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124");
            _channelsTreeBuilder = new CheckableChannelTreeBuilder();
            _dynamicPicturesGeneratorsLock = new object();
        }

        /// <summary>
        /// Builds a new list on each read, in _channelDescriptions order.
        /// </summary>
        private List<Guid> CheckedChannels => _channelDescriptions.Select(channelDescription => channelDescription.Id).ToList();

        public override bool IsReportContentScrollDisabled => true;

        public override Guid PluginId => new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124");

        public override object GetSettingsControl()
        {
            return _heatMapsReportSettings;
        }

        public override object GetPresentationControl()
        {
            return _heatMapsReportPresentation;
        }

        /// <summary>
        /// GetSettingsControl and GetPresentationControl return null until this has run.
        /// </summary>
        public override void Initialize(
            IPluginClientToolSet pluginToolSet,
            IPluginReportSettings pluginReportSettings,
            IFullScreenController reportFullScreenController)
        {
            _clientToolSet = pluginToolSet;
            _picturesGenerator = new PictureLoader(
                _clientToolSet.ArchiveEventsReader,
                _clientToolSet.ConfigReader,
                _archiveIntervalsReceiver);

            _dynamicPicturesGenerators = new List<Tuple<ChannelSelection, string>>();

            _heatMapsReportPresentationViewModel = new HeatMapPlanViewModel(
                _picturesGenerator,
                _dynamicPicturesGenerators,
                _clientToolSet.ConfigReader,
                _dynamicPicturesGeneratorsLock);

            _heatMapsReportPresentation = new HeatMapsReportPresentation(_heatMapsReportPresentationViewModel);

            _heatMapsReportSettingsViewModel = new HeatMapsReportSettingsViewModel(_clientToolSet);

            // Any settings change reloads the presentation's settings and hides the map time step.
            _heatMapsReportSettingsViewModel.SettingsWasChanged += _heatMapsReportPresentation.LoadSettings;
            _heatMapsReportSettingsViewModel.SettingsWasChanged += _ => _heatMapsReportPresentationViewModel.ShowMapTimeStep = false;

            // Messages from the plan view model are shown as info over the presentation control.
            _heatMapsReportPresentationViewModel.NotificationRaised += message => ShowInfo(_heatMapsReportPresentation, message);

            // The settings control must exist before InitializeChannelTree, which builds into its
            // ChannelTree.
            _heatMapsReportSettings = new HeatMapsReportSettings(_heatMapsReportSettingsViewModel);

            var rootSecObjectDescription = _clientToolSet.ConfigReader.RootSecObjectDescription;
            InitializeChannelTree(rootSecObjectDescription);
        }

        /// <summary>
        /// The null checks let Dispose run even when Initialize never did; the list is disposed
        /// under the lock so the plan view model never sees half-disposed loaders.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _picturesGenerator?.Dispose();
            _channelsTreeBuilder?.Dispose();

            lock (_dynamicPicturesGeneratorsLock)
            {
                if (_dynamicPicturesGenerators == null) return;

                foreach (var generator in _dynamicPicturesGenerators)
                {
                    generator?.Item1?.Dispose();
                }

                _dynamicPicturesGenerators.Clear();
            }
        }

        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            // Reads the tree directly because _channelDescriptions is refreshed only later, in
            // CreateReportState.
            if (_channelsTreeBuilder.GetCheckedChannelsGuids().Count == 0)
            {
                const string messageNoZones = "GUI.Report.MessageNoZones";

                exception = new ReportBuildingException(LocalizationManager.Instance.Translate(messageNoZones));
                return true;
            }

            // Only the calendar days are compared here; the times of day are checked separately
            // below.
            var isStartRangeBiggerThanEnd = _heatMapsReportSettingsViewModel.StartPeriod.Date > _heatMapsReportSettingsViewModel.EndPeriod.Date;

            // Times are compared in minutes of the day, apart from the dates: a minimum of 9:30
            // (570) and a maximum of 9:15 (555) is rejected even when the end date is days after
            // the start date.
            var isTimeRangeWrong = _heatMapsReportSettingsViewModel.TimeMinHours * 60 + _heatMapsReportSettingsViewModel.TimeMinMinutes >
                                  _heatMapsReportSettingsViewModel.TimeMaxHours * 60 + _heatMapsReportSettingsViewModel.TimeMaxMinutes;

            if (isStartRangeBiggerThanEnd || isTimeRangeWrong)
            {
                const string messageWrongDate = "GUI.Report.MessageWrongTime";

                exception = new ReportBuildingException(LocalizationManager.Instance.Translate(messageWrongDate));
                return true;
            }

            exception = null;
            return false;
        }

        /// <summary>
        /// Overwrites StartPeriod and EndPeriod in the settings view model with their date plus the
        /// chosen minimum and maximum times, then converts both from local time to UTC for the
        /// request.
        /// </summary>
        protected override ReportSettings CreateReportState()
        {
            FillChannelList();

            // Read before the request is built so the request can refer to the channel now on
            // screen.
            var onChannelViewed = _heatMapsReportPresentationViewModel.CurrentDisplayedChannel;

            _heatMapsReportSettingsViewModel.StartPeriod = new DateTime(
                _heatMapsReportSettingsViewModel.StartPeriod.Year,
                _heatMapsReportSettingsViewModel.StartPeriod.Month,
                _heatMapsReportSettingsViewModel.StartPeriod.Day,
                _heatMapsReportSettingsViewModel.TimeMinHours,
                _heatMapsReportSettingsViewModel.TimeMinMinutes,
                0);

            _heatMapsReportSettingsViewModel.EndPeriod = new DateTime(
                _heatMapsReportSettingsViewModel.EndPeriod.Year,
                _heatMapsReportSettingsViewModel.EndPeriod.Month,
                _heatMapsReportSettingsViewModel.EndPeriod.Day,
                _heatMapsReportSettingsViewModel.TimeMaxHours,
                _heatMapsReportSettingsViewModel.TimeMaxMinutes,
                0);

            var utcTimeStart = _heatMapsReportSettingsViewModel.StartPeriod.ToUniversalTime();
            var utcTimeEnd = _heatMapsReportSettingsViewModel.EndPeriod.ToUniversalTime();

            _lastHeatMapRequest = _heatMapsReportSettingsViewModel.FillRequest(
                onChannelViewed,
                CheckedChannels,
                utcTimeStart,
                utcTimeEnd);

            if (_lastHeatMapRequest == null) return null;

            var reportSize = _heatMapsReportSettingsViewModel.ReportSize;
            var imageGenerator = _heatMapsReportSettingsViewModel.HmImageGenerator;

            return _heatMapsReportSettingsViewModel.GetHeatMapReportMultiChannelSettings(
                CheckedChannels,
                _lastHeatMapRequest,
                reportSize,
                imageGenerator);
        }

        /// <summary>
        /// Callers must hold _dynamicPicturesGeneratorsLock. Ranges over two days get daily steps
        /// from local midnight; start at 15:00 on day 1 and end at 18:00 on day 4 gives intervals
        /// ending at midnight of days 2, 3 and 4, so the first interval starts before the range.
        /// Ranges over two hours get hourly steps from the exact start: 08:00 to 12:00 gives ends
        /// at 9, 10, 11 and 12. Shorter ranges leave the list empty.
        /// </summary>
        private void GenerateDynamicBitmaps(ReportSettings setting)
        {
            var timeStep = TimeSpan.FromMinutes(60);
            var timeFormat = string.Empty;

            // The loaders being removed here are disposed first.
            foreach (var oldGenerator in _dynamicPicturesGenerators)
            {
                oldGenerator?.Item1?.Dispose();
            }

            _dynamicPicturesGenerators.Clear();

            var timeDifference = setting.TimeRange.EndTime - setting.TimeRange.StartTime;
            DateTime timeToStart;

            if (timeDifference > TimeSpan.FromDays(2))
            {
                timeStep = TimeSpan.FromHours(24);
                var localStartTime = setting.TimeRange.StartTime.ToLocalTime();
                // The local midnight is turned back into UTC so the interval bounds stay in the
                // same time base as the settings.
                timeToStart = new DateTime(localStartTime.Year, localStartTime.Month, localStartTime.Day).ToUniversalTime();
                timeFormat = "dd-MM";
            }
            else if (timeDifference > TimeSpan.FromHours(2))
            {
                timeStep = TimeSpan.FromMinutes(60);
                timeToStart = setting.TimeRange.StartTime;
                timeFormat = "t";
            }
            else
            {
                return;
            }

            timeToStart += timeStep;

            // The added minute lets an interval ending exactly at the range end, like 12:00 above,
            // still be included.
            while (timeToStart <= setting.TimeRange.EndTime.AddMinutes(1))
            {
                // Each loader gets its own settings built from the report settings, with this
                // interval's bounds.
                var setting1 = new ReportSettings(setting);
                setting1.TimeRange.StartTime = timeToStart - timeStep;
                setting1.TimeRange.EndTime = timeToStart;

                var generator = new PictureLoader(
                    _clientToolSet.ArchiveEventsReader,
                    _clientToolSet.ConfigReader,
                    _archiveIntervalsReceiver);

                generator.SetSetting(setting1);

                _dynamicPicturesGenerators.Add(new Tuple<ChannelSelection, string>(
                    generator,
                    setting1.TimeRange.EndTime.ToLocalTime().ToString(timeFormat)));

                timeToStart += timeStep;
            }
        }

        /// <summary>
        /// The main loader is configured and the interval loaders rebuilt before the view model is
        /// told the time steps changed, so it reads the new list; the main picture is generated
        /// last.
        /// </summary>
        protected override void BuildReportInBackgroundThread(
            ReportSettings setting,
            IReportBuildingContext reportBuildingContext)
        {
            _picturesGenerator.SetSetting(setting);

            lock (_dynamicPicturesGeneratorsLock)
            {
                GenerateDynamicBitmaps(setting);
            }

            _heatMapsReportPresentationViewModel.RaiseTimeStepsChanged();

            // Maps each channel id to whether a picture was produced for it.
            var successfulChannels = _picturesGenerator.GeneratePicture();

            // The view is updated and completion is raised on the UI thread.
            reportBuildingContext.InvokeUiSync(() =>
            {
                EnableButtonsAndShowBitmap(successfulChannels, setting);
                RaiseSuccesCompletedSync();
            });
        }

        private void InitializeChannelTree(ISecObjectDescription rootSecObjectDescription)
        {
            var allChannels = rootSecObjectDescription.GetAllChildrenChannelDescriptions();
            var analystChannelsIds = new List<Guid>();

            foreach (var channel in allChannels)
            {
                if (channel.AttachedAnalysts.Contains(_analystId))
                {
                    var id = channel.Id;
                    analystChannelsIds.Add(id);
                }
            }

            // Only channels with this analyst attached are passed as selectable.
            _channelsTreeBuilder.BuildChannelsTree(
                _heatMapsReportSettings.ChannelTree,
                rootSecObjectDescription,
                analystChannelsIds,
                false);

            // Starts with nothing checked, so a report cannot be built until the user checks a
            // channel.
            _channelsTreeBuilder.SetCheckedChannelsByGuid(new List<Guid>());
            _channelsTreeBuilder.ExpandAllTree(true);
        }

        private void FillChannelList()
        {
            _channelDescriptions.Clear();

            var checkedChannels = _channelsTreeBuilder.GetCheckedChannels();

            foreach (var channelViewModel in checkedChannels)
            {
                // Tree nodes whose description is not a channel are skipped.
                if (channelViewModel.Description is IChannelDescription channelDescriptor)
                {
                    _channelDescriptions.Add(channelDescriptor);
                }
            }
        }

        /// <summary>
        /// The plan, the saved settings copy and the save buttons are updated before any throw, so
        /// results for the channels that succeeded stay shown. An empty result map counts as every
        /// channel failing, since both counts are zero.
        /// </summary>
        private void EnableButtonsAndShowBitmap(
            Dictionary<Guid, bool> successfulChannels,
            ReportSettings settings)
        {
            var failedChannelsGuids = successfulChannels
                .Where(chResult => !chResult.Value)
                .Select(chResult => chResult.Key).ToList();

            var noChannelFail = failedChannelsGuids.Count == 0;
            var allChannelFail = failedChannelsGuids.Count == successfulChannels.Count;

            _heatMapsReportPresentationViewModel.ChannelsToPreview = CheckedChannels;
            _heatMapsReportPresentationViewModel.CheckedChannels = CheckedChannels;
            _heatMapsReportPresentationViewModel.ReportSettings = new ReportSettings(settings);
            _heatMapsReportPresentationViewModel.ShowPlanFrame();
            _heatMapsReportPresentation.ResetOverlay();
            _heatMapsReportPresentationViewModel.BtnSaveJpgIsEnabled = true;
            _heatMapsReportPresentationViewModel.IsSaveHeatMapsOnPlanEnabled = true;

            _heatMapsReportSettingsViewModel.IsRequestUpdated = false;
            _heatMapsReportSettingsViewModel.IsColorLegendTypeChanged = false;

            // When every channel failed, only the general no-data message is thrown.
            if (allChannelFail)
            {
                throw new ReportBuildingException(Strings.Plugins.HeatMaps.NoData);
            }

            // Otherwise the failed channels are listed by name, e.g. two failures give "NoData:
            // Hall, Entrance".
            if (!noChannelFail)
            {
                var message = Strings.Plugins.HeatMaps.NoData + ": ";

                for (var i = 0; i < failedChannelsGuids.Count; i++)
                {
                    message += GetChannelName(failedChannelsGuids[i]);

                    if (i < failedChannelsGuids.Count - 1)
                    {
                        message += ", ";
                    }
                }

                throw new ReportBuildingException(message);
            }
        }

        /// <summary>
        /// Scans every channel under the root on each call; an unknown id gives an empty name.
        /// </summary>
        private string GetChannelName(Guid id)
        {
            var allChannels = _clientToolSet.ConfigReader.RootSecObjectDescription.GetAllChildrenChannelDescriptions();

            foreach (var channelDescription in allChannels)
            {
                if (channelDescription.Id == id)
                {
                    return channelDescription.Name;
                }
            }

            return string.Empty;
        }
    }
}
