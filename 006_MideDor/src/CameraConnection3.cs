/*
 * Opens an RTSP session for a camera. The sound and motion-detection flags of conParams pick a
 * stream type, and an RtspStreamSource2 is built from that type and the connection settings. The
 * handshake result becomes the session-start result, and exceptions from either step reach the
 * caller.
 */
using System.Net.NetworkInformation;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using MacroscopSDK;
using Gardalor;

public abstract class CameraConnection3 : VideoFrameProvider
{
    public CameraConnection3(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool StartSession(System.Threading.CancellationToken b)
    {
        NetworkStreamType g = NetworkStreamType.None;

        if (conParams.IsSoundOn)
            g = NetworkStreamType.VideoAndAudio;
        else
            g = NetworkStreamType.VideoOnly;

        // Metadata is added on top of the audio choice, so the four flag combinations give video,
        // video and audio, video and metadata, or all three.
        if(conParams.IsCamMDEnabled)
        {
            if(g == NetworkStreamType.VideoAndAudio)
                g = NetworkStreamType.VideoaAndAudioAndMetadata;
            else
                g = NetworkStreamType.VideoAndMetadata;
        }

        Connection = new RtspStreamSource2(conParams.Login, conParams.Password, g,
            host, port, Path2, conParams.IsNarrow, UseRtcp, IsRealTimeMode,
            UseUdp, UseSequenceCheck, UseSecureChannel, conParams.IsIpv6Enabled);
        return Connection.RunHandshake();
    }
}
