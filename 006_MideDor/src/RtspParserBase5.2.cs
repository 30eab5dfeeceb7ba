/*
 * Holds the RTSP session state that a concrete parser fills from server replies. SDP parsing sets
 * payload types, track ids, control URLs, config data and the stream type. The setup parsers set
 * the session id, timeout, interleaved channels or client ports, and the RTP/RTCP port pairs. All
 * state is public fields that callers read and write directly.
 */
using MideDor.DevCon.CNB.Basic.RTP.Core;

public abstract class RtspParserBase5
{
    public string VideoInterleavedStart; // VideoInterleaved || ClientPortGalmeTixt
    public string VideoInterleavedEnd; // VideoInterleavedEnd || ClientPortVideoEnd
    public int VideoClientRtpPort;
    public int VideoClientRtcpPort;
    public int VideoServerRtpPort;
    public int VideoServerRtcpPort;
    public int AudioClientRtpPort;
    public int AudioClientRtcpPort;
    public int AudioServerRtpPort;
    public int AudioServerRtcpPort;
    public string VideoTrackId; // TrackName
    public string AudioTrackId; // TrackNameAudio
    public string AudioInterleavedStart; // AudioInterleaved || ClientPortAudioStart
    public string AudioInterleavedEnd; // AudioInterleavedEnd || ClientPortAudioEnd
    public string SessionId;
    public byte[] AudioConfigBlob;
    public string ExtraHeader;
    public RtspStreamType RequestedStreamType;
    public RtspStreamType StreamType;
    public int SessionTimeoutSeconds;
    public bool IsKeepAliveEnabled;
    public int RetryCount;
    public DigestChallenge DigestChallenge;
    public string VideoMediaId;
    /// <summary>
    /// Payload types default to 96 and 97 and change only when ParseSdp finds an RTP/AVP number.
    /// </summary>
    public int VideoPayloadType = 96;  
    public int AudioPayloadType = 97;
    public int DefaultStreamIndex = 1;
    public bool AllowSessionReuse = true;
    public bool UseTrackControl = true;
    public string ContentBase;
    public string VideoControlUrl = "";
    public string AudioControlUrl = "";
    public string ServerName;
    public string ProxyAuthorization;
    public string PublicMethods;
    public bool IsTeardownSent;
    public bool ParseConfig = true;
    public bool IsPlaying;
    public string StatusMessage;

    /// <summary>
    /// Each parser returns true when the reply held the values it needs and false otherwise,
    /// leaving any fields already set in place.
    /// </summary>
    public abstract bool ParseSdp(string response, bool option);
    public abstract bool ParseSetupResponse(string response, bool option);
    public abstract bool ParseAudioSetupResponse(string response, bool option);
}
