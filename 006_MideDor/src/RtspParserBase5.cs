/*
 * Holds the values an RTSP client collects from server replies: payload types, track and control
 * URLs, transport ports, interleaved channel pairs, session id, timeout and the digest challenge.
 * A subclass implements the four Parse methods. Each one takes a reply string and a flag, returns
 * whether the values it needs were found, and writes its results straight into these public
 * fields. The fields are shared state, so what they hold depends on which Parse methods ran last.
 */
using MideDor.DevCon.Obdalix.Basic.RTP.Core;

public abstract class RtspParserBase5
{
    #region Поля и свойства

    public string       InterleavedFirst;
    /// <summary>
    /// In SdpMediaParser2, ParseSessionHeader fills these from interleaved=, or from client_port=
    /// when that is absent, so they can hold channel or port numbers.
    /// </summary>
    public string       InterleavedSecond;//исходные порты
    public int          ClientRtpPort;
    public int          ClientRtcpPort;
    public int          ServerRtpPort;
    public int          ServerRtcpPort;

    /// <summary>
    /// ParseTransportPorts writes the Fallback ports, apart from the ports that ParseSessionHeader
    /// writes.
    /// </summary>
    public int          ClientRtpPortFallback;
    public int          ClientRtcpPortFallback;
    public int          ServerRtpPortFallback;
    public int          ServerRtcpPortFallback;

    public string       VideoTrackUrl;
    public string       AudioTrackUrl;
    public string       MetadataTrackUrl;

    /// <summary>
    /// ParseTransportPorts writes pair A and ParseInterleavedChannels writes pair B.
    /// </summary>
    public string       ChannelStartA;
    public string       ChannelEndA;

    public string       ChannelStartB;
    public string       ChannelEndB;
    public string       SessionId2;
    
    public byte[]       AudioSpecificConfig;
    public string       SessionUrl;

    public RtspStreamType        StreamType;
    /// <summary>
    /// ParseDescription works out what the SDP actually offered; StreamType is what was asked for.
    /// </summary>
    public RtspStreamType        ResultStreamType2;

    public StreamFlags           MediaFlags;

    public int                   TimeoutSeconds;

    public bool                  IsKeepAliveEnabled;
    public int                   RetryCount;
               
          
    public int                   VideoPayloadType2 = 96;
    public int                   AudioPayloadType2 = 97;
    public int                   MetadataPayloadType = 69;
         
    public int                   TrackIndex = 1;

    //Authentication
    public bool                  IsAudioEnabled = true;
    public DigestAuthChallenge2  DigestChallenge;

    public bool                  UseTrackIds = true;
    public string                StaticPayloadType;
    public string                ContentBase3;
          
    public string                SdpOrigin;
    public string                SdpConnection;
    public string                SdpSessionName;
    public string                VideoControlUrl2 = "";
    public string                AudioControlUrl2 = "";
    public string                MetadataControlUrl2 = "";

    public bool                  IsConfigEnabled = true;
    public bool                  IsSdpValid;

    public bool                  IsMulticast;

    public string                Username;
    #endregion

    #region Методы
    public abstract bool ParseDescription(string p0, bool p1);
    public abstract bool ParseSessionHeader(string p0, bool p1);
    public abstract bool ParseTransportPorts(string p0, bool p1);
    public abstract bool ParseInterleavedChannels(string p0, bool p1);
    #endregion
}
