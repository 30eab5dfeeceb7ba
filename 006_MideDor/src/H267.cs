using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// 006 MacroscopPlugin46 registers it for the Compro type's H.264 main, extra and archive streams and calls its
/// SetCameraSettings. The H.264 stream over RTSP on 003's RtspFrameProvider, at the paths of its MJPEG/MPEG-4 sisters
/// (Compro.cs's RtspPortProbeCamera: /medias1 for the main stream, /medias2 for the others) on the base's RTSP port.
/// </summary>
public class H267 : RtspFrameProvider
{
    public H267(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        return subParams.StreamType == Gardalor.StreamTypes.Primary ? "/medias1" : "/medias2";
    }

    /// <summary>As its sisters', the plug-in's settings call sets nothing on the camera.</summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }
}
