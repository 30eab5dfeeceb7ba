/*
 * Parses the replies of an RTSP exchange for an MPEG-4 stream into the fields inherited from
 * RtspParameters. ParseDescribe turns line ends in the SDP into '%' and narrows the text to the
 * video media section to read the payload type, track, control and hex config. Then, depending on
 * StreamType, it moves on to the audio and metadata sections, sets the Tracks flags and derives
 * ResolvedStreamType from them. The three setup parsers each read one SETUP reply for interleaved
 * channels or client ports and, where present, RTP/RTCP port pairs, with the video one also taking
 * the session id and timeout. Each returns false when a required value is missing, while
 * non-numeric numbers still make int.Parse throw.
 */
using System;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.IO;

using System.Text.RegularExpressions;

public class Mpeg4RtspParameters : RtspParameters
{
    /// <summary>
    /// Decoded bytes of the SDP 'config' attribute; set only by ParseDescribe when UseConfig is
    /// true and a config value is found, otherwise left as it was.
    /// </summary>
    public byte[] ConfigData = null;
    public Mpeg4RtspParameters()
    {
        
    }
    public override bool ParseDescribe(string response, bool flag)
    {
        string sdp = (string)response.Clone();
        // Each CR and LF becomes '%', so a CRLF line end turns into '%%' and the lookups below can
        // use '%' as their end-of-line terminator.
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");
        string videoPayload;
        string audioPayload;
        string metadataPayload;
        // Content-Base is read from the full reply before sdp is narrowed to the video section
        // below, where it would no longer be found.
        string contentBase = StringParser.GetFieldValue(sdp, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        // Base URL:
        if (!(string.IsNullOrEmpty(contentBase)))
            ContentBase = contentBase;

        // \s? allows at most one whitespace character on each side of '=', so both 'm=video' and
        // 'm = video' match.
        Regex regex = new Regex(@"m\s?=\s?video");
        System.Text.RegularExpressions.Match match = regex.Match(sdp);
        // From here on, every lookup in this method runs on the narrowed text returned for the
        // video media line, not on the whole reply.
        sdp = StringParser.GetFieldValue(sdp, match.Value, new char[] { ' ' }, new char[0]);

        this.VideoPayloadLabel = StringParser.GetFieldValue(sdp, "0", new char[] { ' ' }, new char[] { ' ' });

        videoPayload = StringParser.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        // A missing payload number fails the whole DESCRIBE parse before any track flags are
        // touched.
        if (!string.IsNullOrEmpty(videoPayload))
            VideoPayloadType = int.Parse(videoPayload);
        else
            return false;
        // Video track:
        if ((ParseTrackIds))
            VideoTrackId = "track" + StringParser.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        // Video control parameter:
        VideoControl = StringParser.GetFieldValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
        // Only control values containing 'rtsp' are kept, so a relative value such as 'trackID=1'
        // is cleared to empty.
        VideoControl = (VideoControl.Contains("rtsp") ? VideoControl : "");
        // If MPEG4 format, get configuration string:
        if (UseConfig)
        {
            string config = StringParser.GetFieldValue(sdp, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
            // A missing config fails the parse when UseConfig is set, leaving ConfigData and the
            // track flags from any earlier call unchanged.
            if ((config == string.Empty))
                return false;

            // Upper-casing lets lowercase hex digits hit the 'A' to 'F' cases below.
            config = config.ToUpper();
            byte[] configBytes;
            // One nibble per character; a character outside 0-9 and A-F matches no case and keeps
            // the array's default of 0.
            byte[] nibbles = new byte[config.Length];
            for (int i = 0; i < config.Length; i++)
            {
                switch (config.Substring(i, 1))
                {
                    case "0":
                        {
                            nibbles[i] = 0;
                            break;
                        }

                    case "1":
                        {
                            nibbles[i] = 1;
                            break;
                        }

                    case "2":
                        {
                            nibbles[i] = 2;
                            break;
                        }

                    case "3":
                        {
                            nibbles[i] = 3;
                            break;
                        }

                    case "4":
                        {
                            nibbles[i] = 4;
                            break;
                        }

                    case "5":
                        {
                            nibbles[i] = 5;
                            break;
                        }

                    case "6":
                        {
                            nibbles[i] = 6;
                            break;
                        }

                    case "7":
                        {
                            nibbles[i] = 7;
                            break;
                        }

                    case "8":
                        {
                            nibbles[i] = 8;
                            break;
                        }

                    case "9":
                        {
                            nibbles[i] = 9;
                            break;
                        }

                    case "A":
                        {
                            nibbles[i] = 10;
                            break;
                        }

                    case "B":
                        {
                            nibbles[i] = 11;
                            break;
                        }

                    case "C":
                        {
                            nibbles[i] = 12;
                            break;
                        }

                    case "D":
                        {
                            nibbles[i] = 13;
                            break;
                        }

                    case "E":
                        {
                            nibbles[i] = 14;
                            break;
                        }

                    case "F":
                        {
                            nibbles[i] = 15;
                            break;
                        }
                }
            }

            // The buffer is never shorter than 29 bytes: for config '000001B0' there are 8
            // nibbles, 4 bytes (0x00, 0x00, 0x01, 0xB0) are written and the other 25 stay zero,
            // while a longer config gets exactly Length / 2 bytes.
            configBytes = new byte[Math.Max(29, nibbles.Length / 2)];
            // Nibbles are paired high then low; with an odd count the last one is dropped, so
            // 'ABC' yields 0xAB.
            for (int j = 0; j < Math.Min(nibbles.Length / 2, configBytes.Length); j++)
                configBytes[j] = (byte)((nibbles[j * 2] * 16) + (nibbles[j * 2 + 1]));

            ConfigData = configBytes;
        }

        // Flags are reset before the audio and metadata branches below decide them.
        Tracks.Reset();

        // Проверяется финальный тип передаваемых данных:
        if ((StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly) || (StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio) || (StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata))
        {
            // С аудио:
            regex = new Regex(@"m\s?=\s?audio");
            // The audio line is searched in the already narrowed text, so it is found only after
            // the video media line.
            match = regex.Match(sdp);
            if (!string.IsNullOrEmpty(match.Value))
            {
                // Если аудио передается, то выделяется
                // трэк, порт и другие параметры в полученных данных:
                sdp = StringParser.GetFieldValue(sdp, match.Value, new char[] { ' ' }, new char[0]);
                audioPayload = StringParser.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audioPayload))
                {
                    // As with video, a non-numeric audio payload makes int.Parse throw rather than
                    // return false.
                    AudioPayloadType = int.Parse(audioPayload);
                    // Audio track:
                    if ((ParseTrackIds))
                        AudioTrackId = "track" + StringParser.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                    // Audio control parameter:
                    AudioControl = StringParser.GetFieldValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
                    AudioControl = (AudioControl.Contains("rtsp") ? AudioControl : "");

                    // Определяется тип аудио и создается соответствующее сообщение для декодера:

                    string lowerSdp = sdp.ToLower();
                    // rtpMap comes from the lowercased text, which is why every format test below
                    // compares against lowercase strings.
                    string rtpMap = StringParser.GetFieldValue(lowerSdp, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                    // AudioExtraData layout: a 4-byte int holding the character count of the
                    // format name, the name in UTF-8, then for MPEG audio the mode text and for
                    // G726 the bitrate text, neither of which has a length prefix, so their end is
                    // just the buffer end.
                    MemoryStream stream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(stream);
                    string formatName = string.Empty;
                    // The tests run in this order and the first match wins; any rtpmap not
                    // containing 'mpeg', '726' or 'amr', including an empty one, falls through to
                    // G711.
                    if (rtpMap.Contains("mpeg"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.Mp4a.ToString();
                        string mode = StringParser.GetFieldValue(lowerSdp, "mode", new char[] { ';' }, new char[] { '%' });
                        writer.Write(formatName.Length);
                        writer.Write(Encoding.UTF8.GetBytes(formatName));
                        writer.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    else if (rtpMap.Contains("726"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.G726.ToString();
                        // The bitrate is taken from the text after '726', starting at '-' and
                        // ending at '/'.
                        string bitrate = StringParser.GetFieldValue(lowerSdp, "726", new char[] { '-' }, new char[] { '/' });
                        writer.Write(formatName.Length);
                        writer.Write(Encoding.UTF8.GetBytes(formatName));
                        writer.Write(Encoding.UTF8.GetBytes(bitrate));
                    }
                    else if (rtpMap.Contains("amr"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.ARM.ToString();
                        writer.Write(formatName.Length);
                        writer.Write(Encoding.UTF8.GetBytes(formatName));
                    }
                    else
                    {
                        formatName = Basic.Deprecated.EncodingFormats.G711.ToString();
                        writer.Write(formatName.Length);
                        writer.Write(Encoding.UTF8.GetBytes(formatName));
                    }

                    // The writer has left the stream position at the end, so it is rewound before
                    // the whole content is copied out; writer and stream are closed only after the
                    // copy.
                    AudioExtraData = new byte[(int)stream.Length];
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(AudioExtraData, 0, (int)stream.Length);

                    writer.Close();
                    stream.Close();

                    // HasAudio is set only once the audio payload was found and the extra data was
                    // built.
                    Tracks.HasAudio = true;
                }
                else
                {
                    Tracks.HasAudio = false;
                    // A missing payload number and a missing audio media line end in the same
                    // logged error; parsing goes on and can still return true.
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                Tracks.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }

        // Если нужно получить дополнительные данные:
        if ((StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.MetadataOnly) || (StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata) || (StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata))
        {
            // Получение дополнительных данных:
            regex = new Regex(@"m\s?=\s?audio");
            // The text is narrowed twice more, first at the 'm=audio' match and then at the next
            // 'm=', so the payload, track and control lookups below read the section that follows.
            match = regex.Match(sdp);
            sdp = StringParser.GetFieldValue(sdp, match.Value, new char[] { ' ' }, new char[0]);
            sdp = StringParser.GetFieldValue(sdp, "m=", new char[] { ' ' }, new char[0]);
            // If the data is present in stream, type of the data is recognized,
            // and reamaining information is set for the decoder:
            metadataPayload = StringParser.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(metadataPayload))
            {
                // A non-numeric metadata payload makes int.Parse throw, as for video and audio.
                MetadataPayloadType = int.Parse(metadataPayload);
                // Metadata track:
                if ((ParseTrackIds))
                    MetadataTrackId = "track" + StringParser.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                // Metadata control parameter:
                MetadataControl = StringParser.GetFieldValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
                MetadataControl = (MetadataControl.Contains("rtsp") ? MetadataControl : "");
                // HasMetadata is set only when a payload number was found; control and track
                // values are taken as they come.
                Tracks.HasMetadata = true;
            }
            else
            {
                Tracks.HasMetadata = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        // VideoOnly clears both flags explicitly, since neither branch above runs for it.
        if (StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly)
        {
            Tracks.HasAudio = false;
            Tracks.HasMetadata = false;
        }

        // Тип передачи определяется в соответствии с булевыми флагами:
        if ((Tracks.HasMetadata) && (Tracks.HasAudio))
            ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
        else if ((Tracks.HasMetadata) && !(Tracks.HasAudio))
            ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
        else if (!(Tracks.HasMetadata) && (Tracks.HasAudio))
            ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        else if (!(Tracks.HasMetadata) && !(Tracks.HasAudio))
            ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;

        // Returns true whenever the video section gave a payload (and a config when UseConfig is
        // set), even if requested audio or metadata were absent. For example, a VideoAndAudio
        // request whose SDP has no audio line resolves to VideoOnly.
        return true;
    }
    public override bool ParseVideoSetup(string response, bool flag)
    {
        // Without a timeout parameter the session timeout defaults to 15 seconds; a present but
        // non-numeric value makes int.Parse throw.
        string timeout = StringParser.GetFieldValue(response, "timeout", new char[] { '=' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(timeout))
        {
            TimeoutSeconds = 15;
        }
        else
        {
            TimeoutSeconds = int.Parse(timeout);
        }

        // A reply without a Session value fails the parse, after TimeoutSeconds has already been
        // set.
        SessionId = StringParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        // Interleaved channel numbers take precedence; only when none are given are the
        // client_port values used, so these fields hold channels in one case and port numbers in
        // the other.
        AudioInterleavedStart = StringParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(AudioInterleavedStart))
        {
            AudioInterleavedStart = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.AudioInterleavedStart))
            {
                return false;
            }
        }

        // The end value is the text after the '-' of the range, running up to ';' or a line end.
        AudioInterleavedEnd = StringParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(AudioInterleavedEnd))
        {
            AudioInterleavedEnd = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.AudioInterleavedEnd))
            {
                return false;
            }
        }

        // Port numbers are optional: a missing one leaves the earlier value in place and does not
        // fail the parse.
        string value = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
            ClientRtpPort = int.Parse(value);

        value = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
            ClientRtcpPort = int.Parse(value);

        value = StringParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
            ServerRtpPort = int.Parse(value);

        value = StringParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
            ServerRtcpPort = int.Parse(value);

        return true;
    }
    /// <summary>
    /// Follows the same interleaved-then-client_port fallback as ParseVideoSetup but reads no
    /// session or timeout, and stores the port pairs in the Audio* port fields.
    /// </summary>
    public override bool ParseAudioSetup(string response, bool flag)
    {
        VideoInterleavedStart = StringParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(VideoInterleavedStart))
        {
            VideoInterleavedStart = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.VideoInterleavedStart))
            {
                return false;
            }
        }

        VideoInterleavedEnd = StringParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(VideoInterleavedEnd))
        {
            VideoInterleavedEnd = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.VideoInterleavedEnd))
            {
                return false;
            }
        }

        // As above, each port is set only when present and a missing one never fails the parse.
        string value = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
            AudioClientRtpPort = int.Parse(value);

        value = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
            this.AudioClientRtcpPort = int.Parse(value);

        value = StringParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
            this.AudioServerRtpPort = int.Parse(value);

        value = StringParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
            AudioServerRtcpPort = int.Parse(value);
        return true;
    }
    /// <summary>
    /// Reads only the channel or client-port range for the metadata track, using the same fallback;
    /// no port numbers are stored.
    /// </summary>
    public override bool ParseMetadataSetup(string response, bool flag)
    {
        MetadataInterleavedStart = StringParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(MetadataInterleavedStart))
        {
            MetadataInterleavedStart = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.MetadataInterleavedStart))
            {
                return false;
            }
        }

        MetadataInterleavedEnd = StringParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(MetadataInterleavedEnd))
        {
            MetadataInterleavedEnd = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.MetadataInterleavedEnd))
            {
                return false;
            }
        }
        return true;
    }
}
