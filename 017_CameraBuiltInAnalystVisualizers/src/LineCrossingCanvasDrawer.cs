/*
 * Draws every known crossing line into one DrawingVisual on a live panel and keeps the lines sized
 * to it. DrawCrossingLine records each line the first time its Index appears, updates highlighting
 * from the event's IsActive flag, then redraws all stored lines. The Canvas SizeChanged handler
 * rescales the stored markers to the new panel size and redraws them. Dispose only unsubscribes
 * from SizeChanged.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Визулизатор, для отображения линии пересечения в базовом виде
/// </summary>
public class LineCrossingCanvasDrawer : CrossingLineDrawerBase
{
    private readonly Canvas _panel;
    /// <summary>
    /// Lines keyed by LineMarker.Index; each entry keeps the geometry of the first event seen for
    /// that index.
    /// </summary>
    private readonly Dictionary<int, LineMarker> _dictDetectionLines;
    private readonly IDrawingPanel _drawPanel;
    private readonly DrawingVisual _drawingVisual;

    public LineCrossingCanvasDrawer(IDrawingPanel drawPanel, Canvas panel ,DrawingVisual visual)
    {
        _dictDetectionLines = new Dictionary<int, LineMarker>();
        _drawPanel = drawPanel;
        _panel = panel;
        _drawingVisual = visual;
        _panel.SizeChanged += OnRealTimeSizeChanged;
        _drawPanel.AddVisual(_drawingVisual);
        _dictDetectionLines.Clear();
    }

    public override void DrawCrossingLine(CameraLineCrossingDetectionEvent lineCrossingDetectionEvent)
    {
        DrawingContext dc = _drawingVisual.RenderOpen();

        var currentLineCrossing = CreateDrawingPanelDependentCrossingLine(lineCrossingDetectionEvent, _drawPanel);

        // Later events for an existing index do not replace the stored marker, so their
        // coordinates are not applied.
        if (_dictDetectionLines.ContainsKey(currentLineCrossing.Index) == false)
            _dictDetectionLines[currentLineCrossing.Index] = currentLineCrossing;

        
        // An active event highlights only its own line; an inactive one removes highlighting from
        // every stored line, not just its own.
        if (lineCrossingDetectionEvent.IsActive)
            _dictDetectionLines[currentLineCrossing.Index].SetHighlighted(true);
        else
        {
            foreach (var crossingLine in _dictDetectionLines.Values)
            {
                crossingLine.SetHighlighted(false);
            }
        }

        // RenderOpen discarded the earlier content, so every stored line and its label must be
        // drawn again.
        foreach (LineMarker line in _dictDetectionLines.Values)
        {
            dc.DrawLine(line.BorderPen, line.Point1, line.Point2);
            dc.DrawText(line.Label, line.Point1);
        }

        dc.Close();
    }

    public override void Dispose()
    {
        _panel.SizeChanged -= OnRealTimeSizeChanged;
    }

    private void OnRealTimeSizeChanged(object sender, SizeChangedEventArgs e)
    {
        Panel panel = sender as Panel;
        if (panel == null)
        {
            return;
        }

        _drawPanel.ClearVisual();

        // The visual is added back right after ClearVisual so the redrawn lines appear on the
        // panel.
        _drawPanel.AddVisual(_drawingVisual);

        using (DrawingContext dc = _drawingVisual.RenderOpen())
        {
            foreach (LineMarker crossingLine in _dictDetectionLines.Values)
            {
                UpdateDependedCrossingLine(crossingLine);
                dc.DrawLine(crossingLine.BorderPen, crossingLine.Point1, crossingLine.Point2);
                dc.DrawText(crossingLine.Label, crossingLine.Point1);
            }
        }
    }

    private void UpdateDependedCrossingLine(LineMarker lineCrossingDetection)
    {
        // Rescales from 0..OffsetX to 0..current PanelWidth, and likewise Y with OffsetY and
        // PanelHeight. For example, X 200 with OffsetX 400 and width 800 becomes 400. SetGeometry
        // then receives the current panel size.
        var point1X = ScaleValue(lineCrossingDetection.Point1.X, 0, lineCrossingDetection.OffsetX, 0,
            _drawPanel.PanelWidth);
        var point1Y = ScaleValue(lineCrossingDetection.Point1.Y, 0, lineCrossingDetection.OffsetY, 0,
            _drawPanel.PanelHeight);
        var point2X = ScaleValue(lineCrossingDetection.Point2.X, 0, lineCrossingDetection.OffsetX, 0,
            _drawPanel.PanelWidth);
        var point2Y = ScaleValue(lineCrossingDetection.Point2.Y, 0, lineCrossingDetection.OffsetY, 0,
            _drawPanel.PanelHeight);
        var point1 = new Point(point1X, point1Y);
        var point2 = new Point(point2X, point2Y);
        lineCrossingDetection.SetGeometry(point1, point2, _drawPanel.PanelWidth, _drawPanel.PanelHeight);
    }
}
