/*
 * Places one WPF label per tracker id on a canvas over a tracker page and moves it to given
 * points, optionally mapped through the panel's rotation mode. The overlay owns the canvas and the
 * labels. TextLabelElement wraps each label and sets its text, font, colour and position.
 * RotatePoint and GetRotateTransform express the same rotation modes, as radians for a point and
 * as degrees for a WPF transform.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using Gardalor.GUI;
using System.Windows.Media;

public class RotatedLabelOverlay
{
    private readonly Dictionary<int, TextLabelElement> _labels;
    private readonly Canvas _trackingCanvas;
    private readonly IDrawingPanel _panel;
    private readonly Panel _trackerPage;
    public RotatedLabelOverlay(Panel trackerPage, List<int> trackersIds, IDrawingPanel panel)
    {
        _trackingCanvas = new Canvas();
        // One label per id, all on the new canvas that is added to the page; a duplicate id makes
        // Dictionary.Add throw.
        _labels = new Dictionary<int, TextLabelElement>(trackersIds.Count);
        foreach (var value in trackersIds)
        {
            var labelitem = new TextLabelElement();
            _labels.Add(value, labelitem);
            labelitem.AttachTo(_trackingCanvas);
        }
        trackerPage.Children.Add(_trackingCanvas);
        _panel = panel;
        _trackerPage = trackerPage;
    }

    public void DrawLabel(FormattedText formattedText, Point corner, int channelId)
    {
        TextLabelElement elem;
        // Ids not given to the constructor are ignored.
        if (!_labels.TryGetValue(channelId, out elem)) return;
        elem.Show(formattedText, corner);
    }
    public void DrawRotatedLabel(FormattedText formattedText, Point corner, int channelId)
    {
        TextLabelElement elem;
        if (!_labels.TryGetValue(channelId, out elem)) return;
        var realCorner = RotatePoint(corner, _panel, _trackerPage);
        elem.Show(formattedText, realCorner);
    }

    /// <summary>
    /// Turns the point about the panel centre and re-centres it on the page's actual size without
    /// scaling, truncating to whole pixels. For example, in Right mode with panel and page both
    /// 640x480, (420,240) gives the offset (100,0); the angle π/2 turns it to (0,100), so the
    /// result is (320,340).
    /// </summary>
    public static Point RotatePoint(Point point, IDrawingPanel panel, Panel trackerPage)
    {
        Gardalor.Config.RotationModes mode = (Gardalor.Config.RotationModes)(panel.RotationMode);
        double angle = 0;
        // Other modes keep angle 0, so the point is only moved from the panel centre to the page
        // centre.
        switch (mode)
        {
            case Gardalor.Config.RotationModes.UpsideDown:
                angle = Math.PI;
                break;
            case Gardalor.Config.RotationModes.Left:
                angle = -Math.PI / 2;
                break;
            case Gardalor.Config.RotationModes.Right:
                angle = Math.PI / 2;
                break;
        }

        double panelW = panel.PanelWidth;
        double panelH = panel.PanelHeight;
        double dW = trackerPage.ActualWidth;
        double dH = trackerPage.ActualHeight;

        double x = point.X - panelW / 2;
        double y = point.Y - panelH / 2;
        double R = Math.Sqrt(x * x + y * y);
        double fi = Math.Atan2(y, x);
        double cordX = R * Math.Cos(fi + angle);
        double cordY = R * Math.Sin(fi + angle);
        int X = (int)(dW / 2 + cordX);
        int Y = (int)(dH / 2 + cordY);
        Point res = new Point(X, Y);
        return res;
    }

    public static RotateTransform GetRotateTransform(IDrawingPanel panel)
    {
        Gardalor.Config.RotationModes mode = (Gardalor.Config.RotationModes)(panel.RotationMode);
        // Modes without a case return a zero-degree rotation; the cases rotate about the panel
        // centre, the same origin RotatePoint uses.
        RotateTransform rt = new RotateTransform(0);
        switch (mode)
        {
            case Gardalor.Config.RotationModes.UpsideDown:
                rt = new RotateTransform(180, panel.PanelWidth / 2, panel.PanelHeight / 2);
                break;
            case Gardalor.Config.RotationModes.Left:
                rt = new RotateTransform(270, panel.PanelWidth / 2, panel.PanelHeight / 2);
                break;
            case Gardalor.Config.RotationModes.Right:
                // Right uses 90 degrees here, as RotatePoint uses +π/2 for Right and -π/2 for
                // Left. Keep both in sync when changing a mode.
                rt = new RotateTransform(90, panel.PanelWidth / 2, panel.PanelHeight / 2);
                break;

        }
        return rt;
    }
    public void CancelDrawing(int channelId)
    {
        TextLabelElement tempPcDisplay;
        if (!_labels.TryGetValue(channelId, out tempPcDisplay)) return;
        // Hides the label only; its text and position remain until the next Show.
        tempPcDisplay.CancelShow();
    }
}
public class TextLabelElement
{
    private readonly Label _label; //label для каждого пст
    public TextLabelElement()
    {
        _label = new Label();
    }
    public void Show(FormattedText formattedText, Point corner)
    {
        if (_label == null || formattedText == null) return;
        // The label sits 5 pixels above and left of the corner, and its font size follows the
        // text's Baseline with a minimum of 12.
        Canvas.SetTop(_label, corner.Y - 5);
        _label.Content = formattedText.Text;
        _label.FontSize = Math.Max(formattedText.Baseline, 12);
        _label.Foreground = GUISDK.Themes.StyleDictionary.OrangeBrush;
        _label.FontFamily = GUISDK.Themes.StyleDictionary.RegularFontFamily;
        _label.Visibility = Visibility.Visible;
        if (formattedText.FlowDirection == FlowDirection.LeftToRight)
        {
            Canvas.SetLeft(_label, corner.X - 5);
            _label.HorizontalContentAlignment = HorizontalAlignment.Left;
        }
        else
        {
            // Right-to-left text ends at the corner, using the label width from the last layout
            // pass.
            Canvas.SetLeft(_label, corner.X - _label.ActualWidth - 5);
            _label.HorizontalContentAlignment = HorizontalAlignment.Right;
        }
    }
    public void CancelShow()
    {
        _label.Visibility = Visibility.Hidden;
    }
    public void AttachTo(Panel panel)
    {
        // A null panel is ignored, leaving the label unattached.
        if (_label != null && panel != null)
            panel.Children.Add(_label);
    }
}
