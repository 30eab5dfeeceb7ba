// The class AxisSoundStream, the M/P/Q stream read over HTTP at the path AxisStreamingSource.BuildStreamUri gives (H.264:
// /axis-media/media.amp?videocodec=h264; MJPEG: /axis-cgi/mjpg/video.cgi), each part handed on as a frame. Joined
// (README): Axis_MxxxPxxxQxxx_BaseCam = 003's HttpMediaStreamProviderBase (the HTTP part reader;
// GetAudioReceivePath/ReceivedData = GetMediaPath/ProcessChunk), FrameDispatcher2.HandleAudioReceived(data, true,
// AudioFrameReceived) = videoSource.Submit(data, true, videoCodec).
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Axis_MxxxPxxxQxxx_BaseCam = HttpMediaStreamProviderBase;

/// <summary>
/// Camera class for Axis M/P/Q series
/// </summary>
/// <seealso cref="Axis_MxxxPxxxQxxx_BaseCam" />
public class AxisSoundStream : Axis_MxxxPxxxQxxx_BaseCam
{
    private readonly AxisStreamingSource _camHelper;
    public AxisSoundStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _camHelper = new AxisStreamingSource(conParams, subParams);
    }

    /// <summary>
    /// Gets the audio receive path.
    /// </summary>
    protected override string GetMediaPath()
    {
        return _camHelper.BuildStreamUri();
    }

    /// <summary>
    /// Handles ReceivedData event.
    /// </summary>
    /// <param name="data">Received data.</param>
    /// <param name="contentType">Content type of the received data.</param>
    /// <param name="headersDict">Received headers.</param>
    protected override void ProcessChunk(ByteDataChunk data, string contentType, Dictionary<String, String> headersDict)
    {
        // Each received HTTP chunk is forwarded as audio. The content type and the headers are not
        // inspected.
        videoSource.Submit(data, true, videoCodec);
    }
}
