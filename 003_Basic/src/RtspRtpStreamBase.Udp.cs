/// <summary>
/// The streams of the RTP-over-UDP receiver (RtpStreamReceiver, their only user): the audio and metadata tracks' own
/// RTP and RTCP sockets (RtpParserSettings.OutputStream/InputStream2 and PayloadStream/HeaderStream, which the UDP
/// session hands over), and the traffic bound worked out from the stream's bit rate (as InterleavedRtspReceiver keeps it).
/// </summary>
public abstract partial class RtspRtpStreamBase
{
    protected UdpClientStream AudioDataStream;
    protected UdpClientStream AudioControlStream;
    protected UdpClientStream MetadataDataStream;
    protected UdpClientStream MetadataControlStream;
    protected double _testTrafficThreshold;
}
