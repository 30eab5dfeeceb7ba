/*
 * Draws plate-recognition results over a camera view. Initialize picks the mode from the draw
 * panel: an archive viewer gets a CarViewerPlateVisualizer, whose DrawingVisual is exposed as
 * RenderVisual. Any other panel gets a CarViewerPanelController with a car context and a settings
 * menu item. ProcessEvent sends plate events to whichever of the two exists. The settings dialog
 * reads the controller's parameters and writes the edited ones back, and Release disposes both
 * helpers before the base release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using AutoVPRSPlugin;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Themes;
using GUISDK.Themes;
using PlateRecognition.Common;
using PlateRecognition.Client.Common;
using PlateRecognition.Events;
using MacroscopSDK;
using Gardalor.RealTimeFrameProviding;

namespace PlateRecognition.Client.Visualizing
{
    internal class CarVisualizer : PluginVisualiser
    {
        private Guid _channelId;
        private CarViewerPlateVisualizer _carViewerPlateVisualizer;
        private CarViewerPanelController _carViewerPanelController;
        /// <summary>
        /// Set only by InitMenuItems, and only ever to true; together with _barrierEnabled it
        /// decides the menu item's visibility and what the settings dialog offers.
        /// </summary>
        private bool _plateRecognEnabled;
        private bool _barrierEnabled;
        private MenuAction _editSettingsMenuAction;
        private IPluginClientToolSet _pluginToolSet;

        public CarVisualizer(Guid analystPluginId) : base(analystPluginId)
        {
        }

        /// <summary>
        /// Stays null until the archive-mode visualizer exists, so in live mode it is always null.
        /// </summary>
        public override DrawingVisual RenderVisual
        {
            get
            {
                if (_carViewerPlateVisualizer == null)
                    return null;
                return _carViewerPlateVisualizer.DrawingVisual;
            }
        }


        /// <summary>
        /// The previous visualizer or controller is disposed before it is replaced, so calling
        /// Initialize again does not leave an old one running.
        /// </summary>
        public override void Initialize(Guid channelId, IPluginClientToolSet pluginToolSet, IPluginVisualizerSet pluginVisualizerSet)
        {
            base.Initialize(channelId, pluginToolSet, pluginVisualizerSet);
            _channelId = channelId;
            _pluginToolSet = pluginToolSet;

            if (DrawPanel is IPluginArchiveViewer)
            {
                _carViewerPlateVisualizer?.Dispose();
                _carViewerPlateVisualizer = new CarViewerPlateVisualizer(DrawPanel, ControlsContrainer);
            }
            else
            {
                var carContext = CarContext.Create(_pluginToolSet, _channelId, Id);
                _carViewerPanelController?.Dispose();
                _carViewerPanelController = new CarViewerPanelController(Id, carContext, _channelId,
                    ControlsContrainer, DrawPanel, pluginVisualizerSet.VisualizeParams);

                // The menu item is created only in live mode, since ShowSettingsEditor needs the
                // panel controller.
                InitMenuItems();
            }
        }

        /// <summary>
        /// An async void override, so drawing exceptions are caught and logged here because no
        /// caller can see them. A LicenseErrorEvent goes to the panel controller and ends
        /// processing; events other than PlateRecognizedEvent are ignored.
        /// </summary>
        public async override void ProcessEvent(Guid chnId, RawEvent chEv, bool isAlarm)
        {

            if (chEv is LicenseErrorEvent)
            {
                _carViewerPanelController.NotifyAboutLicenseErrorOccured();
                return;
            }

            var plateRecognizedEvent = chEv as PlateRecognizedEvent;
            if (plateRecognizedEvent == null)
                return;
            
            try
            {
                // In archive mode only the plate visualizer draws; in live mode the controller
                // draws and also receives the alarm flag.
                _carViewerPlateVisualizer?.DrawRecognizedPlate(plateRecognizedEvent);
                if (_carViewerPanelController != null)
                    await _carViewerPanelController.DrawRecognizedPlate(plateRecognizedEvent, isAlarm);
            }
            catch (Exception exception)
            {
                PlateRecognitionCommon.Logger.LogException(exception, "Ошибка при визуализации события");
            }
        }

        /// <summary>
        /// A failure while disposing is logged, and base.Release still runs afterwards.
        /// </summary>
        public override void Release()
        {
            try
            {
                _carViewerPlateVisualizer?.Dispose();
                _carViewerPanelController?.Dispose();
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "CarVisualizer->Release");
            }
            base.Release();
        }

        /// <summary>
        /// Only archive mode is reset, by replacing the plate visualizer with a fresh one; live
        /// mode keeps its controller.
        /// </summary>
        public override void Clear()
        {
            if (DrawPanel is IPluginArchiveViewer)
            {
                _carViewerPlateVisualizer?.Dispose();
                _carViewerPlateVisualizer = new CarViewerPlateVisualizer(DrawPanel, ControlsContrainer);
            }
        }

        private void InitMenuItems()
        {
            // When the channel settings are a ChannelSettings, they decide the flags. Plate
            // recognition needs PluginPlateAnaliseEnabled, and the barrier needs both barrier
            // control and manual control. Any other result, null included, counts as plate
            // recognition enabled.
            if (_pluginToolSet.ConfigReader.GetFullPluginSettingsForChannel(Id, _channelId).channelSpecificSettings is ChannelSettings channelSettings)
            {
                if (channelSettings.PluginPlateAnaliseEnabled)
                    _plateRecognEnabled = true;
                if (channelSettings.PluginBarrierControlEnabled && channelSettings.PluginBarrierManualControlEnabled)
                    _barrierEnabled = true;
            }
            else
            {
                _plateRecognEnabled = true;
            }

            // The item is collapsed when neither plate recognition nor the barrier is enabled.
            _editSettingsMenuAction = new MenuAction(3, 2147483646, null)
            {
                Header = Localization.Strings.AutoVPRSPlugin.Visualizator.ViewerSettings,
                IconIndex = -1,
                IsImage = true,
                PathImage = PathIconDictionary.GetTemplateByName("Car32Px"),
                Visibility = _plateRecognEnabled || _barrierEnabled ? Visibility.Visible : Visibility.Collapsed,
                IsPlugin = true,
                PathBrush = StyleDictionary.BlueBrush,
                Command = new RelayCommand(ShowSettingsEditor)
            };
            RegisterPluginMenuAction(_editSettingsMenuAction);
        }

        /// <summary>
        /// Opens the settings dialog modally over the active window, filled with the controller's
        /// current parameters and the two flags. Applying calls OnSettingsSaved, and closing the
        /// window unchecks the menu item.
        /// </summary>
        private void ShowSettingsEditor(object o)
        {
            var currentParams = _carViewerPanelController.GetCarVisualizerParams();
            var carViewerSettings = new CarViewerSettings(currentParams, _plateRecognEnabled, _barrierEnabled);
            carViewerSettings.SettingsApplied += () => OnSettingsSaved(carViewerSettings);
            var win = new McStyledWindow
            {
                Content = carViewerSettings,
                SizeToContent = SizeToContent.WidthAndHeight,
                Title = Localization.Strings.AutoVPRSPlugin.Visualizator.HeaderSettings,
                Owner = GUISDK.Helpers.AncestorHelper.FindActiveWindow(),
                ResizeMode = ResizeMode.NoResize
            };
            win.Closed += (sender, args) => _editSettingsMenuAction.IsChecked = false;
            win.ShowDialog();
        }

        /// <summary>
        /// Reads the controller's parameters again and overwrites only the five fields the dialog
        /// edits, then applies them. Two values are mapped rather than copied:
        /// DisableAutoSelectNewRecord is the inverse of IsAutoSelectNewRecord, and ShowPlatesPanel
        /// selects Normal instead of IconsOnly.
        /// </summary>
        private void OnSettingsSaved(CarViewerSettings carViewerSettings)
        {
            var currentParams = _carViewerPanelController.GetCarVisualizerParams();
            currentParams.DisableAutoSelectNewRecord = !carViewerSettings.IsAutoSelectNewRecord;
            currentParams.IsShowBarrier = carViewerSettings.ShowBarriers;
            currentParams.ViewMode = carViewerSettings.ShowPlatesPanel ? CarPanelViewModes.Normal : CarPanelViewModes.IconsOnly;
            currentParams.CarPanelAdditionalInfoType = carViewerSettings.SelectedItemTypes;
            currentParams.IsGroupIdenticalPlates = carViewerSettings.IsGroupIdenticalPlates;
            _carViewerPanelController.ApplyPlateVisualizerParams(currentParams);
        }
    }
}
