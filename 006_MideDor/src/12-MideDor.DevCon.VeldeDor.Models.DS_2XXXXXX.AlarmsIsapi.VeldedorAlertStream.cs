/*
 * Reads the camera's alert stream at the channel provider's base address and feeds each chunk to
 * as many as three independent consumers. The consumers are base motion handling (when
 * ConParams.IsCamMDEnabled), the thermal message receiver and the line-crossing parser, each gated
 * by a flag read once in the constructor. The thermal receiver raises its alarms through an event
 * that OpenStream subscribes and ClearSources unsubscribes. Both the subscription and the
 * line-crossing path end in SendCameraBuiltInAnalystEvent.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;
using MideDor.DevCon.PSIA.Detection;
using MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms;

internal class IsapiAnalystSubstream : AlertStreamFrameProvider
{
    /// <summary>
    /// Set from whether the ThermalAlarmAnalystId analyst is enabled, and it gates only the thermal
    /// receiver. Being readonly, a change in configuration needs a new substream.
    /// </summary>
    private readonly bool _isVehicleDetectionEnabled;
    /// <summary>
    /// Set from whether AnalystId1 is enabled, and it gates ProcessLineCrossing.
    /// </summary>
    private readonly bool _isLineCrossingDetectionEnabled;
    /// <summary>
    /// One receiver per substream, created with the instance, so its event subscription lives and
    /// dies with this object.
    /// </summary>
    private readonly ThermalMessageReceiver _thermalMessageReceiver = new ThermalMessageReceiver();
    public IsapiAnalystSubstream(ConnectionParameters conParams, SubStreamParameters subParams) 
        : base(conParams, subParams)
    {
        // The channel provider supplies the HTTP base address that GetMediaPath prefixes, so it
        // must exist before the stream is opened.
        channelProvider = new IsapiBaseProvider(conParams, null);
        
        _isVehicleDetectionEnabled // this flag for check Analyst Event
            = ConnectionHelper.IsCameraBuiltInAnalystEnabled(ConParams, AnalystGuids.ThermalAlarmAnalystId); 
        _isLineCrossingDetectionEnabled
            = ConnectionHelper.IsCameraBuiltInAnalystEnabled(ConParams, AnalystGuids.AnalystId1);
    }

    protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
    {
        // The subscription is made before the base opens the stream, so alarms from the first
        // chunk already have a handler. Calling OpenStream twice without ClearSources in between
        // adds the handler twice and doubles every thermal event.
        _thermalMessageReceiver.ThermalAlarmRaised += SendCameraBuiltInAnalystEvent;
        return base.OpenStream(cancellationToken);
    }

    protected override void ClearSources()
    {
        // This removes the handler added in OpenStream. It runs before the base cleanup, so no
        // thermal alarm is forwarded while sources are torn down.
        _thermalMessageReceiver.ThermalAlarmRaised -= SendCameraBuiltInAnalystEvent;
        base.ClearSources();
    }
    
    protected override CameraStreaming.MotionDetectionHelper4 CreateDetectionHelper(string path)
    {
        // The helper reports motion through OnMotionDetected and OnNoMotionDetected; the path
        // argument is not passed on.
        return new CameraStreaming.MotionDetectionHelper4(ConParams, OnMotionDetected, OnNoMotionDetected);
    }

    protected override string GetMediaPath()
    {
        // The endpoint is appended to the provider's base address, not to a fixed root, unlike the
        // intrusion substream, which returns a bare path.
        return string.Format("{0}/Event/notification/alertStream", channelProvider.GetHttpBaseAddress);
    }

    protected override void ProcessChunk(Basic.Data.ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)     
    {
        // Only base motion handling depends on IsCamMDEnabled. The two analyst paths below run
        // even when it is off.
        if(ConParams.IsCamMDEnabled)
            base.ProcessChunk(chunk, contentType, headers);
        
        // The chunk is decoded once as UTF-8 and shared by both analyst paths. No content-type
        // filter applies, so non-XML parts reach them too.
        string SourceMessage = System.Text.Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
        if (_isVehicleDetectionEnabled)
            _thermalMessageReceiver.ProcessMessage(SourceMessage, contentType);

        if (_isLineCrossingDetectionEnabled)
            ProcessLineCrossing(SourceMessage);
    }

    /// <summary>
    /// The message must hold at least two region coordinates, and the first two become the line's
    /// start and end points. Any missing element, short list or non-integer value throws inside the
    /// try and is only logged, so that message yields no event.
    /// </summary>
    private void ProcessLineCrossing(string message)
    {
        // This cheap text check skips XML deserialization for every message that is not a
        // line-detection alarm.
        if(!IntParser.Contains(message, "linedetection alarm"))
            return;

        try
        {
            var alarmInfo = EventXmlDeserializer.Deserialize(message);
            var regionList = alarmInfo.DetectionRegions.RegionEntry.RegionCoordinatesList.RegionCoordinates;
            int startX = int.Parse(regionList[0].PositionX);
            int startY = int.Parse(regionList[0].PositionY);
            int endX = int.Parse(regionList[1].PositionX);
            int endY = int.Parse(regionList[1].PositionY);
            var alarmId = int.Parse(alarmInfo.DetectionRegions.RegionEntry.RegionId);
            // Only the exact string "active" gives true. Any other state, including a missing one,
            // gives false.
            var crossState = alarmInfo.EventState == "active";

            var eventData = new CameraLineCrossingDetectionEvent(startX, startY, endX, endY, alarmId, crossState);
            SendCameraBuiltInAnalystEvent(eventData);
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, $"Line crossing detection data parsing error, massage: {message}");
        }
    }   
}
