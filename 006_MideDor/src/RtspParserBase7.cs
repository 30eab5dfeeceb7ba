/*
 * Holds the state of one RTSP stream negotiation as public fields that subclasses such as XH264
 * fill by implementing the three parse methods. In XH264 the stream type, payload types, track IDs
 * and audio format record come from the session description, while channels and ports come from
 * setup and transport replies, with the Transport-prefixed group kept apart from the plain channel
 * and port fields.
 */
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspParserBase7
{
    #region Members
    public string RtpChannel;
    public string RtcpChannel;

    public int ClientRtpPort;
    public int ClientRtcpPort;
    public int ServerRtpPort;
    public int ServerRtcpPort;

    public int TransportClientRtpPort;
    public int TransportClientRtcpPort;
    public int TransportServerRtpPort;
    public int TransportServerRtcpPort;

    public string VideoTrackId;
    public string AudioTrackId;

    public string TransportRtpChannel;
    public string TransportRtcpChannel;

    public string SessionId;
    public byte[] AudioSpecificConfig;
    public string ExtraText;

    public RtspStreamType RequestedStreamType;
    public RtspStreamType StreamType;

    public int SessionTimeout;

    public bool IsStreamOpen;
    public int ByteCount;
    public DigestChallenge DigestAuth;

    public string VideoMediaId;
    public string ContentBase;
    public string RequestUrl;
    public string Server;

    public bool HasAudio;

    public bool HasVideo;

    public string LastResponse;

    #endregion

    #region Parsing

    public abstract bool ParseSessionDescription(string sdp, bool bIPv6);

    public abstract bool ParseSetupResponse(string sdpMessage, bool bInterleaved);

    public abstract bool ParseTransportPorts(string sdpMessage, bool bInterleaved);

    #endregion

    /// <summary>
    /// Defaults that stay in effect until a parser overwrites them; XH264 replaces both payload
    /// types from the description.
    /// </summary>
    public int VideoPayloadType = 96;
    public int AudioPayloadType = 97;
    public int AudioChannelCount = 1;
    public bool AllowRetry = true;
    public bool IsEnabled = true;
}
