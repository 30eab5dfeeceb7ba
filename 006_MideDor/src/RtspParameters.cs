/*
 * Holds the state of one RTSP session: configuration flags, defaults, what the DESCRIBE reply
 * yields and the results of each track's SETUP reply. A subclass fills it by implementing the four
 * abstract parse methods for its stream format. DigestAuthInfo pulls the digest challenge values
 * out of an authentication header.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Net;

public abstract class RtspParameters
{
    /// <summary>
    /// Default payload types, kept until a DESCRIBE parse reads the real numbers from the 'RTP/AVP'
    /// lines.
    /// </summary>
    public int VideoPayloadType = 96;
    public int AudioPayloadType = 97;
    public int MetadataPayloadType = 69;
    public int ChannelStep = 1;

    public bool UseRtcp = true;
    /// <summary>
    /// When true, the MPEG-4 parser reads a track id for each media section and stores it as
    /// 'track' plus the number text.
    /// </summary>
    public bool ParseTrackIds = true;

    // Varables for controll params:
    public string VideoControl = "";
    public string AudioControl = "";
    public string MetadataControl = "";
    /// <summary>
    /// When true, the MPEG-4 parser requires the SDP config attribute and fails the DESCRIBE parse
    /// without it.
    /// </summary>
    public bool UseConfig = true;

    // Varables for transport params:
    public string AudioInterleavedStart;
    public string AudioInterleavedEnd;
    public int ClientRtpPort;
    public int ClientRtcpPort;
    public int ServerRtpPort;
    public int ServerRtcpPort;

    public int AudioClientRtpPort;
    public int AudioClientRtcpPort;
    public int AudioServerRtpPort;
    public int AudioServerRtcpPort;
    
    public string VideoTrackId;
    public string AudioTrackId;
    public string MetadataTrackId;

    public string VideoInterleavedStart;
    public string VideoInterleavedEnd;

    public string MetadataInterleavedStart;
    public string MetadataInterleavedEnd;

    public string SessionId = null;
    public byte[] AudioExtraData = null;
    public string PendingUrl;
    public MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType StreamType;
    /// <summary>
    /// StreamType is the requested kind of stream; ResolvedStreamType is derived from the track
    /// flags that the SDP actually supported.
    /// </summary>
    public MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType ResolvedStreamType;
    public TrackFlags Tracks;
    /// <summary>
    /// Set from the SETUP reply's timeout parameter, or 15 when it is absent.
    /// </summary>
    public int TimeoutSeconds;
    public bool IsRtcpEnabled = false;
    public int ChannelCount;
    public DigestAuthInfo DigestInfo = null;

    public string VideoPayloadLabel = null;
    public string ContentBase = null;

    public string RequestUrl;
    public string AudioEncoding;
    public string MetadataEncoding;
    public bool HasAudio = false;
    public bool HasMetadata = false;
    public string Authorization;

    public abstract bool ParseDescribe(string response, bool flag);
    public abstract bool ParseVideoSetup(string response, bool flag);
    public abstract bool ParseAudioSetup(string response, bool flag);
    public abstract bool ParseMetadataSetup(string response, bool flag);
}
// Вспомогательный класс для хранения realm и nonce:
public class DigestAuthInfo
{
    public string Realm;
    public string Nonce;
    public string Method;
    public string Qop;
    /// <summary>
    /// Algorithm and Cnonce are not filled by the constructor.
    /// </summary>
    public string Algorithm;
    public string Cnonce;
    /// <summary>
    /// Reads realm and nonce from between quotes. qop is read only when the header mentions it, and
    /// runs from after its opening quote up to the next comma or closing quote.
    /// </summary>
    public DigestAuthInfo(string header, string method)
    {
        Realm = StringParser.GetFieldValue(header, "realm=", new char[] { '\"' }, new char[] { '\"' });
        Nonce = StringParser.GetFieldValue(header, "nonce=", new char[] { '\"' }, new char[] { '\"' });
        if (header.Contains("qop"))
        {
            Qop = StringParser.GetFieldValue(header, "qop=", new char[] { '\"' }, new char[] { ',', '\"' });
        }
        Method = method;
    }
}
