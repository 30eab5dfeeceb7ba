/*
 * Subscribes to a camera's event stream over HTTP and passes each received text chunk to a
 * ThermalAlarmMonitor, which reports alarms through SendCameraBuiltInAnalystEvent. OpenStream
 * attaches that handler and ClearSources detaches it.
 */
using Basic.Device.Analysts.ThermalAlarm;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using System.Collections.Generic;
using Basic.Data;
using System;
using System.Text;
using AlarmSubstreamBase = HttpStreamProviderBase;
using ThermalAlarmMonitor = CameraStreaming.ThermalAlarmMonitor;

class ThermalAlarmProvider : AlarmSubstreamBase
{
    private readonly ThermalAlarmMonitor _thermalAlarmMonitor = new ThermalAlarmMonitor();

    public ThermalAlarmProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
    {
        // The handler is attached before the base opens the stream, so the monitor already has it
        // when chunks start to arrive.
        _thermalAlarmMonitor.AddThermalAlarmHandler(this.SendCameraBuiltInAnalystEvent);
        var started = base.OpenStream(cancellationToken);
        if (started)
        {
            // A read timeout of -1 means no timeout, so a quiet event connection is not ended by a
            // read deadline.
            streamClient.ResponseStream.ReadTimeout = -1;
        }
        return started;
    }

    protected override void ClearSources()
    {
        _thermalAlarmMonitor.RemoveThermalAlarmHandler(this.SendCameraBuiltInAnalystEvent);
        base.ClearSources();
    }

    protected override string GetMediaPath()
    {
        return "/cgi-bin/eventManager.cgi?action=attach&codes=[All]";
    }

    protected override void ProcessChunk(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
    {
        try
        {
            var logicalString = Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
            _thermalAlarmMonitor.ProcessThermalJson(logicalString);
        }
        catch (Exception ex)
        {
            // The error is logged and swallowed, so one bad chunk does not end the stream.
            Logger.Error(ex, "Failed to process thermal event");
        }
    }
}
