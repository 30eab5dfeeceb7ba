/*
 * Holds the parsed state of an RTSP session: payload types, track ids, channel and port values for
 * two transports, session id and stream types. The subclasses parse the description and transport
 * replies into these fields and return false when parsing fails.
 */
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;

public abstract class RtspSessionState2
{
    /// <summary>
    /// The defaults are 96 and 97, from the dynamic RTP payload type range, and they remain when a
    /// parse does not set these fields.
    /// </summary>
    public int VideoPayloadType = 0x60;
    public int AudioPayloadType = 0x61;
    public string ChannelFirst;
    public string ChannelSecond;
    public int ClientRtpPort;
    public int ClientRtcpPort;
    public int ServerRtpPort;
    public int ServerRtcpPort;
    public int SecondClientRtpPort;
    public int SecondClientRtcpPort;
    public int SecondServerRtpPort;
    public int SecondServerRtcpPort;
    public string VideoTrackId;
    public string AudioTrackId;
    public string SecondChannelFirst;
    public string SecondChannelSecond;
    public string ContentBase;
    public string SessionId;
    public byte[] AudioConfig;
    public string PlaybackRange;
    public RtspStreamType RequestedStreamType;
    public RtspStreamType ActualStreamType;

    public RtspSessionState2()
    {
    }

    public abstract bool ParseMediaDescription(string p0, bool p1);
    public abstract bool ParseSessionTransport(string p0, bool p1);
    public abstract bool ParseSecondTransport(string p0, bool p1);
}
