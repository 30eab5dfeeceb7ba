/*
 * Reads RTSP reply text into inherited state. An SDP body yields payload types, track ids, control
 * URLs, H.264 parameter sets and an audio codec blob, and a setup reply yields the session id,
 * timeout and RTP/RTCP channel numbers. ParseSessionDescription walks the media sections in a
 * fixed order (video, then audio, then metadata), and each section searches text that the earlier
 * sections have already cut down, so that order matters. Each section runs only when
 * RequestedStreamType asks for it and sets a Capabilities flag, and the final combination of flags
 * picks StreamType. The three transport methods share one lookup: the interleaved pair first, then
 * client_port.
 */
using System;
using System.Linq;
using ByteArrayHelper = ByteArrayExtensions;

public class RtspResponseHandler : RtspParserBase4
{
    /// <summary>
    /// Start code followed by the decoded first entry of sprop-parameter-sets. It is rebuilt on
    /// every video parse.
    /// </summary>
    public byte[] VideoSpsBytes;
    /// <summary>
    /// Start code followed by the decoded second entry of sprop-parameter-sets. When the list has
    /// only one entry, an empty string is decoded instead.
    /// </summary>
    public byte[] VideoPpsBytes;

    public RtspResponseHandler()
    {
    }
    /// <summary>
    /// Returns false only when the video payload type is needed from the m=video line and is not
    /// found there. Int32.Parse throws FormatException if an extracted payload type or timeout is
    /// not numeric. Every other path returns true, with missing audio or metadata reported through
    /// Capabilities flags and warnings.
    /// </summary>
    public override bool ParseSessionDescription(string response, bool payloadFromRtpmap)
    {
        string sdp = (string)response.Clone();
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");


        string videoPayload, audioPayload, metadataPayload;
       
        // ContentBaseUrl is overwritten only when a non-empty value is found, so a URL set earlier
        // survives an SDP that has no Content-Base header.
        string contentBase = ConfigParser.ExtractValue(sdp, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();

        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBaseUrl = contentBase;
        }

        System.Text.RegularExpressions.Regex regex = null;
        System.Text.RegularExpressions.Match match = null;

        // The video block runs for the four requested types that include video. It also resets
        // Capabilities, which clears any flags left over from an earlier parse before the audio
        // and metadata blocks set theirs.
        if (RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly
            || RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio
                || RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata
                    || RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
        {

            regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
            match = regex.Match(sdp);

            // From here on, sdp is narrowed to the text after the m=video line. Later searches,
            // including those in the audio and metadata blocks, therefore find video-section
            // values first and skip anything that came before that line.
            sdp = ConfigParser.ExtractValue(sdp, match.Value, new char[] { ' ' }, new char[] { });
            VideoPayloadTypeText = ConfigParser.ExtractValue(
                response,
                 "0",
                new char[] { ' ' },
                new char[] { ' ' });

            if (!payloadFromRtpmap)
            {
                // Takes the payload type from the media line. For "m=video 0 RTP/AVP 96%" the text
                // after "RTP/AVP " up to the next '%', '?' or space is "96".
                videoPayload = ConfigParser.ExtractValue(
                       sdp,
                       "RTP/AVP",
                       new char[] { ' ' },
                       new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(videoPayload))
                {
                    VideoPayloadType = Int32.Parse(videoPayload);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // For "a=rtpmap:96 H264/90000" the text between ':' and the first space or 'H' is
                // "96". Nothing checks for empty text here, so Int32.Parse throws if the rtpmap
                // line is missing.
                VideoPayloadType = Int32.Parse(ConfigParser.ExtractValue(
                                                            sdp,
                                                            "rtpmap",
                                                            new char[] { ':' },
                                                            new char[] { ' ', 'H' }));
            }
            if (IncludeTrackIds)
            {
                // When the "trac" lookup finds nothing, the result is just "track", and that exact
                // value triggers the videoID= fallback below.
                VideoTrackId = "track" + ConfigParser.ExtractValue(sdp,
                                                                                     "trac",
                                                                                     new char[] { 'k' },
                                                                                     new char[] { '%', '?' });
                if (VideoTrackId == "track")
                {
                    VideoTrackId =
                        "videoID=" + ConfigParser.ExtractValue(sdp, "videoID", new char[] { '=' }, new char[] { '%', '?' });
                }
            }

            VideoControlUrl = ConfigParser.ExtractValue(
                                            sdp,
                                            "control",
                                            new char[] { ':' },
                                            new char[] { '%' });
            // A control value is kept only if it contains "rtsp". Relative values such as
            // "trackID=1" become empty.
            VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

            string bufferValue = "";
            string bufferValue1 = "";
            string bufferstring = "";
            bufferstring = ConfigParser.ExtractValue(sdp, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });
            // When ParseConfigEnabled is false, both parameter strings stay empty, yet the SPS and
            // PPS arrays below are still rebuilt from start bytes plus the decoded empty text.
            if (ParseConfigEnabled)
            {
                // The parameter sets arrive as one comma-separated list. For "Z0IA,aM4" the first
                // entry goes to the SPS and the second to the PPS, and any further entries are
                // ignored.
                string[] parametr = bufferstring.Split(new char[] { ',' });
                if (parametr.Length < 2)
                {
                    bufferValue = parametr[0];
                }
                else
                {
                    bufferValue = parametr[0];
                    bufferValue1 = parametr[1];
                }

            }

            // The H.264 start code is prepended to each parameter set so that each can be handed
            // on like any other start-coded frame unit.
            byte[] start_bytes = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264Rtsp);
            VideoSpsBytes =
                ByteArrayHelper.Concat(
                    start_bytes,
                    BitConverterHelper.DecodeBase64(
                        bufferValue)).ToArray();
            VideoPpsBytes = ByteArrayHelper.Concat(
                start_bytes,
                BitConverterHelper.DecodeBase64(bufferValue1)).ToArray();
            Capabilities.Reset();
            Capabilities.HasVideo = true;

        }

        // The audio block runs for the three requested types that include audio. If the text has
        // no m=audio line, it only clears HasAudio and logs a warning.
        if (RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly
            || RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio
                || RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
        {

            regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
            match = regex.Match(sdp);
            if (!string.IsNullOrEmpty(match.Value))
            {
                // Narrows sdp again, to the text after m=audio, so the control and rtpmap lookups
                // below read the audio section.
                sdp = ConfigParser.ExtractValue(sdp, match.Value, new char[] { ' ' }, new char[] { });
                audioPayload = ConfigParser.ExtractValue(
                       sdp,
                       "RTP/AVP",
                       new char[] { ' ' },
                       new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audioPayload))
                {
                    AudioPayloadType = Int32.Parse(audioPayload);
                    if (IncludeTrackIds)
                    {
                        AudioTrackId = "track" + ConfigParser.ExtractValue(sdp,
                                                                                       "trac",
                                                                                         new char[] { 'k' },
                                                                                         new char[] { '%', '?' });
                        if (AudioTrackId == "track")
                        {
                            AudioTrackId =
                                "audioID=" + ConfigParser.ExtractValue(sdp, "audioID", new char[] { '=' }, new char[] { '%', '?' });
                        }
                    }

                    AudioControlUrl = ConfigParser.ExtractValue(
                                                    sdp,
                                                    "control",
                                                    new char[] { ':' },
                                                    new char[] { '%' });
                    AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                    // Lowercasing lets the codec checks match any case. For "a=rtpmap:0 PCMU/8000"
                    // the text between the space and '/' is "pcmu".
                    string bufferRus = sdp.ToLower();
                    string typeCoder = ConfigParser.ExtractValue(
                        bufferRus,
                        "rtpmap",
                        new char[] { ' ' },
                        new char[] { '/' });
                    // The codec blob is laid out as a 4-byte length (from
                    // BinaryWriter.Write(int)), then the UTF-8 name, then codec-specific text with
                    // no length prefix. That trailing text is found only by reading to the end of
                    // the blob.
                    System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                    System.IO.BinaryWriter writer = new System.IO.BinaryWriter(memoryStream);
                    string formatName = String.Empty;
                    // The checks run in order (mpeg, 726, amr, pcma, pcmu) and the first substring
                    // that matches decides the codec.
                    if (typeCoder.Contains("mpeg"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.LtvMpeg4Audio.ToString();
                        // For MPEG audio, the text after "mode" and ';' up to end of line is
                        // appended, which keeps the mode setting and any parameters that follow it
                        // on that line.
                        string bufferCoderMode = ConfigParser.ExtractValue(
                        bufferRus,
                        "mode",
                        new char[] { ';' },
                        new char[] { '%' });
                        writer.Write(formatName.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(bufferCoderMode));

                    }
                    else
                        if (typeCoder.Contains("726"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.LtvG726Audio.ToString();
                        // For "g726-32/8000" the text between '-' and '/' is "32", which is
                        // appended after the name.
                        string ber = ConfigParser.ExtractValue(
                        bufferRus,
                        "726",
                        new char[] { '-' },
                        new char[] { '/' });
                        writer.Write(formatName.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(ber));

                    }
                    else
                            if (typeCoder.Contains("amr"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.LtvAmrAudio.ToString();
                        writer.Write(formatName.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));

                    }
                    else
                                if (typeCoder.Contains("pcma"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.LtvG711ALawAudio.ToString();
                        writer.Write(formatName.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));

                    }
                    else
                                    if (typeCoder.Contains("pcmu"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.LtvG711MuLawAudio.ToString();
                        writer.Write(formatName.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));

                    }
                    else
                    {
                        // An unsupported codec switches audio off. The metadata block, the
                        // VideoOnly reset and the StreamType choice still run.
                        Logger.Warn("LtvGorizont не поддерживает тип кодека " + typeCoder);
                        Capabilities.HasAudio = false;
                    }
                    // AudioConfigBytes is replaced only when a codec matched. For an unsupported
                    // codec, the bytes from an earlier parse are left in place.
                    if (formatName != String.Empty)
                    {
                        AudioConfigBytes = new byte[(int)memoryStream.Length];
                        memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                        memoryStream.Read(AudioConfigBytes, 0, (int)memoryStream.Length);
                    }

                    writer.Close();
                    memoryStream.Close();
                    // HasAudio ends up true exactly when one of the five codec branches ran, so it
                    // also overrides the false set in the unsupported branch.
                    Capabilities.HasAudio = formatName != String.Empty;
                }
                else
                {
                    Capabilities.HasAudio = false;
                    Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }

            }
            else
            {
                Capabilities.HasAudio = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }

        }

        // The metadata block runs for the three requested types that include metadata.
        if (RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.MetadataOnly
            || RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata
                || RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
        {

            // Metadata is looked up past the m=audio line (or the m=video line when there is no
            // audio line) and then past the next "m=". This takes the metadata media line to come
            // after audio. text may already be narrowed by the video and audio blocks.
            regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
            match = regex.Match(sdp);
            if (!match.Success)
            {
                match = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video").Match(sdp);
            }
            sdp = ConfigParser.ExtractValue(sdp, match.Value, new char[] { ' ' }, new char[] { });
            // Skips once more, past the next "m=", so that the RTP/AVP lookup reads the following
            // media line rather than the audio or video one.
            sdp = ConfigParser.ExtractValue(sdp, "m=", new char[] { ' ' }, new char[] { });
            metadataPayload = ConfigParser.ExtractValue(
                   sdp,
                   "RTP/AVP",
                   new char[] { ' ' },
                   new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(metadataPayload))
            {
                MetadataPayloadType = Int32.Parse(metadataPayload);
                if (IncludeTrackIds)
                {
                    // Unlike video and audio, there is no fallback form here, so a section without
                    // "track" leaves MetadataTrackId as just "track".
                    MetadataTrackId = "track" + ConfigParser.ExtractValue(sdp,
                                                                                 "trac",
                                                                                 new char[] { 'k' },
                                                                                 new char[] { '%', '?' });
                }
                MetadataControlUrl = ConfigParser.ExtractValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
                // Same rule as for video and audio: only a value containing "rtsp" is kept.
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";
                Capabilities.HasMetadata = true;
            }
            else
            {
                Capabilities.HasMetadata = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        // For a video-only request, the audio and metadata flags are forced off whatever they held
        // before.
        if (RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly)
        {
            Capabilities.HasAudio = false;
            Capabilities.HasMetadata = false;
        }

        // Maps the three flags to a stream type. Two combinations are not listed (no flags set,
        // and audio plus metadata without video), and both leave StreamType unchanged.
        if (Capabilities.HasVideo
            && Capabilities.HasAudio
                && Capabilities.HasMetadata)
        {
            StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else
        if (Capabilities.HasVideo
            && Capabilities.HasAudio
                && !Capabilities.HasMetadata)
        {
            StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        }
        else
        if (Capabilities.HasVideo
            && !Capabilities.HasAudio
                && Capabilities.HasMetadata)
        {
            StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
        }
        else
        if (Capabilities.HasVideo
            && !Capabilities.HasAudio
                && !Capabilities.HasMetadata)
        {
            StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }
        else
        if (!Capabilities.HasVideo
            && !Capabilities.HasAudio
                && Capabilities.HasMetadata)
        {
            StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.MetadataOnly;
        }
        else
        if (!Capabilities.HasVideo
            && Capabilities.HasAudio
                && !Capabilities.HasMetadata)
        {
            StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly;
        }



        return true;
    }
    /// <summary>
    /// Reads the session timeout and id, then the RTP and RTCP numbers. It returns false when the
    /// session id or either number is missing.
    /// </summary>
    public override bool ParseSetupResponse(string response, bool usingRtp)
    {

        // For "Session: 12AB;timeout=60" this reads "60". The same header yields the session id
        // below.
        string timeout = ConfigParser.ExtractValue(response, "timeout", new char[] { '=' }, new char[] { });

        if (string.IsNullOrEmpty(timeout))
        {
            // With no timeout in the reply, a default of 15 is used.
            SessionTimeout = 15;
        }
        else
        {
            SessionTimeout = Int32.Parse(timeout);
        }
        // The id stops at ';' or a line break, so "12AB;timeout=60" gives "12AB" without the
        // timeout part.
        SessionId = ConfigParser.ExtractValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });

        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }


        // For "interleaved=0-1" the RTP value is "0", the text between '=' and '-'. The
        // client_port pair is used only when no interleaved pair is found.
        RtpChannelText = ConfigParser.ExtractValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });

        if (RtpChannelText == string.Empty)
        {
            RtpChannelText = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (RtpChannelText == string.Empty)
            {
                return false;
            }
        }

        // The RTCP value is the second half of the same pair, for example "1" from
        // "interleaved=0-1", ending at ';' or a line break.
        RtcpChannelText = ConfigParser.ExtractValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (RtcpChannelText == string.Empty)
        {
            RtcpChannelText = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (RtcpChannelText == string.Empty)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Uses the same interleaved-then-client_port lookup as ParseSetupResponse, but stores into the
    /// Transport properties and reads no session data.
    /// </summary>
    public override bool ParseTransportPorts(string response, bool usingRtp)
    {
        TransportRtpChannel = ConfigParser.ExtractValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });

        if (string.IsNullOrEmpty(TransportRtpChannel))
        {

            TransportRtpChannel = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(TransportRtpChannel))
            {
                return false;
            }
        }

        // If only an interleaved RTP value is present, the RTCP value may still come from
        // client_port, because the two halves fall back separately.
        TransportRtcpChannel = ConfigParser.ExtractValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (string.IsNullOrEmpty(TransportRtcpChannel))
        {
            TransportRtcpChannel = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(TransportRtcpChannel))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Uses the same pair lookup again and fills the Interleaved properties. It fails when either
    /// half is missing in both forms.
    /// </summary>
    public override bool ParseInterleavedChannels(string response, bool usingRtp)
    {
        InterleavedRtpChannel = ConfigParser.ExtractValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });

        if (string.IsNullOrEmpty(InterleavedRtpChannel))
        {
            InterleavedRtpChannel = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(InterleavedRtpChannel))
            {
                return false;
            }
        }
        // The second number of the pair becomes the RTCP channel. For "client_port=5000-5001;" it
        // is "5001".
        InterleavedRtcpChannel = ConfigParser.ExtractValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (string.IsNullOrEmpty(InterleavedRtcpChannel))
        {
            InterleavedRtcpChannel = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(InterleavedRtcpChannel))
            {
                return false;
            }
        }
        return true;

    }
}
