using Basic.Device.Analysts.ThermalAlarm;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using System.Collections.Generic;
using Basic.Data;
using System;
using System.Text;

/// <summary>
/// Listens to all event-manager codes and forwards thermal measurements as built-in analyst events.
/// </summary>
class ThermalAlarmProvider : AlarmSubstreamBase
{
    private readonly ThermalAlarmMonitor _thermalAlarmMonitor = new ThermalAlarmMonitor();

    public ThermalAlarmProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool OnStart(System.Threading.CancellationToken cancellationToken)
    {
        // The handler is subscribed before the base start so that events from the first chunk are
        // not lost.
        _thermalAlarmMonitor.OnTemperatureMeasurement += this.SendCameraBuiltInAnalystEvent;
        var started = base.OnStart(cancellationToken);
        if (started)
        {
            // An infinite read timeout keeps a long-idle event stream from being dropped.
            _connection.GetResponseStream().ReadTimeout = -1;
        }
        return started;
    }

    protected override void OnStop()
    {
        // Unsubscribing here prevents duplicate handlers and duplicate events after a restart.
        _thermalAlarmMonitor.OnTemperatureMeasurement -= this.SendCameraBuiltInAnalystEvent;
        base.OnStop();
    }

    protected override string GetEventPath()
    {
        return "/cgi-bin/eventManager.cgi?action=attach&codes=[All]";
    }

    protected override void OnDataReceived(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
    {
        // One bad chunk is logged and skipped without stopping the stream.
        try
        {
            var logicalString = Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
            _thermalAlarmMonitor.ProcessEventData(logicalString);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to process thermal event");
        }
    }
}
