using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

/// <summary>
/// RTSP video stream of the device.
/// </summary>
public class RtspVideoStream : RtspStreamBase
{
    private readonly CameraConfig _connector;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="conParams">connection parameters</param>
    /// <param name="subParams">sub stream parameters</param>
    public RtspVideoStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        PlayerRegistry.Initialize(true);
        _connector = new CameraConfig(conParams);
    }

    //определяет порт RTSP-сервера устройства
    /// <summary>
    /// Determines the RTSP port of the device server.
    /// </summary>
    protected override int GetPort()
    {
        // The port is requested from the camera on every call. CameraConfig falls back to 554 when
        // the request fails or the reply holds no number.
        return _connector.GetRtspPort();
    }

    /// <summary>
    /// Determines the path to the video resource of the stream.
    /// </summary>
    protected override string ResolveMediaPath()
    {
        string mediaPath = _connector.GetMediaPath(subParams.StreamType, subParams.StreamFormat);
        return mediaPath;
    }

    /// <summary>
    /// Passes a received frame on, or reports a missing one.
    /// </summary>
    protected override void OnFrameReceived(ByteDataChunk data, bool isKeyFrame, double timestamp)
    {
        if (data == null)
        {
            // Missing MJPEG frames are not reported; every other format reports each gap.
            if (SubParams.StreamFormat != VideoStreamFormats.Mjpeg)
                FrameDispatcher.ReportMissingFrame();
            return;
        }

        // The camera timestamp is not used. Frames are stamped with the current local time.
        FrameDispatcher.Dispatch(data, isKeyFrame, TimeSource.GetCurrent().ToTimestamp());
    }

    /// <summary>
    /// Dropped frames are ignored.
    /// </summary>
    protected override void OnFrameDropped(ByteDataChunk data, bool isKeyFrame, double timestamp)
    {
    }
}
