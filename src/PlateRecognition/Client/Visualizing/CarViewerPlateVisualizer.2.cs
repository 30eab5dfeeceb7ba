/*
 * Shows an enlarged recognized plate image and its text over an archive drawing canvas, or draws
 * only the plate rectangle when the panel is small. DrawRecognizedPlate drops unrecognized events
 * and events with any coordinate above 1. It then either stores the event for enlargement (panel
 * taller than 370) or draws the rectangle at once. Each ArchiveFrameVisualized event reads the
 * stored event, waiting up to three seconds for one, and on the UI thread fills the view model and
 * draws the rectangle. Dispose cancels the wait and detaches the overlay and the handlers.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gardalor.GUI;
using AutoVPRSPlugin;
using GUISDK.Helpers;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Visualizing
{
    internal class CarViewerPlateVisualizer : IDisposable
    {
        private readonly IDrawingPanel _drawingPanel;
        private readonly Canvas _drawingCanvas;
        /// <summary>
        /// The view is bound to this view model and added to the canvas hidden, anchored to the
        /// top-right corner.
        /// </summary>
        private readonly CarViewerPlateView _carViewerPlateView = new CarViewerPlateView();
        private readonly CarViewerPlateVm _carViewerPlateVm = new CarViewerPlateVm();
        private readonly DrawingVisual _drawingVisual = new DrawingVisual();
        private volatile bool _disposed;
        /// <summary>
        /// Assigned only by DrawRecognizedPlate and never reset here, so later frames reuse the
        /// last stored event.
        /// </summary>
        private PlateRecognizedEvent _nullablePlateEventToVisualize;
        private readonly CancellationTokenSource _cancellationTokenSource;

        public DrawingVisual DrawingVisual => _drawingVisual;

        public CarViewerPlateVisualizer(IDrawingPanel drawingPanel, Canvas drawingCanvas)
        {
            if (drawingPanel == null)
            {
                throw new ArgumentNullException(nameof(drawingPanel));
            }

            if (drawingCanvas == null)
            {
                throw new ArgumentNullException(nameof(drawingCanvas));
            }

            _drawingPanel = drawingPanel;
            _drawingCanvas = drawingCanvas;

            _carViewerPlateView.Visibility = Visibility.Hidden;
            _carViewerPlateView.DataContext = _carViewerPlateVm;
            _drawingCanvas.Children.Add(_carViewerPlateView);

            Canvas.SetRight(_carViewerPlateView, 0);
            Canvas.SetTop(_carViewerPlateView, 0);

            _drawingCanvas.SizeChanged += OnDrawingCanvasSizeChanged;
            _drawingPanel.ArchiveFrameVisualized += DrawingPanelOnArchiveFrameVisualized;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Polls every 500 ms for up to 3000 ms, about six checks. It stops early on dispose or
        /// once an event is stored, and throws OperationCanceledException on cancellation, which
        /// the caller's catch logs.
        /// </summary>
        private async Task Wait3SecondsForPlateEventCame()
        {
            const int waitingTimeSec = 3000;
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < waitingTimeSec)
            {
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                if (_disposed ||
                    _nullablePlateEventToVisualize != default(PlateRecognizedEvent))
                {
                    break;
                }

                await Task.Delay(500);
            }
        }

        /// <summary>
        /// An async void handler, so every exception is caught and logged here because none can
        /// reach the event's raiser.
        /// </summary>
        private async void DrawingPanelOnArchiveFrameVisualized()
        {
            try
            {
                // Waits only when no event has been stored yet; after the wait, still having none
                // means nothing is drawn.
                if (_nullablePlateEventToVisualize == default(PlateRecognizedEvent))
                {
                    await Wait3SecondsForPlateEventCame();
                    if (_nullablePlateEventToVisualize == default(PlateRecognizedEvent))
                    {
                        return;
                    }
                }

                if (_nullablePlateEventToVisualize.IsUnrecognizedPlateEvent)
                {
                    return;
                }

                // If the archive viewer says this event's time should not be shown for the current
                // frame, the overlay and drawn visuals are cleared.
                if (!(_drawingPanel as IPluginArchiveViewer).IsNeedVisualizeEvent(_nullablePlateEventToVisualize.EventTime))
                {
                    Invoking.BeginInvokeIfRequired(() =>
                    {
                        _drawingPanel.ClearVisual();
                        _carViewerPlateView.Visibility = Visibility.Hidden;
                    });
                    return;
                }

                // The lambda reads the field when it runs, so an event stored between scheduling
                // and execution is the one drawn.
                Invoking.BeginInvokeIfRequired(() =>
                {
                    _carViewerPlateView.Visibility = Visibility.Visible;
                    var drawSurface = _drawingPanel.GetDrawSurface();
                    _drawingPanel.ClearVisual();
                    // The plate image is cut from the current draw surface using the event's data.
                    BitmapImage plateImage = CarUtils.GetPlateImage(drawSurface, _nullablePlateEventToVisualize);
                    _carViewerPlateVm.RecognizedPlateImage = plateImage;
                    var formattedPlateString = PlateNumberHelper.GetFormattedPlateString(_nullablePlateEventToVisualize.PlateText,
                        _nullablePlateEventToVisualize.PlateTextFormat);
                    _carViewerPlateVm.RecognizedPlateString = formattedPlateString;
                    CarUtils.DrawRectangle(_drawingPanel, _nullablePlateEventToVisualize, _drawingVisual);
                });
            }
            catch (Exception e)
            {
                // Logs the exception with a fixed message.
                PlateRecognitionCommon.Logger.LogException(e, "CarViewerPlateVisualizer -> Ошибка при попытке отрисовать событие");
            }
        }

        public void Dispose()
        {
            // Repeated calls return early, so cancellation and detaching run only once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _drawingPanel.ArchiveFrameVisualized -= DrawingPanelOnArchiveFrameVisualized;
            _drawingCanvas.SizeChanged -= OnDrawingCanvasSizeChanged;
            _drawingCanvas.Children.Remove(_carViewerPlateView);
        }

        public void DrawRecognizedPlate(PlateRecognizedEvent plateEvent)
        {
            if (plateEvent.IsUnrecognizedPlateEvent)
            {
                return;
            }

            // Only relative coordinates are handled; an event with any edge above 1, such as 120,
            // is ignored.
            if (!IsRelativeCoordinates(plateEvent))
            {
                return;
            }

            // Tall panels store the event for the next archive frame; smaller ones get just the
            // rectangle, drawn now.
            if (NeedToDrawRecognizedPlate())
            {
                _nullablePlateEventToVisualize = plateEvent;
            }
            else
            {
                CarUtils.DrawRectangle(_drawingPanel, plateEvent, _drawingVisual);
            }
        }

        private bool NeedToDrawRecognizedPlate()
        {
            // The lifted comparison yields false when the panel is null.
            return _drawingPanel?.PanelHeight > 370;
        }

        private bool IsRelativeCoordinates(PlateRecognizedEvent plateEvent)
        {
            return (plateEvent.L <= 1 &&
                    plateEvent.R <= 1 &&
                    plateEvent.B <= 1 &&
                    plateEvent.T <= 1);
        }

        /// <summary>
        /// Hides the enlarged plate on panels narrower than 370 or no taller than 370; it is shown
        /// again only by the next archive frame.
        /// </summary>
        private void OnDrawingCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_drawingPanel.PanelWidth < 370 || _drawingPanel.PanelHeight <= 370)
            {
                _carViewerPlateView.Visibility = Visibility.Hidden;
            }
        }
    }
}
