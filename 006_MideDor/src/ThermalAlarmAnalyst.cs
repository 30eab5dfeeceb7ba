/*
 * Turns a thermal camera's built-in alarm into analyst events without decoding video. OpenStream
 * locates the alarm zone through ThermalAlarmClient. PlaybackLoop reads the measurement rectangle
 * once, then polls the trigger with 200 ms pauses, and on each poll that finds it set sends an
 * event carrying the current maximum temperature and that rectangle.
 */
using System.Threading;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.Events;

internal class ThermalAlarmAnalyst : CameraStreamBase
{
    private readonly ThermalAlarmClient _thermalClient;

    public ThermalAlarmAnalyst(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _thermalClient = new ThermalAlarmClient(ConParams);
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        _thermalClient.FindActiveZone();
        return true;
    }

    /// <summary>
    /// No sources are opened, so there is nothing to release.
    /// </summary>
    protected override void ClearSources() { }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        // Read once before polling starts, so changes made to the area on the camera during
        // playback are not picked up.
        var rect = _thermalClient.GetMeasureArea();

        while (!isRunning && !cancellationToken.IsCancellationRequested)
        {
            bool trigger = _thermalClient.IsAlarmTriggered();
            if (trigger)
            {
                double maxT = _thermalClient.GetMaxTemperature();

                var alarmEvent = new CameraBuiltInThermalAlarmEvent(maxT, rect);
                SendCameraBuiltInAnalystEvent(alarmEvent);
            }

            Thread.Sleep(200);
        }
    }
}
