/// <summary>
/// Parses RTSP response text into the stream settings held by the RtspParserBase base class.
/// ParseSdp reads the session description. It stores the content base, then the video payload type,
/// track id and control URL, and optionally a hex config blob as raw bytes. Depending on
/// RequestedStreamType it also reads audio and metadata sections. It then derives
/// NegotiatedStreamType from the StreamStateTracker flags. The other three methods read session,
/// transport and interleaved-channel values from a SETUP-style response. They use HeaderValueReader
/// with a key, a set of start characters and a set of stop characters, and they differ only in
/// which base fields receive the results.
/// </summary>
public class RtspHeaderParser : RtspParserBase
{
    /// <summary>
    /// Set by ParseSdp only when ReadConfig is on. It is then at least 29 bytes long, and any bytes
    /// beyond the decoded config stay zero.
    /// </summary>
    public byte[] ConfigBytes;

    public RtspHeaderParser()
    {
    }

    public override bool ParseSdp(string response, bool flag)
    {

        // Line breaks are rewritten to '%' so later lookups can use '%' as an end-of-line stop
        // character. A CRLF pair becomes "%%".
        string sdp = (string)response.Clone();
        sdp = System.Text.RegularExpressions.Regex.Replace(sdp, "\r", "%");
        sdp = System.Text.RegularExpressions.Regex.Replace(sdp, "\n", "%");

        string videoPayload = string.Empty;
        string audioPayload = string.Empty;
        string metadataPayload = string.Empty;

        // ContentBase is overwritten only when a non-empty value is found, so an earlier value
        // survives an SDP without Content-Base.
        string contentBase = HeaderValueReader.ReadValue(sdp, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBase = contentBase;
        }

        // Опрацювання відеопотоку
        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?video");
        // The regex accepts "m=video" with or without one whitespace character around '='. The sdp
        // variable is replaced by the reader's result for the matched text, so every later video,
        // audio and metadata lookup searches that result rather than the full response.
        System.Text.RegularExpressions.Match match = regex.Match(sdp); sdp = HeaderValueReader.ReadValue(sdp, match.Value, new char[] { ' ' }, new char[]
		{
		});
        VideoPort = HeaderValueReader.ReadValue(sdp, "0", new char[] { ' ' }, new char[] { ' ' });
        videoPayload = HeaderValueReader.ReadValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(videoPayload))
        {
            // int.Parse throws on non-numeric text, so a malformed payload field raises an
            // exception instead of returning false.
            VideoPayloadType = int.Parse(videoPayload);
        }
        else
        {
            // No video payload fails the whole parse before track, control, config or audio are
            // touched, although ContentBase and VideoPort may already have been set.
            return false;
        }
        if (UseTrackIds)
        {
            VideoTrackId = "track" + HeaderValueReader.ReadValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
            // If nothing was found after "trac" plus 'k', only the literal prefix remains, so the
            // "videoID=" form is tried instead.
            if (VideoTrackId == "track")
            {
                VideoTrackId = "videoID=" + HeaderValueReader.ReadValue(sdp, "videoID", new char[] { '=' }, new char[] { '%', '?' });
            }
        }
        VideoControlUrl = HeaderValueReader.ReadValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
        // A control value that does not contain "rtsp" is discarded as empty, so only absolute
        // URLs are kept.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

        // додавання config в виде строки HEX
        if (ReadConfig)
        {
            // The config value ends at the first separator character in the stop list, or at an
            // end-of-line '%'.
            string config = HeaderValueReader.ReadValue(sdp, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
            if (config == string.Empty)
            {
                // An empty config fails the parse even though the video fields above are already
                // stored.
                return false;
            }
            // Upper-casing lets the switch match only 'A'–'F', so lowercase hex digits decode the
            // same way.
            config = config.ToUpper();
            // Each character gets one nibble slot. A character that is not a hex digit matches no
            // case and keeps the default 0.
            byte[] nibbles = new byte[config.Length];
            byte[] configBytes;
            for (int i = 0; i < config.Length; i++)
            {
                switch (config.Substring(i, 1))
                {
                    case "0":
                        nibbles[i] = 0;
                        break;
                    case "1":
                        nibbles[i] = 1;
                        break;
                    case "2":
                        nibbles[i] = 2;
                        break;
                    case "3":
                        nibbles[i] = 3;
                        break;
                    case "4":
                        nibbles[i] = 4;
                        break;
                    case "5":
                        nibbles[i] = 5;
                        break;
                    case "6":
                        nibbles[i] = 6;
                        break;
                    case "7":
                        nibbles[i] = 7;
                        break;
                    case "8":
                        nibbles[i] = 8;
                        break;
                    case "9":
                        nibbles[i] = 9;
                        break;
                    case "A":
                        nibbles[i] = 10;
                        break;
                    case "B":
                        nibbles[i] = 11;
                        break;
                    case "C":
                        nibbles[i] = 12;
                        break;
                    case "D":
                        nibbles[i] = 13;
                        break;
                    case "E":
                        nibbles[i] = 14;
                        break;
                    case "F":
                        nibbles[i] = 15;
                        break;
                }
            }
            // Two nibbles form one byte, and the array never has fewer than 29 bytes. For "1210",
            // nibbles are 1,2,1,0 and the array has Max(29, 2) = 29 bytes.
            configBytes = new byte[System.Math.Max(29, nibbles.Length / 2)];
            // The integer division drops a trailing odd nibble. For "ABC", only one byte (0xAB) is
            // produced.
            for (int i = 0; i < System.Math.Min(nibbles.Length / 2, configBytes.Length); i++)
            {
                // High nibble times 16 plus low nibble. Nibbles 1,2 give 18 (0x12) and 1,0 give 16
                // (0x10), and bytes 2–28 stay zero.
                configBytes[i] = (byte)((nibbles[i * 2] * 16) + nibbles[(i * 2) + 1]);
            }
            ConfigBytes = configBytes;
        }

        // Опрацювання аудіопотоку
        StreamStateTracker.Reset();
        // Reaching this point means a video payload was parsed, so video is marked present before
        // the audio and metadata flags are decided.
        StreamStateTracker.HasVideo = true;
        // Audio is only looked for when the requested type includes audio. For other requests
        // HasAudio is left as Reset set it, unless the VideoOnly case below clears it.
        if (RequestedStreamType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.AudioOnly ||
        RequestedStreamType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndAudio ||
        RequestedStreamType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            regex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
            match = regex.Match(sdp);
            if (!string.IsNullOrEmpty(match.Value))
            {

                // The search text is narrowed again to the reader's result for the matched audio
                // line. Audio fields, and the metadata branch that follows, are read from this
                // narrowed text.
                sdp = HeaderValueReader.ReadValue(sdp, match.Value, new char[] { ' ' }, new char[] { });
                audioPayload = HeaderValueReader.ReadValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audioPayload))
                {
                    AudioPayloadType = int.Parse(audioPayload);
                    if (UseTrackIds)
                    {
                        AudioTrackId = "track" + HeaderValueReader.ReadValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                        if (AudioTrackId == "track")
                        {
                            AudioTrackId = "audioID=" + HeaderValueReader.ReadValue(sdp, "audioID", new char[] { '=' }, new char[] { '%', '?' });
                        }
                    }
                    AudioControlUrl = HeaderValueReader.ReadValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
                    AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                    // Codec names are compared in lower case, so "PCMA" and "pcma" select the same
                    // branch.
                    string lowerSdp = sdp.ToLower();
                    // The codec name is the rtpmap text read with ' ' as start and '/' as stop.
                    string codecName = HeaderValueReader.ReadValue(lowerSdp, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                    // AudioCodecData is built as a 4-byte little-endian Int32 holding the name's
                    // length, then the name's UTF-8 bytes. For MPEG and 726 codecs an extra UTF-8
                    // string follows with no length prefix. A four-character name with no extra
                    // string gives 8 bytes.
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    System.IO.BinaryWriter writer = new System.IO.BinaryWriter(ms);
                    string decoderName = string.Empty;

                    // Branches are tested in order and the first Contains match wins.
                    if (codecName.Contains("mpeg"))
                    {
                        decoderName = Basic.Deprecated.EncodingFormats.AAC_HBR.ToString();
                        // The mode value is read from the lower-cased copy, so it is written in
                        // lower case.
                        string mode = HeaderValueReader.ReadValue(lowerSdp, "mode", new char[] { ';' }, new char[] { '%' });

                        // длина строки
                        writer.Write(decoderName.Length);

                        // сама строка
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(decoderName));

                        // идентификатор аудиодекодера
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                    }
                    else if (codecName.Contains("726"))
                    {
                        decoderName = Basic.Deprecated.EncodingFormats.ADPCM.ToString();
                        // The ADPCM bit value is read with '-' as the start and '/' as the stop
                        // after "726". It is appended without a length prefix.
                        string adpcmbit = HeaderValueReader.ReadValue(lowerSdp, "726", new char[] { '-' }, new char[] { '/' });

                        // длина строки
                        writer.Write(decoderName.Length);

                        // сама строка
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(decoderName));

                        // идентификатор аудиодекодера
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(adpcmbit));
                    }
                    else if (codecName.Contains("amr"))
                    {
                        decoderName = Basic.Deprecated.EncodingFormats.AMR_OA.ToString();

                        // длина строки
                        writer.Write(decoderName.Length);

                        // сама строка
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(decoderName));
                    }
                    else if (codecName.Contains("g7231"))
                    {
                        decoderName = Basic.Deprecated.EncodingFormats.G723.ToString();

                        // длина строки
                        writer.Write(decoderName.Length);

                        // сама строка
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(decoderName));
                    }
                    else if (codecName.Contains("pcma"))
                    {
                        decoderName = Basic.Deprecated.EncodingFormats.PCMA.ToString();

                        // длина строки
                        writer.Write(decoderName.Length);

                        // сама строка
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(decoderName));
                    }
                    else if (codecName.Contains("pcmu"))
                    {
                        decoderName = Basic.Deprecated.EncodingFormats.PCMU.ToString();

                        // длина строки
                        writer.Write(decoderName.Length);

                        // сама строка
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(decoderName));
                    }
                    else
                    {
                        // An unrecognised codec is logged, yet a record with the NONE name is
                        // still written and HasAudio is still set to true below.
                        Logger.Error("Macroscop не поддерживает тип кодека " + codecName);

                        decoderName = Basic.Deprecated.EncodingFormats.NONE.ToString();

                        // длина строки
                        writer.Write(decoderName.Length);

                        // сама строка
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(decoderName));
                    }

                    // The buffer is copied out after rewinding, because writing leaves the stream
                    // position at its end.
                    AudioCodecData = new byte[(int)ms.Length];
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    ms.Read(AudioCodecData, 0, (int)ms.Length);
                    writer.Close();
                    ms.Close();

                    // Audio counts as present whenever a payload type was parsed, whichever codec
                    // branch ran.
                    StreamStateTracker.HasAudio = true;
                }
                else
                {
                    // Here an audio media line exists but has no RTP/AVP payload.
                    StreamStateTracker.HasAudio = false;
                    Logger.Warning
                        ("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                // Here no audio media line matched at all, and the same warning is logged as in
                // the no-payload case.
                StreamStateTracker.HasAudio = false;
                Logger.Warning
                     ("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }

        // Опрацювання метаданих
        if (RequestedStreamType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.MetadataOnly ||
        RequestedStreamType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndMetadata ||
        RequestedStreamType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // Metadata is located by matching the audio media line again and then the next "m="
            // after it, in the already narrowed text. The metadata payload is read from what
            // remains.
            regex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
            match = regex.Match(sdp);
            sdp = HeaderValueReader.ReadValue(sdp, match.Value, new char[] { ' ' }, new char[] { });
            sdp = HeaderValueReader.ReadValue(sdp, "m=", new char[] { ' ' }, new char[] { });
            metadataPayload = HeaderValueReader.ReadValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(metadataPayload))
            {
                MetadataPayloadType = int.Parse(metadataPayload);
                if (UseTrackIds)
                {
                    // Unlike video and audio, there is no "ID=" fallback here, so a missing track
                    // suffix leaves just "track".
                    MetadataTrackId = "track" + HeaderValueReader.ReadValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }
                MetadataControlUrl = HeaderValueReader.ReadValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
                // As with video and audio, only control values containing "rtsp" are kept.
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                StreamStateTracker.HasMetadata = true;
            }
            else
            {
                // No payload in the section after audio means metadata is marked absent with a
                // warning.
                StreamStateTracker.HasMetadata = false;
                Logger.Warning
                    ("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        // A video-only request clears both flags, so NegotiatedStreamType below becomes VideoOnly.
        if (RequestedStreamType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoOnly)
        {
            StreamStateTracker.HasAudio = false;
            StreamStateTracker.HasMetadata = false;
        }
        // HasVideo is always true at this point, so only the first four combinations can match
        // here. Any combination not listed leaves NegotiatedStreamType unchanged.
        if (StreamStateTracker.HasVideo
           && StreamStateTracker.HasAudio
            && StreamStateTracker.HasMetadata)
            NegotiatedStreamType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata;
        else
            if (StreamStateTracker.HasVideo
              && StreamStateTracker.HasAudio
              && !StreamStateTracker.HasMetadata)
            NegotiatedStreamType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndAudio;
        else
                if (StreamStateTracker.HasVideo
                  && !StreamStateTracker.HasAudio
                  && StreamStateTracker.HasMetadata)
            NegotiatedStreamType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndMetadata;
        else
                    if (StreamStateTracker.HasVideo
                      && !StreamStateTracker.HasAudio
                      && !StreamStateTracker.HasMetadata)
            NegotiatedStreamType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoOnly;
        else
                        if (!StreamStateTracker.HasVideo
                          && !StreamStateTracker.HasAudio
                          && StreamStateTracker.HasMetadata)
            NegotiatedStreamType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.MetadataOnly;
        else
                            if (!StreamStateTracker.HasVideo
                              && StreamStateTracker.HasAudio
                              && !StreamStateTracker.HasMetadata)
            NegotiatedStreamType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.AudioOnly;
        return true;
    }

    public override bool ParseSessionAndTransport(string response, bool flag)
    {
        // The timeout value is read with '=' as start and ';' or a line break as stop.
        string timeout = HeaderValueReader.ReadValue(response, "timeout", new char[] { '=' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(timeout))
        {
            // A missing timeout defaults to 15. A non-numeric one makes int.Parse throw.
            SessionTimeout = 15;
        }
        else
        {
            SessionTimeout = int.Parse(timeout);
        }
        // A missing Session header is the only failure before transport parsing, and
        // SessionTimeout has already been updated by then.
        SessionId = HeaderValueReader.ReadValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }
        // The interleaved start is preferred. The client_port start is the fallback, so the same
        // field holds a channel number for "interleaved=0-1" or a port for
        // "client_port=5000-5001".
        SetupInterleavedStart = HeaderValueReader.ReadValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SetupInterleavedStart))
        {
            SetupInterleavedStart = HeaderValueReader.ReadValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SetupInterleavedStart))
            {
                // Neither interleaved nor client_port present fails the call, and the port fields
                // below stay unchanged.
                return false;
            }
        }

        // The end value uses '-' as the start character, so "interleaved=0-1" yields "1" here and
        // "0" above.
        SetupInterleavedEnd = HeaderValueReader.ReadValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SetupInterleavedEnd))
        {
            SetupInterleavedEnd = HeaderValueReader.ReadValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SetupInterleavedEnd))
            {
                return false;
            }
        }

        // Port fields are optional. Each one is updated only when its value is found, so previous
        // values otherwise survive. client_port is read again here even if it already filled the
        // interleaved fields.
        string value = HeaderValueReader.ReadValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
        {
            SetupClientRtpPort = int.Parse(value);
        }
        value = HeaderValueReader.ReadValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
        {
            SetupClientRtcpPort = int.Parse(value);
        }
        value = HeaderValueReader.ReadValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
        {
            SetupServerRtpPort = int.Parse(value);
        }
        value = HeaderValueReader.ReadValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
        {
            SetupServerRtcpPort = int.Parse(value);
        }

        return true;
    }

    /// <summary>
    /// Same lookup order and failure rules as ParseSessionAndTransport, but results go to the
    /// Ports* fields, and neither Session nor timeout is read.
    /// </summary>
    public override bool ParseTransportPorts(string response, bool flag)
    {
        PortsInterleavedStart = HeaderValueReader.ReadValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(PortsInterleavedStart))
        {
            PortsInterleavedStart = HeaderValueReader.ReadValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(PortsInterleavedStart))
            {
                return false;
            }
        }

        PortsInterleavedEnd = HeaderValueReader.ReadValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(PortsInterleavedEnd))
        {
            PortsInterleavedEnd = HeaderValueReader.ReadValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(PortsInterleavedEnd))
            {
                return false;
            }
        }

        // A missing client_port or server_port half leaves the matching Ports* field at its
        // previous value.
        string value = HeaderValueReader.ReadValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
        {
            PortsClientRtpPort = int.Parse(value);
        }
        value = HeaderValueReader.ReadValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
        {
            PortsClientRtcpPort = int.Parse(value);
        }
        value = HeaderValueReader.ReadValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
        {
            PortsServerRtpPort = int.Parse(value);
        }
        value = HeaderValueReader.ReadValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
        {
            PortsServerRtcpPort = int.Parse(value);
        }

        return true;
    }

    /// <summary>
    /// Reads only the channel pair. The interleaved value is preferred and client_port is the
    /// fallback, and either half missing returns false.
    /// </summary>
    public override bool ParseInterleavedChannels(string response, bool flag)
    {
        InterleavedStartChannel = HeaderValueReader.ReadValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(InterleavedStartChannel))
        {
            InterleavedStartChannel = HeaderValueReader.ReadValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(InterleavedStartChannel))
            {
                return false;
            }
        }

        // For "interleaved=2-3", the start channel is "2" and this end channel is "3". Both are
        // kept as strings.
        InterleavedEndChannel = HeaderValueReader.ReadValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(InterleavedEndChannel))
        {
            InterleavedEndChannel = HeaderValueReader.ReadValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(InterleavedEndChannel))
            {
                return false;
            }
        }

        return true;
    }
}
