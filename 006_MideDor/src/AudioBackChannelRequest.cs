using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// The RTSP session of AudioBackChannelStream (the KENO KN-PVN1BR's sound to the camera): the built TCP session,
/// whose SETUP of the camera's send-only audio track asks for the next two interleaved channels, as its other
/// SETUPs do; the stream then writes its RTP packets on that channel.
/// </summary>
internal class AudioBackChannelRequest : RtspTcpSession
{
    public AudioBackChannelRequest(RtspStreamSettings settings, Gardalor.ITcpClientFactory tcpFactory)
        : base(settings, tcpFactory)
    {
    }

    protected override string BuildSetupAudioOutputRequest()
    {
        var endpoint = ResolveTrackUri(
            StreamInfo.OutputAudioControlPath,
            StreamInfo.LastSdpResponse,
            StreamInfo.OutputAudioTrackId);

        var additional = string.Format("Transport: RTP/AVP/TCP;unicast;interleaved={0}-{1}\r\n", StreamInfo.JitterBufferSize++, StreamInfo.JitterBufferSize++);

        return BuildSetupRequest(endpoint, additional);
    }
}
