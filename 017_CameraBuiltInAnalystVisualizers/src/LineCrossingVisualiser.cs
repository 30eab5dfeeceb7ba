/*
 * Draws a camera's line-crossing detection on a drawing panel each time the panel reports an
 * archive frame. SetCurrentEvent stores the latest event, and each ArchiveFrameVisualized
 * notification runs RepaintArchiveVisual, which waits for a stored event. If the panel says the
 * event time should not be shown, it clears the panel; otherwise it redraws the line and its id.
 * Dispose sets a volatile flag that ends the waiting and unsubscribes from the panel.
 */
#region

using System;
using System.Windows;
using System.Windows.Media;
using System.Threading.Tasks;
using Gardalor.GUI;
using Basic.Device.Analysts.LineCrossing;
using GUISDK.Helpers;
using Gardalor;

#endregion

/// <summary>
/// Внутренний класс для визуализации события обнаружения пересечения линии в видеокамере в режиме реального времени
/// </summary>
internal class LineCrossingVisualiser : LineCrossingVisualiserBase
{
    /// <summary>
    /// These are the polling step and the total wait budget. While nothing is stored, the loop
    /// checks about once a second and stops once 3000 ms have elapsed, which is after roughly three
    /// delays.
    /// </summary>
    private const int WaitingLumpInMilliseconds = 1000;
    private const int WaitingTimeout = 3000;

    private readonly IDrawingPanel _drawingPanel;
    private volatile bool _isManagerDisposed;

    private CameraLineCrossingDetectionEvent _lastLineCrossingDetectionEvent;

    private readonly DrawingVisual _visualRepresenter = new DrawingVisual();

    public LineCrossingVisualiser(IDrawingPanel drawingPanel)
    {
        _drawingPanel = drawingPanel;
        _drawingPanel.ArchiveFrameVisualized += RepaintArchiveVisual;

        if (AncestorHelper.FindAncestor<UIElement>(_visualRepresenter) == null)
        {
            _drawingPanel.AddVisual(_visualRepresenter);
        }
    }

    public override void Dispose()
    {
        _isManagerDisposed = true;
        _drawingPanel.ArchiveFrameVisualized -= RepaintArchiveVisual;
    }

    public override void SetCurrentEvent(CameraLineCrossingDetectionEvent rawEvent)
    {
        _lastLineCrossingDetectionEvent = rawEvent;
    }

    /// <summary>
    /// This runs as an async void event handler, so every exception is caught and logged here
    /// instead of escaping.
    /// </summary>
    private async void RepaintArchiveVisual()
    {
        try
        {
            var eventFromArchive = await GetEventFromArchive();

            // Null means the wait ended without any stored event, either because it timed out or
            // because the object was disposed.
            if (eventFromArchive == null)
            {
                return;
            }

            if (!_drawingPanel.IsNeedVisualizeEvent(eventFromArchive.EventTime))
            {
                Invoking.InvokeIfRequired(ClearVisual);
                return;
            }

            DrawVisualizerEntry(eventFromArchive);
        }
        catch (Exception exception)
        {
            ErrorLogger.Error(exception, "Error while handling crossing line detection archive event");
        }
    }

    private void DrawVisualizerEntry(CameraLineCrossingDetectionEvent cameraLineCrossingDetectionEvent)
    {
        Invoking.InvokeIfRequired(() =>
        {
            try
            {
                // Adds the visual again if it has no visual parent at the moment of drawing.
                if (AncestorHelper.FindVisualParent<UIElement>(_visualRepresenter) == null)
                {
                    _drawingPanel.AddVisual(_visualRepresenter);
                }

                // RenderOpen replaces the visual's earlier content, so each repaint shows only the
                // latest line.
                using (var m_Dc = _visualRepresenter.RenderOpen())
                {
                    var visualizerEntryToRepaint =
                        ConvertToScreenLine(cameraLineCrossingDetectionEvent, _drawingPanel);

                    var pen = new Pen(Brushes.Red, 2);

                    m_Dc.DrawLine(pen, visualizerEntryToRepaint.Point1, visualizerEntryToRepaint.Point2);

                    var formattedText = new FormattedText(
                        $"{visualizerEntryToRepaint.Id}",
                        System.Globalization.CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        new Typeface("Verdana"),
                        20,
                        Brushes.Red);

                    // The line id is written in red Verdana, size 20, anchored at the line's first
                    // end point.
                    m_Dc.DrawText(formattedText, visualizerEntryToRepaint.Point1);
                }
            }
            catch (Exception exception)
            {
                ErrorLogger.Error(exception, "Error while drawing crossing line detection archive event");
            }
        });
    }

    private async Task<CameraLineCrossingDetectionEvent> GetEventFromArchive()
    {
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // Once any event has been stored, the loop is skipped, since this class never resets the
        // field.
        while (!_isManagerDisposed
               && _lastLineCrossingDetectionEvent == null
               && stopwatch.ElapsedMilliseconds < WaitingTimeout)
        {
            await Task.Delay(WaitingLumpInMilliseconds);
        }

        return _lastLineCrossingDetectionEvent;
    }

    private void ClearVisual()
    {
        _drawingPanel.ClearVisual();
    }
}
