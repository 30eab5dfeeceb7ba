/// <summary>
/// Holds the state one RTSP exchange shares between a parser and its caller, with the four abstract
/// Parse methods filling it from answer text. Settings such as RequestedStreamType, ParseTrackIds
/// and ParseConfigHex decide which parts a parse reads. Several fields start with defaults that
/// stand until a parse finds a value: payload types 96, 97 and 69, empty control URLs, and ports of
/// 0. The transport values fall into three separate sets: session channels and ports, parsed
/// channels with Alt ports, and channel ids. HasContentBase is computed from ContentBase each time
/// it is read, so it changes whenever ContentBase is set.
/// </summary>
abstract public class RtspParserBase2
    {
        public string InterleavedRtpChannel;
        public string InterleavedRtcpChannel;
        public int ClientRtpPort = 0;
        public int ClientRtcpPort = 0;
        public int ServerRtpPort = 0;
        public int ServerRtcpPort = 0;

        public int AltClientRtpPort = 0;
        public int AltClientRtcpPort = 0;
        public int AltServerRtpPort = 0;
        public int AltServerRtcpPort = 0;

        public string VideoTrackControl;
        public string AudioTrackControl;
        public string MetadataTrackControl;

        public string ParsedInterleavedRtpChannel;
        public string ParsedInterleavedRtcpChannel;
        public string ChannelRtpId;
        public string ChannelRtcpId;

        public string SessionId;

        public int VideoPayloadType = 96;
        public int AudioPayloadType = 97;
        public int MetadataPayloadType = 69;

        public byte[] AudioCodecConfig;

        public int DefaultStreamCount = 1;
        public bool IsEnabledByDefault = true;

        public bool ParseTrackIds = true;

        public string VideoControlUrl = "";
        public string AudioControlUrl = "";
        public string MetadataControlUrl = "";

        public bool ParseConfigHex = true;

        public string ExtraHeaderText;

        public MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType RequestedStreamType;
        public MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType ResolvedStreamType;

        public TrackReadyState MediaChannels;

        public int SessionTimeoutSeconds = 0;

        public bool KeepAliveEnabled = false;
        public int RetryCount = 0;   
        public DigestAuthorization Authorization;
        public string VideoFormatText;
        public string ContentBase;
        // The query part of the request path ("?ch=1" or ""), set by the RTSP client before DESCRIBE.
        public string QueryString;
        // Whether the DESCRIBE answer gave a Content-Base; the client builds one from the path otherwise.
        public bool HasContentBase { get { return !string.IsNullOrEmpty(ContentBase); } }

        public string AuthorizationText;

        public string ProxyAuthenticateHeader;
        public string ServerHeader;

        public bool IsSdpValid;
        public bool IsMetadataValid;

        public string LastErrorMessage;

        abstract public bool ParseSdp(string response, bool flag);
        abstract public bool ParseSessionTransport(string response, bool flag);
        abstract public bool ParseTransportPorts(string response, bool flag);
        abstract public bool ParseChannelIds(string response, bool flag);

    }
