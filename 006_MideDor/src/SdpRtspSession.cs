/*
 * Parses the SDP body of an RTSP DESCRIBE response and the transport headers of the SETUP
 * responses into the session fields inherited from RtspSessionBase5. ParseDescribeResponse walks
 * the SDP forward, cutting the text past each media line in turn. Video comes first and is
 * required; audio and metadata are read only when RequestedStreamType asks for them. From these
 * sections it sets payload types, track ids, control URLs, decoder config bytes and the resulting
 * StreamType. The three setup parsers each read the channel or port pairs for one media kind, and
 * every text lookup goes through ConfigParser.ExtractValue with a key and sets of start and end
 * delimiters.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Basic.Deprecated;
using MideDor.DevCon.IPc.Basic.RTP.Core;

public class SdpRtspSession : RtspSessionBase5
{
    /// <summary>
    /// Decoder configuration decoded from the hex "config" value of the video section, always at
    /// least 29 bytes long.
    /// </summary>
    public byte[] ConfigBytes;

    public SdpRtspSession() : base()
    {
    }

    public override bool ParseDescribeResponse(string response, bool option)
    {
        string sdp = (string)response.Clone();
        // Both CR and LF become '%', so every line end, including the pair in "\r\n", can be ended
        // by the single '%' delimiter used in the lookups below.
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");
        string videoPayload;
        string audioPayload;
        string metadataPayload;

        string contentBase = ConfigParser.ExtractValue(sdp, "Content-Base", new[] { ':', ' ' }, new[] { '%' }).Trim();
        // An empty result leaves any earlier ContentBase in place.
        if (!String.IsNullOrEmpty(contentBase))
        {
            ContentBase = contentBase;
        }

        Regex reg = new Regex(@"m\s?=\s?video");
        Match mat = reg.Match(sdp);
        // From here on sdp holds only the text after the video media line, so later searches see
        // the video section and whatever follows it.
        sdp = ConfigParser.ExtractValue(sdp, mat.Value, new[] { ' ' }, new char[0]);

        PayloadTypeLabel = ConfigParser.ExtractValue(sdp, "0", new[] { ' ' }, new[] { ' ' });

        // For "m=video 0 RTP/AVP 96%" this yields "96". A missing number fails the whole parse,
        // because video is required, while a non-numeric value makes Int32.Parse throw.
        videoPayload = ConfigParser.ExtractValue(sdp, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
        if (!String.IsNullOrEmpty(videoPayload))
        {
            VideoPayloadType = Int32.Parse(videoPayload);
        }
        else
        {
            return false;
        }

        if (UseTrackIdControl)
        {
            // For "a=control:trackID=1%" the text between the 'k' and the next '%' or '?' is
            // "ID=1", which gives "trackID=1".
            VideoTrackId = "track" + ConfigParser.ExtractValue(sdp, "trac", new[] { 'k' }, new[] { '%', '?' });
        }

        VideoControlUrl = ConfigParser.ExtractValue(sdp, "control", new[] { ':' }, new[] { '%' });
        // Only a value containing "rtsp" is kept as an absolute URL. A relative control such as
        // "trackID=1" leaves VideoControlUrl empty.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

        if (ParseMediaConfig)
        {
            // The value ends at ';', '%', '.', ',', space or tab. Without a config value the parse
            // fails, but only while ParseMediaConfig is on.
            string config = ConfigParser.ExtractValue(sdp, "config", new[] { '=' }, new[] { ';', '%', '.', ',', ' ', '\t' });
            if(config == String.Empty)
            {
                return false;
            }

            // Upper-casing lets the switch below handle only 0-9 and A-F. Any other character
            // leaves its nibble at 0.
            config = config.ToUpper();
            byte[] nibbles = new byte[config.Length];
            for (int j = 0; j < config.Length; j++)
            {
                switch (config.Substring(j, 1))
                {
                    case ("0"):
                        {
                            nibbles[j] = 0x00;
                            break;
                        }
                    case ("1"):
                        {
                            nibbles[j] = 0x01;
                            break;
                        }
                    case ("2"):
                        {
                            nibbles[j] = 0x02;
                            break;
                        }
                    case ("3"):
                        {
                            nibbles[j] = 0x03;
                            break;
                        }
                    case ("4"):
                        {
                            nibbles[j] = 0x04;
                            break;
                        }
                    case ("5"):
                        {
                            nibbles[j] = 0x05;
                            break;
                        }
                    case ("6"):
                        {
                            nibbles[j] = 0x06;
                            break;
                        }
                    case ("7"):
                        {
                            nibbles[j] = 0x07;
                            break;
                        }
                    case ("8"):
                        {
                            nibbles[j] = 0x08;
                            break;
                        }
                    case ("9"):
                        {
                            nibbles[j] = 0x09;
                            break;
                        }
                    case ("A"):
                        {
                            nibbles[j] = 0x0A;
                            break;
                        }
                    case ("B"):
                        {
                            nibbles[j] = 0x0B;
                            break;
                        }
                    case ("C"):
                        {
                            nibbles[j] = 0x0C;
                            break;
                        }
                    case ("D"):
                        {
                            nibbles[j] = 0x0D;
                            break;
                        }
                    case ("E"):
                        {
                            nibbles[j] = 0x0E;
                            break;
                        }
                    case ("F"):
                        {
                            nibbles[j] = 0x0F;
                            break;
                        }
                }
            }

            // The array is never shorter than 29 bytes, so a short config is padded with zeros.
            // For "0142" the nibbles 0,1,4,2 give 0x01 and 0x42, followed by 27 zero bytes. With
            // an odd number of digits the last nibble is dropped by the integer division.
            byte[] configBytes = new byte[Math.Max(29, nibbles.Length / 2)];
            for (int j = 0; j < Math.Min(nibbles.Length / 2, configBytes.Length); j++)
            {
                // The even-indexed nibble is the high half: 0x4 * 16 + 0x2 = 0x42.
                configBytes[j] = (byte)((nibbles[j * 2] * 16) + (nibbles[j * 2 + 1]));
            }
            ConfigBytes = configBytes;
        }

        // Cleared before the audio and metadata flags are set for this response.
        ChannelState.Reset();

        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            reg = new Regex(@"m\s?=\s?audio");
            mat = reg.Match(sdp);
            // The search runs on text that already starts after the video line, so an audio
            // section placed before the video section is not found.
            sdp = ConfigParser.ExtractValue(sdp, mat.Value, new[] { ' ' }, new char[0]);

            audioPayload = ConfigParser.ExtractValue(sdp, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });

            // With no payload number, the audio default payload type stays, HasAudio is false, and
            // a warning is logged that the device may not support sound.
            if (!String.IsNullOrEmpty(audioPayload))
            {
                AudioPayloadType = Int32.Parse(audioPayload);

                if (UseTrackIdControl)
                {
                    AudioTrackId = "track" + ConfigParser.ExtractValue(sdp, "trac", new[] { 'k' }, new[] { '%', '?' });
                }

                AudioControlUrl = ConfigParser.ExtractValue(sdp, "control", new[] { ':' }, new[] { '%' });
                AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                // The lower-cased copy makes the codec checks below case-insensitive, while sdp
                // itself keeps its case for the later metadata lookups.
                string lowerSdp = sdp.ToLower();
                // For "a=rtpmap:97 mpeg4-generic/16000" this yields "mpeg4-generic", the text
                // between the space and the '/'.
                string rtpmap = ConfigParser.ExtractValue(lowerSdp, "rtpmap", new[] { ' ' }, new[] { '/' });

                // RtpmapPayload layout: a 4-byte little-endian int from BinaryWriter holding
                // proto.Length, the UTF-8 bytes of the format name, then for some codecs an extra
                // UTF-8 string with no length prefix, so a reader takes it as the rest of the
                // buffer.
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                string proto = String.Empty;

                if (rtpmap.Contains("mpeg"))
                {
                    proto = EncodingFormats.MPEG2.ToString();
                    // The text after the ';' that follows "mode", up to the line end, is appended
                    // after the format name.
                    string mode = ConfigParser.ExtractValue(lowerSdp, "mode", new[] { ';' }, new[] { '%' });

                    writer.Write(proto.Length);
                    writer.Write(Encoding.UTF8.GetBytes(proto));
                    writer.Write(Encoding.UTF8.GetBytes(mode));
                }
                else if (rtpmap.Contains("726"))
                {
                    proto = EncodingFormats.G726standart.ToString();

                    // For "g726-32/8000" this yields "32", the text between '-' and '/'.
                    string sampleRate = ConfigParser.ExtractValue(lowerSdp, "726", new[] { '-' }, new[] { '/' });

                    writer.Write(proto.Length);
                    writer.Write(Encoding.UTF8.GetBytes(proto));
                    writer.Write(Encoding.UTF8.GetBytes(sampleRate));
                }
                else if (rtpmap.Contains("amr"))
                {
                    proto = EncodingFormats.AMR.ToString();

                    writer.Write(proto.Length);
                    writer.Write(Encoding.UTF8.GetBytes(proto));
                }
                else
                {
                    // Any rtpmap not matched above falls back to G711a, with no extra data after
                    // the name.
                    proto = EncodingFormats.G711a.ToString();

                    writer.Write(proto.Length);
                    writer.Write(Encoding.UTF8.GetBytes(proto));
                }

                // The bytes are copied out before the writer and stream are closed.
                RtpmapPayload = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(RtpmapPayload, 0, (int)stream.Length);
                writer.Close();
                stream.Close();

                ChannelState.HasAudio = true;
            }
            else
            {
                ChannelState.HasAudio = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }

        if (RequestedStreamType == RtspStreamType.MetadataOnly || RequestedStreamType == RtspStreamType.VideoAndMetadata || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // The text is cut past an "m=audio" match and then past the next "m=", so metadata is
            // read from the media section that follows audio.
            reg = new Regex(@"m\s?=\s?audio");
            mat = reg.Match(sdp);
            sdp = ConfigParser.ExtractValue(sdp, mat.Value, new[] { ' ' }, new char[0]);
            sdp = ConfigParser.ExtractValue(sdp, "m=", new[] { ' ' }, new char[0]);

            metadataPayload = ConfigParser.ExtractValue(sdp, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
            // Without a payload number, HasMetadata is false and a warning is logged, while the
            // parse as a whole still succeeds.
            if (!String.IsNullOrEmpty(metadataPayload))
            {
                MetadataPayloadType = Int32.Parse(metadataPayload);

                if (UseTrackIdControl)
                {
                    MetadataTrackId = "track" + ConfigParser.ExtractValue(sdp, "trac", new[] { 'k' }, new[] { '%', '?' });
                }

                MetadataControlUrl = ConfigParser.ExtractValue(sdp, "control", new[] { ':' }, new[] { '%' });
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                ChannelState.HasMetadata = true;
            }
            else
            {
                ChannelState.HasMetadata = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        // A VideoOnly request parses neither optional section, so both flags are cleared here and
        // the mapping below gives VideoOnly.
        if (RequestedStreamType == RtspStreamType.VideoOnly)
        {
            ChannelState.HasAudio = false;
            ChannelState.HasMetadata = false;
        }

        // Video was required above, so every result names video. Even an AudioOnly request that
        // finds audio maps to VideoAndAudio.
        if (ChannelState.HasMetadata && ChannelState.HasAudio)
        {
            StreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (ChannelState.HasMetadata && !ChannelState.HasAudio)
        {
            StreamType = RtspStreamType.VideoAndMetadata;
        }
        else if (!ChannelState.HasMetadata && ChannelState.HasAudio)
        {
            StreamType = RtspStreamType.VideoAndAudio;
        }
        else if (!ChannelState.HasMetadata && !ChannelState.HasAudio)
        {
            StreamType = RtspStreamType.VideoOnly;
        }

        return true;
    }
    public override bool ParseVideoSetupResponse(string response, bool option)
    {
        // With no "timeout" parameter the session timeout defaults to 15. It is set before the
        // Session check, so it changes even when this parse fails.
        string timeout = ConfigParser.ExtractValue(response, "timeout", new[] { '=' }, new char[0]);
        if (string.IsNullOrEmpty(timeout))
        {
            SessionTimeout = 15;
        }
        else
        {
            SessionTimeout = int.Parse(timeout);
        }

        // The session id runs up to ';' or the line end, so for "Session: 12345678;timeout=60" the
        // timeout part is cut off. A missing Session header fails the parse.
        SessionId = ConfigParser.ExtractValue(response, "Session", new[] { ':' }, new[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        // TCP interleaving such as "interleaved=0-1" gives "0" here and "1" below. Without it, the
        // UDP "client_port=5000-5001" pair is used instead. Either half missing fails the parse.
        RtpInterleavedChannel = ConfigParser.ExtractValue(response, "interleaved", new[] { '=' }, new[] { '-' });
        if (String.IsNullOrEmpty(RtpInterleavedChannel))
        {
            RtpInterleavedChannel = ConfigParser.ExtractValue(response, "client_port", new[] { '=' }, new[] { '-' });
            if (String.IsNullOrEmpty(RtpInterleavedChannel))
            {
                return false;
            }
        }

        RtpInterleavedChannelEnd = ConfigParser.ExtractValue(response, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(RtpInterleavedChannelEnd))
        {
            RtpInterleavedChannelEnd = ConfigParser.ExtractValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(RtpInterleavedChannelEnd))
            {
                return false;
            }
        }

        // Numeric ports are parsed only when present. When they are absent, earlier values stay,
        // for example with interleaved transport, and a non-numeric value makes Int32.Parse throw.
        string value = ConfigParser.ExtractValue(response, "client_port", new[] { '=' }, new[] { '-' });
        if (!String.IsNullOrEmpty(value))
        {
            ClientRtpPort = Int32.Parse(value);
        }
        value = ConfigParser.ExtractValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(value))
        {
            ClientRtcpPort = Int32.Parse(value);
        }

        value = ConfigParser.ExtractValue(response, "server_port", new[] { '=' }, new[] { '-' });
        if (!String.IsNullOrEmpty(value))
        {
            ServerRtpPort = Int32.Parse(value);
        }
        value = ConfigParser.ExtractValue(response, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(value))
        {
            ServerRtcpPort = Int32.Parse(value);
        }

        return true;
    }
    /// <summary>
    /// Same channel and port extraction as for video, but stored in the Spec and Alt fields.
    /// Neither timeout nor Session is read here.
    /// </summary>
    public override bool ParseAudioSetupResponse(string response, bool option)
    {
        RtpInterleavedSpec = ConfigParser.ExtractValue(response, "interleaved", new[] { '=' }, new[] { '-' });
        if (String.IsNullOrEmpty(RtpInterleavedSpec))
        {
            RtpInterleavedSpec = ConfigParser.ExtractValue(response, "client_port", new[] { '=' }, new[] { '-' });
            if (String.IsNullOrEmpty(RtpInterleavedSpec))
            {
                return false;
            }
        }

        RtpInterleavedSpecEnd = ConfigParser.ExtractValue(response, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(RtpInterleavedSpecEnd))
        {
            RtpInterleavedSpecEnd = ConfigParser.ExtractValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(RtpInterleavedSpecEnd))
            {
                return false;
            }
        }

        string value = ConfigParser.ExtractValue(response, "client_port", new[] { '=' }, new[] { '-' });
        if (!String.IsNullOrEmpty(value))
        {
            ClientRtpPortAlt = Int32.Parse(value);
        }
        value = ConfigParser.ExtractValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(value))
        {
            ClientRtcpPortAlt = Int32.Parse(value);
        }

        value = ConfigParser.ExtractValue(response, "server_port", new[] { '=' }, new[] { '-' });
        if (!String.IsNullOrEmpty(value))
        {
            ServerRtpPortAlt = Int32.Parse(value);
        }
        value = ConfigParser.ExtractValue(response, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(value))
        {
            ServerRtcpPortAlt = Int32.Parse(value);
        }

        return true;
    }
    /// <summary>
    /// Only the channel or client port pair is read for metadata. No numeric ports are stored, and
    /// either half missing fails the parse.
    /// </summary>
    public override bool ParseMetadataSetupResponse(string response, bool option)
    {
        InterleavedSpec = ConfigParser.ExtractValue(response, "interleaved", new[] { '=' }, new[] { '-' });
        if (String.IsNullOrEmpty(InterleavedSpec))
        {
            InterleavedSpec = ConfigParser.ExtractValue(response, "client_port", new[] { '=' }, new[] { '-' });
            if (String.IsNullOrEmpty(InterleavedSpec))
            {
                return false;
            }
        }

        InterleavedRtcpSpec = ConfigParser.ExtractValue(response, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(InterleavedRtcpSpec))
        {
            InterleavedRtcpSpec = ConfigParser.ExtractValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(InterleavedRtcpSpec))
            {
                return false;
            }
        }

        return true;
    }
}
