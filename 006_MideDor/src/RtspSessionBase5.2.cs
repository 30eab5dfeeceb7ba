/*
 * Abstract base holding the state of one RTSP session: interleaved channels and client/server port
 * pairs for video, audio and metadata, track ids, control URLs, session id, timeout, payload types
 * and the detected stream type. Subclasses fill these fields by parsing the DESCRIBE response and
 * one SETUP response per media kind through the four abstract methods.
 */
using MideDor.DevCon.IPc.Basic.RTP.Core;

public abstract class RtspSessionBase5
{
    public string RtpInterleavedChannel;
    public string RtpInterleavedChannelEnd;
    public int ClientRtpPort;
    public int ClientRtcpPort;
    public int ServerRtpPort;
    public int ServerRtcpPort;
    public int ClientRtpPortAlt;
    public int ClientRtcpPortAlt;
    public int ServerRtpPortAlt;
    public int ServerRtcpPortAlt;
    public string VideoTrackId;
    public string AudioTrackId;
    public string MetadataTrackId;
    public string RtpInterleavedSpec;
    public string RtpInterleavedSpecEnd;
    public string InterleavedSpec;
    public string InterleavedRtcpSpec;
    public string SessionId;
    public byte[] RtpmapPayload;
    public string ResponseBody;

    /// <summary>
    /// RequestedStreamType chooses which media sections the DESCRIBE parser looks at. StreamType
    /// records what was actually found there.
    /// </summary>
    public RtspStreamType RequestedStreamType;
    public RtspStreamType StreamType;

    /// <summary>
    /// Reset by the DESCRIBE parser, whose HasAudio and HasMetadata flags then decide StreamType.
    /// </summary>
    public StreamChannelState ChannelState;

    public abstract bool ParseDescribeResponse(string response, bool option);
    public abstract bool ParseVideoSetupResponse(string response, bool option);
    public abstract bool ParseAudioSetupResponse(string response, bool option);
    public abstract bool ParseMetadataSetupResponse(string response, bool option);

    public int SessionTimeout;
    public bool IsSessionStarted;
    /// <summary>
    /// These defaults remain until the DESCRIBE parser finds an RTP/AVP payload number for that
    /// media.
    /// </summary>
    public int VideoPayloadType = 96;
    public int AudioPayloadType = 97;
    public int MetadataPayloadType = 69;
    public int SequenceNumber;
    public int StreamCount = 1;
    public DigestAuthInfo DigestAuth;
    public string PayloadTypeLabel;
    public string ContentBase;

    public bool IsSessionEnabled = true;
    public bool UseTrackIdControl = true;

    public string TrackUrl;
    public string SessionHeader;
    public string VideoControlUrl = "";
    public string AudioControlUrl = "";
    public string MetadataControlUrl = "";

    public bool ParseMediaConfig = true;

    public string ServerName;
    public bool HasAudio;
    public bool HasMetadata;

    public string MediaDescription;
}
