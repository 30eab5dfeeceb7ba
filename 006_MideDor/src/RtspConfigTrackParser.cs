/*
 * Reads RTSP reply text into fields of StreamSessionBase. ExecuteCommand parses the session
 * description: the video payload type, track path and a hex "config" value decoded into
 * ConfigBytes. When audio is wanted, it also takes the audio payload type and track, and builds a
 * codec descriptor in Payload. ExpectResponse and ReadResponse parse the Session and Transport
 * headers of two replies into separate sets of fields, failing when the session or channel/port
 * pair is absent. A missing video payload type or config value makes ExecuteCommand return false
 * before any audio fields are set.
 */
using System;
using System.Text;

using System.Net.Sockets;

/// <summary>
/// Parses the session description (with the video decoder config) and transport headers of RTSP responses
/// </summary>
public class RtspConfigTrackParser : StreamSessionBase
{
    /// <summary>
    /// Decoded bytes of the description's hex config value, at least 29 bytes long with unused
    /// bytes left zero.
    /// </summary>
    public byte[] ConfigBytes;
    
    public RtspConfigTrackParser() : base() { }

    public override bool ExecuteCommand(string data, bool content)
    {
        // Turning CR and LF into '%' gives every line end one marker, which the later lookups use
        // as an end character.
        data = data.Replace("\r", "%"); data = data.Replace("\n", "%");
        string sdp = data;
        // data now holds only the text found for "video", so the video lookups that follow run on
        // that narrowed text, while sdp keeps the full description.
        data = Analyzer.GetFieldValue(data, "video", new char[] { ' ' }, new char[0]);
        string payload = Analyzer.GetFieldValue(data, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        
        // int.Parse throws FormatException if the text after RTP/AVP is not numeric.
        if (!string.IsNullOrEmpty(payload)) PayloadTypeVideo = int.Parse(payload);
        else return false;
        Path = "track" + Analyzer.GetFieldValue(data, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        // Without a config value the method fails, so a description lacking it never reaches audio
        // parsing.
        string configval= Analyzer.GetFieldValue(data, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t'});

        if (configval == string.Empty)
            return false;

        // Upper-casing lets lowercase hex digits match the cases below.
        configval = configval.ToUpper();
        byte[] codec = new byte[configval.Length];
        for (int i = 0; i < configval.Length; i++)
        {
            // Any character that is not a hex digit matches no case and leaves its nibble at 0.
            switch (configval.Substring(i, 1))
            {
                case "0": codec[i] = 0; break;
                case "1": codec[i] = 1; break;
                case "2": codec[i] = 2; break;
                case "3": codec[i] = 3; break;
                case "4": codec[i] = 4; break;
                case "5": codec[i] = 5; break;
                case "6": codec[i] = 6; break;
                case "7": codec[i] = 7; break;
                case "8": codec[i] = 8; break;
                case "9": codec[i] = 9; break;
                case "A": codec[i] = 10; break;
                case "B": codec[i] = 11; break;
                case "C": codec[i] = 12; break;
                case "D": codec[i] = 13; break;
                case "E": codec[i] = 14; break;
                case "F": codec[i] = 15; break;
            }
        }
        // Example: config "0A1F" gives nibbles 0, 10, 1, 15 and bytes 10 and 31, followed by 27
        // zero bytes up to length 29.
        byte[] info = new byte[Math.Max(29, codec.Length / 2)];
        // Each byte is high nibble × 16 + low nibble; an odd final digit has no partner and is
        // ignored.
        for (int i = 0; i < Math.Min(codec.Length / 2, info.Length); i++) info[i] = (byte)((codec[i * 2]) * 16 + codec[i * 2 + 1]);
        ConfigBytes = info;


        /* АУДИОДЕКОДЕР */
        if (this.PrimaryStreamType == MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.AudioOnly || this.PrimaryStreamType == MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
        {
            // The audio search runs on the whole description, so the audio part is found whether
            // it is placed before or after the video part.
            data = Analyzer.GetFieldValue(sdp, "audio", new char[] { ' ' }, new char[0]);

            payload = Analyzer.GetFieldValue(data, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            // An audio part without a payload type only logs an error and marks the session
            // VideoOnly; the method still returns true.
            if (!string.IsNullOrEmpty(payload))
            {
                this.PayloadTypeAudio = int.Parse(payload);
                // The audio track name goes into Query, which mirrors how Path holds the video
                // track.
                this.Query = "track" + Analyzer.GetFieldValue(data, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                // The rtpmap text picks the codec by substring in a fixed order: "mpeg", then
                // "726", then "AMR", and anything else falls back to PCMU.
                var rtpmap = Analyzer.GetFieldValue(data, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                // Payload layout: a 4-byte little-endian name length from BinaryWriter.Write(int),
                // then the ASCII name, then for MPEG4 and G726 the mode or rate text with no
                // length prefix.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(stream);
                string codec_1 = string.Empty;

                if (rtpmap.Contains("mpeg"))
                {
                    codec_1 = Basic.Deprecated.EncodingFormats.MPEG4_GENERIC.ToString();
                    string mode = Analyzer.GetFieldValue(data, "mode", new char[] { ';' }, new char[] { '%' });
                    bw.Write(codec_1.Length);
                    bw.Write(Encoding.ASCII.GetBytes(codec_1));
                    // The mode text runs to the end of Payload, so a reader finds its length as
                    // the total minus 4 minus the name length.
                    bw.Write(Encoding.ASCII.GetBytes(mode));
                }
                else if (rtpmap.Contains("726"))
                {
                    codec_1 = Basic.Deprecated.EncodingFormats.G726.ToString();
                    string rate = Analyzer.GetFieldValue(data, "726", new char[] { '-' }, new char[] { '/' });
                    bw.Write(codec_1.Length);
                    bw.Write(Encoding.ASCII.GetBytes(codec_1));
                    bw.Write(Encoding.ASCII.GetBytes(rate));
                }
                else if (rtpmap.Contains("AMR"))
                {
                    codec_1 = Basic.Deprecated.EncodingFormats.AMR.ToString();
                    bw.Write(codec_1.Length);
                    bw.Write(Encoding.ASCII.GetBytes(codec_1));
                }
                else
                {
                    codec_1 = Basic.Deprecated.EncodingFormats.PCMU.ToString();
                    bw.Write(codec_1.Length);
                    bw.Write(Encoding.ASCII.GetBytes(codec_1));
                }
                // The whole stream is copied into Payload before the writer and stream are closed.
                this.Payload = new byte[stream.Length];
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                stream.Read(this.Payload, 0, (int)stream.Length);
                bw.Close();
                stream.Close();
                // Reaching here means an audio track was parsed, so the secondary type becomes
                // VideoAndAudio whatever the primary type was.
                this.SecondaryStreamType = MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
            }
            else
            {
                this.SecondaryStreamType = MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else this.SecondaryStreamType = MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoOnly;
        return true;
    }

    /// <summary>
    /// Parses a SETUP-style reply into Boundary, Host, UserName and four port fields. It fails only
    /// when Session is missing or neither interleaved nor client_port yields both numbers.
    /// </summary>
    public override bool ExpectResponse(string data, bool content)
    {
        // The session value is taken up to ';', so a ";timeout=..." suffix is cut off.
        this.Boundary = Analyzer.GetFieldValue(data, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.Boundary)) return false;

        // Interleaved channels are preferred; client_port is the fallback for RTP over UDP.
        this.Host = Analyzer.GetFieldValue(data, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.Host))
        {
            this.Host = Analyzer.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.Host)) return false;
        }

        this.UserName = Analyzer.GetFieldValue(data, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.UserName))
        {
            this.UserName = Analyzer.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.UserName)) return false;
        }

        // These four lookups are optional and keep earlier values when absent. For
        // "client_port=5000-5001;server_port=6970-6971", ClientRtpPort, Height, FrameRate and
        // VideoPort would become 5000, 5001, 6970 and 6971.
        string value = Analyzer.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value)) ClientRtpPort = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value)) Height = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value)) FrameRate = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value)) VideoPort = int.Parse(value);

        return true;

    }

    /// <summary>
    /// Same header parsing as ExpectResponse, but into Realm, AuthToken, AudioPort, Channel,
    /// Bitrate and SessionId, and without the Session check, so one reply can fill each set.
    /// </summary>
    public override bool ReadResponse(string data, bool content)
    {
        this.Realm = Analyzer.GetFieldValue(data, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.Realm))
        {
            this.Realm = Analyzer.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.Realm)) return false;
        }

        this.AuthToken = Analyzer.GetFieldValue(data, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.AuthToken))
        {
            this.AuthToken = Analyzer.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.AuthToken)) return false;
        }

        // As above, each optional value is parsed only when present, and int.Parse throws on
        // non-numeric text.
        string value = Analyzer.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value)) AudioPort = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value)) Channel = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value)) Bitrate = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value)) SessionId = int.Parse(value);
        return true;
    }



}
