/*
 * Draws the alarm zone of the latest thermal alarm event over archive playback. UpdateAlarm only
 * stores the event. Each ArchiveFrameVisualized notification then waits up to about three seconds
 * for a stored event and asks the panel whether an event of that time belongs at the current
 * playback position. It then either redraws the rectangle or clears the visual on the UI thread.
 * Dispose sets a volatile stop flag that the polling loop reads, so pending waits end early.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Basic.Device.Analysts.ThermalAlarm;
using Gardalor;
using Gardalor.GUI;
using GUISDK.Helpers;

internal class ArchiveAlarmVisualizer : AlarmVisualizerBase
{
    private readonly IDrawingPanel _drawingPanel;
    private readonly DrawingVisual _visual;
    private volatile bool _stopFlag;
    /// <summary>
    /// Latest event from UpdateAlarm; it stays set, so after the first event every later frame
    /// redraws without waiting.
    /// </summary>
    private CameraBuiltInThermalAlarmEvent _event;
    private readonly Canvas _controlsContrainer;

    public ArchiveAlarmVisualizer(IDrawingPanel drawingPanel, Canvas controlsContrainer, DrawingVisual visual)
    {
        _controlsContrainer = controlsContrainer;
        _drawingPanel = drawingPanel;
        _visual = visual;

        _drawingPanel.ArchiveFrameVisualized += OnArchiveFrameVisualized;

        _controlsContrainer.SizeChanged += OnTbSizeChanged;
        _drawingPanel.AddVisual(_visual);
    }

    /// <summary>
    /// Clearing all panel visuals and adding this one back keeps it registered after the container
    /// resizes.
    /// </summary>
    private void OnTbSizeChanged(object o, SizeChangedEventArgs sizeChangedEventArgs)
    {
        if ((Panel) o == null)
        {
            return;
        }

        _drawingPanel.ClearVisual();
        _drawingPanel.AddVisual(_visual);
    }

    public override void Dispose()
    {
        // продолжение цикла OnArchiveFrameVisualized прерывается:
        _stopFlag = true;
        _drawingPanel.ArchiveFrameVisualized -= OnArchiveFrameVisualized;
        _controlsContrainer.SizeChanged -= OnTbSizeChanged;
    }

    public override void UpdateAlarm(CameraBuiltInThermalAlarmEvent cameraBuiltInThermalAlarmEvent)
    {
        _event = cameraBuiltInThermalAlarmEvent;
    }

    /// <summary>
    /// Async void, so both try blocks catch everything; a panel that is not an IPluginArchiveViewer
    /// makes the cast throw, which the outer catch logs.
    /// </summary>
    private async void OnArchiveFrameVisualized()
    {
        try
        {
            var thermalAlarmEvent = await WaitForEventAsync();
            if (thermalAlarmEvent == null)
            {
                return;
            }

            // проверяем, что архивные события этого же анализатора нужны для отрисовки в данный момент проигрывания видеопотока
            if (!((IPluginArchiveViewer) _drawingPanel).IsNeedVisualizeEvent(thermalAlarmEvent.EventTime))
            {
                Invoking.InvokeIfRequired(ClearVisual);
                return;
            }

            Invoking.InvokeIfRequired(() =>
            {
                try
                {
                    // Помним, что все методы для отрисовки зависимостей менеджера должны работать в потоке менеджера.
                    using (DrawingContext dc = _visual.RenderOpen())
                    {
                        // Zone values are fractions of the frame: left 0.25 on an 800-pixel-wide
                        // panel gives 200, and width 0.5 gives 400.
                        double rectLeft = thermalAlarmEvent.AlarmZoneLeft * _drawingPanel.PanelWidth;
                        double rectTop = thermalAlarmEvent.AlarmZoneTop * _drawingPanel.PanelHeight;
                        double rectWidth = thermalAlarmEvent.AlarmZoneWidth * _drawingPanel.PanelWidth;
                        double rectHeight = thermalAlarmEvent.AlarmZoneHeight * _drawingPanel.PanelHeight;
                        Rect rect = new Rect(rectLeft, rectTop, rectWidth, rectHeight);

                        dc.DrawRectangle(null, AlarmZonePen, rect);
                    }
                }
                catch (Exception ex)
                {
                    PluginLogger.LogException2(ex, "Error while drawing crossing line detection archive event");
                }
            });
        }
        catch (Exception ex)
        {
            PluginLogger.LogException2(ex, "Error while handling crossing line detection archive event");
        }
    }

    /// <summary>
    /// Polls every 300 ms while no event is stored, the stop flag is clear and under 3000 ms have
    /// passed; returns null on timeout or stop.
    /// </summary>
    private async Task<CameraBuiltInThermalAlarmEvent> WaitForEventAsync()
    {
        var stopWatch = Stopwatch.StartNew();
        while (!_stopFlag && _event == null && stopWatch.ElapsedMilliseconds < 3000)
        {
            await Task.Delay(300);
        }

        return _event;
    }

    /// <summary>
    /// Opening and closing the render context with nothing drawn empties the visual, which is then
    /// re-added to the panel.
    /// </summary>
    private void ClearVisual()
    {
        _drawingPanel.ClearVisual();
        using (_visual.RenderOpen())
        {
        }
        _drawingPanel.AddVisual(_visual);
    }
}
