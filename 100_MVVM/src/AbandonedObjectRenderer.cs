/*
 * Draws detected objects as rectangles with optional captions into a DrawingVisual, and maps
 * relative rectangles onto the drawing panel. Initialize must run first, because it supplies the
 * visual, the panel size source, the caption flag and the host canvas that every other method
 * reads. Each drawing method takes rectangles in relative units, scales them by the panel size,
 * and writes them into the same visual. Because RenderOpen clears what the visual held before, a
 * call to DrawObjects and a call to DrawDetections replace each other's output rather than adding
 * to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AbandonedObject.Common;
using Gardalor.GUI;
using GUISDK.Themes;
using Localization;
using Strings = Localization.Strings;


/// <summary>
/// Holds only metrics after construction; calling a draw or clamp method before Initialize fails
/// with a NullReferenceException on the null panel, visual or canvas.
/// </summary>
class AbandonedObjectRenderer
{
    private readonly RenderMetrics _metrics;
    private IDrawingPanel _panel;
    private DrawingVisual _visual;
    private bool _hideCaptions;
    private Canvas _canvas;

    public AbandonedObjectRenderer()
    {
        _metrics = new RenderMetrics();
    }

    public void Initialize(DrawingVisual visual, IDrawingPanel panel, bool hideCaptions, Canvas canvas)
    {
        _visual = visual;
        _panel = panel;
        _hideCaptions = hideCaptions;
        _canvas = canvas;
    }

    /// <summary>
    /// Redraws the whole visual from the list, so an empty list leaves the visual blank; the
    /// context is closed in finally so the drawing is committed even if a draw call throws.
    /// </summary>
    public void DrawObjects(List<AbandonedObjectPositionData> objects)
    {
        double width = _panel.PanelWidth;
        double height = _panel.PanelHeight;
        double fontSize = _metrics.GetFontSize(width);
        DrawingContext context = _visual.RenderOpen();
        try
        {
            var yellowBrush = new System.Windows.Media.SolidColorBrush(Colors.Yellow);
            var yellowPen = new Pen(yellowBrush, 1);
            var redBrush = new System.Windows.Media.SolidColorBrush(Colors.Red);
            var redPen = new Pen(redBrush, 3);
            var typeface = new Typeface(StyleDictionary.RegularFontFamily.Source);
            foreach (AbandonedObjectPositionData data in objects)
            {
                // Skips entries with a negative origin or a zero or negative size, so they are not
                // drawn at all.
                if (data.Position.X >= 0 && data.Position.Y >= 0 && data.Position.Width > 0 && data.Position.Height > 0)
                {
                    // Position is relative to the panel, so with a panel 800 wide, X = 0.25
                    // becomes 200 pixels.
                    Rect rect = new Rect(data.Position.X * width, data.Position.Y * height, data.Position.Width * width, data.Position.Height * height);
                    // Places the caption above the box when two text lines plus a 10 pixel gap fit
                    // below the top edge, otherwise below it; with fontSize 12, a top of 50 gives
                    // 16, while a top of 20 gives -14, so the text goes to rect.Bottom.
                    double textTop = rect.Top - fontSize * 2 - 10 > 0 ? rect.Top - fontSize * 2 - 10 : rect.Bottom;
                    Point textOrigin = new Point(rect.Left, textTop);
                    var label = new FormattedText($"{0}", CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, Math.Round(fontSize), yellowBrush);
                    if (data.State == AbandonedObjectState.Warning)
                    {
                        // Warning objects get only a thin yellow outline.
                        context.DrawRectangle(null, yellowPen, rect);
                        label = new FormattedText($"{0}", CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, Math.Round(fontSize), yellowBrush);
                    }
                    if (data.State == AbandonedObjectState.Alert)
                    {
                        // The translucent black background is drawn before the red outline and the
                        // caption, so it sits behind them; its alpha comes from the theme opacity
                        // scaled to the 0 to 255 byte range.
                        var backgroundBrush = new System.Windows.Media.SolidColorBrush(Color.FromArgb((byte)(StyleDictionary.ComponentOpacity * 255), 0, 0, 0));
                        var backgroundPen = new Pen(backgroundBrush, 0);
                        Size backgroundSize = new Size(label.Width + 2, label.Height + 2);
                        Rect backgroundRect = new Rect(textOrigin, backgroundSize);
                        context.DrawRoundedRectangle(backgroundBrush, backgroundPen, backgroundRect, 3, 3);
                        context.DrawRectangle(null, redPen, rect);
                    }
                    // Captions appear only when they are not turned off and the metrics report
                    // that the panel width fits, so a narrow panel shows boxes without text.
                    if (!_hideCaptions && _metrics.IsFitWidth(width))
                    {
                        string caption = Strings.Plugins.AbandonedObject.AbandonedObjectVis;
                        // Appearance time is converted to the local time zone and shown as 24-hour
                        // hours and minutes.
                        string time = data.AppearanceTime.ToLocalTime().ToString("HH:mm");
                        label = new FormattedText($"{caption} {time}", CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, Math.Round(fontSize), redBrush);
                        context.DrawText(label, textOrigin);
                    }
                }
            }
        }
        finally
        {
            context.Close();
        }
    }

    public void DrawDetections(List<Rect> detections)
    {
        // When the gate is off, this returns before RenderOpen, so the visual keeps whatever it
        // last showed.
        if (!FeatureGate.ShowUnmovableObjects())
        {
            return;
        }
        double width = _panel.PanelWidth;
        double height = _panel.PanelHeight;
        double fontSize = _metrics.GetFontSize(width);
        DrawingContext context = _visual.RenderOpen();
        try
        {
            var blueBrush = new System.Windows.Media.SolidColorBrush(Colors.Blue);
            var bluePen = new Pen(blueBrush, 2);
            var typeface = new Typeface(StyleDictionary.RegularFontFamily.Source);
            foreach (Rect detection in detections)
            {
                if (detection.X >= 0 && detection.Y >= 0 && detection.Width > 0 && detection.Height > 0)
                {
                    Rect rect = new Rect(detection.X * width, detection.Y * height, detection.Width * width, detection.Height * height);
                    // Uses a single line of headroom (fontSize plus 2 pixels) to decide whether
                    // the label goes above or below the box.
                    double textTop = rect.Top - fontSize - 2 > 0 ? rect.Top - fontSize - 2 : rect.Bottom;
                    Point textOrigin = new Point(rect.Left, textTop);
                    var label = new FormattedText($"{0}", CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, Math.Round(fontSize), blueBrush);
                    context.DrawRectangle(null, bluePen, rect);
                    if (_metrics.IsFitWidth(width))
                    {
                        context.DrawText(label, textOrigin);
                    }
                }
            }
        }
        finally
        {
            context.Close();
        }
    }

    /// <summary>
    /// Scales a relative rectangle to panel pixels, floors the origin at 0 and caps width and
    /// height at the panel size, then shifts it so it lines up with a panel centred inside a larger
    /// canvas.
    /// </summary>
    public Rect ClampToPanel(Rect rect)
    {
        double x = rect.X * _panel.PanelWidth > 0 ? rect.X * _panel.PanelWidth : 0;
        double y = rect.Y * _panel.PanelHeight > 0 ? rect.Y * _panel.PanelHeight : 0;
        double w = rect.Width * _panel.PanelWidth < _panel.PanelWidth ? rect.Width * _panel.PanelWidth : _panel.PanelWidth;
        double h = rect.Height * _panel.PanelHeight < _panel.PanelHeight ? rect.Height * _panel.PanelHeight : _panel.PanelHeight;
        if (_canvas.ActualWidth > _panel.PanelWidth)
        {
            // The cast applies to the difference before the integer division, so a canvas 1001
            // wide over a panel 800 wide gives 201 / 2 = 100.
            int offsetX = (int)(_canvas.ActualWidth - _panel.PanelWidth) / 2;
            x += offsetX;
        }
        if (_canvas.ActualHeight > _panel.PanelHeight)
        {
            int offsetY = (int)(_canvas.ActualHeight - _panel.PanelHeight) / 2;
            y += offsetY;
        }
        return new Rect(x, y, w, h);
    }
}
