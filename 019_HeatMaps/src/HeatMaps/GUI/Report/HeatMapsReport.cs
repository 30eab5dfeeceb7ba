/*
 * Implements the heat map report plugin: a channel tree shows the channels that have this plugin's
 * analyst attached, and the user's checked channels, time range and optional hour bounds are
 * validated. Those settings are then turned into render parameters, and heat map images are
 * generated on a background thread. The results are handed back to the UI thread, which either
 * raises an error naming the channels without data or fills the preview and enables saving. The
 * list of checked channel descriptions is shared state that tree events rewrite and every later
 * step reads. Initialize must run first, because it creates the services, view models and views
 * that the other members use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using GUISDK;
using GUISDK.Trees;
using GUISDK.Reports;
using Localization;
using HeatMaps.GUI.Report;
using Strings = Localization.Strings;

namespace HeatMaps.GUI.Report
{
    /// <summary>
    /// Вид отчета карт плотности.
    /// </summary>
    [ReportPlugin("EDF48EE0-78B0-45C0-93A0-98E739996124")]
    [ReportShortName("Plugins.HeatMaps.GUI.Report.ShortName")]
    public class HeatMapsReport : BasePluginReport<ImageRenderParameters>
    {
        /// <summary>
        /// Fills the settings view's channel tree; owned by this report and disposed in Dispose.
        /// </summary>
        private readonly ChannelsTreeBuilder _channelsTreeBuilder;
        private readonly Guid _analystId;
        /// <summary>
        /// Holds the request built by the last CreateReportState call; it is null when FillRequest
        /// returned null.
        /// </summary>
        private HeatMapSearchCriteria _lastHeatMapRequest;

        private IPluginClientToolSet _clientToolSet;
        private IImageRepository _picturesGenerator;
        private HeatMapsReportSettingsViewModel _heatMapsReportSettingsViewModel;
        private ChannelHeatMapViewModel _heatMapsReportPresentationViewModel;
        private HeatMapsReportPresentationControl _heatMapsReportPresentation;
        private HeatMapsReportSettingsView _heatMapsReportSettings;

        public override Guid PluginId
        {
            // Uses the same GUID as the ReportPlugin attribute and _analystId.
            get { return new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124"); }
        }

        /// <summary>
        /// Descriptions of the currently checked channel nodes; CheckedChannels derives its id list
        /// from it.
        /// </summary>
        private readonly List<IChannelDescription> _channelDescriptions = new List<IChannelDescription>();

        /// <summary>
        /// Конструктор.
        /// </summary>
        public HeatMapsReport()
        {
            // Channels whose AttachedAnalysts contain this id are the only ones offered in the
            // tree.
            _analystId = new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124");
            _channelsTreeBuilder = new ChannelsTreeBuilder();
        }

        /// <summary>
        /// Возвращает контрол настроек отчета.
        /// </summary>
        public override object GetSettingsControl()
        {
            // Returns null until Initialize has created the view.
            return _heatMapsReportSettings;
        }

        /// <summary>
        /// Возвращает контрол представления отчета.
        /// </summary>
        public override object GetPresentationControl()
        {
            return _heatMapsReportPresentation;
        }

        public override void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings, IFullScreenController reportFullScreenController)
        {
            _clientToolSet = pluginToolSet;

            _picturesGenerator = new HeatMapImageService(_clientToolSet.ArchiveEventsReader, _clientToolSet.ConfigReader);

            // The presentation view model must exist before its control, because the control's
            // constructor reads PluginsConfigReader from it.
            _heatMapsReportPresentationViewModel = new ChannelHeatMapViewModel(_picturesGenerator, _clientToolSet.ConfigReader);
            _heatMapsReportPresentation = new HeatMapsReportPresentationControl(_heatMapsReportPresentationViewModel);

            _heatMapsReportSettingsViewModel = new HeatMapsReportSettingsViewModel(_clientToolSet);

            // Error strings from the preview view model are shown as info messages over the
            // presentation control.
            _heatMapsReportPresentationViewModel.ErrorOccurred += (s) => GUIcommon.ShowInfo(_heatMapsReportPresentation, s);

            // The settings view must be created before InitializeChannelTree, which fills its
            // ChannelTree.
            _heatMapsReportSettings = new HeatMapsReportSettingsView(_heatMapsReportSettingsViewModel);

            var rootSecObjectDescription = _clientToolSet.ConfigReader.RootSecObjectDescription;

            InitializeChannelTree(rootSecObjectDescription);
        }

        public override void Dispose()
        {
            base.Dispose();

            // The image service and tree builder are created by this report, so they are released
            // here after the base cleanup.
            _picturesGenerator.Dispose();
            _channelsTreeBuilder.Dispose();    
        }

        /// <summary>
        /// Проверка входных данных.
        /// </summary>
        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            if (!CheckedChannels.Any())
            {
                exception = new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageNoZones"));
                return true;
            }

            // Start must be strictly earlier than end, so equal start and end times are rejected
            // as well.
            if (_heatMapsReportSettings.DateTimeLocalStart >= _heatMapsReportSettings.DateTimeLocalEnd)
            {
                exception = new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageWrongTime"));
                return true;
            }

            int? hoursFrom = null;
            int? hoursTo = null;
            try
            {
                // An empty string leaves that bound null, meaning "no limit". Text that is not an
                // integer, or that overflows Int32, makes Convert.ToInt32 throw, and that is
                // reported below as wrong request settings.
                if (_heatMapsReportSettingsViewModel.HoursFromString != "")
                    hoursFrom = Convert.ToInt32(_heatMapsReportSettingsViewModel.HoursFromString);

                if (_heatMapsReportSettingsViewModel.HoursToString != "")
                    hoursTo = Convert.ToInt32(_heatMapsReportSettingsViewModel.HoursToString);
            }
            catch (Exception)
            {
                exception = new ReportBuildingException(LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeatMapWrongRequestSettings"));
                
                return true;
            }


            // Lifted comparisons with a null operand are false, so a missing bound skips its
            // checks. For example, "8" with "" passes and "8" with "20" passes, while "20" with
            // "8" fails and so does "25"; both ends of 0..24 are allowed.
            if (hoursFrom < 0 || hoursFrom > 24 || hoursTo < 0 || hoursTo > 24 || hoursTo < hoursFrom)
            {
                exception = new ReportBuildingException(LocalizationManager.Instance.Translate("Plugins.HeatMaps.HeatMapWrongRequestSettings"));
                return true;
            }

            exception = null;
            return false;
        }

        /// <summary>
        /// Метод для создания состояния отчета на основе настроек.
        /// </summary>
        /// <returns>Созданное состояние отчета.</returns>
        protected override ImageRenderParameters CreateReportState()
        {
            // The channel now shown in the preview is passed into the request along with all
            // checked channels.
            var channelId = _heatMapsReportPresentationViewModel.CurrentDisplayedChannel;

            _lastHeatMapRequest = _heatMapsReportSettingsViewModel.FillRequest(channelId, CheckedChannels,
                _heatMapsReportSettings.DateTimeLocalStart, _heatMapsReportSettings.DateTimeLocalEnd);


            // No request means no report state is produced.
            if (_lastHeatMapRequest == null) return null;

            var reportSize = _heatMapsReportSettingsViewModel.ReportSize;
            var hmImageGenerator = _heatMapsReportSettingsViewModel.HmImageGenerator;

            return _heatMapsReportSettingsViewModel.GetHeatMapReportMultiChannelSettings(CheckedChannels, _lastHeatMapRequest,
                reportSize, hmImageGenerator);
        }

        /// <summary>
        /// Метод будет запущен в отдельном потоке.
        /// </summary>
        protected override void BuildReportInBackgroundThread(ImageRenderParameters setting, IReportBuildingContext reportBuildingContext)
        {
            // The options are applied first, and only then are per-channel flags read, where true
            // marks a channel whose image was built.
            _picturesGenerator.ApplyOptions(setting);

            var successfulChannels = _picturesGenerator.GetImageFlags();

            // This method runs off the UI thread, so the view model updates are marshaled through
            // InvokeUiSync. RaiseSuccesCompletedSync is reached only if EnableButtonsAndShowBitmap
            // does not throw.
            reportBuildingContext.InvokeUiSync((() =>
            {
                EnableButtonsAndShowBitmap(successfulChannels);
                RaiseSuccesCompletedSync();
            }));
        }

        private void InitializeChannelTree(ISecObjectDescription rootSecObjectDescription)
        {
            List<IChannelDescription> channelDescriptions = rootSecObjectDescription.GetAllChildrenChannelDescriptions();

            var channelsWhichHaveAnalyst = new List<Guid>();

            foreach (IChannelDescription channelDescription in channelDescriptions)
            {
                if (channelDescription.AttachedAnalysts.Contains(_analystId))
                {
                    Guid channelId = channelDescription.Id;
                    channelsWhichHaveAnalyst.Add(channelId);
                }
            }

            // The tree is built from the whole security object hierarchy, restricted to the
            // channels collected above.
            _channelsTreeBuilder.BuildChannelsTree(_heatMapsReportSettings.ChannelTree,
                rootSecObjectDescription,
                channelsWhichHaveAnalyst,
                false);

            // Subscribing after the build means every later check change rewrites
            // _channelDescriptions.
            _heatMapsReportSettings.ChannelTree.CheckedStateChanged += CheckedStateChangedBase;
        }

        private void CheckedStateChangedBase(IEnumerable<TreeViewModel> bindableTreeViewItemContents)
        {
            // The list is replaced, not merged: only ChannelsTreeNodeChannel items from the event
            // survive, and other node types are skipped.
            _channelDescriptions.Clear();

            foreach (TreeViewModel bindableTreeViewItemContent in bindableTreeViewItemContents)
            {
                var node = bindableTreeViewItemContent as ChannelsTreeNodeChannel;
                if (node != null)
                {
                    IChannelDescription description = node.Description;
                    _channelDescriptions.Add(description);
                }
            }
            // Marks the request as changed; a successful build resets this flag to false.
            _heatMapsReportSettingsViewModel.IsRequestUpdated = true;
        }

        /// <summary>
        /// Список ID выбранных каналов.
        /// </summary>
        private List<Guid> CheckedChannels
        {
            // Builds a new list on every read, so each caller gets its own copy.
            get { return _channelDescriptions.Select(channelDescription => channelDescription.Id).ToList(); }
        }

        /// <summary>
        /// Разблокировка кнопок сохранения изображения при иициализации вывода его на экран.
        /// </summary>
        /// <param name="successfulChannels">Список каналов, по которым построение изображений карт идет без проблем.</param>
        private void EnableButtonsAndShowBitmap(
            Dictionary<Guid, bool> successfulChannels)
        {
            var unsuccessfulChannels = successfulChannels.Where(chResult => !chResult.Value).Select(chResult => chResult.Key).ToList(); 

            var noErrors = unsuccessfulChannels.Count == 0;

            // When every channel failed, the message is plain NoData. An empty dictionary also
            // lands here, since 0 equals 0.
            if (unsuccessfulChannels.Count == successfulChannels.Count)
            {
                throw new ReportBuildingException(Strings.Plugins.HeatMaps.NoData); 
            }

            if (!noErrors)
            {
                // For example, if channels A and B failed out of three, the message is NoData
                // followed by ": A, B". A name comes out empty when GetChannelName finds no match.
                var message = Strings.Plugins.HeatMaps.NoData + ": ";
                for (int index = 0; index < unsuccessfulChannels.Count; index++)
                {
                    message += GetChannelName(unsuccessfulChannels[index]);
                    if (index < unsuccessfulChannels.Count - 1) message += ", ";
                }

                throw new ReportBuildingException(message);
            }

            // Each read of CheckedChannels yields a separate list, so the preview list and the
            // checked list are independent objects.
            _heatMapsReportPresentationViewModel.ChannelsToPreview = CheckedChannels;

            _heatMapsReportPresentationViewModel.CheckedChannels = CheckedChannels;

            _heatMapsReportPresentationViewModel.RefreshPreviewFrame();

            // Saving is enabled only after a fully successful build, and the change flags are
            // cleared so the settings count as in sync with the shown images.
            _heatMapsReportPresentationViewModel.BtnSaveJpgIsEnabled = true;
            _heatMapsReportPresentationViewModel.IsSaveHeatMapsOnPlanEnabled = true;
            _heatMapsReportSettingsViewModel.IsRequestUpdated = false;
            _heatMapsReportSettingsViewModel.IsColorLegendTypeChanged = false;
        }

        private string GetChannelName(Guid id)
        {
            // Does a linear scan over all channel descriptions under the root; it returns
            // string.Empty when no id matches.
            foreach (IChannelDescription channelDescription in _clientToolSet.ConfigReader.RootSecObjectDescription.GetAllChildrenChannelDescriptions())
            {
                if (channelDescription.Id == id) return channelDescription.Name;
            }

            return string.Empty;
        }
    }
}
