/*
 * Base for line-crossing visualisers. Derived classes receive events through SetCurrentEvent and
 * use ConvertToScreenLine to map an event's camera coordinates onto the drawing panel's size.
 */
#region

using System;
using System.Windows;
using GUISDK.Helpers;
using Gardalor.GUI;
using Basic.Device.Analysts.LineCrossing;

#endregion

/// <summary>
/// Внутренний класс для визуализации события обнаружения пересечения линии в видеокамере
/// </summary>
public abstract class LineCrossingVisualiserBase : IDisposable
{
    /// <summary>
    /// Each coordinate is scaled from 0 to the MaximumPossiblePosition of its axis onto 0 to the
    /// panel size. For example, X 960 with a maximum of 1920 on an 800-wide panel becomes 400. The
    /// panel size is also stored in the result.
    /// </summary>
    protected static CrossingLineItem ConvertToScreenLine(
        CameraLineCrossingDetectionEvent lineCrossingDetectionEvent, IDrawingPanel visualizerDrawingPanel)
    {
        var convertedFirstPointX = ScaleValue(
            lineCrossingDetectionEvent.Point1PositionX,
            0,
            lineCrossingDetectionEvent.MaximumPossiblePositionX,
            0,
            visualizerDrawingPanel.PanelWidth);
        var convertedFirstPointY = ScaleValue(
            lineCrossingDetectionEvent.Point1PositionY,
            0,
            lineCrossingDetectionEvent.MaximumPossiblePositionY,
            0,
            visualizerDrawingPanel.PanelHeight);
        var convertedSecondPointX = ScaleValue(
            lineCrossingDetectionEvent.Point2PositionX,
            0,
            lineCrossingDetectionEvent.MaximumPossiblePositionX,
            0,
            visualizerDrawingPanel.PanelWidth);
        var convertedSecondPointY = ScaleValue(
            lineCrossingDetectionEvent.Point2PositionY,
            0,
            lineCrossingDetectionEvent.MaximumPossiblePositionY,
            0,
            visualizerDrawingPanel.PanelHeight);

        var firstPoint = new Point(convertedFirstPointX, convertedFirstPointY);
        var secondPoint = new Point(convertedSecondPointX, convertedSecondPointY);

        return new CrossingLineItem(
            lineCrossingDetectionEvent.LineId,
            firstPoint,
            secondPoint,
            visualizerDrawingPanel.PanelWidth,
            visualizerDrawingPanel.PanelHeight);
    }

    /// <summary>
    /// This is a linear mapping without clamping, so values outside the source range land outside
    /// the target range. With equal minimum and maximum, the double division gives infinity or NaN
    /// instead of throwing.
    /// </summary>
    protected static double ScaleValue(double currentValue, double minimumValue, double maximumValue, double minimumTargetValue, double maximumTargetValue)
    {
        return (currentValue - minimumValue) / (maximumValue - minimumValue) * (maximumTargetValue - minimumTargetValue) + minimumTargetValue;
    }

    public abstract void Dispose();

    public abstract void SetCurrentEvent(CameraLineCrossingDetectionEvent rawEvent);
}
