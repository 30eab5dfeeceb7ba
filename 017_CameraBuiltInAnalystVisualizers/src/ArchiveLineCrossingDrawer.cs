/*
 * Draws a detected line crossing over archive playback. DrawCrossingLine only stores the latest
 * event. Each ArchiveFrameVisualized notification from the panel waits asynchronously for a stored
 * event and checks its EventTime through IsNeedVisualizeEvent. It then either clears the panel or
 * redraws the line, both through Invoking.InvokeIfRequired. Dispose unsubscribes and ends any wait
 * that is still polling.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Helpers;

internal class ArchiveLineCrossingDrawer : CrossingLineDrawerBase
{
    private const int MaxRequestTimeOut = 3000;

    private readonly IDrawingPanel _panel;
    private volatile bool _isDisposed;
    /// <summary>
    /// Latest event from DrawCrossingLine; it is never reset here, so once it is set, later frames
    /// use it without waiting.
    /// </summary>
    private CameraLineCrossingDetectionEvent _lineCrossingDetectionEvent;
    private readonly DrawingVisual _drawingVisual = new DrawingVisual();

    public ArchiveLineCrossingDrawer(IDrawingPanel drawingPanel)
    {
        _panel = drawingPanel;
        _panel.ArchiveFrameVisualized += ArchiveFrameVisualized;
        // Adds the visual only when it has no UIElement ancestor yet, so it is not attached to the
        // panel a second time.
        if (AncestorHelper.FindAncestor<UIElement>(_drawingVisual) == null)
            _panel.AddVisual(_drawingVisual);
    }

    public override void Dispose()
    {
        _isDisposed = true;
        _panel.ArchiveFrameVisualized -= ArchiveFrameVisualized;
    }

    public override void DrawCrossingLine(CameraLineCrossingDetectionEvent lineCrossingDetectionEvent)
    {
        _lineCrossingDetectionEvent = lineCrossingDetectionEvent;
    }

    /// <summary>
    /// Async void handler: exceptions cannot reach the caller, so all of them are logged here.
    /// Several frames may be waiting at once, and all of them read the same stored event.
    /// </summary>
    private async void ArchiveFrameVisualized()
    {
        try
        {
            var lineCrossingDetectionEvent = await WaitFirstCrossingLineEvent();
            if (lineCrossingDetectionEvent == null)
                return;
            //игнорируем события детекции пересечения линии, которые не соответствуют
            //времени воспроизведения архива
            if (_panel.IsNeedVisualizeEvent(lineCrossingDetectionEvent.EventTime) == false)
            {
                // An event that does not match the playback time clears the panel instead of
                // drawing.
                Invoking.InvokeIfRequired(ClearCrossedLines);
                return;
            };
            DrawLineCrossingDetectionEvent(lineCrossingDetectionEvent);
        }
        catch (Exception eException)
        {
            ErrorLogger.LogError(eException, "Error while handling crossing line detection archive event");
        }
    }

    private async Task<CameraLineCrossingDetectionEvent> WaitFirstCrossingLineEvent()
    {
        var sw = Stopwatch.StartNew();
        // Stops on dispose, on a stored event, or after about 3000 ms. With no event, the checks
        // near 0, 1000 and 2000 ms pass and the one near 3000 ms fails, so null is returned.
        while (_isDisposed == false && _lineCrossingDetectionEvent == null && sw.ElapsedMilliseconds < MaxRequestTimeOut)
        {
            await Task.Delay(1000);
        }
        return _lineCrossingDetectionEvent;
    }

    private void DrawLineCrossingDetectionEvent(CameraLineCrossingDetectionEvent lineCrossingDetectionEvent)
    {
        Invoking.InvokeIfRequired(() =>
        {
            try
            {

                // Re-attaches the visual when it currently has no UIElement parent, before drawing
                // into it.
                if (AncestorHelper.FindVisualParent<UIElement>(_drawingVisual) == null)
                    _panel.AddVisual(_drawingVisual);
                // RenderOpen replaces the earlier content, so only this red 2-pixel line and its
                // Index label at Point1 remain.
                using (DrawingContext dc = _drawingVisual.RenderOpen())
                {
                    LineMarker crossingLine =
                        CreateDrawingPanelDependentCrossingLine(lineCrossingDetectionEvent, _panel);
                    var redPen = new Pen(Brushes.Red, 2);
                    dc.DrawLine(redPen, crossingLine.Point1, crossingLine.Point2);
                    var formattedText = new FormattedText(crossingLine.Index.ToString(), CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight, new Typeface("Verdana"), 20, Brushes.Red);

                    dc.DrawText(formattedText, crossingLine.Point1);
                }
            }
            catch (Exception eException)
            {
                ErrorLogger.LogError(eException, "Error while drawing crossing line detection archive event");
            }
        });
    }

    private void ClearCrossedLines()
    {
        _panel.ClearVisual();
    }
}
