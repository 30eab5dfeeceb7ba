/*
 * Builds a car viewer panel for one channel, places it on a drawing canvas and wires it to its
 * view model. It then keeps the panel sized and selected, feeds it recognized plates and lets it
 * send manual barrier commands. The constructor reads the channel's plugin settings to decide
 * whether recognition and manual barrier control are on, prepares the visualizer parameters and
 * subscribes to canvas, drawing panel and view model events. Canvas size and selection are cached
 * in fields, so either event can redraw the panel with the latest pair of values. Barrier commands
 * run on a separate task, with one busy flag per direction.
 */
using AutoVPRSPlugin;
using Gardalor.GUI;
using PlateRecognition.Commands;
using PlateRecognition.Common;
using PlateRecognition.Client.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GUISDK.Controls;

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

        private double _panelHeight;
        private double _panelWidth;
        private bool _isSelected;
        private CarVisualizerParams _visualizerParams;

        /// <summary>
        /// True means no command of that direction is in flight. The click handler clears it and
        /// the task's finally block sets it back, so clicks made while a command is pending are
        /// ignored.
        /// </summary>
        private bool _barrierOpenCommandHandled = true;
        private bool _barrierCloseCommandHandled = true;


        public CarViewerPanelController(Guid analystPluginId, ICarContext carContext, Guid channelId, Canvas drawingCanvas, IDrawingPanel drawingPanel, PluginVisualizerParams pluginVisualizerParams)
        {
            _analystPluginId = analystPluginId;
            _carContext = carContext;
            _channelId = channelId;
            _drawingCanvas = drawingCanvas;
            _drawingPanel = drawingPanel;

            var channelSettings = carContext.PluginToolSet.ConfigReader.GetFullPluginSettingsForChannel(analystPluginId, _channelId);

            var barrierManualControl = false;
            var recognEnabled = false;

            // Falls back to default channel settings when the channel-specific settings are null
            // or are not a ChannelSettings instance.
            var chSettings = (channelSettings.channelSpecificSettings as ChannelSettings) ?? ChannelSettings.Default();
            // Manual barrier control needs both flags; barrier control enabled with manual control
            // disabled leaves it off.
            if (chSettings.PluginBarrierControlEnabled && chSettings.PluginBarrierManualControlEnabled)
            {
                barrierManualControl = true;
            }
            if (chSettings.PluginPlateAnaliseEnabled)
            {
                recognEnabled = true;
            }

            // Loaded before the panel and view model exist, because both receive these parameters
            // at the end of the constructor.
            _visualizerParams = LoadVisualizerParams(pluginVisualizerParams, recognEnabled);

            var gridCellFullScreenController = _carContext.PluginToolSet.InteractionController.GridCellFullScreenController;
            _carViewerPanel = new
                CarViewerPanel(gridCellFullScreenController, recognEnabled);

            // Pins the panel to the canvas's right edge, 30 units below the top.
            Canvas.SetRight(_carViewerPanel, 0);
            Canvas.SetTop(_carViewerPanel, 30);

            _carViewerPanelVm = new
                CarViewerPanelVm(channelId, _carContext, _carViewerPanel, recognEnabled, barrierManualControl);
            _carViewerPanelVm.AutoSelectedElementChanged += _carViewerPanel.SelectItem;

            _carViewerPanelVm.SelectedElementChanged += _carViewerPanel.ReSelectSelectedItem;
            _carViewerPanelVm.LicenseErrorStateChanged += NotifyLicenseErrorStateChanged;

            _carViewerPanel.DataContext = _carViewerPanelVm;
            // Panel size changes go straight into the view model's display parameters, separate
            // from the canvas size handling below.
            _carViewerPanel.PanelSizeChanged += _carViewerPanelVm.UpdateDisplayParams;

            _drawingCanvas.SizeChanged += OnDrawingCanvasSizeChanged;
            _drawingCanvas.Children.Add(_carViewerPanel);

            drawingPanel.SelectionChanged += DrawPanelOnSelectionChanged;

            _carViewerPanelVm.OpenBarrierCommand = new RelayCommand(OpenBarrier);
            _carViewerPanelVm.CloseBarrierCommand = new RelayCommand(CloseBarrier);

            // Applied to both the view model and the panel so they show the same settings;
            // ApplyPlateVisualizerParams repeats this pair.
            _carViewerPanelVm.ApplyVisualizerParams(_visualizerParams);
            _carViewerPanel.SetVisualizerParams(_visualizerParams);
        }

        /// <summary>
        ///     Disposes the logic and unsubscribes the control from events
        /// </summary>
        public void Dispose()
        {
            // Reverses only the canvas and drawing panel wiring made in the constructor, then
            // disposes the panel and the view model.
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
                
                // Takes the first catalog record whose Like check matches the plate text; when
                // none matches, record is null and the item is built without one.
                List<CarRecord> records = await _carContext.ClientCache.GetRecordsAsync();
                CarRecord record = records.FirstOrDefault(carCatalogRecord => carCatalogRecord.Like(plateEvent.PlateText));
                //Create viewer item and add to the viewer Panel
                var item = new
                    CarViewerPanelItemVm(plateEvent, _channelId, record, _carContext.PluginToolSet,isAlarm)
                    {
                        Direction = plateEvent.Direction,
                        CarPanelAdditionalInfoType = _visualizerParams.CarPanelAdditionalInfoType
                    };

                _carViewerPanelVm.AddSlot(item, true);
            }
            catch (CarCommandLicenseException e)
            {
                _carViewerPanelVm.NotifyAboutLicenseErrorOccured();
                PlateRecognitionCommon.Logger.LogException(e, nameof(DrawRecognizedPlate));
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, nameof(DrawRecognizedPlate));
            }
        }

        public void NotifyAboutLicenseErrorOccured()
        {
            _carViewerPanelVm.NotifyAboutLicenseErrorOccured();
        }

        public void ApplyPlateVisualizerParams(CarVisualizerParams carVisualizerParams)
        {
            // Stored so that GetCarVisualizerParams returns the last applied instance.
            _visualizerParams = carVisualizerParams;
            _carViewerPanelVm.ApplyVisualizerParams(_visualizerParams);
            _carViewerPanel.SetVisualizerParams(_visualizerParams);
        }

        public CarVisualizerParams GetCarVisualizerParams()
        {
            return _visualizerParams;
        }

        private void NotifyLicenseErrorStateChanged()
        {
            _carViewerPanel.NotifyAboutLicenseError();
        }

        private CarVisualizerParams LoadVisualizerParams(PluginVisualizerParams pluginVisualizerParams, bool recognEnabled)
        {
            // A null ParamsRef is replaced with new parameters that show the barrier, and written
            // back, so the caller's object and this controller hold the same instance.
            if (pluginVisualizerParams.ParamsRef == null)
            {
                pluginVisualizerParams.ParamsRef = new CarVisualizerParams
                {
                    IsShowBarrier = true
                };
            }

            // Overwrites the info type and view mode on the shared parameters object whenever
            // recognition is off, whatever values were stored before.
            if (!recognEnabled) //отключение из-за отключения вычисления номера на сервере
            {
                ((CarVisualizerParams) pluginVisualizerParams.ParamsRef).CarPanelAdditionalInfoType =
                    CarPanelAdditionalInfoTypes.OnlyPlate;
                ((CarVisualizerParams) pluginVisualizerParams.ParamsRef).ViewMode = CarPanelViewModes.ShowNone;
            }

            // The cast throws if ParamsRef holds an object of another type.
            return (CarVisualizerParams)pluginVisualizerParams.ParamsRef;
        }

        private void DrawPanelOnSelectionChanged(bool isSelected)
        {
            _isSelected = isSelected;

            // Uses the last cached canvas size; before the first SizeChanged event both dimensions
            // are still 0.
            _carViewerPanel.OnDrawingCanvasSizeChanged(_panelHeight, _panelWidth, _isSelected);
        }

        private void OnDrawingCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The direct cast throws for a sender that is not a Panel; the check only stops a null
            // sender.
            var panel = (Panel)sender;
            if (panel == null)
                return;

            _panelHeight = panel.ActualHeight;
            _panelWidth = panel.ActualWidth;

            _carViewerPanel.OnDrawingCanvasSizeChanged(_panelHeight, _panelWidth, _isSelected);
        }

        private async void OpenBarrier(object sender)
        {
            // Example: a first click clears the flag and sends the command; a second click before
            // the task's finally runs finds the flag false and returns without sending.
            if (_barrierOpenCommandHandled)
                _barrierOpenCommandHandled = false;
            else
                return;

            await OpenBarrierAsync(_channelId);
        }

        private async Task OpenBarrierAsync(Guid channelId)
        {
            // Wrapped in a one-element list because SendChannelsCommand takes a list of channel
            // ids.
            var cchnIds = new List<Guid> { channelId };

            // LongRunning asks the scheduler for a dedicated thread, keeping a blocking send off
            // the UI thread. Exceptions are logged inside the task, so the await in OpenBarrier
            // does not rethrow them.
            var task = new Task(() =>
            {
                try
                {
                    var command = new ManualOpenBarrierCommand();
                    _carContext.PluginToolSet.SendChannelsCommand(_analystPluginId, cchnIds, command);
                }
                catch (Exception e)
                {
                    PlateRecognitionCommon.Logger.LogException(e, "Ошибка при попытке открыть шлагбаум");
                }
                finally
                {
                    // Runs on success and on failure alike, so a failed send still unblocks the
                    // next click.
                    _barrierOpenCommandHandled = true;
                }
            }, TaskCreationOptions.LongRunning);

            // A task built with the constructor does not run until Start, so awaiting it without
            // this call would never complete.
            task.Start();
            await task;
        }

        /// <summary>
        /// Same guard pattern as OpenBarrier, using the close flag so an open and a close can be in
        /// flight at once.
        /// </summary>
        private async void CloseBarrier(object sender)
        {
            if (_barrierCloseCommandHandled)
                _barrierCloseCommandHandled = false;
            else
                return;

            await CloseBarrierAsync(_channelId);
        }

        private async Task CloseBarrierAsync(Guid channelId)
        {
            var cchnIds = new List<Guid> { channelId };

            // Mirrors the open command task, sending ManualCloseBarrierCommand and resetting the
            // close flag in finally.
            var task = new Task(() =>
            {
                try
                {
                    var command = new ManualCloseBarrierCommand();
                    _carContext.PluginToolSet.SendChannelsCommand(_analystPluginId, cchnIds, command);
                }
                catch (Exception e)
                {
                    PlateRecognitionCommon.Logger.LogException(e, "Ошибка при попытке закрыть шлагбаум");
                }
                finally
                {
                    _barrierCloseCommandHandled = true;
                }
            }, TaskCreationOptions.LongRunning);

            task.Start();
            await task;
        }
    }
}
