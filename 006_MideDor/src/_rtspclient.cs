/*
 * Reads RTSP text replies from a device into properties held by the base class. ParseSdp narrows a
 * copy of the session description step by step, first to the text after the video media line,
 * then, when requested, past the audio line and the next media line, and takes payload types,
 * track and control values, an audio codec descriptor and the resolved stream type from each part.
 * The setup-reply parsers read channel or port pairs, and ParseSessionTransport also the session
 * id and timeout. Every lookup goes through Hlp.GetFieldValue with a key, the characters that
 * follow it and the characters that end the value.
 */
using MideDor.DevCon.Novus.Basic.Deprecated;
using MideDor.DevCon.Novus.Basic.RTP.Core;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

public class RtspResponseParser12 : RtspParserBase2
{
    public RtspResponseParser12()
    {

    }

    /// <summary>
    /// Returns false only when no video payload type is found; missing audio or metadata is logged
    /// and recorded in MediaChannels instead. int.Parse throws on a non-numeric payload type rather
    /// than returning false.
    /// </summary>
    public override bool ParseSdp(string sdpData, bool isRealUrl)
    {
        // Strings are immutable, so the Replace calls below build new strings and sdpData stays as
        // given.
        string tmpSdpData = (string)sdpData.Clone();

        // CR and LF both become '%', so '%' serves as the one line terminator for the lookups
        // below; a CRLF pair becomes "%%".
        tmpSdpData = tmpSdpData.Replace("\r", "%");
        tmpSdpData = tmpSdpData.Replace("\n", "%");

        string videoPayloadTypeStr;
        string audioPayloadTypeStr;
        string metadataPayloadTypeStr;

        // ContentBase keeps its earlier value when the header is absent or blank.
        string contentBase = Hlp.GetFieldValue(tmpSdpData, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBase = contentBase;
        }

        Regex reg = new Regex(@"m\s?=\s?video");
        Match match = reg.Match(tmpSdpData);

        // From here tmpSdpData holds only the text after the video media line, so keys such as
        // "control" match the video section before any later one.
        tmpSdpData = Hlp.GetFieldValue(tmpSdpData, match.Value, new char[] { ' ' }, new char[] { });

        VideoFormatText = Hlp.GetFieldValue(tmpSdpData, "0", new char[] { ' ' }, new char[] { ' ' });

        // The payload type is the token after "RTP/AVP", ended by a space, line end or '?':
        // "m=video 0 RTP/AVP 96" gives "96".
        videoPayloadTypeStr = Hlp.GetFieldValue(tmpSdpData, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(videoPayloadTypeStr))
        {
            VideoPayloadType = int.Parse(videoPayloadTypeStr);
        }
        else
        {
            return false;
        }

        if (_isAxisCamera)
        {
            // An empty remainder after "trac" and 'k' leaves just "track", which switches to the
            // videoID= form.
            VideoTrackControl = "track" + Hlp.GetFieldValue(tmpSdpData, "trac", new char[] { 'k' }, new char[] { '%', '?' });
            if (VideoTrackControl == "track")
            {
                VideoTrackControl = "videoID=" + Hlp.GetFieldValue(tmpSdpData, "videoID", new char[] { '=' }, new char[] { '%', '?' });
            }
        }

        VideoControlUrl = Hlp.GetFieldValue(tmpSdpData, "control", new char[] { ':' }, new char[] { '%' });
        // Only a control value containing "rtsp" is kept; any other value becomes empty.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

        MediaChannels.Reset();

        // Audio is parsed only for the three stream types that include it; for other types
        // HasAudio is not set in this block.
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            reg = new Regex(@"m\s?=\s?audio");
            match = reg.Match(tmpSdpData);
            if (!string.IsNullOrEmpty(match.Value))
            {
                // Narrows again to the text after the audio media line; the metadata block below
                // starts from this narrowed text.
                tmpSdpData = Hlp.GetFieldValue(tmpSdpData, match.Value, new char[] { ' ' }, new char[] { });

                audioPayloadTypeStr = Hlp.GetFieldValue(tmpSdpData, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audioPayloadTypeStr))
                {
                    AudioPayloadType = int.Parse(audioPayloadTypeStr);

                    if (_isAxisCamera)
                    {
                        AudioTrackControl = "track" + Hlp.GetFieldValue(tmpSdpData, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                        if (AudioTrackControl == "track")
                        {
                            AudioTrackControl = "audioID=" + Hlp.GetFieldValue(tmpSdpData, "audioID", new char[] { '=' }, new char[] { '%', '?' });
                        }
                    }

                    AudioControlUrl = Hlp.GetFieldValue(tmpSdpData, "control", new char[] { ':' }, new char[] { '%' });
                    AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                    string tmpSdpDataLower = tmpSdpData.ToLower();
                    // The encoding name comes from the lowercased text after "rtpmap" and a space,
                    // up to '/'.
                    string audioPayloadTypeStrLower = Hlp.GetFieldValue(tmpSdpDataLower, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                    // AudioCodecConfig layout: a 4-byte little-endian int with the format name's
                    // character count, the name's UTF-8 bytes, then for the MPEG and 726 cases a
                    // parameter string with no length prefix that runs to the end. Checks run in
                    // order, so a name containing both "mpeg" and "726" counts as MPEG, and
                    // anything unmatched gets AudioG711_64.
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(ms);

                    string tmpStr = string.Empty;

                    if (audioPayloadTypeStrLower.Contains("mpeg"))
                    {
                        tmpStr = EncodingFormats.AudioMP4A_LATM_1023.ToString();
                        // The parameter is the text after "mode" and ';' up to line end.
                        string mp4aLatmPayloadType = Hlp.GetFieldValue(tmpSdpDataLower, "mode", new char[] { ';' }, new char[] { '%' });

                        bw.Write(tmpStr.Length);
                        bw.Write(Encoding.UTF8.GetBytes(tmpStr));
                        bw.Write(Encoding.UTF8.GetBytes(mp4aLatmPayloadType));
                    }
                    else if (audioPayloadTypeStrLower.Contains("726"))
                    {
                        tmpStr = EncodingFormats.AudioG726_40.ToString();
                        string g726 = Hlp.GetFieldValue(tmpSdpDataLower, "726", new char[] { '-' }, new char[] { '/' });

                        bw.Write(tmpStr.Length);
                        bw.Write(Encoding.UTF8.GetBytes(tmpStr));
                        bw.Write(Encoding.UTF8.GetBytes(g726));
                    }
                    else if (audioPayloadTypeStrLower.Contains("amr"))
                    {
                        tmpStr = EncodingFormats.AudioAmrWideband_23850.ToString();
                        bw.Write(tmpStr.Length);
                        bw.Write(Encoding.UTF8.GetBytes(tmpStr));
                    }
                    else
                    {
                        tmpStr = EncodingFormats.AudioG711_64.ToString();
                        bw.Write(tmpStr.Length);
                        bw.Write(Encoding.UTF8.GetBytes(tmpStr));
                    }

                    AudioCodecConfig = new byte[ms.Length];
                    // The writes left the stream position at the end; without rewinding, Read
                    // would copy nothing.
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(AudioCodecConfig, 0, (int)ms.Length);

                    bw.Close();
                    ms.Close();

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

        // Works on tmpSdpData as already narrowed above: after skipping past an audio line, the
        // text after the next "m=" is taken as the metadata section.
        if (RequestedStreamType == RtspStreamType.MetadataOnly || RequestedStreamType == RtspStreamType.VideoAndMetadata || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            reg = new Regex(@"m\s?=\s?audio");
            match = reg.Match(tmpSdpData);

            tmpSdpData = Hlp.GetFieldValue(tmpSdpData, match.Value, new char[] { ' ' }, new char[] { });
            tmpSdpData = Hlp.GetFieldValue(tmpSdpData, "m=", new char[] { ' ' }, new char[] { });

            metadataPayloadTypeStr = Hlp.GetFieldValue(tmpSdpData, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(metadataPayloadTypeStr))
            {
                _metadataPayloadTypeValue = int.Parse(metadataPayloadTypeStr);

                if (_isAxisCamera)
                {
                    MetadataTrackControl = "track" + Hlp.GetFieldValue(tmpSdpData, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }

                MetadataControlUrl = Hlp.GetFieldValue(tmpSdpData, "control", new char[] { ':' }, new char[] { '%' });
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                MediaChannels.HasMetadata = true;
            }
            else
            {
                MediaChannels.HasMetadata = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        // VideoOnly overrides whatever the blocks above set.
        if (RequestedStreamType == RtspStreamType.VideoOnly)
        {
            MediaChannels.HasAudio = false;
            MediaChannels.HasMetadata = false;
        }

        // The four branches cover every flag combination, and video is counted as present in each.
        if (MediaChannels.HasMetadata && MediaChannels.HasAudio)
        {
            ResolvedStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (MediaChannels.HasMetadata && !MediaChannels.HasAudio)
        {
            ResolvedStreamType = RtspStreamType.VideoAndMetadata;
        }
        else if (!MediaChannels.HasMetadata && MediaChannels.HasAudio)
        {
            ResolvedStreamType = RtspStreamType.VideoAndAudio;
        }
        else if (!MediaChannels.HasMetadata && !MediaChannels.HasAudio)
        {
            ResolvedStreamType = RtspStreamType.VideoOnly;
        }

        return true;
    }

    /// <summary>
    /// Returns false when the Session header or both channel sources are missing; port values are
    /// optional. Example: "Session: 1234;timeout=60" with "interleaved=0-1" gives timeout 60, a
    /// session id ending before ';', RTP channel "0" and RTCP channel "1".
    /// </summary>
    public override bool ParseSessionTransport(string setupRespData, bool isRealUrl)
    {
        string timeoutStr = Hlp.GetFieldValue(setupRespData, "timeout", new char[] { '=' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(timeoutStr))
        {
            // A default of 15 seconds is used when the reply has no timeout parameter.
            SessionTimeoutSeconds = 15;
        }
        else
        {
            SessionTimeoutSeconds = int.Parse(timeoutStr);
        }

        SessionId = Hlp.GetFieldValue(setupRespData, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        InterleavedRtpChannel = Hlp.GetFieldValue(setupRespData, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(InterleavedRtpChannel))
        {
            // With no interleaved field, as in "client_port=5000-5001", the client port values
            // stand in for the channels.
            InterleavedRtpChannel = Hlp.GetFieldValue(setupRespData, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(InterleavedRtpChannel))
            {
                return false;
            }
        }

        // The second value is the text after the '-' that follows the key, up to ';' or line end.
        InterleavedRtcpChannel = Hlp.GetFieldValue(setupRespData, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(InterleavedRtcpChannel))
        {
            InterleavedRtcpChannel = Hlp.GetFieldValue(setupRespData, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(InterleavedRtcpChannel))
            {
                return false;
            }
        }

        // Ports are stored only when present, so a missing field leaves the earlier value in
        // place.
        string tempStr = Hlp.GetFieldValue(setupRespData, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(tempStr))
        {
            _decoderVideoClientPort = int.Parse(tempStr);
        }

        tempStr = Hlp.GetFieldValue(setupRespData, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(tempStr))
        {
            ClientRtcpPort = int.Parse(tempStr);
        }

        tempStr = Hlp.GetFieldValue(setupRespData, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(tempStr))
        {
            ServerRtpPort = int.Parse(tempStr);
        }

        tempStr = Hlp.GetFieldValue(setupRespData, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(tempStr))
        {
            ServerRtcpPort = int.Parse(tempStr);
        }

        return true;
    }

    /// <summary>
    /// Same extraction as ParseSessionTransport, written to the Parsed and Alt properties; session
    /// id and timeout are not read, so they stay unchanged.
    /// </summary>
    public override bool ParseTransportPorts(string setupRespData, bool isRealUrl)
    {
        ParsedInterleavedRtpChannel = Hlp.GetFieldValue(setupRespData, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(ParsedInterleavedRtpChannel))
        {
            ParsedInterleavedRtpChannel = Hlp.GetFieldValue(setupRespData, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(ParsedInterleavedRtpChannel))
            {
                return false;
            }
        }

        ParsedInterleavedRtcpChannel = Hlp.GetFieldValue(setupRespData, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(ParsedInterleavedRtcpChannel))
        {
            ParsedInterleavedRtcpChannel = Hlp.GetFieldValue(setupRespData, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(ParsedInterleavedRtcpChannel))
            {
                return false;
            }
        }

        string tempStr = Hlp.GetFieldValue(setupRespData, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(tempStr))
        {
            AltClientRtpPort = int.Parse(tempStr);
        }

        tempStr = Hlp.GetFieldValue(setupRespData, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(tempStr))
        {
            AltClientRtcpPort = int.Parse(tempStr);
        }

        tempStr = Hlp.GetFieldValue(setupRespData, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(tempStr))
        {
            AltServerRtpPort = int.Parse(tempStr);
        }

        tempStr = Hlp.GetFieldValue(setupRespData, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(tempStr))
        {
            AltServerRtcpPort = int.Parse(tempStr);
        }

        return true;
    }

    /// <summary>
    /// Reads only the channel pair, with the same interleaved-then-client_port fallback, and
    /// returns false if either is missing; ChannelRtpId stays set when only the RTCP lookup fails.
    /// </summary>
    public override bool ParseChannelIds(string setupRespData, bool isRealUrl)
    {
        ChannelRtpId = Hlp.GetFieldValue(setupRespData, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(ChannelRtpId))
        {
            ChannelRtpId = Hlp.GetFieldValue(setupRespData, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(ChannelRtpId))
            {
                return false;
            }
        }

        ChannelRtcpId = Hlp.GetFieldValue(setupRespData, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(ChannelRtcpId))
        {
            ChannelRtcpId = Hlp.GetFieldValue(setupRespData, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(ChannelRtcpId))
            {
                return false;
            }
        }

        return true;
    }
}
