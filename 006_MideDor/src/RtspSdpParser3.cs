/*
 * Parses RTSP responses into the session fields inherited from RtspClientBase5. ParseSdp flattens
 * line breaks and narrows the text to the video media section, then reads its payload type, track
 * and control URL. It can also decode a hex audio config, then reads the audio and metadata
 * sections that StreamType asks for and derives ResultStreamType from what it found. The three
 * Transport parsers read a channel pair from interleaved= or, failing that, client_port=, and two
 * of them also read port numbers. Each writes its own group of fields, so the method called
 * decides where the values land. Every parser returns false when a required value is missing and
 * may leave fields it already wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Timers;
using System.Text;
using System.Text.RegularExpressions;
using MideDor.DevCon.Obdalix.Basic.RTP.Core;
using Basic;
using Basic.Deprecated;

public class RtspSdpParser3 : RtspClientBase5
{
    /// <summary>
    /// Decoded bytes of the SDP config attribute, zero-padded to at least 29 bytes; replaced on
    /// each ParseSdp call when ParseAudioConfig is set.
    /// </summary>
    public byte[] AudioConfig;

    public RtspSdpParser3()
    {

    }

    //------------------------------------------------------------------------------
    public override bool ParseSdp(string b, bool c)
    {
        // Both CR and LF become '%', so every line end is a single delimiter that the
        // end-character lists below can stop at; a CRLF turns into "%%".
        string e = (string)b.Clone();
        e = e.Replace("\r", "%");
        e = e.Replace("\n", "%");

        string f, m;
        string p;
        f = ConfigParser.ExtractValue(e, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        // ContentBase is overwritten only when the header is present, so an earlier value survives
        // an SDP without it.
        if (!string.IsNullOrEmpty(f))
        {
            ContentBase = f;
        }

        // From here e holds only the text from the video m-line on, so every later lookup, audio
        // and metadata included, searches that narrowed text instead of the whole SDP.
        Regex regEx = new Regex(@"m\s?=\s?video");
        Match match = regEx.Match(e);
        e = ConfigParser.ExtractValue(e, match.Value, new char[] { ' ' }, new char[] { });

        FirstChannelId = ConfigParser.ExtractValue(e, "0", new char[] { ' ' }, new char[] { ' ' });
        f = ConfigParser.ExtractValue(e, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

        // A missing video payload number fails the whole parse; a non-numeric one makes int.Parse
        // throw.
        if (!string.IsNullOrEmpty(f))
        {
            VideoPayloadType = int.Parse(f);
        }
        else
        {
            return false;
        }

        if (EnableTrackPrefix == true)
        {
            // The lookup key "trac" with start character 'k' leaves the matched word out of the
            // value, so "track" is put back in front of it.
            VideoTrackControl = "track" + ConfigParser.ExtractValue(e, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        }

        VideoControlUrl = ConfigParser.ExtractValue(e, "control", new char[] { ':' }, new char[] { '%' });
        // Only absolute control URLs are kept; any value without "rtsp" in it becomes an empty
        // string.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

        if (ParseAudioConfig == true)
        {
            string config = ConfigParser.ExtractValue(e, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
            // This check runs before MediaState.Reset and the audio section, so with
            // ParseAudioConfig set, an SDP without a config attribute fails even when only video
            // is wanted.
            if (config == string.Empty)
            {
                return false;
            }

            config = config.ToUpper();
            byte[] array = new byte[config.Length];
            // Maps each upper-cased hex digit to its nibble value; any other character matches no
            // case and leaves its slot at 0.
            for (int i = 0; i < config.Length; i++)
            {
                switch (config.Substring(i, 1))
                {
                    case "0":
                        array[i] = 0; continue;
                    case "1": array[i] = 1; continue;
                    case "2": array[i] = 2; continue;
                    case "3": array[i] = 3; continue;
                    case "4": array[i] = 4; continue;
                    case "5": array[i] = 5; continue;
                    case "6": array[i] = 6; continue;
                    case "7": array[i] = 7; continue;
                    case "8": array[i] = 8; continue;
                    case "9": array[i] = 9; continue;
                    case "A": array[i] = 10; continue;
                    case "B": array[i] = 11; continue;
                    case "C": array[i] = 12; continue;
                    case "D": array[i] = 13; continue;
                    case "E": array[i] = 14; continue;
                    case "F": array[i] = 15; continue;
                }
            }

            // Packs nibble pairs, high nibble first, into at least 29 bytes, and drops an odd
            // trailing nibble. Example: config "1210" gives nibbles 1,2,1,0 and a length of
            // Math.Max(29, 2) = 29; ret[0] = 1*16+2 = 18, ret[1] = 1*16+0 = 16, and bytes 2 to 28
            // stay 0.
            byte[] ret = new byte[Math.Max(29, array.Length / 2)];
            for (int a = 0; a < Math.Min(array.Length / 2, ret.Length); a++)
            {
                ret[a] = (byte)((array[a * 2] * 16) + (array[a * 2 + 1]));
            }

            AudioConfig = ret;

        }

        // The media flags are reset before the section checks below set them.
        MediaState.Reset();

        if (StreamType == RtspStreamType.AudioOnly || StreamType == RtspStreamType.VideoAndAudio ||
            StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            regEx = new Regex(@"m\s?=\s?audio");
            match = regEx.Match(e);
            // The text is narrowed again at the audio m-line; when no audio m-line matches, m is
            // forced empty below, so HasAudio ends false.
            e = ConfigParser.ExtractValue(e, match.Value, new char[] { ' ' }, new char[] { });

            m = match.Success ? ConfigParser.ExtractValue(e, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' }) : string.Empty;

            if (!string.IsNullOrEmpty(m))
            {
                AudioPayloadType = int.Parse(m);
                if (EnableTrackPrefix == true)
                {
                    AudioTrackControl = "track" + ConfigParser.ExtractValue(e, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }
                AudioControlUrl = ConfigParser.ExtractValue(e, "control", new char[] { ':' }, new char[] { '%' });

                AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                // The codec name comes from a lower-cased copy of the rtpmap value up to '/', so
                // the matches below ignore case, while e itself keeps its case.
                string tmp = e.ToLower();
                string format = ConfigParser.ExtractValue(tmp, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                MemoryStream hhh = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(hhh);

                string frm = string.Empty;

                // Names are checked in the order mpeg, 726, amr, and any other name falls back to
                // G711Ulaw. Each branch writes a 4-byte little-endian name length and the UTF-8
                // name. For AAC and G726 it then adds the mode or bit-order text with no length
                // prefix. For example, the AAC blob starts 03 00 00 00 41 41 43.
                if (format.Contains("mpeg"))
                {
                    frm = EncodingFormats.AAC.ToString();
                    string mode = ConfigParser.ExtractValue(tmp, "mode", new char[] { ';' }, new char[] { '%' });
                    bw.Write(frm.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(frm));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                }
                else if (format.Contains("726"))
                {
                    frm = EncodingFormats.G726.ToString();
                    string order = ConfigParser.ExtractValue(tmp, "726", new char[] { '-' }, new char[] { '/' });
                    bw.Write(frm.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(frm));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(order));
                }
                else if (format.Contains("amr"))
                {
                    frm = EncodingFormats.GSMAMR.ToString();
                    bw.Write(frm.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(frm));
                }
                else
                {
                    frm = EncodingFormats.G711Ulaw.ToString();
                    bw.Write(frm.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(frm));
                }

                // The bytes are copied out before the writer and stream are closed, because
                // reading Length or data from a closed MemoryStream throws.
                AudioDecoderConfig = new byte[(int)hhh.Length];
                hhh.Seek(0, SeekOrigin.Begin);
                hhh.Read(AudioDecoderConfig, 0, (int)hhh.Length);
                bw.Close();
                hhh.Close();

                MediaState.HasAudio = true;
            }
            else
            {
                // A missing audio payload only logs a warning and leaves AudioPayloadType at its
                // previous value; the parse still succeeds.
                MediaState.HasAudio = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }

        if (StreamType == RtspStreamType.MetadataOnly || StreamType == RtspStreamType.VideoAndMetadata ||
            StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // This reuses the audio pattern, then narrows again at the next "m=" key. The metadata
            // payload, track and URL are therefore read from the media section after the audio
            // match, within e as the audio step left it.
            regEx = new Regex(@"m\s?=\s?audio");
            match = regEx.Match(e);
            e = ConfigParser.ExtractValue(e, match.Value, new char[] { ' ' }, new char[] { });

            e = ConfigParser.ExtractValue(e, "m=", new char[] { ' ' }, new char[] { });

            p = ConfigParser.ExtractValue(e, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if(!string.IsNullOrEmpty(p))
            {
                MetadataPayloadType = int.Parse(p);
                if (EnableTrackPrefix == true)
                {
                    MetadataTrackControl = "track" + ConfigParser.ExtractValue(e, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }

                MetadataControlUrl = ConfigParser.ExtractValue(e, "control", new char[] { ':' }, new char[] { '%' });

                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";
                MediaState.HasMetadata = true;
            }
            else
            {
                MediaState.HasMetadata = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        // A video-only request clears both flags whatever was parsed earlier, so the result below
        // is VideoOnly.
        if (StreamType == RtspStreamType.VideoOnly)
        {
            MediaState.HasAudio = false;
            MediaState.HasMetadata = false;
        }

        // The four branches cover every flag combination, and each result includes video, since a
        // missing video payload already returned false.
        if (MediaState.HasMetadata && MediaState.HasAudio)
        {
            ResultStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (MediaState.HasMetadata && !MediaState.HasAudio)
        {
            ResultStreamType = RtspStreamType.VideoAndMetadata;
        }
        else if (!MediaState.HasMetadata && MediaState.HasAudio)
        {
            ResultStreamType = RtspStreamType.VideoAndAudio;
        }
        else if (!MediaState.HasMetadata && !MediaState.HasAudio)
        {
            ResultStreamType = RtspStreamType.VideoOnly;
        }
        return true;
    }

    //------------------------------------------------------------------------------
    public override bool ParseSetupResponse(string b, bool c)
    {
        // Without a timeout parameter the session timeout defaults to 15 seconds.
        string f = ConfigParser.ExtractValue(b, "timeout", new char[] { '=' }, new char[] { });
        if (string.IsNullOrEmpty(f))
        {
            SessionTimeoutSeconds = 15;
        }
        else
        {
            SessionTimeoutSeconds = int.Parse(f);
        }

        SessionId = ConfigParser.ExtractValue(b, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        // A response without a Session value fails, but the timeout set above is kept.
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }


        // Interleaved TCP channels take priority over client UDP ports. For example,
        // interleaved=0-1 gives "0" here, read between '=' and '-', and "1" below, read after '-'.
        // If either value is missing in both forms, the call fails.
        SessionRtpChannel = ConfigParser.ExtractValue(b, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SessionRtpChannel))
        {
            SessionRtpChannel = ConfigParser.ExtractValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SessionRtpChannel))
            {
                return false;
            }
        }

        SessionRtcpChannel = ConfigParser.ExtractValue(b, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionRtcpChannel))
        {
            SessionRtcpChannel = ConfigParser.ExtractValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SessionRtcpChannel))
            {
                return false;
            }
        }

        // Port numbers are optional: each is parsed only when found and otherwise keeps its prior
        // value, and non-numeric text makes int.Parse throw.
        f = ConfigParser.ExtractValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(f))
        {
            SetupClientRtpPort = int.Parse(f);
        }
        f = ConfigParser.ExtractValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' }); if (!string.IsNullOrEmpty(f))
        {
            SetupClientRtcpPort = int.Parse(f);
        }

        f = ConfigParser.ExtractValue(b, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(f))
        {
            SetupServerRtpPort = int.Parse(f);
        }
        f = ConfigParser.ExtractValue(b, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' }); if (!string.IsNullOrEmpty(f))
        {
            SetupServerRtcpPort = int.Parse(f);
        }

        return true;
    }

    //------------------------------------------------------------------------------
    public override bool ParseTransportHeader(string b, bool c)
    {
        // Uses the same channel lookup as ParseSetupResponse but writes to the Transport fields,
        // with no Session or timeout handling.
        TransportRtpChannel = ConfigParser.ExtractValue(b, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(TransportRtpChannel))
        {
            TransportRtpChannel = ConfigParser.ExtractValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(TransportRtpChannel))
            {
                return false;
            }
        }

        TransportRtcpChannel = ConfigParser.ExtractValue(b, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(TransportRtcpChannel))
        {
            TransportRtcpChannel = ConfigParser.ExtractValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(TransportRtcpChannel))
            {
                return false;
            }
        }

        // Fills the unprefixed port fields and leaves the Setup ports from ParseSetupResponse
        // untouched.
        string f = ConfigParser.ExtractValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(f))
        {
            ClientRtpPort = int.Parse(f);
        }
        f = ConfigParser.ExtractValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' }); if (!string.IsNullOrEmpty(f))
        {
            ClientRtcpPort = int.Parse(f);
        }
        f = ConfigParser.ExtractValue(b, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(f))
        {
            ServerRtpPort = int.Parse(f);
        }
        f = ConfigParser.ExtractValue(b, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(f))
        {
            ServerRtcpPort = int.Parse(f);
        }

        return true;
    }

    //------------------------------------------------------------------------------
    public override bool ParseTransportChannels(string b, bool c)
    {
        // Only the channel pair is read here, into the Interleaved fields; no ports are parsed.
        InterleavedRtpChannel = ConfigParser.ExtractValue(b, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(InterleavedRtpChannel))
        {
            InterleavedRtpChannel = ConfigParser.ExtractValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(InterleavedRtpChannel))
            {
                return false;
            }
        }

        InterleavedRtcpChannel = ConfigParser.ExtractValue(b, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(InterleavedRtcpChannel))
        {
            InterleavedRtcpChannel = ConfigParser.ExtractValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(InterleavedRtcpChannel))
            {
                return false;
            }
        }

        return true;
    }
}
