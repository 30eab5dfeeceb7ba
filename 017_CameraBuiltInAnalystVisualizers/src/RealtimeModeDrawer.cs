/*
 * Draws the zone of each live thermal alarm event and erases it once a one-second timer on the
 * application dispatcher fires with no newer event. Each UpdateAlarm redraws the visual at once
 * and restarts the timer. A container resize erases the drawing and registers the visual with the
 * panel again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Basic.Device.Analysts.ThermalAlarm;
using Gardalor;
using Gardalor.GUI;

internal class RealtimeModeDrawer : AlarmVisualizerBase
{
    private readonly Canvas _controlsContrainer;
    private readonly IDrawingPanel _drawingPanel;
    private readonly DrawingVisual _visual;
    private readonly DispatcherTimer _hideTimer;

    public RealtimeModeDrawer(IDrawingPanel drawingPanel, Canvas controlsContrainer, DrawingVisual visual)
    {
        _drawingPanel = drawingPanel;
        _controlsContrainer = controlsContrainer;
        _visual = visual;
        _controlsContrainer.SizeChanged += OnTbSizeChanged;
        _drawingPanel.AddVisual(_visual);
        _hideTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), SDKCommon.DefaultPluginDispatcherPriority, OnHideTimerCallback, Application.Current.Dispatcher);
    }

    public override void UpdateAlarm(CameraBuiltInThermalAlarmEvent cameraBuiltInThermalAlarmEvent)
    {
        using (DrawingContext dc = _visual.RenderOpen())
        {
            // Stopping and starting again resets the countdown, so the rectangle stays one second
            // after the latest event; for example, events at 0.0 s and 0.6 s hide it at 1.6 s.
            _hideTimer.Stop();
            double rectLeft = cameraBuiltInThermalAlarmEvent.AlarmZoneLeft * _drawingPanel.PanelWidth;
            double rectTop = cameraBuiltInThermalAlarmEvent.AlarmZoneTop * _drawingPanel.PanelHeight;
            double rectWidth = cameraBuiltInThermalAlarmEvent.AlarmZoneWidth * _drawingPanel.PanelWidth;
            double rectHeight = cameraBuiltInThermalAlarmEvent.AlarmZoneHeight * _drawingPanel.PanelHeight;
            Rect rect = new Rect(rectLeft, rectTop, rectWidth, rectHeight);

            dc.DrawRectangle(null, AlarmZonePen, rect);
            _hideTimer.Start();
        }
    }

    private void ClearEvent()
    {
        using (DrawingContext dc = _visual.RenderOpen())
        {
            //просто закрываем рисовальщик, чтобы почистить объект рисования
        }
    }

    public override void Dispose()
    {
        _controlsContrainer.SizeChanged -= OnTbSizeChanged;
    }

    private void OnTbSizeChanged(object o, SizeChangedEventArgs sizeChangedEventArgs)
    {
        if ((Panel) o == null)
        {
            return;
        }

        // The rectangle's pixel position came from the old panel size, so it is erased rather than
        // kept.
        ClearEvent();
        _drawingPanel.ClearVisual();
        _drawingPanel.AddVisual(_visual);
    }

    private void OnHideTimerCallback(object sender, EventArgs e)
    {
        (sender as DispatcherTimer)?.Stop();
        ClearEvent();
    }
}
