/*
 * Draws the recognized plate into a DrawingVisual on the drawing panel during archive playback.
 * ProcessEvent supplies the latest event through SetCurrentEvent. On each ArchiveFrameVisualized
 * notification, the view waits briefly for an event and asks the panel whether that event's time
 * should be shown. It then either clears the visual or redraws it with the plate image or, if
 * there is no image, the plate text. Both are placed near the panel's top-right corner by one
 * shared layout rule, and Dispose detaches the handlers and ends any pending wait.
 */
using Gardalor.GUI;
using Basic.Device.Analysts.Events;
using GUISDK.Helpers;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

internal class PlateRecognitionArchiveView : IDisposable
{
    private static readonly Pen _redPen = new Pen(Brushes.Red, 3);

    private readonly IDrawingPanel _drawingPanel;
    private readonly DrawingVisual _drawingVisual;
    private readonly Canvas _canvas;

    /// <summary>
    /// Volatile because Dispose sets it while the polling loop in GetPlateRecognitionEventAsync
    /// reads it between awaits.
    /// </summary>
    private volatile bool _isArchiveObserverReleased = false;
    private CameraBuiltInPlateRecognitionEvent _currentPlateRecognitionEvent;

    public PlateRecognitionArchiveView(IDrawingPanel drawingPanel, Canvas canvas, DrawingVisual drawingVisual)
    {
        _canvas = canvas;
        _drawingPanel = drawingPanel;
        _drawingVisual = drawingVisual;

        _drawingPanel.ArchiveFrameVisualized += OnArchiveFrameVisualized_needAwait;
        _canvas.SizeChanged += OnSizeChanged;
        _drawingPanel.AddVisual(_drawingVisual);
    }

    /// <summary>
    /// Ignored unless the sender is a Panel; otherwise the visual is removed from the drawing panel
    /// and added back.
    /// </summary>
    private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
        if (sender as Panel == null) return;
        _drawingPanel.ClearVisual();
        _drawingPanel.AddVisual(_drawingVisual);
    }

    public void Dispose()
    {
        _isArchiveObserverReleased = true;
        _drawingPanel.ArchiveFrameVisualized -= OnArchiveFrameVisualized_needAwait;
        _canvas.SizeChanged -= OnSizeChanged;
    }

    public void SetCurrentEvent(CameraBuiltInPlateRecognitionEvent eEvent)
    {
        _currentPlateRecognitionEvent = eEvent;
    }

    /// <summary>
    /// This is async void, so every exception is caught here; a null result, meaning no event
    /// arrived in time or the view was disposed, leaves the visual untouched.
    /// </summary>
    private async void OnArchiveFrameVisualized_needAwait()
    {
        try
        {
            CameraBuiltInPlateRecognitionEvent plateEvent = await GetPlateRecognitionEventAsync();

            if (plateEvent is not null)
            {
                if (!_drawingPanel.IsNeedVisualizeEvent(plateEvent.EventTime))
                {
                    Invoking.InvokeIfRequired(ClearVisual);
                    return;
                }

                HandlePlateRecognitionArchiveEvent(plateEvent);
            }
        }
        catch (Exception e)
        {
            ErrorLogger.Write(e, "Error while handling plate recognition archive event");
        }
    }

    private void HandlePlateRecognitionArchiveEvent(CameraBuiltInPlateRecognitionEvent eEvent)
    {
        Invoking.InvokeIfRequired(DrawPlateArchive);

        void DrawPlateArchive()
        {
            try
            {
                // RenderOpen replaces the previous content, so each frame shows only the latest
                // plate; a missing or empty image falls back to drawing the text.
                using var drawingContext = _drawingVisual.RenderOpen();
                
                byte[] imageBytes = eEvent.PlateImage;

                if (imageBytes is null || imageBytes.Length == 0)
                {
                    DrawText(eEvent.PlateText, drawingContext);
                    return;
                }

                DrawImageByBytes(imageBytes, drawingContext);
            }
            catch (Exception e)
            {
                ErrorLogger.Write(e, "Error while drawing plate recognition archive event");
            }
        }
    }

    private void DrawImageByBytes(byte[] imageBytes, DrawingContext drawingContext)
    {
        BitmapImage bitmapImage = ImageHelper.ToBitmapImage(imageBytes);

        // The offsets are fractions of the panel size: 4% in from the right edge and 10% down from
        // the top.
        Rect rect = CalculateBoundingRect(_drawingPanel, bitmapImage.Height, bitmapImage.Width, 0.04, 0.10);
        drawingContext.DrawRectangle(null, _redPen, rect);
        drawingContext.DrawImage(bitmapImage, rect);
    }

    private static Rect CalculateBoundingRect(IDrawingPanel drawingPanel, double height, double width, double horizontalPercentageOffset, double verticalPercentageOffset)
    {
        // On an 800x600 panel, a 200x50 image keeps its size and gets offsets of 32 and 60, giving
        // left 568 and top 60. A 1000x250 image is shrunk to 800x200 with no horizontal offset, so
        // left becomes 0. The height always follows the width-to-height ratio.
        bool needResize = width > drawingPanel.PanelWidth;
        double boundingRectWidth = needResize ? drawingPanel.PanelWidth : width;
        double ratio = width / height;
        double boundingRectHeight = boundingRectWidth / ratio;

        double horizontalOffset = needResize ? 0 : horizontalPercentageOffset * drawingPanel.PanelWidth; // Right shift
        double verticalOffset = verticalPercentageOffset * drawingPanel.PanelHeight; // Down shift

        double left = drawingPanel.PanelWidth - boundingRectWidth - horizontalOffset;
        double top = verticalOffset;

        return new Rect(left, top, boundingRectWidth, boundingRectHeight);
    }

    private void DrawText(string text, DrawingContext drawingContext)
    {
        FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture,
            System.Windows.FlowDirection.LeftToRight, new Typeface("Verdana"), 20, Brushes.White);

        // The black box is sized from the measured text, so longer text extends leftward from the
        // same right margin.
        Rect rect = CalculateBoundingRect(_drawingPanel, formattedText.Height, formattedText.Width, 0.04, 0.10);
        drawingContext.DrawRectangle(Brushes.Black, null, rect);

        drawingContext.DrawText(formattedText, rect.TopLeft);
    }

    private async Task<CameraBuiltInPlateRecognitionEvent> GetPlateRecognitionEventAsync()
    {
        // Если необработанного события еще не пришло... все остальное не имеет смысла
        Stopwatch stopwatch = Stopwatch.StartNew();

        // Polls every 300 ms for up to about 3 s; once any event has been set, or the view is
        // disposed, it returns immediately.
        while (!_isArchiveObserverReleased && _currentPlateRecognitionEvent is null && stopwatch.ElapsedMilliseconds < 3000)
        {
            await Task.Delay(300);
        }

#pragma warning disable CS8603 // Возможно, системная ссылка, допускающая значение NULL
        return _currentPlateRecognitionEvent;
#pragma warning restore CS8603 // Возможно, системная ссылка, допускающая значение NULL
    }

    private void ClearVisual()
    {
        // Opening and then closing a context with nothing drawn leaves the visual empty.
        using var drawingContext = _drawingVisual.RenderOpen();
    }
}
