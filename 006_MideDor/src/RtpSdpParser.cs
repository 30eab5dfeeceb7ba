/*
 * Parses RTSP replies for one stream session. The DESCRIBE reply's SDP body yields payload types,
 * track names, control URLs and codec configuration for video, audio and metadata. Each SETUP
 * reply yields one stream's interleaved channel pair or UDP port range, and the video reply also
 * yields the session id and timeout. Results go into fields inherited from ResponseParserBase.
 * ParseDescribeResponse resets StreamStateTracker and records which streams exist, and the setup
 * parsers then run per stream. Values come from HeaderValueReader.ReadValue, where each call
 * passes a key and two character sets that bound the wanted value.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Basic.Deprecated;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;

/// <summary>
/// Turns RTSP DESCRIBE and SETUP reply text into the stream settings held by the base class; its
/// only field of its own is VideoConfig.
/// </summary>
public class RtpSdpParser : ResponseParserBase
{
    /// <summary>
    /// Binary video decoder configuration decoded from the hex "config" attribute; set only when
    /// parseVideoConfig is on, and left as it was when a parse returns early.
    /// </summary>
    public byte[] VideoConfig;

    /// <summary>
    /// Returns false if the video media line has no payload type, or if a video config is wanted
    /// but absent; otherwise returns true once payload types, tracks, control URLs, configs and
    /// actualStreamType are set. Fields written before an early false return keep their new values.
    /// </summary>
    public override Boolean ParseDescribeResponse(String response, Boolean flag)
    {
        // Clone returns the same string, but Replace returns new strings, so response itself is
        // never altered by the replacements below.
        String sdp = (String)response.Clone();
        // Every CR and LF becomes '%', giving line ends a single character the reads below can use
        // as a terminator; "\r\n" becomes "%%".
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");

        // A Content-Base header, when present, overrides requestUrl; when absent, requestUrl stays
        // as it was.
        String contentBase = HeaderValueReader.ReadValue(sdp, "Content-Base", new Char[] { ':', ' ' }, new Char[] { '%' }).Trim();
        if (!String.IsNullOrEmpty(contentBase))
        {
            requestUrl = contentBase;
        }

        // The pattern allows one optional whitespace character on each side of '=', so both
        // "m=video" and "m = video" match.
        Regex regex = new Regex("m\\s?=\\s?video");
        Match match = regex.Match(sdp);

        // From here sdp is cut to the text after the video media line, so the reads below search
        // only from the video section onward.
        sdp = HeaderValueReader.ReadValue(sdp, match.Value, new Char[] { ' ' }, new Char[] { });
        videoMediaField = HeaderValueReader.ReadValue(sdp, "0", new Char[] { ' ' }, new Char[] { ' ' });

        String videoPayload;
        // Example: "m=video 0 RTP/AVP 96%" gives "96", ended by the space or '%'. Int32.Parse
        // throws FormatException on text that is not a number.
        videoPayload = HeaderValueReader.ReadValue(sdp, "RTP/AVP", new Char[] { ' ' }, new Char[] { '%', '?', ' ' });
        if (!String.IsNullOrEmpty(videoPayload))
        {
            SecondaryPayloadType = Int32.Parse(videoPayload);
        }
        else
        {
            return false;
        }

        if (useTrackIds)
        {
            // The track name is "track" plus what follows "trac" and 'k', so "trackID=1" yields
            // "trackID=1". An empty read leaves exactly "track", which triggers the "videoID="
            // form below.
            videoTrack = "track" + HeaderValueReader.ReadValue(sdp, "trac", new Char[] { 'k' }, new Char[] { '%', '?' });
            if (videoTrack == "track")
            {
                videoTrack = "videoID=" + HeaderValueReader.ReadValue(sdp, "videoID", new Char[] { '=' }, new Char[] { '%', '?' });
            }
        }
        videoControlUrl = HeaderValueReader.ReadValue(sdp, "control", new Char[] { ':' }, new Char[] { '%' });
        // The control value is kept only when it contains "rtsp"; any other value becomes an empty
        // string.
        videoControlUrl = videoControlUrl.Contains("rtsp") ? videoControlUrl : "";

        #region Config
        if (parseVideoConfig)
        {
            // The hex string ends at the first ';', '%', '.', ',', space or tab. An empty result
            // makes the whole parse return false.
            String config = HeaderValueReader.ReadValue(sdp, "config", new Char[] { '=' }, new Char[] { ';', '%', '.', ',', ' ', '\t' });
            if (config == string.Empty)
            {
                return false;
            }
            // Upper-casing lets one switch handle "a" and "A" alike. Characters that are not hex
            // digits match no case and leave their nibble at 0.
            config = config.ToUpper();
            Byte[] nibbles = new Byte[config.Length];
            for (Int32 i = 0; i < config.Length; i++)
            {
                switch (config.Substring(i, 1))
                {
                    case "0":
                        nibbles[i] = 0;
                        continue;

                    case "1":
                        nibbles[i] = 1;
                        continue;

                    case "2":
                        nibbles[i] = 2;
                        continue;

                    case "3":
                        nibbles[i] = 3;
                        continue;

                    case "4":
                        nibbles[i] = 4;
                        continue;

                    case "5":
                        nibbles[i] = 5;
                        continue;

                    case "6":
                        nibbles[i] = 6;
                        continue;

                    case "7":
                        nibbles[i] = 7;
                        continue;

                    case "8":
                        nibbles[i] = 8;
                        continue;

                    case "9":
                        nibbles[i] = 9;
                        continue;

                    case "A":
                        nibbles[i] = 10;
                        continue;

                    case "B":
                        nibbles[i] = 11;
                        continue;

                    case "C":
                        nibbles[i] = 12;
                        continue;

                    case "D":
                        nibbles[i] = 13;
                        continue;

                    case "E":
                        nibbles[i] = 14;
                        continue;

                    case "F":
                        nibbles[i] = 15;
                        continue;
                }
            }
            // Pairs of nibbles form bytes, high nibble first: "1A2B" gives nibbles 1, 10, 2, 11
            // and bytes 26 and 43. The array holds at least 29 bytes, positions past the decoded
            // data stay zero, and an odd digit count drops the last nibble. Min keeps the loop
            // within both arrays.
            Byte[] configBytes = new Byte[Math.Max(29, nibbles.Length / 2)];
            for (Int32 j = 0; j < Math.Min(nibbles.Length / 2, configBytes.Length); j++)
            {
                configBytes[j] = (Byte)(nibbles[j * 2] * 16 + nibbles[j * 2 + 1]);
            }
            VideoConfig = configBytes;
        }
        #endregion

        // The tracker is cleared only after video parsing has succeeded, so an early false return
        // leaves the earlier flags in place. Video is marked present here; audio and metadata are
        // decided below.
        StreamStateTracker.Reset();
        StreamStateTracker.HasVideo = true;
        #region Audio
        // Audio is parsed only when the requested type includes audio; otherwise HasAudio keeps
        // whatever Reset left.
        if (requestedStreamType == NetworkStreamType.AudioOnly || requestedStreamType == NetworkStreamType.VideoAndAudio || requestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            regex = new Regex("m\\s?=\\s?audio");
            match = regex.Match(sdp);
            if (!String.IsNullOrEmpty(match.Value))
            {
                // Cutting sdp to the audio section makes the following track, control and rtpmap
                // reads find audio values rather than video ones, which is why every video read is
                // done above. The cut sdp also carries into the metadata section.
                sdp = HeaderValueReader.ReadValue(sdp, match.Value, new Char[] { ' ' }, new Char[] { });
                String audioPayload = HeaderValueReader.ReadValue(sdp, "RTP/AVP", new Char[] { ' ' }, new Char[] { '%', '?', ' ' });
                if (!String.IsNullOrEmpty(audioPayload))
                {
                    audioPayloadType = Int32.Parse(audioPayload);
                    if (useTrackIds)
                    {
                        audioTrack = "track" + HeaderValueReader.ReadValue(sdp, "trac", new Char[] { 'k' }, new Char[] { '%', '?' });
                        if (audioTrack == "track")
                        {
                            audioTrack = "audioID=" + HeaderValueReader.ReadValue(sdp, "audioID", new Char[] { '=' }, new Char[] { '%', '?' });
                        }
                    }


                    audioControlUrl = HeaderValueReader.ReadValue(sdp, "control", new Char[] { ':' }, new Char[] { '%' });
                    audioControlUrl = audioControlUrl.Contains("rtsp") ? audioControlUrl : "";

                    #region Config
                    // Reading from a lowercase copy lets the codec checks use lowercase names
                    // however the SDP spells them; the MPEG mode and G.726 bitrate are read from
                    // this copy too.
                    String lowered = sdp.ToLower();
                    String codec = HeaderValueReader.ReadValue(lowered, "rtpmap", new Char[] { ' ' }, new Char[] { '/' });
                    // audioConfig layout: the format name's length as a 4-byte little-endian
                    // Int32, then the name's UTF-8 bytes, then the MPEG mode text or the G.726
                    // bitrate text with no length prefix. A four-character name with no extra text
                    // gives 8 bytes. format.Length counts characters, which matches the byte count
                    // only for ASCII names.
                    MemoryStream stream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(stream);

                    String format = String.Empty;
                    // Checks run in this order and the first substring hit wins; a codec matching
                    // none of them is logged and stored as Unknown without making the parse return
                    // false.
                    if (codec.Contains("mpeg"))
                    {
                        format = EncodingFormats.MpegAudio.ToString();
                        String mode = HeaderValueReader.ReadValue(lowered, "mode", new Char[] { ';' }, new Char[] { '%' });
                        writer.Write(format.Length);
                        writer.Write(Encoding.UTF8.GetBytes(format));
                        writer.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    else
                    {
                        if (codec.Contains("726"))
                        {
                            format = EncodingFormats.G726.ToString();
                            String bitrate = HeaderValueReader.ReadValue(lowered, "726", new Char[] { '-' }, new Char[] { '/' });
                            writer.Write(format.Length);
                            writer.Write(Encoding.UTF8.GetBytes(format));
                            writer.Write(Encoding.UTF8.GetBytes(bitrate));
                        }
                        else
                        {
                            if (codec.Contains("amr"))
                            {
                                format = EncodingFormats.AMR.ToString();
                                writer.Write(format.Length);
                                writer.Write(Encoding.UTF8.GetBytes(format));
                            }
                            else
                            {
                                if (codec.Contains("g7231"))
                                {
                                    format = EncodingFormats.G7231.ToString();
                                    writer.Write(format.Length);
                                    writer.Write(Encoding.UTF8.GetBytes(format));
                                }
                                else
                                {
                                    if (codec.Contains("pcma"))
                                    {
                                        format = EncodingFormats.PCMA.ToString();
                                        writer.Write(format.Length);
                                        writer.Write(Encoding.UTF8.GetBytes(format));
                                    }
                                    else
                                    {
                                        if (codec.Contains("pcmu"))
                                        {
                                            format = EncodingFormats.PCMU.ToString();
                                            writer.Write(format.Length);
                                            writer.Write(Encoding.UTF8.GetBytes(format));
                                        }
                                        else
                                        {
                                            Logger.Error("Macroscop не поддерживает тип кодека " + codec);
                                            format = EncodingFormats.Unknown.ToString();
                                            writer.Write(format.Length);
                                            writer.Write(Encoding.UTF8.GetBytes(format));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The stream's length is the total written, so rewinding and reading that many
                    // bytes copies the whole config out.
                    audioConfig = new Byte[(Int32)stream.Length];
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(audioConfig, 0, (Int32)stream.Length);
                    writer.Close();
                    stream.Close();
                    #endregion

                    // HasAudio becomes true only when an audio payload type was parsed; a media
                    // line with no payload, or no audio media line at all, sets it false and logs
                    // a warning.
                    StreamStateTracker.HasAudio = true;
                }
                else
                {
                    StreamStateTracker.HasAudio = false;
                    Logger.Warning("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                StreamStateTracker.HasAudio = false;
                Logger.Warning("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        #endregion

        #region Metadata
        // The metadata section is reached by cutting sdp past an "m=audio" match and then past the
        // next "m=" line. Its payload type goes into PrimaryPayloadType, while video's went into
        // SecondaryPayloadType.
        if (requestedStreamType == NetworkStreamType.MetadataOnly || requestedStreamType == NetworkStreamType.VideoAndMetadata || requestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            regex = new Regex("m\\s?=\\s?audio");
            match = regex.Match(sdp);
            sdp = HeaderValueReader.ReadValue(sdp, match.Value, new Char[] { ' ' }, new Char[] { });
            sdp = HeaderValueReader.ReadValue(sdp, "m=", new Char[] { ' ' }, new Char[] { });
            String metadataPayload = HeaderValueReader.ReadValue(sdp, "RTP/AVP", new Char[] { ' ' }, new Char[] { '%', '?', ' ' });
            if (!String.IsNullOrEmpty(metadataPayload))
            {
                PrimaryPayloadType = Int32.Parse(metadataPayload);
                if (useTrackIds)
                {
                    // There is no ID-style fallback here; if no "trac" value is found,
                    // metadataTrack is just "track".
                    metadataTrack = "track" + HeaderValueReader.ReadValue(sdp, "trac", new Char[] { 'k' }, new Char[] { '%', '?' });
                }

                metadataControlUrl = HeaderValueReader.ReadValue(sdp, "control", new Char[] { ':' }, new Char[] { '%' });
                metadataControlUrl = metadataControlUrl.Contains("rtsp") ? metadataControlUrl : "";

                StreamStateTracker.HasMetadata = true;
            }
            else
            {
                StreamStateTracker.HasMetadata = false;
                Logger.Warning("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }
        #endregion Metadata
        // For VideoOnly neither section above ran, so both flags are cleared explicitly to keep
        // audio and metadata out of actualStreamType.
        if (requestedStreamType == NetworkStreamType.VideoOnly)
        {
            StreamStateTracker.HasAudio = false;
            StreamStateTracker.HasMetadata = false;
        }

        // Maps the three flags to a stream type. With HasVideo set true above, the first four
        // branches cover every audio and metadata combination; the audio-only and metadata-only
        // branches need HasVideo false. If no branch matches, actualStreamType keeps its old
        // value.
        if (StreamStateTracker.HasVideo && StreamStateTracker.HasAudio && StreamStateTracker.HasMetadata)
        {
            actualStreamType = NetworkStreamType.VideoaAndAudioAndMetadata;
        }
        else
        {
            if (StreamStateTracker.HasVideo && StreamStateTracker.HasAudio && !StreamStateTracker.HasMetadata)
            {
                actualStreamType = NetworkStreamType.VideoAndAudio;
            }
            else
            {
                if (StreamStateTracker.HasVideo && !StreamStateTracker.HasAudio && StreamStateTracker.HasMetadata)
                {
                    actualStreamType = NetworkStreamType.VideoAndMetadata;
                }
                else
                {
                    if (StreamStateTracker.HasVideo && !StreamStateTracker.HasAudio && !StreamStateTracker.HasMetadata)
                    {
                        actualStreamType = NetworkStreamType.VideoOnly;
                    }
                    else
                    {
                        if (!StreamStateTracker.HasVideo && !StreamStateTracker.HasAudio && StreamStateTracker.HasMetadata)
                        {
                            actualStreamType = NetworkStreamType.MetadataOnly;
                        }
                        else
                        {
                            if (!StreamStateTracker.HasVideo && StreamStateTracker.HasAudio && !StreamStateTracker.HasMetadata)
                            {
                                actualStreamType = NetworkStreamType.AudioOnly;
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Reads session, timeout and transport from the video SETUP reply. Returns false if the
    /// Session value is missing or neither the interleaved nor the client_port form is present;
    /// port fields are set only when their values are found and otherwise keep earlier values.
    /// </summary>
    public override Boolean ParseVideoSetupResponse(String response, Boolean flag)
    {
        // ищем таймаут
        String timeout = HeaderValueReader.ReadValue(response, "timeout", new Char[] { '=' }, new Char[] { ';', '\n', '\r' });
        // An absent timeout defaults to 15; "timeout=60" gives 60, ended by ';' or a line end. A
        // non-numeric value makes Int32.Parse throw.
        if (String.IsNullOrEmpty(timeout))
        {
            sessionTimeout = 15;
        }
        else
        {
            sessionTimeout = Int32.Parse(timeout);
        }
        // ищем сессию
        sessionId = HeaderValueReader.ReadValue(response, "Session", new Char[] { ':' }, new Char[] { ';', '\n', '\r' });

        // Without a session id the reply is rejected before any transport field is touched.
        if (String.IsNullOrEmpty(sessionId))
        {
            return false;
        }
        // ищем настройки транспортного протокола (может быть или TCP или UDP)
        videoInterleavedStart = HeaderValueReader.ReadValue(response, "interleaved", new Char[] { '=' }, new Char[] { '-' });
        // With UDP transport there is no interleaved value, so the client port range stands in for
        // the channel pair: "client_port=5000-5001" gives start "5000" and end "5001", just as
        // "interleaved=0-1" gives "0" and "1". Both stay strings.
        if (String.IsNullOrEmpty(videoInterleavedStart))
        {
            // нету интерлива - ищем порты
            videoInterleavedStart = HeaderValueReader.ReadValue(response, "client_port", new Char[] { '=' }, new Char[] { '-' });
            if (String.IsNullOrEmpty(videoInterleavedStart))
            {
                // нет ни интерлива ни портов - косяк
                return false;
            }
        }
        videoInterleavedEnd = HeaderValueReader.ReadValue(response, "interleaved", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(videoInterleavedEnd))
        {
            // нету интерлива - ищем порты
            videoInterleavedEnd = HeaderValueReader.ReadValue(response, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(videoInterleavedEnd))
            {
                // нет ни интерлива ни портов - косяк
                return false;
            }
        }

        // если настройки UDP - ищем порты клиента
        String port = HeaderValueReader.ReadValue(response, "client_port", new Char[] { '=' }, new Char[] { '-' });
        // Parsed only when present, so a reply without client_port leaves these ports unchanged.
        // With "client_port=5000-5001", RTP is 5000 and RTCP is 5001.
        if (!String.IsNullOrEmpty(port))
        {
            videoClientRtpPort = Int32.Parse(port);
        }
        port = HeaderValueReader.ReadValue(response, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(port))
        {
            videoClientRtcpPort = Int32.Parse(port);
        }
        // ищем порты сервера
        port = HeaderValueReader.ReadValue(response, "server_port", new Char[] { '=' }, new Char[] { '-' });
        if (!String.IsNullOrEmpty(port))
        {
            videoServerRtpPort = Int32.Parse(port);
        }
        port = HeaderValueReader.ReadValue(response, "server_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(port))
        {
            videoServerRtcpPort = Int32.Parse(port);
        }
        return true;
    }

    /// <summary>
    /// Uses the same transport handling as the video setup, but reads no session or timeout, so the
    /// values from the video reply stay as they were.
    /// </summary>
    public override Boolean ParseAudioSetupResponse(String response, Boolean flag)
    {
        // ищем настройки транспортного протокола (может быть или TCP или UDP)
        audioInterleavedStart = HeaderValueReader.ReadValue(response, "interleaved", new Char[] { '=' }, new Char[] { '-' });
        if (String.IsNullOrEmpty(audioInterleavedStart))
        {
            // нету интерлива - ищем порты
            audioInterleavedStart = HeaderValueReader.ReadValue(response, "client_port", new Char[] { '=' }, new Char[] { '-' });
            if (String.IsNullOrEmpty(audioInterleavedStart))
            {
                // нет ни интерлива ни портов - косяк
                return false;
            }
        }
        audioInterleavedEnd = HeaderValueReader.ReadValue(response, "interleaved", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(audioInterleavedEnd))
        {
            // нету интерлива - ищем порты
            audioInterleavedEnd = HeaderValueReader.ReadValue(response, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(audioInterleavedEnd))
            {
                // нет ни интерлива ни портов - косяк
                return false;
            }
        }

        // если настройки UDP - ищем порты клиента
        String port = HeaderValueReader.ReadValue(response, "client_port", new Char[] { '=' }, new Char[] { '-' });
        if (!String.IsNullOrEmpty(port))
        {
            audioClientRtpPort = Int32.Parse(port);
        }
        port = HeaderValueReader.ReadValue(response, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(port))
        {
            audioClientRtcpPort = Int32.Parse(port);
        }
        // ищем порты сервера
        port = HeaderValueReader.ReadValue(response, "server_port", new Char[] { '=' }, new Char[] { '-' });
        if (!String.IsNullOrEmpty(port))
        {
            audioServerRtpPort = Int32.Parse(port);
        }
        port = HeaderValueReader.ReadValue(response, "server_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(port))
        {
            audioServerRtcpPort = Int32.Parse(port);
        }
        return true;
    }

    /// <summary>
    /// Only the channel or client port pair is read; no numeric ports are stored for metadata, and
    /// the method returns false when neither form is present.
    /// </summary>
    public override Boolean ParseMetadataSetupResponse(String response, Boolean flag)
    {
        // ищем настройки транспортного протокола (может быть или TCP или UDP)
        metadataInterleavedStart = HeaderValueReader.ReadValue(response, "interleaved", new Char[] { '=' }, new Char[] { '-' });
        if (String.IsNullOrEmpty(metadataInterleavedStart))
        {
            // нету интерлива - ищем порты
            metadataInterleavedStart = HeaderValueReader.ReadValue(response, "client_port", new Char[] { '=' }, new Char[] { '-' });
            if (String.IsNullOrEmpty(metadataInterleavedStart))
            {
                // нет ни интерлива ни портов - косяк
                return false;
            }
        }
        metadataInterleavedEnd = HeaderValueReader.ReadValue(response, "interleaved", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(metadataInterleavedEnd))
        {
            // нету интерлива - ищем порты
            metadataInterleavedEnd = HeaderValueReader.ReadValue(response, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(metadataInterleavedEnd))
            {
                // нет ни интерлива ни портов - косяк
                return false;
            }
        }
        return true;
    }
}
