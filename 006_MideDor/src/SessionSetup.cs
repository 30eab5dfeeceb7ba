/*
 * Parses RTSP replies for one streaming session. ParseSdp reads a DESCRIBE body and picks out the
 * video, audio and metadata payload types, track ids, control URLs and codec configuration. The
 * other three parse methods read Session and Transport header values into channel, port and
 * session fields. RtspSdpParser writes its results into the public fields of RtspSessionBase3, so
 * callers read them there after a parse returns true. ParseSdp uses RequestedStreamType to decide
 * which media sections to look for, so that field must be set before the call. DigestChallenge2
 * holds the realm, nonce and qop cut from an authentication challenge.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Authentication.ExtendedProtection;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.IO;
using MideDor.DevCon.Sanyo.Basic.RTP.Core;
using MideDor;
using System.Reflection.Emit;
using Basic.Deprecated;


using System.Data;


/// <summary>
/// Concrete parser over the shared session fields; every value is cut out of text with
/// ConfigParser.ExtractValue using per-field start and end characters.
/// </summary>
public class RtspSdpParser : RtspSessionBase3
{
    /// <summary>
    /// Raw bytes decoded from the SDP config hex string; ParseSdp makes this array at least 29
    /// bytes long.
    /// </summary>
    public byte[] ConfigBytes;
    public RtspSdpParser()
        : base()
    {

    }

    /// <summary>
    /// Returns false when the video section has no RTP/AVP payload number, or when config parsing
    /// is on and no config value is found. On success it sets Capabilities and StreamType from the
    /// media sections it found.
    /// </summary>
    public override bool ParseSdp(string arg_Text, bool x_Is265)
    {
        string tempText = (string)arg_Text.Clone();
        // CR and LF both become '%', so '%' can serve as the single end-of-line delimiter in the
        // extractions below.
        tempText = tempText.Replace("\r", "%");
        tempText = tempText.Replace("\n", "%");
        string data;

        // Only a non-empty Content-Base overwrites ContentBaseUrl; otherwise the earlier value
        // stays.
        string temp = ConfigParser.ExtractValue(tempText, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(temp))
        {
            this.ContentBaseUrl = temp;
        }
        // Allows an optional space on each side of '=', so both "m=video" and "m = video" match.
        Regex re = new Regex(@"m\s?=\s?video");
        Match res = re.Match(tempText);
        // Narrows tempText to the text after the video media line. Later searches run only from
        // here onward, so audio and metadata sections are found only if they follow the video
        // section.
        tempText = ConfigParser.ExtractValue(tempText, res.Value, new char[] { ' ' }, new char[0]);
        this.VideoPayloadType = ConfigParser.ExtractValue(tempText, "0", new char[] { ' ' }, new char[] { ' ' });
        // For "m=video 0 RTP/AVP 96" this yields "96". Int32.Parse throws if the token is not
        // numeric.
        data = ConfigParser.ExtractValue(tempText, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(data))
        {
            this.VideoRtpPayloadType = Int32.Parse(data);
        }
        else
        {
            return false;
        }
        if (UseTrackIds)
        {
            // Extraction starts after the letter 'k' of "track", which is why the "track" prefix
            // is added back.
            this.VideoTrackId = "track" + ConfigParser.ExtractValue(tempText, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        }

        this.VideoControlUrl = ConfigParser.ExtractValue(tempText, "control", new char[] { ':' }, new char[] { '%' });
        // Keeps only values containing "rtsp"; relative controls become an empty string.
        this.VideoControlUrl = this.VideoControlUrl.Contains("rtsp") ? this.VideoControlUrl : "";
        if (ParseConfigEnabled)
        {
            // The hex value ends at any separator listed here, including a comma, a dot or
            // whitespace.
            string hmm = ConfigParser.ExtractValue(tempText, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
            // Returns before Capabilities.Reset, so the capability flags and StreamType keep their
            // previous values in this case.
            if (hmm == string.Empty)
            {
                return false;
            }
            hmm = hmm.ToUpper();
            // Each character becomes one nibble value. A non-hex character hits continue and
            // leaves its slot at 0.
            byte[] bytes = new byte[hmm.Length];
            for (int u = 0; u < hmm.Length; u++)
            {
                switch (hmm.Substring(u, 1))
                {
                    case "0": bytes[u] = 0; break;
                    case "1": bytes[u] = 1; break;
                    case "2": bytes[u] = 2; break;
                    case "3": bytes[u] = 3; break;
                    case "4": bytes[u] = 4; break;
                    case "5": bytes[u] = 5; break;
                    case "6": bytes[u] = 6; break;
                    case "7": bytes[u] = 7; break;
                    case "8": bytes[u] = 8; break;
                    case "9": bytes[u] = 9; break;
                    case "A": bytes[u] = 10; break;
                    case "B": bytes[u] = 11; break;
                    case "C": bytes[u] = 12; break;
                    case "D": bytes[u] = 13; break;
                    case "E": bytes[u] = 14; break;
                    case "F": bytes[u] = 15; break;
                    default: continue;
                }
            }
            // Pairs of nibbles become bytes, high nibble first. Example: "1A2" gives nibbles
            // {1,10,2} and converted[0]=1*16+10=26. The odd final nibble is dropped, and the array
            // is padded with zeros up to 29 bytes.
            byte[] converted = new byte[Math.Max(29, bytes.Length / 2)];
            for (int i = 0; i < Math.Min(bytes.Length / 2, converted.Length); i++)
            {
                converted[i] = (byte)((bytes[(i * 2)] * 16) + (bytes[(i * 2) + 1]));
            }
            ConfigBytes = converted;
        }

        // Clears the flags before the audio and metadata checks set them; in the other request
        // cases they stay as Reset leaves them.
        Capabilities.Reset();

        // Audio is looked for only when the requested type includes audio.
        if (
            (RequestedStreamType == RtspStreamType.AudioOnly) ||
            (RequestedStreamType == RtspStreamType.VideoAndAudio) ||
            (RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            )
        {
            re = new Regex(@"m\s?=\s?audio");
            res = re.Match(tempText);
            if (!string.IsNullOrEmpty(res.Value))
            {
                // Narrows tempText again, to the text after the audio media line, before the audio
                // fields are read.
                tempText = ConfigParser.ExtractValue(tempText, res.Value, new char[] { ' ' }, new char[0]);

                data = ConfigParser.ExtractValue(tempText, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(data))
                {
                    this.AudioRtpPayloadType = Int32.Parse(data);
                    if (UseTrackIds)
                    {
                        this.AudioTrackId = "track" + ConfigParser.ExtractValue(tempText, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                    }

                    this.AudioControlUrl = ConfigParser.ExtractValue(tempText, "control", new char[] { ':' }, new char[] { '%' });
                    this.AudioControlUrl = this.AudioControlUrl.Contains("rtsp") ? this.AudioControlUrl : "";

                    // Lowercased copy so that codec and mode matching ignore case; the payload
                    // type, track id and control URL above were read from the original case.
                    string temp2 = tempText.ToLower();

                    // For "a=rtpmap:97 mpeg4-generic/16000" the format is "mpeg4-generic", which
                    // matches the "mpeg" branch.
                    string format = ConfigParser.ExtractValue(temp2, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                    // AudioConfig layout: a 4-byte little-endian length, then the UTF-8 enum name,
                    // then for some formats the UTF-8 config text. For the unknown case the name
                    // "unknown" gives length 7 and 11 bytes in total.
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(ms);
                    string dops = string.Empty;
                    if (format.Contains("mpeg"))
                    {
                        dops = (EncodingFormats.MPEG4AudioAACLC).ToString();
                        // The config text runs from the ';' after "mode" to the end of that line.
                        string config = ConfigParser.ExtractValue(temp2, "mode", new char[] { ';' }, new char[] { '%' });
                        bw.Write(dops.Length);
                        bw.Write(Encoding.UTF8.GetBytes(dops));
                        bw.Write(Encoding.UTF8.GetBytes(config));
                    }
                    else if (format.Contains("726"))
                    {
                        dops = (EncodingFormats.MPEG4_ER_AAC_ELD).ToString();
                        // Stores the text between '-' and '/' after "726" as the config for this
                        // format.
                        string config = ConfigParser.ExtractValue(temp2, "726", new char[] { '-' }, new char[] { '/' });
                        bw.Write(dops.Length);
                        bw.Write(Encoding.UTF8.GetBytes(dops));
                        bw.Write(Encoding.UTF8.GetBytes(config));
                    }
                    else if (format.Contains("amr"))
                    {
                        // AMR gets only the name header; no config text follows.
                        dops = (EncodingFormats.MPEG4AudioCELP).ToString();

                        bw.Write(dops.Length);
                        bw.Write(Encoding.UTF8.GetBytes(dops));
                    }
                    else
                    {
                        dops = (EncodingFormats.unknown).ToString();
                        bw.Write(dops.Length);
                        bw.Write(Encoding.UTF8.GetBytes(dops));
                    }
                    // Copies the whole stream out before the writer and stream are closed.
                    AudioConfig = new byte[ms.Length];
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(AudioConfig, 0, (int)ms.Length);
                    bw.Close();
                    ms.Close();

                    this.Capabilities.HasAudio = true;
                }
                else
                {
                    // An audio section without an RTP/AVP payload number is treated as no audio.
                    this.Capabilities.HasAudio = false;
                    Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                // No audio media line after the video section.
                this.Capabilities.HasAudio = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }

        // Metadata is looked for only when the requested type includes metadata.
        if (
(RequestedStreamType == RtspStreamType.MetadataOnly) ||
(RequestedStreamType == RtspStreamType.VideoAndMetadata) ||
(RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
)
        {
            re = new Regex(@"m\s?=\s?audio");
            res = re.Match(tempText);

            // Cuts after the audio marker, then after the next "m=", so the metadata payload is
            // read from the media section that comes after audio.
            tempText = ConfigParser.ExtractValue(tempText, res.Value, new char[] { ' ' }, new char[0]);
            tempText = ConfigParser.ExtractValue(tempText, "m=", new char[] { ' ' }, new char[0]);

            data = ConfigParser.ExtractValue(tempText, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(data))
            {
                this.MetadataRtpPayloadType = Int32.Parse(data);
                if (UseTrackIds)
                {
                    this.MetadataTrackId = "track" + ConfigParser.ExtractValue(tempText, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }

                this.MetadataControlUrl = ConfigParser.ExtractValue(tempText, "control", new char[] { ':' }, new char[] { '%' });
                this.MetadataControlUrl = this.MetadataControlUrl.Contains("rtsp") ? this.MetadataControlUrl : "";
                this.Capabilities.HasMetadata = true;
            }
            else
            {
                // Without a payload number, metadata is marked absent and a warning is logged.
                this.Capabilities.HasMetadata = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }


        // A video-only request clears both flags, whatever the text contained.
        if (RequestedStreamType == RtspStreamType.VideoOnly)
        {
            this.Capabilities.HasAudio = false;
            this.Capabilities.HasMetadata = false;
        }

        // Video is always part of the result. For example, a request for AudioOnly with audio
        // found gives VideoAndAudio.
        if (this.Capabilities.HasMetadata && this.Capabilities.HasAudio)
        {
            this.StreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (this.Capabilities.HasMetadata && !this.Capabilities.HasAudio)
        {
            this.StreamType = RtspStreamType.VideoAndMetadata;
        }
        else if (!this.Capabilities.HasMetadata && this.Capabilities.HasAudio)
        {
            this.StreamType = RtspStreamType.VideoAndAudio;
        }
        else if (!this.Capabilities.HasMetadata && !this.Capabilities.HasAudio)
        {
            this.StreamType = RtspStreamType.VideoOnly;
        }
        return true;
    }

    /// <summary>
    /// Reads session id, timeout, channels and ports into the Setup* fields. Returns false when the
    /// session id is missing, or when neither interleaved nor client_port gives the RTP or RTCP
    /// value.
    /// </summary>
    public override bool ParseSessionInfo(string arg_RtspMessage, bool x_Isdeh265)
    {
        //Session: 6DF53323; timeout=30
        string timeoutText = ConfigParser.ExtractValue(arg_RtspMessage, "timeout", new char[] { '=' }, new char[0]);
        if (string.IsNullOrEmpty(timeoutText))
        {
            // With no timeout parameter, the session timeout is taken as 15 seconds.
            this.SessionTimeoutSeconds = 15;
        }
        else
        {
            this.SessionTimeoutSeconds = Int32.Parse(timeoutText);
        }
        // The id runs from the ':' after "Session" to ';' or the line end, e.g. before ";
        // timeout=30".
        this.SessionId = ConfigParser.ExtractValue(arg_RtspMessage, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.SessionId))
        {
            return false;
        }
        // For "interleaved=0-1" the RTP channel is "0" and the RTCP channel below is "1". Without
        // interleaved, the client_port pair is used instead.
        this.SetupRtpChannel = ConfigParser.ExtractValue(arg_RtspMessage, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.SetupRtpChannel))
        {
            this.SetupRtpChannel = ConfigParser.ExtractValue(arg_RtspMessage, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.SetupRtpChannel))
            {
                return false;
            }
        }
        this.SetupRtcpChannel = ConfigParser.ExtractValue(arg_RtspMessage, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.SetupRtcpChannel))
        {
            this.SetupRtcpChannel = ConfigParser.ExtractValue(arg_RtspMessage, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.SetupRtcpChannel))
            {
                return false;
            }
        }
        // Port fields are set only when present. Missing ports leave the earlier values;
        // non-numeric ones make Int32.Parse throw.
        string gg = ConfigParser.ExtractValue(arg_RtspMessage, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(gg))
        {
            this.SetupClientRtpPort = Int32.Parse(gg);
        }
        gg = ConfigParser.ExtractValue(arg_RtspMessage, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(gg))
        {
            this.SetupClientRtcpPort = Int32.Parse(gg);
        }
        gg = ConfigParser.ExtractValue(arg_RtspMessage, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(gg))
        {
            this.SetupServerRtpPort = Int32.Parse(gg);
        }
        gg = ConfigParser.ExtractValue(arg_RtspMessage, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(gg))
        {
            this.SetupServerRtcpPort = Int32.Parse(gg);
        }
        return true;
    }

    /// <summary>
    /// Same rules as ParseSessionInfo, but it fills the Transport* channels and the Client/Server
    /// port fields and ignores the session id and timeout.
    /// </summary>
    public override bool ParseTransportPorts(string arg_RtspMessage, bool x_Is265)
    {
        this.TransportRtpChannel = ConfigParser.ExtractValue(arg_RtspMessage, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.TransportRtpChannel))
        {
            this.TransportRtpChannel = ConfigParser.ExtractValue(arg_RtspMessage, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.TransportRtpChannel))
            {
                return false;
            }
        }
        this.TransportRtcpChannel = ConfigParser.ExtractValue(arg_RtspMessage, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.TransportRtcpChannel))
        {
            this.TransportRtcpChannel = ConfigParser.ExtractValue(arg_RtspMessage, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.TransportRtcpChannel))
            {
                return false;
            }
        }

        string gg = ConfigParser.ExtractValue(arg_RtspMessage, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(gg))
        {
            this.ClientRtpPort = Int32.Parse(gg);
        }
        gg = ConfigParser.ExtractValue(arg_RtspMessage, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(gg))
        {
            this.ClientRtcpPort = Int32.Parse(gg);
        }
        gg = ConfigParser.ExtractValue(arg_RtspMessage, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(gg))
        {
            this.ServerRtpPort = Int32.Parse(gg);
        }
        gg = ConfigParser.ExtractValue(arg_RtspMessage, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(gg))
        {
            this.ServerRtcpPort = Int32.Parse(gg);
        }
        return true;
    }

    /// <summary>
    /// Reads only the RTP/RTCP channel pair, with interleaved first and client_port as the
    /// fallback. It returns false if either half is missing.
    /// </summary>
    public override bool ParseInterleavedChannels(string arg_RtspMessage, bool x_Is265)
    {
        this.RtpChannelOnly = ConfigParser.ExtractValue(arg_RtspMessage, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.RtpChannelOnly))
        {
            this.RtpChannelOnly = ConfigParser.ExtractValue(arg_RtspMessage, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.RtpChannelOnly))
            {
                return false;
            }
        }
        this.RtcpChannelOnly = ConfigParser.ExtractValue(arg_RtspMessage, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.RtcpChannelOnly))
        {
            this.RtcpChannelOnly = ConfigParser.ExtractValue(arg_RtspMessage, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.RtcpChannelOnly))
            {
                return false;
            }
        }
        return true;
    }
}
/// <summary>
/// Shared state for one RTSP session. The parse methods write into these fields and callers read
/// them afterwards.
/// </summary>
public abstract class RtspSessionBase3
{
    /// <summary>
    /// Setup* values are written by ParseSessionInfo.
    /// </summary>
    public string SetupRtpChannel;
    public string SetupRtcpChannel;
    public int SetupClientRtpPort;
    public int SetupClientRtcpPort;
    public int SetupServerRtpPort;
    public int SetupServerRtcpPort;
    /// <summary>
    /// Written by ParseTransportPorts.
    /// </summary>
    public int ClientRtpPort;
    public int ClientRtcpPort;
    public int ServerRtpPort;
    public int ServerRtcpPort;
    public string VideoTrackId;
    public string AudioTrackId;
    public string MetadataTrackId;
    public string TransportRtpChannel;
    public string TransportRtcpChannel;
    /// <summary>
    /// Written by ParseInterleavedChannels.
    /// </summary>
    public string RtpChannelOnly;
    public string RtcpChannelOnly;
    public string SessionId;
    /// <summary>
    /// Codec name and config blob built by ParseSdp in the length-prefixed layout.
    /// </summary>
    public byte[] AudioConfig;
    public string PendingSdpText;
    /// <summary>
    /// Read by ParseSdp to decide which media sections to look for. StreamType holds what was
    /// actually found.
    /// </summary>
    public RtspStreamType RequestedStreamType;
    public RtspStreamType StreamType;
    public StreamCapabilities2 Capabilities;
    public int SessionTimeoutSeconds;
    public bool KeepAliveEnabled;
    public int RetryCount;
    public DigestChallenge2 Authentication;
    public string VideoPayloadType;
    public string ContentBaseUrl;
    public string SdpOriginLine;
    public string SdpSessionName;
    public string SdpConnectionLine;
    public bool IsAuthenticated;
    public bool IsPlaying;
    public string LastErrorMessage;

    public abstract bool ParseSdp(string arg_RtspLocalMessage, bool x_Is265);
    public abstract bool ParseSessionInfo(string arg_RtspLocalMessage, bool x_Is265);
    public abstract bool ParseTransportPorts(string arg_RtspLocalMessage, bool x_Is265);
    public abstract bool ParseInterleavedChannels(string arg_RtspLocalMessage, bool x_Is265);

    /// <summary>
    /// Defaults used until ParseSdp finds a payload number. Video is always overwritten on success,
    /// while audio and metadata keep these values if their sections are absent.
    /// </summary>
    public int VideoRtpPayloadType = 96;
    public int AudioRtpPayloadType = 97;
    public int MetadataRtpPayloadType = 69;
    public int DefaultStreamIndex = 1;
    public bool HasDefaultTracks = true;
    /// <summary>
    /// When true, ParseSdp also reads trackN identifiers from each media section.
    /// </summary>
    public bool UseTrackIds = true;
    public string VideoControlUrl = "";
    public string AudioControlUrl = "";
    public string MetadataControlUrl = "";
    /// <summary>
    /// When true, ParseSdp requires a video config value and decodes it into ConfigBytes.
    /// </summary>
    public bool ParseConfigEnabled = true;

    public RtspSessionBase3()
    {
    }
}
/// <summary>
/// Holds digest authentication values cut from a server challenge together with the credentials to
/// use.
/// </summary>
public class DigestChallenge2
{
    public string Realm;
    public string Nonce;
    public string Username;
    public string Password;
    public string Qop;
    public string DigestUri;
    public string Opaque;

    public DigestChallenge2(string arg_Challenge, string arg_Username, string arg_Password)
    {
        // Realm and nonce are read as the text between the quotes that follow each key.
        this.Realm = ConfigParser.ExtractValue(arg_Challenge, "realm=", new char[] { '"' }, new char[] { '"' });
        this.Nonce = ConfigParser.ExtractValue(arg_Challenge, "nonce=", new char[] { '"' }, new char[] { '"' });
        if (arg_Challenge.Contains("qop"))
        {
            // Qop is read only when the challenge mentions it, and ends at a closing quote or a
            // comma; otherwise it stays null.
            this.Qop = ConfigParser.ExtractValue(arg_Challenge, "qop=", new char[] { '"' }, new char[] { '"', ',' });
        }
        this.Username = arg_Username;
        this.Password = arg_Password;
    }
}
