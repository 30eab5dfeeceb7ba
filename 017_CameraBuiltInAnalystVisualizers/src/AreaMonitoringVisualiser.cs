/*
 * Draws the outline of an archived area monitoring event onto a drawing panel. The latest event is
 * supplied through SetLatestEvent. Each time the panel reports a visualized archive frame, the
 * handler waits up to three seconds for an event and asks the panel whether that event's time
 * should be shown. It then either redraws the polygon into the shared DrawingVisual or empties it.
 * The constructor subscribes to panel and canvas events and attaches the visual, while Dispose
 * unsubscribes and ends any pending wait.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Basic.Device.Analysts.Events;
using Gardalor.GUI;
using GUISDK.Helpers;

internal class AreaMonitoringVisualiser : IDisposable
{
    private readonly IDrawingPanel _drawingPanel;
    private readonly DrawingVisual _drawingVisual;
    private readonly Canvas _archiveControlsCanvas;
    /// <summary>
    /// Volatile because the polling loop in GetLatestEventAsync reads it between awaits while
    /// Dispose may set it; once it is true, the wait stops early.
    /// </summary>
    private volatile bool _isDisposed;
    private CameraBuiltInIntrusionDetectionEvent _latestEvent;

    public AreaMonitoringVisualiser(
        IDrawingPanel drawingPanel,
        Canvas archiveControlsCanvas,
        DrawingVisual drawingVisual)
    {
        _archiveControlsCanvas = archiveControlsCanvas;
        _drawingPanel = drawingPanel;
        _drawingVisual = drawingVisual;
        _drawingPanel.ArchiveFrameVisualized += OnArchiveFrameVisualized;
        _archiveControlsCanvas.SizeChanged += _archiveControlsCanvas_SizeChanged;
        _drawingPanel.AddVisual(_drawingVisual);
    }

    public void Dispose()
    {
        _isDisposed = true;
        _drawingPanel.ArchiveFrameVisualized -= OnArchiveFrameVisualized;
        _archiveControlsCanvas.SizeChanged -= _archiveControlsCanvas_SizeChanged;
    }

    public void SetLatestEvent(CameraBuiltInIntrusionDetectionEvent latestEvent)
    {
        _latestEvent = latestEvent;
    }

    /// <summary>
    /// This is async void, so every failure must be caught here and logged, including the cast
    /// below when the panel does not implement IPluginArchiveViewer; nothing reaches the event
    /// raiser.
    /// </summary>
    private async void OnArchiveFrameVisualized()
    {
        try
        {
            var archiveEvent = await GetLatestEventAsync();
            if (archiveEvent == null)
                return;

            var archiveViewer = (IPluginArchiveViewer)_drawingPanel;
            // When the viewer says the event's time should not be shown, the drawing is cleared so
            // no stale outline remains.
            if (!archiveViewer.IsNeedVisualizeEvent(archiveEvent.EventTime))
            {
                Invoking.InvokeIfRequired(HideEvent);
                return;
            }

            Invoking.InvokeIfRequired(() => DrawArea(archiveEvent));
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, "Error while handling area monitoring archive event");
        }
    }

    private void _archiveControlsCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (!(sender is Panel panel))
            return;
        _drawingPanel.ClearVisual();
        _drawingPanel.AddVisual(_drawingVisual);
    }

    private void DrawArea(CameraBuiltInIntrusionDetectionEvent archiveEvent)
    {
        try
        {
            // Opening a render context replaces whatever the visual held, so each call swaps out
            // the previous outline.
            using (var dc = _drawingVisual.RenderOpen())
            {
                var coords = archiveEvent.GetNormalizedCoordinates();
                Point start = default;
                var lines = new List<LineSegment>();

                for (var i = 0; i < coords.Count; i++)
                {
                    var coordinate = coords[i];
                    // Coordinates are fractions of the panel size; for example, (0.5, 0.25) on a
                    // 640 by 480 panel becomes the point (320, 120).
                    var x = coordinate.X * _drawingPanel.PanelWidth;
                    var y = coordinate.Y * _drawingPanel.PanelHeight;
                    if (i == 0)
                        start = new Point(x, y);
                    else
                    {
                        var line = new LineSegment(new Point(x, y), true);
                        lines.Add(line);
                    }
                }

                // Passing true closes the figure, so the last point joins back to the first. With
                // no coordinates, the figure is only the default point (0, 0) with no segments.
                var figure = new PathFigure(start, lines, true);
                var geometry = new PathGeometry(new[] {figure});
                dc.DrawGeometry(null, Pen, geometry);
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, "Error while drawing area monitoring archive event");
        }
    }

    private async Task<CameraBuiltInIntrusionDetectionEvent> GetLatestEventAsync()
    {
        var sw = Stopwatch.StartNew();
        // Polls every 300 ms for at most about 3000 ms and stops early on disposal or once an
        // event is set. The result can still be null, which the caller treats as nothing to draw.
        while (sw.ElapsedMilliseconds < 3000 && !_isDisposed && _latestEvent == null)
        {
            await Task.Delay(300);
        }

        return _latestEvent;
    }

    private static readonly Pen Pen;

    static AreaMonitoringVisualiser()
    {
        Pen = new Pen(Brushes.Red, 3);
    }

    private void HideEvent()
    {
        _drawingPanel.ClearVisual();
        // Opening and immediately closing a render context leaves the visual empty, which hides
        // the outline while the visual stays attached.
        _drawingVisual.RenderOpen().Close();
        _drawingPanel.AddVisual(_drawingVisual);
    }
}
