/*
 * Parses the text of RTSP DESCRIBE and SETUP answers into the public fields of an
 * RtspSessionState4 subclass, which a caller reads after a Parse method returns true.
 * ParseDescribeResponse walks the SDP forward from the video media section to the audio one and
 * then past it, so each later lookup only sees text after the earlier section. It fills payload
 * types, track ids, control URLs, a hex-decoded video config and an audio format blob, then
 * derives StreamType. The three SETUP parsers read Transport values for the main, alternate and
 * metadata setups into separate field sets, and only ParseSetupResponse reads the session id and
 * timeout. Values are pulled out with ResponseParser.GetFieldValue, given a key plus the
 * characters that open and close the value; DigestAuthChallenge reads a digest challenge header
 * the same way.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using MideDor.DevCon.Acumen.Basic.RTP.Core;

/// <summary>
/// Concrete parser: the decoded video config goes into ConfigBytes, and every other result goes
/// into the inherited fields.
/// </summary>
public class RtspResponseParser11 : RtspSessionState4
{
    /// <summary>
    /// Set only by ParseDescribeResponse when RequiresConfig is true and a config= value is found;
    /// always at least 29 bytes long.
    /// </summary>
    public byte[] ConfigBytes;

    #region RtspSessionState4 Members
    #region SDP -> Stream

    public override bool ParseDescribeResponse(string SDPdescription, bool VideoAndMetadata)
    {
        string SDP = (string)SDPdescription.Clone();
        // CR and LF both become '%', so a CRLF line ending turns into "%%" and the end sets below
        // use '%' as the line terminator. Replace returns new strings, so the caller's
        // SDPdescription is left as it was.
        SDP = SDP.Replace("\r", "%");
        SDP = SDP.Replace("\n", "%");

        string VIDEOport;
        string AUDIOport;
        string METAport;

        string ContentBase = ResponseParser.GetFieldValue(SDP, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        // ContentBaseUrl is only overwritten when the answer has a Content-Base, so a value set
        // earlier survives otherwise.
        if (!string.IsNullOrEmpty(ContentBase))
        {
            ContentBaseUrl = ContentBase;
        }

        //get current video settings - READ
        System.Text.RegularExpressions.Regex videoRegex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?video");
        // The pattern allows at most one whitespace character on each side of '=', so it matches
        // "m=video" and "m = video".
        System.Text.RegularExpressions.Match videoMatch = videoRegex.Match(SDP);
        //strip off everything before video "m"
        SDP = ResponseParser.GetFieldValue(SDP, videoMatch.Value, new char[] { ' ' }, new char[0]);
        VideoRtpProfile = ResponseParser.GetFieldValue(SDP, "0", new char[] { ' ' }, new char[] { ' ' });
        // The payload type follows "RTP/AVP" and ends at a line break, '?' or space; for "m=video
        // 0 RTP/AVP 96%%" this gives "96". int.Parse throws on a non-numeric value, while a
        // missing value makes the method return false before any audio or metadata work.
        VIDEOport = ResponseParser.GetFieldValue(SDP, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(VIDEOport))
        {
            VideoPayloadType = int.Parse(VIDEOport);
        }
        else
        {
            return false;
        }

        // With Aggregate set, "a=control:track1%" yields "1" after the 'k', which is stored as
        // "track1".
        if (Aggregate) VideoTrackId = "track" + ResponseParser.GetFieldValue(SDP, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        VideoControlUrl = ResponseParser.GetFieldValue(SDP, "control", new char[] { ':' }, new char[] { '%' });
        // Only an absolute control value containing "rtsp" is kept; a relative one such as
        // "track1" leaves the URL empty.
        VideoControlUrl = (VideoControlUrl.Contains("rtsp")) ? VideoControlUrl : ""; 
        if (RequiresConfig)
        {
            string config_num = ResponseParser.GetFieldValue(SDP, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
            // With RequiresConfig set, a video section without a config= value fails the whole
            // parse.
            if (config_num == string.Empty)
            {
                return false;
            }
            config_num = config_num.ToUpper();
            byte[] num = new byte[config_num.Length];
            // Each character is mapped to its hex digit value; any character outside 0-9 and A-F
            // leaves its slot at 0.
            for (int i = 0; i < config_num.Length; i++)
            {
                string tmp = config_num.Substring(i, 1);
                if (tmp == "0")
                    num[i] = 0;
                else if (tmp == "1")
                    num[i] = 1;
                else if (tmp == "2")
                    num[i] = 2;
                else if (tmp == "3")
                    num[i] = 3;
                else if (tmp == "4")
                    num[i] = 4;
                else if (tmp == "5")
                    num[i] = 5;
                else if (tmp == "6")
                    num[i] = 6;
                else if (tmp == "7")
                    num[i] = 7;
                else if (tmp == "8")
                    num[i] = 8;
                else if (tmp == "9")
                    num[i] = 9;
                else if (tmp == "A")
                    num[i] = 10;
                else if (tmp == "B")
                    num[i] = 11;
                else if (tmp == "C")
                    num[i] = 12;
                else if (tmp == "D")
                    num[i] = 13;
                else if (tmp == "E")
                    num[i] = 14;
                else if (tmp == "F")
                    num[i] = 15;
            }
            // Two digits make one byte, and an odd final digit is dropped by the division. For
            // "0142E01F" the digits 0,1,4,2,14,0,1,15 give 0x01, 0x42, 0xE0, 0x1F, followed by 25
            // zero bytes to fill the 29-byte minimum.
            byte[] config = new byte[Math.Max(29, num.Length / 2)];
            for (int i = 0; i < Math.Min(num.Length / 2, config.Length); i++)
            {
                config[i] = (byte)(num[i * 2] * 16 + num[i * 2 + 1]);
            }
            ConfigBytes = config;
        }

        // Called before the audio and metadata flags below are written, so the later StreamType
        // choice depends on this call and on the two blocks that follow.
        Capabilities.Reset();
        //get audio parameters
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // The search runs on text that already starts at the video m-line, so an audio section
            // is only found when it comes after the video one.
            videoRegex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
            videoMatch = videoRegex.Match(SDP);
            //strip off everything before audio "m"
            SDP = ResponseParser.GetFieldValue(SDP, videoMatch.Value, new char[] { ' ' }, new char[0]);

            AUDIOport = ResponseParser.GetFieldValue(SDP, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(AUDIOport))
            {
                AudioPayloadType = int.Parse(AUDIOport);

                if (Aggregate)
                {
                    AudioTrackId = "track" + ResponseParser.GetFieldValue(SDP, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }

                AudioControlUrl = ResponseParser.GetFieldValue(SDP, "control", new char[] { ':' }, new char[] { '%' });
                AudioControlUrl = (AudioControlUrl.Contains("rtsp")) ? AudioControlUrl : "";

                string _sdp = SDP.ToLower();
                // Format detection works on a lowercased copy. The rtpmap value runs from the
                // space after the payload number up to '/', so "a=rtpmap:97 mpeg4-generic/16000"
                // gives "mpeg4-generic". The checks go in the order mpeg, 726, amr, and anything
                // else falls back to ALAW.
                string AudioFormat1 = ResponseParser.GetFieldValue(_sdp, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                MemoryStream memStream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(memStream);

                string _encoding_name = string.Empty;

                if (AudioFormat1.Contains("mpeg"))
                {
                    _encoding_name = Basic.Deprecated.EncodingFormats.MPEG.ToString();
                    string mode = ResponseParser.GetFieldValue(_sdp, "mode", new char[] { ';' }, new char[] { '%' });
                    // The blob layout is a 4-byte little-endian length of the encoding name, the
                    // name's UTF-8 bytes, and for MPEG and G726 an extra text. For "g726-32/8000"
                    // the type is "32", so the blob is 04 00 00 00 followed by "G726" and "32".
                    writer.Write(_encoding_name.Length);
                    writer.Write(Encoding.UTF8.GetBytes(_encoding_name));
                    writer.Write(Encoding.UTF8.GetBytes(mode));
                }
                else if (AudioFormat1.Contains("726"))
                {
                    _encoding_name = Basic.Deprecated.EncodingFormats.G726.ToString();
                    string type = ResponseParser.GetFieldValue(_sdp, "726", new char[] { '-' }, new char[] { '/' });
                    writer.Write(_encoding_name.Length);
                    writer.Write(Encoding.UTF8.GetBytes(_encoding_name));
                    writer.Write(Encoding.UTF8.GetBytes(type));
                }
                else if (AudioFormat1.Contains("amr"))
                {
                    _encoding_name = Basic.Deprecated.EncodingFormats.AMR.ToString();
                    writer.Write(_encoding_name.Length);
                    writer.Write(Encoding.UTF8.GetBytes(_encoding_name));
                }
                else
                {
                    _encoding_name = Basic.Deprecated.EncodingFormats.ALAW.ToString();
                    writer.Write(_encoding_name.Length);
                    writer.Write(Encoding.UTF8.GetBytes(_encoding_name));
                }

                // The whole stream is copied out before the writer and stream are closed, so
                // AudioDecoderConfig holds exactly what was written.
                AudioDecoderConfig = new byte[(int)memStream.Length];
                memStream.Seek(0, SeekOrigin.Begin);
                memStream.Read(AudioDecoderConfig, 0, (int)memStream.Length);

                writer.Close();
                memStream.Close();

                Capabilities.HasAudio = true;
            }
            else
            {
                // A missing audio payload type only clears the audio flag and logs an error;
                // unlike the video case, the parse does not fail.
                Capabilities.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        //get metadata streams parameters
        if (RequestedStreamType == RtspStreamType.MetadataOnly || RequestedStreamType == RtspStreamType.VideoAndMetadata || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            videoRegex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
            videoMatch = videoRegex.Match(SDP);

            // Moves past an audio m-line match and then past the next "m=", so the payload type,
            // track id and control URL read below come from the media section after that point.
            SDP = ResponseParser.GetFieldValue(SDP, videoMatch.Value, new char[] { ' ' }, new char[0]);
            SDP = ResponseParser.GetFieldValue(SDP, "m=", new char[] { ' ' }, new char[0]);

            METAport = ResponseParser.GetFieldValue(SDP, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            if (!string.IsNullOrEmpty(METAport))
            {
                MetadataPayloadType = int.Parse(METAport);

                if (Aggregate)
                {
                    MetadataTrackId = "track" + ResponseParser.GetFieldValue(SDP, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }

                MetadataControlUrl = ResponseParser.GetFieldValue(SDP, "control", new char[] { ':' }, new char[] { '%' });
                MetadataControlUrl = (MetadataControlUrl.Contains("rtsp")) ? MetadataControlUrl : "";
                // IsFailed is the flag that marks metadata as present: it is set when a metadata
                // payload type is found, and the mapping at the end reads it that way.
                Capabilities.IsFailed = true;
            }
            else
            {
                Capabilities.IsFailed = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        // A VideoOnly request skips both blocks above, so both flags are cleared here whatever
        // Reset left in them.
        if (RequestedStreamType == RtspStreamType.VideoOnly)
        { 
            Capabilities.HasAudio = false;
            Capabilities.IsFailed = false;
        }

        // The four branches cover every combination of the two flags, so StreamType is always
        // assigned and always includes video, even for AudioOnly or MetadataOnly requests. For
        // example, audio found with metadata absent gives VideoAndAudio.
        if (Capabilities.IsFailed && Capabilities.HasAudio) StreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        else if (Capabilities.IsFailed && !Capabilities.HasAudio) StreamType = RtspStreamType.VideoAndMetadata;
        else if (!Capabilities.IsFailed && Capabilities.HasAudio) StreamType = RtspStreamType.VideoAndAudio;
        else if (!Capabilities.IsFailed && !Capabilities.HasAudio) StreamType = RtspStreamType.VideoOnly;

        return true;
    }

    public override bool ParseSetupResponse(string request, bool VideoAndMetadata)
    {
        // TimeoutSeconds falls back to 15 when the answer carries no timeout value.
        string timeout = ResponseParser.GetFieldValue(request, "timeout", new char[] { '=' }, new char[0]);
        if (string.IsNullOrEmpty(timeout))
        {
            TimeoutSeconds = 15;
        }
        else
        {
            TimeoutSeconds = int.Parse(timeout);
        }

        // The session id runs from after "Session:" up to ';' or a line break, so "Session:
        // 1234;timeout=60" gives the text before ";timeout". Without it the method returns false
        // before reading any transport values.
        SessionId = ResponseParser.GetFieldValue(request, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        // For "interleaved=0-1" the start is "0" and the end is "1". With no interleaved value,
        // the client_port pair is used, so these strings hold either TCP channel numbers or UDP
        // client ports. The parse fails if neither is present.
        SetupInterleavedStart = ResponseParser.GetFieldValue(request, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SetupInterleavedStart))
        {
            SetupInterleavedStart = ResponseParser.GetFieldValue(request, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SetupInterleavedStart))
            {
                return false;
            }
        }

        SetupInterleavedEnd = ResponseParser.GetFieldValue(request, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SetupInterleavedEnd))
        {
            SetupInterleavedEnd = ResponseParser.GetFieldValue(request, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SetupInterleavedEnd))
            {
                return false;
            }
        }

        //get client port numbers
        string lport;
        // The port integers are only assigned when their text is found, so a missing client_port
        // or server_port leaves the values from any earlier call in place. "server_port=6970-6971"
        // gives RTP 6970 and RTCP 6971.
        lport = ResponseParser.GetFieldValue(request, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(lport))
        {
            SetupClientRtpPort = int.Parse(lport);
        }

        lport = ResponseParser.GetFieldValue(request, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(lport))
        {
            SetupClientRtcpPort = int.Parse(lport);
        }
        //get server port numbers
        string hport;

        hport = ResponseParser.GetFieldValue(request, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(hport))
        {
            SetupServerRtpPort = int.Parse(hport);
        }

        hport = ResponseParser.GetFieldValue(request, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(hport))
        {
            SetupServerRtcpPort = int.Parse(hport);
        }
        return true;
    }

    /// <summary>
    /// Same transport parsing as ParseSetupResponse, but written to the Alt fields, and no session
    /// id or timeout is read.
    /// </summary>
    public override bool ParseAltSetupResponse(string ret, bool VideoAndMetadata)
    {
        AltSetupInterleavedStart = ResponseParser.GetFieldValue(ret, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(AltSetupInterleavedStart))
        {
            AltSetupInterleavedStart = ResponseParser.GetFieldValue(ret, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(AltSetupInterleavedStart))
            {
                return false;
            }
        }

        AltSetupInterleavedEnd = ResponseParser.GetFieldValue(ret, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(AltSetupInterleavedEnd))
        {
            AltSetupInterleavedEnd = ResponseParser.GetFieldValue(ret, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(AltSetupInterleavedEnd))
            {
                return false;
            }
        }

        //get client port numbers
        string lport;
        lport = ResponseParser.GetFieldValue(ret, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(lport))
        {
            AltSetupClientRtpPort = int.Parse(lport);
        }

        lport = ResponseParser.GetFieldValue(ret, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(lport))
        {
            AltSetupClientRtcpPort = int.Parse(lport);
        }
        //get server port numbers
        string hport;

        hport = ResponseParser.GetFieldValue(ret, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(hport))
        {
            AltSetupServerRtpPort = int.Parse(hport);
        }

        hport = ResponseParser.GetFieldValue(ret, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(hport))
        {
            AltSetupServerRtcpPort = int.Parse(hport);
        }

        return true;
    }

    /// <summary>
    /// Reads only the interleaved or client_port pair for the metadata setup; no port integers are
    /// parsed.
    /// </summary>
    public override bool ParseMetaSetupResponse(string ret, bool VideoAndMetadata)
    {
        MetaSetupInterleavedStart = ResponseParser.GetFieldValue(ret, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(MetaSetupInterleavedStart))
        {
            MetaSetupInterleavedStart = ResponseParser.GetFieldValue(ret, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(MetaSetupInterleavedStart))
            {
                return false;
            }
        }

        MetaSetupInterleavedEnd = ResponseParser.GetFieldValue(ret, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(MetaSetupInterleavedEnd))
        {
            MetaSetupInterleavedEnd = ResponseParser.GetFieldValue(ret, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(MetaSetupInterleavedEnd))
            {
                return false;
            }
        }
        return true;
    }
    #endregion
    #endregion
}

public abstract class RtspSessionState4
{
    #region Fields
    /// <summary>
    /// Default payload types, replaced by ParseDescribeResponse when the SDP gives a value for that
    /// stream.
    /// </summary>
    public int VideoPayloadType = 96;
    public int AudioPayloadType = 97;
    public int MetadataPayloadType = 69;

    public bool SupportsTcpInterleaving = true;
    public bool Aggregate = true;
    public string VideoControlUrl = "";
    public string AudioControlUrl = "";
    public string MetadataControlUrl = "";

    public bool RequiresConfig = true;
    public bool UseTrackIds = true;
    #endregion

    #region Public RtspSessionState4 Members

    /// <summary>
    /// Kept as text as found in the Transport header, for example "0" and "1", or the client port
    /// numbers when no interleaved value was given.
    /// </summary>
    public string SetupInterleavedStart;
    public string SetupInterleavedEnd;

    public int SetupClientRtpPort;
    public int SetupClientRtcpPort;
    public int SetupServerRtpPort;
    public int SetupServerRtcpPort;
    public int AltSetupClientRtpPort;
    public int AltSetupClientRtcpPort;
    public int AltSetupServerRtpPort;
    public int AltSetupServerRtcpPort;

    public string VideoTrackId;
    public string AudioTrackId;
    public string MetadataTrackId;

    public string AltSetupInterleavedStart;
    public string AltSetupInterleavedEnd;
    
    public string MetaSetupInterleavedStart;
    public string MetaSetupInterleavedEnd;
    
    public string SessionId;
    /// <summary>
    /// The length-prefixed encoding name plus format text built by ParseDescribeResponse; it stays
    /// unset when no audio section is parsed.
    /// </summary>
    public byte[] AudioDecoderConfig;
    public string PendingTrackUrl;
    #endregion

    #region SDP -> Stream

    public abstract bool ParseDescribeResponse(string SDPdescription, bool VideoAndMetadata);

    public abstract bool ParseSetupResponse(string request, bool VideoAndMetadata);

    public abstract bool ParseAltSetupResponse(string request, bool VideoAndMetadata);

    public abstract bool ParseMetaSetupResponse(string request, bool VideoAndMetadata);

    public int TimeoutSeconds;
    #endregion

    public RtspStreamType RequestedStreamType;
    public RtspStreamType StreamType;
    /// <summary>
    /// The derived StreamType is computed from HasAudio and IsFailed on this object after a
    /// describe parse.
    /// </summary>
    public TrackFlags2 Capabilities;
    public int ReconnectDelay;
    public bool KeepAliveEnabled;
    public int MaxPacketSize;
    public DigestAuthChallenge CredInfo;

    public string VideoRtpProfile;
    public string ContentBaseUrl;
    // The query part of the request path ("?ch=1" or ""), set by the RTSP client before DESCRIBE.
    public string QueryString;
    // Whether the DESCRIBE answer gave a Content-Base; the client builds one from the path otherwise.
    public bool HasContentBase { get { return !string.IsNullOrEmpty(ContentBaseUrl); } }
    public string RequestUrl;
    public string PendingControlUrl;
    public string PendingMetadataName;

    public bool HasVideoTrack;
    public bool HasAudioTrack;
    public string LastRequestLine;
    // The request counter and the Authorization value the RTSP client (RtspStreamClient) sends with each request.
    public int CSeq;
    public string Authorization;
    public bool AllowVideoOnly;
    // Whether the HTTP-tunnel source (RtspSource2) was asked for a metadata track; set by it, read nowhere.
    public bool HasMetadataTrack;
    // The names 006's Caldabex interleaved reader (gardalor.cs's InterleavedRtpReceiver, CameraStreaming's reader's other
    // version) gives these members, as the Caldabex source (RtspStreamSource3) sets them in the order RtspSourceWithInit does.
    public bool HasMetadata { get { return HasAudioTrack; } set { HasAudioTrack = value; } }
    /// <summary>
    /// Like HasMetadata above it, each of these properties stores nothing itself: reading or
    /// writing one reads or writes the field it wraps, so a value set through either name is seen
    /// through the other.
    /// </summary>
    public bool IsRtcpEnabled { get { return KeepAliveEnabled; } set { KeepAliveEnabled = value; } }
    public bool UseRtcp { get { return SupportsTcpInterleaving; } set { SupportsTcpInterleaving = value; } }
    public bool HasAudio { get { return HasVideoTrack; } set { HasVideoTrack = value; } }
    public string ContentBase { get { return ContentBaseUrl; } set { ContentBaseUrl = value; } }
    public int ChannelStep { get { return CSeq; } set { CSeq = value; } }
}

/// <summary>
/// Holds the values of a digest authentication challenge; the constructor sets Realm, Nonce, Uri
/// and Qop, and no shown code sets Opaque or ClientNonce.
/// </summary>
public class DigestAuthChallenge
{
    public string Realm;

    public string Nonce;

    public string Uri;

    public string Qop;

    public string Opaque;

    public string ClientNonce;

    public DigestAuthChallenge(string header, string uri)
    {
        // Realm and nonce are read as quoted values, so 'Digest realm="cam", nonce="abc"' gives
        // "cam" and "abc".
        Realm = ResponseParser.GetFieldValue(header, "realm=", new char[] { '"' }, new char[] { '"' });
        Nonce = ResponseParser.GetFieldValue(header, "nonce=", new char[] { '"' }, new char[] { '"' });
        // Qop is only read when the header mentions qop, otherwise it stays null; its value may
        // end at a comma or a closing quote.
        if (header.Contains("qop"))
        {
            Qop = ResponseParser.GetFieldValue(header, "qop=", new char[] { '"' }, new char[] { ',', '"' });
        }
        // Uri is the request URI passed in by the caller, not a value taken from the header.
        Uri = uri;
    }
}
