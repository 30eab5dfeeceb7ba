/*
 * Parses an RTSP server's replies into the session fields inherited from the base class. The
 * DESCRIBE reply is handled section by section: first video, then audio, then metadata, each found
 * by its media line. Each section yields a payload type, a track id, a control URL and a decoder
 * configuration. A SETUP or transport reply is read for Transport header values: the session id,
 * the timeout, the channel pair and the client and server ports. ParseSessionDescription needs
 * MediaStreams to be assigned beforehand, and it reads RequestedStreamType, UseTrackIdControl and
 * HasConfigField. Every method reports failure with false rather than an exception, except where
 * int.Parse meets non-numeric text.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public class RtspResponseParser : RtspParserBase3
{
    /// <summary>
    /// Конфигурация декодера из параметра config описания сессии
    /// </summary>
    public byte[] ConfigBlob;

    /// <summary>
    /// Returns false when the video section has no RTP/AVP payload, or when HasConfigField is set
    /// and no config value is found. Otherwise it returns true after setting NegotiatedStreamType
    /// from the audio and metadata flags.
    /// </summary>
    public override bool ParseSessionDescription(string response, bool forHttp)
    {
        string description = (string)response.Clone();
        // CR and LF both become '%', so '%' serves as the single end-of-line marker for every
        // lookup below. A "\r\n" line break turns into "%%".
        description = description.Replace("\r", "%");
        description = description.Replace("\n", "%");
        string videoPayload, audioPayload, metadataPayload;
        string contentBase = ConfigParser.ExtractValue(description, "Content-Base", new[] { ':', ' ' }, new[] { '%' }).Trim();
        // ContentBase is only overwritten by a non-empty value, so a value set earlier survives a
        // reply without Content-Base.
        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBase = contentBase;
        }
        // The regex allows one optional space on each side of '=', so both "m=video" and "m =
        // video" match. The description is then cut to the text after the video media line, and
        // all later searches start from there.
        Regex rxm = new Regex(@"m\s?=\s?video");
        Match vm = rxm.Match(description);
        description = ConfigParser.ExtractValue(description, vm.Value, new[] { ' ' }, new char[0]);
        // The key here is the string "0", so VideoPayloadNumber is the space-delimited text after
        // the first "0" in the video section.
        VideoPayloadNumber = ConfigParser.ExtractValue(description, (0).ToString(), new[] { ' ' }, new[] { ' ' });
        // For "m=video 0 RTP/AVP 96%" this yields "96". The value stops at '%', '?' or a space, so
        // only the first listed payload type is taken.
        videoPayload = ConfigParser.ExtractValue(description, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(videoPayload))
            VideoPayloadType = int.Parse(videoPayload);
        else
            return false;
        //Another workaround
        if (UseTrackIdControl)
        {
            // The 'k' of "track" is used as the start delimiter, so "a=control:trackID=1%" yields
            // "ID=1" and the id becomes "trackID=1". An empty result leaves just "track", which
            // triggers the videoID= form below.
            VideoTrackId = "track" + ConfigParser.ExtractValue(description, "trac", new[] { 'k' }, new[] { '%', '?' });
            if (VideoTrackId == "track") //no match
                VideoTrackId = @"videoID=" + ConfigParser.ExtractValue(description, "videoID", new[] { '=' }, new[] { '%', '?' });
        }


        VideoControlUrl = ConfigParser.ExtractValue(description, "control", new[] { ':' }, new[] { '%' });
        // Only absolute control URLs, meaning text containing "rtsp", are kept. A relative value
        // such as "trackID=1" leaves VideoControlUrl empty.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : ""; //avoid mess
        if (HasConfigField)
        {
            string config = ConfigParser.ExtractValue(description, "config", new[] { '=' }, new[] { ';', '%', '.', ',', ' ', '\t' });
            // This return happens before MediaStreams.Reset, so the stream flags and the
            // negotiated type from any earlier call stay as they were.
            if (config == string.Empty)
            {
                return false;
            }
            //detach conf config
            config = config.ToUpper();
            byte[] nibbles = new byte[(config.Length)];
            for (int i = 0; i < config.Length; i++)
            {
                switch (config.Substring(i, 1))
                {
                    case "0":
                        nibbles[i] = 0x0;
                        break;
                    case "1":
                        nibbles[i] = 0x1;
                        break;
                    case "2":
                        nibbles[i] = 0x2;
                        break;
                    case "3":
                        nibbles[i] = 0x3;
                        break;
                    case "4":
                        nibbles[i] = 0x4;
                        break;
                    case "5":
                        nibbles[i] = 0x5;
                        break;
                    case "6":
                        nibbles[i] = 0x6;
                        break;
                    case "7":
                        nibbles[i] = 0x7;
                        break;
                    case "8":
                        nibbles[i] = 0x8;
                        break;
                    case "9":
                        nibbles[i] = 0x9;
                        break;
                    case "A":
                        nibbles[i] = 0xA;
                        break;
                    case "B":
                        nibbles[i] = 0xB;
                        break;
                    case "C":
                        nibbles[i] = 0xC;
                        break;
                    case "D":
                        nibbles[i] = 0xD;
                        break;
                    case "E":
                        nibbles[i] = 0xE;
                        break;
                    case "F":
                        nibbles[i] = 0xF;
                        break;
                }

            }

            // The buffer is at least 29 bytes long, so shorter configs are zero-padded. An odd
            // final nibble is dropped by the integer division. For example, "1210" gives nibbles
            // 1,2,1,0 and bytes 0x12, 0x10, followed by 27 zeros.
            byte[] configBytes = new byte[Math.Max(29, (nibbles.Length / 2))];
            for (int i = 0; i < Math.Min((nibbles.Length / 2), configBytes.Length); i++)
            {
                // Each pair of nibbles forms one byte: high nibble times 16 plus low nibble, so 1
                // and 2 give 0x12.
                configBytes[i] = (byte)((nibbles[(i * 2)] * 0x10) + nibbles[(i * 2) + 1]);

            }
            ConfigBlob = configBytes;
        }
        // The audio and metadata flags are reset here and then rebuilt below. A null MediaStreams
        // fails at this point.
        MediaStreams.Reset();


        if ((RequestedStreamType == RtspStreamType.AudioOnly)
            || (RequestedStreamType == RtspStreamType.VideoAndAudio)
            || (RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata))
        {
            rxm = new Regex(@"m\s?=\s?audio");
            vm = rxm.Match(description);
            if (!string.IsNullOrEmpty(vm.Value))
            {
                // The description is narrowed again, to the text after the audio media line. The
                // metadata search below therefore starts from the audio section when one was
                // found.
                description = ConfigParser.ExtractValue(description, vm.Value, new[] { ' ' }, new char[0]);
                audioPayload = ConfigParser.ExtractValue(description, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audioPayload))
                {
                    AudioPayloadType = int.Parse(audioPayload);
                    if (UseTrackIdControl)
                    {
                        AudioTrackId = "track" + ConfigParser.ExtractValue(description, "trac", new[] { 'k' }, new[] { '%', '?' });
                        if (AudioTrackId == "track") //no match
                            AudioTrackId = @"audioID=" + ConfigParser.ExtractValue(description, "audioID", new[] { '=' }, new[] { '%', '?' });
                    }
                    AudioControlUrl = ConfigParser.ExtractValue(description, "control", new[] { ':' }, new[] { '%' });
                    AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                    string lowered = description.ToLower();
                    // On the lower-cased text, "a=rtpmap:97 mpeg4-generic/16000" yields
                    // "mpeg4-generic". That name selects the branch below.
                    string rtpmap = ConfigParser.ExtractValue(lowered, "rtpmap", new[] { ' ' }, new[] { '/' });

                    //формат аудио в виде байтов
                    MemoryStream stream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(stream);
                    string formatName = string.Empty;
                    if (rtpmap.Contains("mpeg"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.MPEG4_GENERIC.ToString();
                        var mode = ConfigParser.ExtractValue(lowered, "mode", new[] { ';' }, new[] { '%' });
                        writer.Write(formatName.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                    }
                    else if (rtpmap.Contains("726"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.G726_16.ToString();
                        // "g726-16/8000" gives "16", the text between '-' and '/'. That text is
                        // appended after the format name.
                        var bitrate = ConfigParser.ExtractValue(lowered, "726", new[] { '-' }, new[] { '/' });
                        writer.Write(formatName.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(bitrate));
                    }
                    else if (rtpmap.Contains("amr"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.AMR.ToString();
                        writer.Write(formatName.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                    }
                    else
                    {
                        // Any other rtpmap, including an empty one, is recorded as PCMU.
                        formatName = Basic.Deprecated.EncodingFormats.PCMU.ToString();
                        writer.Write(formatName.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                    }
                    // The bytes written so far are copied out in one read after rewinding to the
                    // start of the stream.
                    AudioDecoderConfig = new byte[stream.Length];
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(AudioDecoderConfig, 0, (int)stream.Length);
                    writer.Close();
                    stream.Close();
                    MediaStreams.HasAudio = true;
                }
                else
                {
                    // A missing audio payload only clears HasAudio and logs a warning. Parsing
                    // continues and the method can still return true.
                    MediaStreams.HasAudio = false;
                    Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                MediaStreams.HasAudio = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        if ((RequestedStreamType == RtspStreamType.MetadataOnly)
            || (RequestedStreamType == RtspStreamType.VideoAndMetadata)
            || (RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata))
        {
            // This looks for the audio media line again, in the text that may already be narrowed,
            // then moves to the next "m=" line. That next section's RTP/AVP value is taken as the
            // metadata payload.
            rxm = new Regex(@"m\s?=\s?audio");
            vm = rxm.Match(description);
            description = ConfigParser.ExtractValue(description, vm.Value, new[] { ' ' }, new char[0]);
            description = ConfigParser.ExtractValue(description, "m=", new[] { ' ' }, new char[0]);
            metadataPayload = ConfigParser.ExtractValue(description, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(metadataPayload))
            {
                MetadataPayloadType = int.Parse(metadataPayload);
                //another another workaround
                if (UseTrackIdControl)
                {
                    // Unlike video and audio, there is no fallback here: if no "trac" text is
                    // found, MetadataTrackId stays as plain "track".
                    MetadataTrackId = "track" + ConfigParser.ExtractValue(description, "trac", new[] { 'k' }, new[] { '%', '?' });
                }
                MetadataControlUrl = ConfigParser.ExtractValue(description, "control", new[] { ':' }, new[] { '%' });
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                MediaStreams.HasMetadata = true;
            }
            else
            {
                MediaStreams.HasMetadata = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }

        }
        if (RequestedStreamType == RtspStreamType.VideoOnly)
        {
            MediaStreams.HasAudio = false;
            MediaStreams.HasMetadata = false;
        }
        //фиксация типа сессии
        if (MediaStreams.HasMetadata && MediaStreams.HasAudio)
        {
            NegotiatedStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (MediaStreams.HasMetadata && !MediaStreams.HasAudio)
        {
            NegotiatedStreamType = RtspStreamType.VideoAndMetadata;
        }
        else if (!MediaStreams.HasMetadata && MediaStreams.HasAudio)
        {
            NegotiatedStreamType = RtspStreamType.VideoAndAudio;
        }
        else if (!MediaStreams.HasMetadata && !MediaStreams.HasAudio)
        {
            NegotiatedStreamType = RtspStreamType.VideoOnly;
        }
        return true;

    }

    /// <summary>
    /// Returns false when there is no Session value, or when neither interleaved nor client_port
    /// gives both halves of the channel pair. The timeout is set before either check.
    /// </summary>
    public override bool ParseSetupResponse(string response, bool forHttp)
    {
        string timeout = ConfigParser.ExtractValue(response, "timeout", new[] { '=' }, new char[0]);
        if (String.IsNullOrEmpty(timeout))
        {
            // If the reply has no timeout value, 15 seconds is used.
            SessionTimeoutSeconds = 15;
        }
        else
        {
            SessionTimeoutSeconds = int.Parse(timeout);
        }
        // The value ends at ';' or at the line end, so "Session: 12345678;timeout=60" keeps the
        // timeout suffix out of SessionId.
        SessionId = ConfigParser.ExtractValue(response, "Session", new[] { ':' }, new[] { ';', '\n', '\r' }); 
        if (String.IsNullOrEmpty(SessionId))
        {
            return false;
        }
        // With "interleaved=0-1;" the RTP channel is "0" and the RTCP channel below is "1". For
        // UDP replies, the client_port pair fills both strings instead.
        SessionRtpChannel = ConfigParser.ExtractValue(response, "interleaved", new[] { '=' }, new[] { '-' });
        if (String.IsNullOrEmpty(SessionRtpChannel))
        {
            SessionRtpChannel = ConfigParser.ExtractValue(response, "client_port", new[] { '=' }, new[] { '-' });
            if (String.IsNullOrEmpty(SessionRtpChannel)) //IP моды, например
            {
                return false;
            } 
        }
        SessionRtcpChannel = ConfigParser.ExtractValue(response, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(SessionRtcpChannel))
        {
            SessionRtcpChannel = ConfigParser.ExtractValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(SessionRtcpChannel)) //IP моды, например
            {
                return false;
            }

        }
        // Each port is parsed only when present, so an absent port keeps its previous value.
        // "client_port=5000-5001;server_port=6970-6971" sets 5000, 5001, 6970 and 6971 in that
        // order.
        string port = ConfigParser.ExtractValue(response, "client_port", new[] { '=' }, new[] { '-' });
        if (!string.IsNullOrEmpty(port))
        {
            SessionClientRtpPort = int.Parse(port);
        }
        port = ConfigParser.ExtractValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port))
        {
            SessionClientRtcpPort = int.Parse(port);
        }
        port = ConfigParser.ExtractValue(response, "server_port", new[] { '=' }, new[] { '-' });
        if (!string.IsNullOrEmpty(port))
        {
            SessionServerRtpPort = int.Parse(port);
        }
        port = ConfigParser.ExtractValue(response, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port))
        {
            SessionServerRtcpPort = int.Parse(port);
        }
        return true;
    }

    /// <summary>
    /// Uses the same channel and port logic as ParseSetupResponse, but stores the results in the
    /// TransportRtpChannel, TransportRtcpChannel and TransportClient/Server port fields. No session
    /// id or timeout is read.
    /// </summary>
    public override bool ParseInterleavedChannels(string response, bool forHttp)
    {
        TransportRtpChannel = ConfigParser.ExtractValue(response, "interleaved", new[] { '=' }, new[] { '-' });
        if (String.IsNullOrEmpty(TransportRtpChannel))
        {
            TransportRtpChannel = ConfigParser.ExtractValue(response, "client_port", new[] { '=' }, new[] { '-' });
            if (String.IsNullOrEmpty(TransportRtpChannel)) //IP моды, например
            {
                return false;
            }
        }
        TransportRtcpChannel = ConfigParser.ExtractValue(response, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(TransportRtcpChannel))
        {
            TransportRtcpChannel = ConfigParser.ExtractValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(TransportRtcpChannel)) //IP моды, например
            {
                return false;
            }
        }
        string port = ConfigParser.ExtractValue(response, "client_port", new[] { '=' }, new[] { '-' });
        if (!string.IsNullOrEmpty(port))
        {
            TransportClientRtpPort = int.Parse(port);
        }
        port = ConfigParser.ExtractValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port))
        {
            TransportClientRtcpPort = int.Parse(port);
        }
        port = ConfigParser.ExtractValue(response, "server_port", new[] { '=' }, new[] { '-' });
        if (!string.IsNullOrEmpty(port))
        {
            TransportServerRtpPort = int.Parse(port);
        }
        port = ConfigParser.ExtractValue(response, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port))
        {
            TransportServerRtcpPort = int.Parse(port);
        }
        return true;
    }

    /// <summary>
    /// Fills only InterleavedRtpChannel and InterleavedRtcpChannel, using the same
    /// interleaved-then-client_port lookup. No ports are parsed.
    /// </summary>
    public override bool ParseTransportChannels(string response, bool forHttp)
    { 
        InterleavedRtpChannel = ConfigParser.ExtractValue(response, "interleaved", new[] { '=' }, new[] { '-' });
        if (String.IsNullOrEmpty(InterleavedRtpChannel))
        {
            // When there is no interleaved value, the first client_port number is used as the
            // channel string instead.
            InterleavedRtpChannel = ConfigParser.ExtractValue(response, "client_port", new[] { '=' }, new[] { '-' });
            if (String.IsNullOrEmpty(InterleavedRtpChannel)) //IP моды, например
            {
                return false;
            }
        }
        InterleavedRtcpChannel = ConfigParser.ExtractValue(response, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(InterleavedRtcpChannel))
        {
            InterleavedRtcpChannel = ConfigParser.ExtractValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(InterleavedRtcpChannel)) //IP моды, например
            {
                return false;
            }
        }
        return true;
    }


}
