/*
 * Turns the text of RTSP answers into the public fields of RtspParserBase2, finding each value by
 * a key lookup through TextUtils.GetFieldValue with start and end characters. ParseSdp reads the
 * session description in one pass and cuts its working copy at the video, then audio, then
 * metadata media lines, so each section is searched only in the text after the previous one. It
 * also decodes the hex config into ConfigBytes, packs the audio format into AudioCodecConfig and
 * maps the channels it found to ResolvedStreamType. The other three methods read transport
 * channels and ports into three separate sets of fields, all trying interleaved first and
 * client_port second.
 */
using System;

public class RtspHeaderParser : RtspParserBase2
    {
        public byte[] ConfigBytes;

        /// <summary>
        /// Returns false only when the video payload type, or the config while ParseConfigHex is
        /// set, is missing; fields read before that point stay set. Int32.Parse throws on a payload
        /// value that is not a number.
        /// </summary>
        public override bool ParseSdp(string response, bool flag)
        {
            System.Text.RegularExpressions.Regex m;
            System.Text.RegularExpressions.Match match;
            // Подправим \r\n
            string sdp = (string) response.Clone();

            // Line breaks become '%' so that GetFieldValue can use '%' as the end of an SDP line;
            // every later lookup in this method relies on that.
            sdp = sdp.Replace("\r", "%");
            sdp = sdp.Replace("\n", "%");

            string formatControl;
            string audio, metadata;
            string dataSplit;

            // ContentBase is overwritten only by a non-empty header value, so an earlier value
            // survives an answer without Content-Base.
            string ret = TextUtils.GetFieldValue(sdp, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
            if (!string.IsNullOrEmpty(ret))
                ContentBase = ret;

            m = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
            match = m.Match(sdp);
            // From here sdp holds only the text after the video m-line. Keys found below therefore
            // come from the video section or a later one.
            sdp = TextUtils.GetFieldValue(sdp, match.Value, new char[] { ' ' }, new char[] { });

            VideoFormatText = TextUtils.GetFieldValue(sdp, "0", new char[] { ' ' }, new char[] { ' ' });

            // For a line such as "m=video 0 RTP/AVP 96", the token after RTP/AVP ends at a space,
            // '%' or '?' and gives 96.
            formatControl = TextUtils.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(formatControl))
                VideoPayloadType = Int32.Parse(formatControl);
            else
                return false;

            if (ParseTrackIds)
            {
                // For "a=control:trackID=1", the text after "trac" and 'k' is "ID=1", giving
                // "trackID=1". An empty result leaves only "track", and then the videoID= form is
                // tried.
                VideoTrackControl = "track" + TextUtils.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                if (VideoTrackControl == "track")
                    VideoTrackControl = "videoID=" + TextUtils.GetFieldValue(sdp, "videoID", new char[] { '=' }, new char[] { '%', '?' });
            }

            VideoControlUrl = TextUtils.GetFieldValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
            // Only a value containing "rtsp", such as an absolute URL, is kept; a relative one
            // like "trackID=1" leaves the field empty.
            VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

            if (ParseConfigHex)
            {
                // The config value ends at the first of these separators. If it is empty, the
                // whole parse fails even though video was already found.
                string configHex = TextUtils.GetFieldValue(sdp, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
                if (configHex == string.Empty)
                    return false;

                // Upper-casing lets the switch list only capital A to F. Any other character keeps
                // the array's default of 0.
                configHex = configHex.ToUpper();
                byte[] ArrayToDecode = new byte[configHex.Length];

                for (int i = 0; i < configHex.Length; i++)
                {
                    switch (configHex.Substring(i, 1))
                    {
                        case "0":
                            ArrayToDecode[i] = 0;
                            break;
                        case "1":
                            ArrayToDecode[i] = 1;
                            break;
                        case "2":
                            ArrayToDecode[i] = 2;
                            break;
                        case "3":
                            ArrayToDecode[i] = 3;
                            break;
                        case "4":
                            ArrayToDecode[i] = 4;
                            break;
                        case "5":
                            ArrayToDecode[i] = 5;
                            break;
                        case "6":
                            ArrayToDecode[i] = 6;
                            break;
                        case "7":
                            ArrayToDecode[i] = 7;
                            break;
                        case "8":
                            ArrayToDecode[i] = 8;
                            break;
                        case "9":
                            ArrayToDecode[i] = 9;
                            break;
                        case "A":
                            ArrayToDecode[i] = 0xA;
                            break;
                        case "B":
                            ArrayToDecode[i] = 0xB;
                            break;
                        case "C":
                            ArrayToDecode[i] = 0xC;
                            break;
                        case "D":
                            ArrayToDecode[i] = 0xD;
                            break;
                        case "E":
                            ArrayToDecode[i] = 0xE;
                            break;
                        case "F":
                            ArrayToDecode[i] = 0xF;
                            break;
                        default: break;
                    }
                }
                // Digit pairs become bytes, high digit first: "1210" gives 0x12, 0x10. The result
                // is at least 29 bytes, zero-filled past the decoded ones, and an odd final digit
                // is dropped.
                byte[] numArray = new byte[Math.Max(29, ArrayToDecode.Length / 2)];
                for (int i = 0; i < Math.Min(ArrayToDecode.Length / 2, numArray.Length); i++)
                    numArray[i] = (byte)((ArrayToDecode[i * 2] * 16) + ArrayToDecode[i * 2 + 1]);

                ConfigBytes = numArray;
            }

            // The audio and metadata flags below are assigned only for the matching requested
            // types. Otherwise they keep what Reset leaves, and the final mapping reads them
            // either way.
            MediaChannels.Reset();
            if (RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly ||
                RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio ||
                RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
            {
                m = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
                match = m.Match(sdp);
                if (!string.IsNullOrEmpty(match.Value))
                {
                    // sdp is cut again here, so the metadata section below starts from the text
                    // after the audio m-line.
                    sdp = TextUtils.GetFieldValue(sdp, match.Value, new char[] { ' ' }, new char[] { });

                    audio = TextUtils.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                    if (!string.IsNullOrEmpty(audio))
                    {
                        AudioPayloadType = Int32.Parse(audio);

                        if (ParseTrackIds)
                        {
                            AudioTrackControl = "track" + TextUtils.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                            if (AudioTrackControl == "track")
                                AudioTrackControl = "audioID=" + TextUtils.GetFieldValue(sdp, "audioID", new char[] { '=' }, new char[] { '%', '?' });
                        }

                        AudioControlUrl = TextUtils.GetFieldValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
                        AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                        // rtpmap is read from a lower-case copy: "a=rtpmap:97 MPEG4-GENERIC/16000"
                        // yields "mpeg4-generic", the token after the space up to '/', which
                        // selects MPEG. The first match anywhere in the remaining text is used.
                        string lowerStreamedString = sdp.ToLower();
                        string rtpmap = TextUtils.GetFieldValue(lowerStreamedString, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                        // AudioCodecConfig layout: a 4-byte little-endian Int32 holding the format
                        // name's character count, then the name as UTF-8 bytes. For MPEG the mode
                        // text follows, and for G.726 the text after "726-" up to '/'. That tail
                        // has no length of its own and runs to the end of the array.
                        System.IO.MemoryStream mStrm = new System.IO.MemoryStream();
                        System.IO.BinaryWriter binWrtr = new System.IO.BinaryWriter(mStrm);
                        string aFormat = string.Empty;
                        if (rtpmap.Contains("mpeg"))
                        {
                            aFormat = Basic.Deprecated.EncodingFormats.MPEG.ToString();
                            string mode = TextUtils.GetFieldValue(lowerStreamedString, "mode", new char[] { ';' }, new char[] { '%' });
                            binWrtr.Write(aFormat.Length);
                            binWrtr.Write(System.Text.Encoding.UTF8.GetBytes(aFormat));
                            binWrtr.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                        }
                        else if (rtpmap.Contains("726"))
                        {
                            aFormat = Basic.Deprecated.EncodingFormats.G726.ToString();
                            // In the lower-case copy, "g726-32/8000" gives "32".
                            string g726_2 = TextUtils.GetFieldValue(lowerStreamedString, "726", new char[] { '-' }, new char[] { '/' });
                            binWrtr.Write(aFormat.Length);
                            binWrtr.Write(System.Text.Encoding.UTF8.GetBytes(aFormat));
                            binWrtr.Write(System.Text.Encoding.UTF8.GetBytes(g726_2));
                        }
                        else if (rtpmap.Contains("amr"))
                        {
                            aFormat = Basic.Deprecated.EncodingFormats.AMR.ToString();
                            binWrtr.Write(aFormat.Length);
                            binWrtr.Write(System.Text.Encoding.UTF8.GetBytes(aFormat));
                        }
                        else
                        {
                            // Any rtpmap that matches none of the three checks, an empty one
                            // included, is recorded as G711.
                            aFormat = Basic.Deprecated.EncodingFormats.G711.ToString();
                            binWrtr.Write(aFormat.Length);
                            binWrtr.Write(System.Text.Encoding.UTF8.GetBytes(aFormat));
                        }
                        // The stream's bytes are copied into an array of exactly its length before
                        // the writer and stream are closed.
                        AudioCodecConfig = new byte[mStrm.Length];
                        mStrm.Seek(0, System.IO.SeekOrigin.Begin);
                        mStrm.Read(AudioCodecConfig, 0, (int)mStrm.Length);
                        binWrtr.Close();
                        mStrm.Close();

                        MediaChannels.HasAudio = true;
                    }
                    else
                    {
                        MediaChannels.HasAudio = false;
                        Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                    }
                }
                else
                {
                    MediaChannels.HasAudio = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            if (RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.MetadataOnly ||
                RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata ||
                RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
            {
                // The metadata block is found by cutting past the audio m-line and then past the
                // next "m=". When the audio branch above has already cut sdp, this search runs on
                // that shorter text.
                m = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
                match = m.Match(sdp);

                sdp = TextUtils.GetFieldValue(sdp, match.Value, new char[] { ' ' }, new char[] { });
                sdp = TextUtils.GetFieldValue(sdp, "m=", new char[] { ' ' }, new char[] { });

                dataSplit = TextUtils.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(dataSplit))
                {
                    // Int32.Parse throws here on a payload value that is not a number.
                    MetadataPayloadType = Int32.Parse(dataSplit);
                    if (ParseTrackIds)
                        MetadataTrackControl = "track" + TextUtils.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                    MetadataControlUrl = TextUtils.GetFieldValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
                    MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                    // Metadata success is recorded in MediaChannels.AudioReady, and the mapping
                    // below reads that field as the metadata flag.
                    MediaChannels.AudioReady = true;
                }
                else
                {
                    MediaChannels.AudioReady = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
                }
            }
            // VideoOnly clears both flags, so the mapping below yields VideoOnly.
            if (RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly)
            {
                MediaChannels.HasAudio = false;
                MediaChannels.AudioReady = false;
            }
            // Both AudioReady and HasAudio give VideoaAndAudioAndMetadata, AudioReady alone gives
            // VideoAndMetadata, HasAudio alone gives VideoAndAudio, and neither gives VideoOnly.
            // For example, an audio payload found while AudioReady stays false yields
            // VideoAndAudio.
            if (MediaChannels.AudioReady && MediaChannels.HasAudio)
                ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
            else if (MediaChannels.AudioReady && !MediaChannels.HasAudio)
                ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
            else if (!MediaChannels.AudioReady && MediaChannels.HasAudio)
                ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
            else if (!MediaChannels.AudioReady && !MediaChannels.HasAudio)
                ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;

            return true;
        }

        /// <summary>
        /// The timeout defaults to 15 seconds when absent. False is returned when the session id or
        /// either channel value is missing, with fields read before that point already set. A
        /// missing port leaves its field unchanged.
        /// </summary>
        public override bool ParseSessionTransport(string response, bool flag)
        {
            // The value after "timeout" and '=' is read with no end character given; Int32.Parse
            // throws if the text found is not a plain number.
            string timeout = TextUtils.GetFieldValue(response, "timeout", new char[] { '=' }, new char[] { });
            if (string.IsNullOrEmpty(timeout))
                SessionTimeoutSeconds = 15;
            else
                SessionTimeoutSeconds = Int32.Parse(timeout);

            // For "Session: 12345678;timeout=60", this is the text between ':' and ';'.
            SessionId = TextUtils.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SessionId))
                return false;

            // "interleaved=0-1" gives RTP channel "0" and RTCP channel "1". Without it, a pair
            // such as "client_port=5000-5001" fills the same fields.
            InterleavedRtpChannel = TextUtils.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(InterleavedRtpChannel))
            {
                InterleavedRtpChannel = TextUtils.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
                if (string.IsNullOrEmpty(InterleavedRtpChannel))
                    return false;
            }

            InterleavedRtcpChannel = TextUtils.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(InterleavedRtcpChannel))
            {
                InterleavedRtcpChannel = TextUtils.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(InterleavedRtcpChannel))
                    return false;
            }

            // The ports are read independently of the channels, so a client_port pair sets these
            // fields even when interleaved values were found above.
            string data = TextUtils.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(data))
                ClientRtpPort = Int32.Parse(data);

            data = TextUtils.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(data))
                ClientRtcpPort = Int32.Parse(data);

            // "server_port=6970-6971" gives ServerRtpPort 6970 and ServerRtcpPort 6971.
            data = TextUtils.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(data))
                ServerRtpPort = Int32.Parse(data);

            data = TextUtils.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(data))
                ServerRtcpPort = Int32.Parse(data);

            return true;
        }
        /// <summary>
        /// Uses the same channel fallback and port lookups as ParseSessionTransport. It writes only
        /// the ParsedInterleaved and Alt fields and reads no session id or timeout.
        /// </summary>
        public override bool ParseTransportPorts(string response, bool flag)
        {
            ParsedInterleavedRtpChannel = TextUtils.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(ParsedInterleavedRtpChannel))
            {
                ParsedInterleavedRtpChannel = TextUtils.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
                if (string.IsNullOrEmpty(ParsedInterleavedRtpChannel))
                    return false;
            }

            ParsedInterleavedRtcpChannel = TextUtils.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(ParsedInterleavedRtcpChannel))
            {
                ParsedInterleavedRtcpChannel = TextUtils.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(ParsedInterleavedRtcpChannel))
                    return false;
            }

            string data = TextUtils.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(data))
                AltClientRtpPort = Int32.Parse(data);

            data = TextUtils.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(data))
                AltClientRtcpPort = Int32.Parse(data);

            data = TextUtils.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(data))
                AltServerRtpPort = Int32.Parse(data);

            data = TextUtils.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(data))
                AltServerRtcpPort = Int32.Parse(data);

            return true;
        }

        /// <summary>
        /// Reads only the channel pair, with the same interleaved-then-client_port fallback. It
        /// returns false when either value is missing and sets no ports.
        /// </summary>
        public override bool ParseChannelIds(string response, bool flag)
        {
            ChannelRtpId = TextUtils.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(ChannelRtpId))
            {
                ChannelRtpId = TextUtils.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
                if (string.IsNullOrEmpty(ChannelRtpId))
                    return false;
            }

            ChannelRtcpId = TextUtils.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(ChannelRtcpId))
            {
                ChannelRtcpId = TextUtils.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(ChannelRtcpId))
                    return false;
            }

            return true;
        }
    }
