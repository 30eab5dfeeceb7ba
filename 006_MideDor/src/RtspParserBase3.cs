/*
 * Holds the state of one RTSP session while a derived parser fills it in. It keeps the SDP results
 * (payload types, track ids, audio config), the session id and timeout, and the channel and port
 * numbers from Transport headers. Each abstract Parse method takes response text and a flag and
 * returns false when a required value is missing; callers then read the public fields.
 */
using Basic; using System.Linq; using System.Net; using System.Xml.Linq; using System.IO; using System.Collections; using System.Xml; using System.Xml.XPath; using System.Runtime.Serialization.Json; using System.Text; using System.Collections.Generic; using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspParserBase3
{
    /// <summary>
    /// The first and second numbers of an interleaved or client_port pair, kept as text.
    /// </summary>
    public string RtpChannelRange;

    public string RtcpChannelRange;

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

    public string TransportInterleaved;

    public string TransportRtcpInterleaved;

    public string SessionId;

    public byte[] AudioConfigBlob;

    public string RtspUrl;

    public MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType RequestedStreamType;

    public MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType StreamType;

    public int SessionTimeout;

    public bool IsInitialized;

    public int PacketCounter;

    public DigestChallenge2 DigestChallenge;

    public string PayloadType;

    public string ContentBase;

    public string AuthorizationHeader;

    public string UserAgent;

    public bool HasSupport;

    public abstract bool ParseDescribe(string p0, bool p1);

    public abstract bool ParseSessionHeaders(string p0, bool p1);

    public abstract bool ParseTransport(string p0, bool p1);

    /// <summary>
    /// Defaults used until ParseDescribe reads payload numbers from the SDP. 96 and 97 are the
    /// first dynamic RTP payload types.
    /// </summary>
    public int VideoPayloadType = 96;

    public int AudioPayloadType = 97;

    public int RtpChannelStep = 1;
    public RtspParserBase3() {}
}
