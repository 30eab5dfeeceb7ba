/*
 * Defines the shared contract for crossing-line drawers and converts event coordinates into panel
 * pixels. CreateDrawingPanelDependentCrossingLine maps each endpoint from the 0–ScaleMax device
 * range onto the panel's current width and height. It wraps the result in a LineMarker together
 * with that panel size.
 */
using System;
using System.Windows;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;

public abstract class CrossingLineDrawerBase : IDisposable
{
    private const int ScaleMax = 1000;

    public abstract void Dispose();
    public abstract void DrawCrossingLine(CameraLineCrossingDetectionEvent lineCrossingDetectionEvent);

    protected static LineMarker CreateDrawingPanelDependentCrossingLine(CameraLineCrossingDetectionEvent deviceLineCrossingDetectionEvent, IDrawingPanel drawPanel)
    {
        var point1X = ScaleValue(deviceLineCrossingDetectionEvent.Point1PositionX, 0, ScaleMax,
            0, drawPanel.PanelWidth);
        var point1Y = ScaleValue(deviceLineCrossingDetectionEvent.Point1PositionY, 0, ScaleMax,
            0, drawPanel.PanelHeight);
        var point2X = ScaleValue(deviceLineCrossingDetectionEvent.Point2PositionX, 0, ScaleMax,
            0, drawPanel.PanelWidth);
        var point2Y = ScaleValue(deviceLineCrossingDetectionEvent.Point2PositionY, 0, ScaleMax,
            0, drawPanel.PanelHeight);
        var point1 = new Point(point1X, point1Y);
        var point2 = new Point(point2X, point2Y);
        var crossingLine = new LineMarker(deviceLineCrossingDetectionEvent.LineId, point1, point2,
            drawPanel.PanelWidth, drawPanel.PanelHeight);
        return crossingLine;
    }

    protected static double ScaleValue(double value, double from1, double to1, double from2, double to2)
    {
        // Linear mapping of value from [from1, to1] onto [from2, to2]; e.g. 500 in [0, 1000] onto
        // [0, 800] gives 500 / 1000 * 800 = 400. When to1 equals from1, the result is infinite or
        // NaN.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
