/*
 * Shows a car viewer panel for one channel on a drawing canvas and connects it to its view model,
 * the plugin's settings and the plugin's channel commands. The constructor reads channel settings,
 * loads visualizer parameters, builds the panel and view model, and subscribes to every event the
 * controller needs. Dispose detaches those subscriptions and removes the panel again. Recognized
 * plates become view model slots, and barrier buttons send manual commands on a background task.
 * The cached canvas size and the selection flag are shared state: whichever of them changes, both
 * are passed to the panel together.
 */
using Gardalor;
using Gardalor.GUI;
using AutoVPRSPlugin;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Visualizing.Parking;
using PlateRecognition.Commands;
using PlateRecognition.Common;
using PlateRecognition.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace PlateRecognition.Client.Visualizing
{
    internal class CarViewerPanelController : IDisposable
    {
        private readonly Guid _analystPluginId;

        private readonly ICarContext _carContext;

        private readonly Guid _channelId;

        private readonly Canvas _drawingCanvas;
        
        private readonly IDrawingPanel _drawingPanel;

        private readonly CarViewerPanel _carViewerPanel;

        private readonly CarViewerPanelVm _carViewerPanelVm;

        /// <summary>
        /// Last canvas size seen, kept so a selection change can re-lay out the panel without a new
        /// size event; both values stay 0 until the first SizeChanged.
        /// </summary>
        private double _panelHeight;

        private double _panelWidth;

        private bool _isSelected;

        /// <summary>
        /// Holds the same instance stored in the plugin's ParamsRef when loaded;
        /// ApplyPlateVisualizerParams replaces it.
        /// </summary>
        private CarVisualizerParams _visualizerParams;

        /// <summary>
        /// Forwarded from the parking zone view model; if nothing is assigned, requests are
        /// dropped.
        /// </summary>
        public Action<ParkingZoneCountChangingEventArgs> ZoneCountChangeRequested;
        
        /// <summary>
        /// True means no command of that kind is in flight. A click clears the flag, and the
        /// background task's finally sets it back, so clicks made while a command is being sent are
        /// ignored.
        /// </summary>
        private bool _barrierOpenCommandHandled = true;
        private bool _barrierCloseCommandHandled = true;

        public CarViewerPanelController(Guid analystPluginId, ICarContext carContext, Guid channelId, Canvas drawingCanvas, IDrawingPanel drawingPanel, PluginVisualizerParams pluginVisualizerParams, Dictionary<Guid, ParkingZoneSettings> parkingZoneSettingsMap)
        {
            _analystPluginId = analystPluginId;
            _carContext = carContext;
            _channelId = channelId;
            _drawingCanvas = drawingCanvas;
            _drawingPanel = drawingPanel;

            PluginSettings pluginSettings = carContext.PluginToolSet.ConfigReader.GetFullPluginSettingsForChannel(analystPluginId, _channelId);

            // Manual control needs both barrier control and manual barrier control enabled;
            // channels without their own settings fall back to the defaults.
            bool isEnableManualBarrierControl = false;
            ChannelSettings channelSettings = pluginSettings.channelSpecificSettings as ChannelSettings ?? ChannelSettings.GetDefaultSettings();
            if (channelSettings.PluginBarrierControlEnabled && channelSettings.PluginBarrierManualControlEnabled)
            {
                isEnableManualBarrierControl = true;
            }

            _visualizerParams = LoadVisualizerParams(pluginVisualizerParams);

            var fullScreenController = _carContext.PluginToolSet.InteractionController.GridCellFullScreenController;
            _carViewerPanel = new CarViewerPanel(fullScreenController);
            // Anchors the panel to the canvas's right edge, 30 units below the top.
            Canvas.SetRight(_carViewerPanel, 0);
            Canvas.SetTop(_carViewerPanel, 30);

            _carViewerPanelVm = new CarViewerPanelVm(channelId, _carContext, _carViewerPanel, isEnableManualBarrierControl);
            // Lets the view follow selections the view model makes by itself as well as
            // re-selections.
            _carViewerPanelVm.AutoSelectedElementChanged += _carViewerPanel.SelectItem;
            _carViewerPanelVm.SelectedElementChanged += _carViewerPanel.ReSelectSelectedItem;
            _carViewerPanelVm.LicenseErrorStateChanged += NotifyLicenseErrorStateChanged;
            
            _carViewerPanel.DataContext = _carViewerPanelVm;
            // Panel size changes feed back into the view model's display parameters.
            _carViewerPanel.PanelSizeChanged += _carViewerPanelVm.UpdateDisplayParams;

            _drawingCanvas.SizeChanged += OnDrawingCanvasSizeChanged;
            _drawingCanvas.Children.Add(_carViewerPanel);
            
            drawingPanel.SelectionChanged += DrawPanelOnSelectionChanged;

            _carViewerPanelVm.OpenBarrierCommand = new RelayCommand(OpenBarrier);
            _carViewerPanelVm.CloseBarrierCommand = new RelayCommand(CloseBarrier);

            // Editing zone counts depends on the client's rights.
            _carViewerPanelVm.ParkingZoneViewVm = new ParkingZoneViewVm(parkingZoneSettingsMap, _carContext.PluginToolSet.PluginClientRights.CanEditParkingZoneCount);
            _carViewerPanelVm.ParkingZoneViewVm.ZoneCountChangeRequested += OnZoneCountChangeRequested;

            // Parameters go to both the view model and the view so they start consistent;
            // ApplyPlateVisualizerParams repeats the same pair.
            _carViewerPanelVm.ApplyVisualizerParams(_visualizerParams);
            _carViewerPanel.SetVisualizerParams(_visualizerParams);
        }

        /// <summary>
        /// Unsubscribes before removing and disposing the panel. The ZoneCountChangeRequested
        /// delegate is left as it is.
        /// </summary>
        public void Dispose()
        {
            _carViewerPanelVm.ParkingZoneViewVm.ZoneCountChangeRequested -= OnZoneCountChangeRequested;

            _drawingCanvas.SizeChanged -= OnDrawingCanvasSizeChanged;
            _drawingCanvas.Children.Remove(_carViewerPanel);

            _drawingPanel.SelectionChanged -= DrawPanelOnSelectionChanged;
            _carViewerPanel.Dispose();
            _carViewerPanelVm.Dispose();
        }

        public async Task DrawRecognizedPlate(PlateRecognizedEvent plateEvent, bool isAlarm)
        {
            try
            {
                // Takes the first catalog record whose Like matches the plate text, or null when
                // none matches.
                CarRecord carRecord = (await _carContext.ClientCache.GetRecordsAsync()).FirstOrDefault(carCatalogRecord => carCatalogRecord.Like(plateEvent.PlateText));
                
                // The additional info type is read from the current parameters, so plates drawn
                // after ApplyPlateVisualizerParams use the new setting.
                CarViewerPanelItemVm carVM = new CarViewerPanelItemVm(plateEvent, _channelId, carRecord, _carContext.PluginToolSet, isAlarm)
                {
                    Direction = plateEvent.Direction,
                    CarPanelAdditionalInfoType = _visualizerParams.CarPanelAdditionalInfoType
                };

                // Exceptions never leave this method: a license exception also shows a module
                // error in the view model, and any other exception is only logged.
                _carViewerPanelVm.AddSlot(carVM, true);
            }
            catch (CarCommandLicenseException commandLicenseException)
            {
                _carViewerPanelVm.NotifyAboutModuleError();
                PlateRecognitionCommon.Logger.LogException(commandLicenseException, nameof(DrawRecognizedPlate));
            }
            catch (Exception exception)
            {
                PlateRecognitionCommon.Logger.LogException(exception, nameof(DrawRecognizedPlate));
            }
        }

        /// <summary>
        /// isSettingsError is passed through unchanged to the view model.
        /// </summary>
        public void NotifyAboutModuleError(bool isSettingsError = false)
        {
            _carViewerPanelVm.NotifyAboutModuleError(isSettingsError);
        }

        public void ApplyPlateVisualizerParams(CarVisualizerParams carVisualizerParams)
        {
            _visualizerParams = carVisualizerParams;
            _carViewerPanelVm.ApplyVisualizerParams(_visualizerParams);
            _carViewerPanel.SetVisualizerParams(_visualizerParams);
        }

        public CarVisualizerParams GetCarVisualizerParams()
        {
            return _visualizerParams;
        }

        private void OnZoneCountChangeRequested(ParkingZoneCountChangingEventArgs parkingZoneCountChangingEventArgs)
        {
            ZoneCountChangeRequested?.Invoke(parkingZoneCountChangingEventArgs);
        }

        private void NotifyLicenseErrorStateChanged()
        {
            _carViewerPanel.NotifyAboutLicenseError();
        }

        private CarVisualizerParams LoadVisualizerParams(PluginVisualizerParams pluginVisualizerParams)
        {
            // With no stored parameters, a default with the barrier shown is created and written
            // back into ParamsRef, so later loads return that same instance.
            if (pluginVisualizerParams.ParamsRef == null)
            {
                pluginVisualizerParams.ParamsRef = new CarVisualizerParams
                {
                    IsShowBarrier = true
                };
            }

            // The cast requires ParamsRef to hold a CarVisualizerParams.
            return (CarVisualizerParams) pluginVisualizerParams.ParamsRef;
        }
        
        /// <summary>
        /// Uses the cached size, so the panel redraws for the new selection state at the last known
        /// dimensions.
        /// </summary>
        private void DrawPanelOnSelectionChanged(bool isSelected)
        {
            _isSelected = isSelected;
            _carViewerPanel.OnDrawingCanvasSizeChanged(_panelHeight, _panelWidth, _isSelected);
        }

        /// <summary>
        /// The sender is the drawing canvas this controller subscribed to.
        /// </summary>
        private void OnDrawingCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Panel panel = (Panel)sender;
            if (panel == null)
                return;

            _panelHeight = panel.ActualHeight;
            _panelWidth = panel.ActualWidth;
            _carViewerPanel.OnDrawingCanvasSizeChanged(_panelHeight, _panelWidth, _isSelected);
        }

        /// <summary>
        /// Entry point for the open button's RelayCommand. If a first click is still sending, a
        /// second click finds the flag false and returns without sending.
        /// </summary>
        private async void OpenBarrier(object sender)
        {
            if (_barrierOpenCommandHandled)
                _barrierOpenCommandHandled = false;
            else
                return;

            await OpenBarrierAsync(_channelId);
        }

        /// <summary>
        /// The command is sent inside a LongRunning task, so the synchronous SendChannelsCommand
        /// call runs off the calling thread. Errors are logged inside the task, so awaiting it does
        /// not throw. The finally block re-enables the open button's handling.
        /// </summary>
        private async Task OpenBarrierAsync(Guid channelId)
        {
            // The command API takes a list of channels; only this controller's channel is sent.
            List<Guid> cchnIds = new List<Guid>() {channelId};
            Task openBarrierTask = new Task(
                () =>
                {
                    try
                    {
                        ManualOpenBarrierCommand command = new ManualOpenBarrierCommand();
                        _carContext.PluginToolSet.SendChannelsCommand(_analystPluginId, cchnIds, command);
                    }
                    catch (Exception e)
                    {
                        PlateRecognitionCommon.Logger.LogException(e, "Error trying to open a barrier");
                    }
                    finally
                    {
                        _barrierOpenCommandHandled = true;
                    }
                }, TaskCreationOptions.LongRunning);

            openBarrierTask.Start();

            await openBarrierTask;
        }

        /// <summary>
        /// Same single-flight guard as OpenBarrier, but with its own flag, so an open and a close
        /// can be in flight at the same time.
        /// </summary>
        private async void CloseBarrier(object sender)
        {
            if (_barrierCloseCommandHandled)
                _barrierCloseCommandHandled = false;
            else
                return;

            await CloseBarrierAsync(_channelId);
        }

        /// <summary>
        /// Mirrors OpenBarrierAsync with the close command and the close flag.
        /// </summary>
        private async Task CloseBarrierAsync(Guid channelId)
        {
            List<Guid> cchnIds = new List<Guid>() {channelId};
            Task closeBarrierTask = new Task(
                () =>
                {
                    try
                    {
                        ManualCloseBarrierCommand command = new ManualCloseBarrierCommand();
                        _carContext.PluginToolSet.SendChannelsCommand(_analystPluginId, cchnIds, command);
                    }
                    catch (Exception e)
                    {
                        PlateRecognitionCommon.Logger.LogException(e, "Error trying to close the barrier");
                    }
                    finally
                    {
                        _barrierCloseCommandHandled = true;
                    }
                }, TaskCreationOptions.LongRunning);

            closeBarrierTask.Start();

            await closeBarrierTask;
        }

        /// <summary>
        /// Passes the zone id and value pairs unchanged to the parking zone view model.
        /// </summary>
        public void SetZones(List<Tuple<Guid, long>> zoneEventZoneData)
        {
            _carViewerPanelVm.ParkingZoneViewVm.SetZones(zoneEventZoneData);
        }
    }
}
