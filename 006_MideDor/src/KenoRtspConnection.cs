/*
 * RTSP session over TCP that parses every SDP answer with DefaultRtspStreamInfo and its default
 * patterns, whatever video format is requested.
 */
using Basic.Data;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.MediaAlgorithms;
using RtspStreamInfo = SdpTrackParser;

/// <summary>
///     Класс для удаленной работы с RTSP протоколом
/// </summary>
internal class KenoRtspConnection : RtspTcpSession
{
    public KenoRtspConnection(StreamRequest b, Gardalor.ITcpClientFactory c) : base(b, c)
    {
    }

    protected override RtspStreamInfo CreateRtspStreamInfo(Gardalor.Config.VideoStreamFormats videoFormat)
    {
        return new DefaultRtspStreamInfo();
    }
}
