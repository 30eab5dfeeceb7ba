/*
 * Declares the fields an RTSP client fills from server replies (session id, RTP/RTCP channel and
 * port pairs for session and transport replies, track ids, payload types and codec config) and
 * three parse methods that fill them, each returning false when required values are missing.
 */
using MideDor.DevCon.Melradex.Basic.RTP.Core;

public abstract class RtspParserBase
{
    public string SessionRtpChannels;
    public string SessionRtcpChannels;
    public int SessionClientRtpPort;
    public int SessionClientRtcpPort;
    public int SessionServerRtpPort;
    public int SessionServerRtcpPort;
    public int TransportClientRtpPort;
    public int TransportClientRtcpPort;
    public int TransportServerRtpPort;
    public int TransportServerRtcpPort;
    public string TrackIdVideo;
    public string TrackIdAudio;
    public string TransportRtpChannels;
    public string TransportRtcpChannels;
    public string ContentBase;
    public string SessionId;
    public byte[] AudioConfigBlob;
    public string ControlUrl;
    /// <summary>
    /// 96 and 97 stay as defaults unless a parse replaces them.
    /// </summary>
    public int VideoPayloadType = 96;
    public int AudioPayloadType = 97;
    public RtspStreamType RequestedStreamType, StreamType;
    public int LastFrameNumber;

    public abstract bool ParseMediaDescription(string response, bool flag);

    public abstract bool ParseSessionHeaders(string response, bool flag);
    public abstract bool ParseTransportHeaders(string response, bool flag);
}
