/*
 * Draws each counted area as an outline with a people-count label onto one DrawingVisual hosted by
 * the drawing panel. Labels are kept per area id, and every update or canvas resize re-renders all
 * known areas from scratch at the panel's current size. An area's shape comes from the first event
 * seen for its id, while later events change only its count and alarm state. ClearAreas blanks the
 * visual but keeps the labels, so the next update or resize draws every known area again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor.GUI;
using Basic.Device.Analysts.AreaPeopleCounting;
using Point = System.Windows.Point;
using PointF = System.Drawing.PointF;

internal class AreaPeopleCountingRenderer : IDisposable {
    /// <summary>
    /// Dark fill with alpha 0xCC, shared by all instances and drawn behind each count label.
    /// </summary>
    private static readonly Brush _textBackground = new SolidColorBrush(Color.FromArgb(0xCC, 20, 20, 20));
    private readonly IDrawingPanel _drawingPanel;
    private readonly DrawingVisual _drawingVisual;
    private readonly Canvas _parentCanvas;
    /// <summary>
    /// Entries are added per area id and never removed here, so cleared areas reappear on the next
    /// redraw.
    /// </summary>
    private readonly Dictionary<int, AreaLabel> _areasIdItems = new Dictionary<int, AreaLabel>();
    private const int MarginTop = 20;
    /// <summary>
    /// Vertical offset of the label above the highest vertex of its area.
    /// </summary>
    private const int MarginTextTop = 50;
    public AreaPeopleCountingRenderer(IDrawingPanel drawingPanel, Canvas canvas, DrawingVisual drawingVisual) {
        _parentCanvas = canvas;
        _drawingPanel = drawingPanel;
        _drawingVisual = drawingVisual;
        _parentCanvas.SizeChanged += OnSizeChanged;
        // Rendering into the visual shows nothing until the visual is attached to the panel.
        _drawingPanel.AddVisual(_drawingVisual);
    }
    public void UpdateAreaCount(CameraBuiltInAreaPeopleCounterUpdatedEvent e) {
        int areaId = e.AreaId;
        // Only the first event for an id creates its label, so later events with different points
        // do not change that area's outline.
        if (!_areasIdItems.ContainsKey(areaId)) {
            var currentItem = new AreaLabel(areaId, e.AreaNormalizedPoints, MarginTop);
            _areasIdItems[areaId] = currentItem;
        }
        int areaPeopleCount = e.AreaPeopleCount;
        bool isAreaAlarm = e.IsAreaAlarm;
        _areasIdItems[areaId].UpdateLabel(areaPeopleCount, isAreaAlarm);
        // RenderOpen replaces the visual's whole content, which is why every stored area is
        // redrawn and not only the one that changed.
        DrawingContext context = _drawingVisual.RenderOpen();
        foreach (var item in _areasIdItems.Values) {
            DrawAreaAndText(item, context);
        }
        context.Close();
    }
    public void ClearAreas() {
        // Opening a render context and closing it at once leaves the visual empty.
        using (_drawingVisual.RenderOpen()) {}
        _drawingPanel.ClearVisual();
        // Re-attaching after ClearVisual lets later renders into the same visual show again.
        _drawingPanel.AddVisual(_drawingVisual);
    }
    public void Dispose() {
        _parentCanvas.SizeChanged -= OnSizeChanged;
    }
    /// <summary>
    /// The closed figure joins the last vertex back to the start, and the null brush leaves the
    /// inside unfilled so only the label's pen is drawn.
    /// </summary>
    private static void DrawAreaBorder(DrawingContext context, AreaLabel item, Point startPoint, IEnumerable<LineSegment> lineSegments) {
        var pathFigure = new PathFigure(startPoint, lineSegments, true);
        var pathGeometry = new PathGeometry(new[] { pathFigure });
        context.DrawGeometry(null, item.OutlinePen, pathGeometry);
    }
    private static void DrawAreaCountText(AreaLabel item, DrawingContext context, Point bottomPoint) {
        // No clamping is done, so a top vertex at y 30 puts the label at y -20.
        var textPosition = new Point(bottomPoint.X, bottomPoint.Y - MarginTextTop);
        var textRect = new Rect(textPosition.X, textPosition.Y, item.FormattedText.Width, item.FormattedText.Height);
        context.DrawRectangle(_textBackground, null, textRect);
        context.DrawText(item.FormattedText, textPosition);
    }
    /// <summary>
    /// Absolute positions are computed from the panel size at draw time, so redrawing here rescales
    /// every outline. If the sender is not a Panel, nothing happens.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
        var panel = sender as Panel;
        if (panel == null) {
            return;
        }
        _drawingPanel.ClearVisual();
        _drawingPanel.AddVisual(_drawingVisual);
        DrawingContext context = _drawingVisual.RenderOpen();
        foreach (var item in _areasIdItems.Values) {
            DrawAreaAndText(item, context);
        }
        context.Close();
    }
    private void DrawAreaAndText(AreaLabel item, DrawingContext context) {
        // A failure is logged and swallowed, so one bad area does not stop the caller's loop over
        // the other areas.
        try {
            List<PointF> normalizedPoints = item.Points;
            if (!normalizedPoints.Any()) {
                return;
            }
            Point startPoint = GetAbsolutePoint(normalizedPoints[0]);
            var lineSegments = new List<LineSegment>();
            // Starts at the first vertex and takes the vertex with the smallest Y, which is the
            // highest on screen. Example: vertices Y 300, 120,
            // 200 give 120, and the label top is placed at 70.
            var bottomPoint = startPoint;
            for (int i = 1; i < normalizedPoints.Count; i++) {
                PointF normalizedPoint = normalizedPoints[i];
                Point absolutePoint = GetAbsolutePoint(normalizedPoint);
                if (absolutePoint.Y < bottomPoint.Y) {
                    bottomPoint = absolutePoint;
                }
                var lineSegment = new LineSegment(absolutePoint, true);
                lineSegments.Add(lineSegment);
            }
            DrawAreaBorder(context, item, startPoint, lineSegments);
            DrawAreaCountText(item, context, bottomPoint);
        }
        catch (Exception e) {
            ErrorLogger.Error(e, "Error while drawing area people counting realtime event");
        }
    }
    /// <summary>
    /// Scales by panel size. For example, (0.5, 0.25) on an 800 by 600 panel gives (400, 150).
    /// </summary>
    private Point GetAbsolutePoint(PointF normalizedPoint) {
        double x = normalizedPoint.X * _drawingPanel.PanelWidth;
        double y = normalizedPoint.Y * _drawingPanel.PanelHeight;
        return new Point(x, y);
    }
}
