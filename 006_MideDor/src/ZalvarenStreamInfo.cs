// ZalvarenPro.Core.ZalvarenStreamType (declared nowhere; its callers pass VideoAndAudio or VideoOnly by
// the sound setting) = the built Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType, which 003's RtspFrameProvider picks the same way.
using ZalvarenStreamType = Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType;

/// <summary>
/// Stream type, version and flags of one stream as read from device settings.
/// </summary>
public class ZalvarenStreamInfo
{
    public ZalvarenStreamType StreamType;
    public byte Version;
    public byte Flags;
}
