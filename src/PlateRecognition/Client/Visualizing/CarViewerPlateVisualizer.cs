/*
 * Overlays a recognized plate on an archive video panel. The plate is drawn as a rectangle into a
 * DrawingVisual, and panels taller than 370 also get a top-right view with the plate image and
 * formatted text. DrawRecognizedPlate either draws the rectangle at once or, on a tall panel,
 * stores the event for later. Each ArchiveFrameVisualized from the panel then waits up to three
 * seconds for a stored event and draws it on the UI thread. Resizing the canvas below the size
 * thresholds hides the view, and Dispose detaches the handlers and removes the view.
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
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using GUISDK;
using GUISDK.Helpers;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Visualizing
{
    internal class CarViewerPlateVisualizer : IDisposable
    {
        #region Private fields

        private readonly IDrawingPanel _drawingPanel;
        private readonly Canvas _drawingCanvas;
        private readonly DrawingVisual _drawingVisual = new DrawingVisual();
        private readonly CarViewerPlateView _carViewerPlateView = new CarViewerPlateView();
        private readonly CarViewerPlateVm _carViewerPlateVm = new CarViewerPlateVm();
        /// <summary>
        /// Read by the polling loop so that waiting stops once Dispose runs.
        /// </summary>
        private volatile bool _disposed;
        /// <summary>
        /// Latest event waiting for a frame. It is never cleared here, so after the first event,
        /// later frames redraw the most recent one without waiting.
        /// </summary>
        private PlateRecognizedEvent _nullablePlateEventToVisualize;
        private readonly CancellationTokenSource _cancellationTokenSource;

        #endregion


        #region Public properties

        public DrawingVisual DrawingVisual => _drawingVisual;
        #endregion


        #region Construct/Destruct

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
            // Starts hidden and pinned to the canvas's top-right corner; only a visualized archive
            // frame shows it.
            _carViewerPlateView.Visibility = Visibility.Collapsed;
            _carViewerPlateView.DataContext = _carViewerPlateVm;
            _drawingCanvas.Children.Add(_carViewerPlateView);
            Canvas.SetRight(_carViewerPlateView, 0);
            Canvas.SetTop(_carViewerPlateView, 0);
            _drawingCanvas.SizeChanged += OnDrawingCanvasSizeChanged;
            _drawingPanel.ArchiveFrameVisualized += DrawingPanelOnArchiveFrameVisualized;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        private async Task Wait3SecondsForPlateEventCame()
        {
            // Compared with elapsed milliseconds and checked every 500 ms, so there are about six
            // polls before giving up.
            const int waitingTimeSec = 3000;
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < waitingTimeSec)
            {
                // Throws once Dispose has cancelled the source;
                // DrawingPanelOnArchiveFrameVisualized catches and logs the exception.
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                if (_disposed || _nullablePlateEventToVisualize != null)
                {
                    break;
                }
                await Task.Delay(500);
            }
        }

        /// <summary>
        /// This is an async void event handler, so any failure has to be caught here or it escapes
        /// the awaiting code.
        /// </summary>
        private async void DrawingPanelOnArchiveFrameVisualized()
        {
            try
            {
                if (_nullablePlateEventToVisualize == null)
                {
                    await Wait3SecondsForPlateEventCame();
                    // If no event arrives within the wait, this frame gets no plate overlay.
                    if (_nullablePlateEventToVisualize == null)
                    {
                        return;
                    }
                }
                if (_nullablePlateEventToVisualize.IsUnrecognizedPlateEvent)
                {
                    return;
                }
                // The lambda touches WPF elements, so it is dispatched to the UI thread. It reads
                // the field when it runs, so a newer event stored in the meantime is the one
                // drawn.
                Invoking.BeginInvokeIfRequired(() =>
                {
                    var pluginArchiveViewer = _drawingPanel as IPluginArchiveViewer;
                    // If the viewer does not want this event time shown, the overlay is cleared
                    // and the plate view is hidden.
                    if (!pluginArchiveViewer.IsNeedVisualizeEvent(_nullablePlateEventToVisualize.EventTime))
                    {
                        _drawingPanel.ClearVisual();
                        _carViewerPlateView.Visibility = Visibility.Collapsed;
                        return;
                    }
                    _carViewerPlateView.Visibility = Visibility.Visible;
                    // The surface is fetched before clearing and is passed with the event to
                    // CarUtils.GetPlateImage to build the plate image.
                    var visualSurface = _drawingPanel.GetDrawSurface();
                    _drawingPanel.ClearVisual();
                    BitmapImage image = CarUtils.GetPlateImage(visualSurface, _nullablePlateEventToVisualize);
                    _carViewerPlateVm.RecognizedPlateImage = image;
                    string plateString =
                        PlateNumberHelper.GetFormattedPlateString(_nullablePlateEventToVisualize.PlateText,
                            _nullablePlateEventToVisualize.PlateTextFormat);
                    _carViewerPlateVm.RecognizedPlateString = plateString;
                    CarUtils.DrawRectangle(_drawingPanel, _nullablePlateEventToVisualize, _drawingVisual);
                });
            }
            catch (Exception exception)
            {
                PlateRecognitionCommon.Logger.LogException(exception, "CarViewerplatevisualizer -> Error when trying to draw an event");
            }
        }
        #endregion


        #region Public methods

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // Set first so a pending wait loop stops at its next poll.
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
            // An edge coordinate above 1 marks the event as non-relative and the event is dropped;
            // only the upper bound is checked.
            if (!IsRelativeCoordinates(plateEvent))
            {
                return;
            }
            // Tall panels defer drawing to the next archive frame, which also fills the plate
            // view. Smaller panels get only the rectangle, drawn now.
            if (NeedToDrawRecognizedPlate())
            {
                _nullablePlateEventToVisualize = plateEvent;
                return;
            }
            CarUtils.DrawRectangle(_drawingPanel, plateEvent, _drawingVisual);
        }

        private bool NeedToDrawRecognizedPlate()
        {
            var panel = _drawingPanel;
            // Uses the same 370 threshold as the resize handler, so the view is only shown at
            // sizes where resizing would not hide it again.
            return panel != null && panel.PanelHeight > 370;
        }

        private bool IsRelativeCoordinates(PlateRecognizedEvent plateEvent)
        {
            return plateEvent.L <= 1 && plateEvent.R <= 1 && plateEvent.B <= 1 && plateEvent.T <= 1;
        }
        #endregion


        #region Private methods

        private void OnDrawingCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Narrowing or shortening the panel hides the view. Widening it or making it taller does
            // not show it again; only the next archive frame does.
            if (_drawingPanel.PanelWidth < 370 || _drawingPanel.PanelHeight <= 370)
            {
                _carViewerPlateView.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
