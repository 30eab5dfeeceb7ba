/*
 * Implements the three parsers of RtspParserBase5 through ConfigParser.ExtractValue lookups on raw
 * reply text. ParseSdp reads the session description. It records Content-Base, narrows the text to
 * the video media section and takes the payload type, track id, control URL and hex config from
 * it. If audio was requested, it does the same for audio and packs a codec name into
 * AudioConfigBlob. ParseSetupResponse and ParseAudioSetupResponse read the video and audio SETUP
 * replies into session, channel and port fields. Numbers go through int.Parse, so a non-numeric
 * value throws FormatException rather than returning false.
 */
using System;
using System.IO;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using System.Text.RegularExpressions;
using Basic;
using Deprecated = Basic.Deprecated;

public class RtspResponseParser4 : RtspParserBase5
{
    /// <summary>
    /// Decoded bytes of the video section's hex config value, at least 29 bytes long. Only ParseSdp
    /// sets it, and only while ParseConfig is true.
    /// </summary>
    public byte[] ConfigData;

    public override bool ParseSdp(string response, bool option)
    {
        // string.Clone returns the same instance, but each Replace below returns a new string, so
        // response itself is never changed.
        string sdp = (string)response.Clone();
        // Both CR and LF become '%', so a CRLF line end reads as "%%" and '%' acts as the
        // end-of-line delimiter in the lookups below.
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");
        string data, codeV;

        // ContentBase keeps its earlier value when this lookup comes back empty.
        string tempcontent = ConfigParser.ExtractValue(sdp, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(tempcontent))
        {
            ContentBase = tempcontent;
        }

        // The pattern allows at most one whitespace character on each side of '=', so it matches
        // both "m=video" and "m = video".
        Regex regexVideo = new Regex("m\\s?=\\s?video");
        Match matchVideo = regexVideo.Match(sdp);
        // sdp is replaced by the lookup result for the matched media line, so every later lookup
        // in this method works on that narrowed text rather than the whole reply.
        sdp = ConfigParser.ExtractValue(sdp, matchVideo.Value, new char[] { ' ' }, new char[] { });

        VideoMediaId = ConfigParser.ExtractValue(sdp, "0", new char[] { ' ' }, new char[] { ' ' });

        // A missing RTP/AVP payload number fails the parse, with ContentBase and VideoMediaId
        // already set.
        data = ConfigParser.ExtractValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(data))
        {
            VideoPayloadType = int.Parse(data);
        }
        else
        {
            return false;
        }
        if (UseTrackControl)
        {
            // The lookup key stops short of the final 'k', which serves as the start delimiter, so
            // the "track" prefix is added back in front of the result.
            VideoTrackId = "track" + ConfigParser.ExtractValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        }
        VideoControlUrl = ConfigParser.ExtractValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
        // Only values containing "rtsp" are kept. Any other control value, such as a relative one,
        // leaves VideoControlUrl empty.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";
        if (ParseConfig)
        {
            // The config value ends at the first ';', '%', '.', ',', space or tab. While
            // ParseConfig is set, an empty result fails the whole parse after the video fields are
            // stored.
            string configHex = ConfigParser.ExtractValue(sdp, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
            if (configHex == string.Empty)
            {
                return false;
            }
            // Upper-casing lets one set of cases cover both a-f and A-F.
            configHex = configHex.ToUpper();
            byte[] hexDigits = new byte[configHex.Length];
            for (int index = 0; index < configHex.Length; ++index)
            {
                // The switch has no default, so any non-hex character leaves its slot at 0.
                switch (configHex.Substring(index, 1))
                {
                    case "0": hexDigits[index] = 0; continue;
                    case "1": hexDigits[index] = 1; continue;
                    case "2": hexDigits[index] = 2; continue;
                    case "3": hexDigits[index] = 3; continue;
                    case "4": hexDigits[index] = 4; continue;
                    case "5": hexDigits[index] = 5; continue;
                    case "6": hexDigits[index] = 6; continue;
                    case "7": hexDigits[index] = 7; continue;
                    case "8": hexDigits[index] = 8; continue;
                    case "9": hexDigits[index] = 9; continue;
                    case "A": hexDigits[index] = 10; continue;
                    case "B": hexDigits[index] = 11; continue;
                    case "C": hexDigits[index] = 12; continue;
                    case "D": hexDigits[index] = 13; continue;
                    case "E": hexDigits[index] = 14; continue;
                    case "F": hexDigits[index] = 15; continue;
                }
            }
            // Two digits make one byte, high nibble first. For example, "1A0F" gives 0x1A = 26 and
            // 0x0F = 15, followed by 27 zero bytes because the array is never shorter than 29. An
            // odd trailing digit is dropped by the integer division, and the Min bound always
            // equals hexDigits.Length / 2.
            var configBytes = new byte[Math.Max(29, hexDigits.Length / 2)];
            for (int i = 0; i < Math.Min(hexDigits.Length / 2, configBytes.Length); ++i)
            {
                configBytes[i] = (byte)(hexDigits[i * 2] * 16 + hexDigits[i * 2 + 1]);
            }
            ConfigData = configBytes;
        }
        // Audio is parsed only when audio was requested. Otherwise StreamType is VideoOnly even if
        // the description lists audio.
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            regexVideo = new Regex("m\\s?=\\s?audio");
            // This search runs on the text already narrowed to the video section, not on the whole
            // reply.
            matchVideo = regexVideo.Match(sdp);
            sdp = ConfigParser.ExtractValue(sdp, matchVideo.Value, new char[] { ' ' }, new char[] { });

            // Without an audio payload number, the stream falls back to VideoOnly with a warning
            // instead of failing the parse.
            codeV = ConfigParser.ExtractValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(codeV))
            {
                AudioPayloadType = int.Parse(codeV);
                if (UseTrackControl)
                {
                    AudioTrackId = "track" + ConfigParser.ExtractValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }
                AudioControlUrl = ConfigParser.ExtractValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
                AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";
                // From here on the text is lowercase, so the rtpmap checks below compare against
                // lowercase codec names, and the mode lookups read lowercase text.
                sdp = sdp.ToLower();
                string rtpmap = ConfigParser.ExtractValue(sdp, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                // AudioConfigBlob layout: a 4-byte little-endian length written by
                // BinaryWriter.Write(int), the UTF-8 bytes of the format name, then, in the first
                // two branches only, the raw UTF-8 mode text with no length prefix. The length
                // written is the name's character count.
                MemoryStream audioInfo = new MemoryStream();
                BinaryWriter binaryStream = new BinaryWriter(audioInfo);
                string nameFormatEncoding = string.Empty;
                // Branches are tried in order, so an rtpmap containing both "mpeg" and "726" takes
                // the first. Anything unmatched gets the last format with no mode.
                if (rtpmap.Contains("mpeg"))
                {
                    nameFormatEncoding = ((Deprecated.EncodingFormats)4).ToString();
                    string mode = ConfigParser.ExtractValue(sdp, "mode", new char[] { ';' }, new char[] { '%' });
                    binaryStream.Write(nameFormatEncoding.Length);
                    binaryStream.Write(System.Text.Encoding.UTF8.GetBytes(nameFormatEncoding));
                    binaryStream.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                }
                else if (rtpmap.Contains("726"))
                {
                    nameFormatEncoding = ((Deprecated.EncodingFormats)12).ToString();
                    // For this codec, the mode is read after the "726" key, from a '-' start up to
                    // a '/'.
                    string mode = ConfigParser.ExtractValue(sdp, "726", new char[] { '-' }, new char[] { '/' });
                    binaryStream.Write(nameFormatEncoding.Length);
                    binaryStream.Write(System.Text.Encoding.UTF8.GetBytes(nameFormatEncoding));
                    binaryStream.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                }
                else if (rtpmap.Contains("amr"))
                {
                    nameFormatEncoding = ((Deprecated.EncodingFormats)14).ToString();
                    binaryStream.Write(nameFormatEncoding.Length);
                    binaryStream.Write(System.Text.Encoding.UTF8.GetBytes(nameFormatEncoding));
                }
                else
                {
                    nameFormatEncoding = ((Deprecated.EncodingFormats)10).ToString();
                    binaryStream.Write(nameFormatEncoding.Length);
                    binaryStream.Write(System.Text.Encoding.UTF8.GetBytes(nameFormatEncoding));
                }
                // The MemoryStream is rewound and read back in full before the writer and stream
                // are closed.
                AudioConfigBlob = new byte[audioInfo.Length];
                audioInfo.Seek(0, SeekOrigin.Begin);
                audioInfo.Read(AudioConfigBlob, 0, (int)audioInfo.Length);
                binaryStream.Close();
                audioInfo.Close();
                // StreamType becomes VideoAndAudio here even when only AudioOnly was requested.
                StreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                StreamType = RtspStreamType.VideoOnly;
                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            StreamType = RtspStreamType.VideoOnly;
        }
        return true;
    }

    public override bool ParseSetupResponse(string response, bool option)
    {
        // A missing timeout falls back to 15 seconds. No end delimiter is passed, so int.Parse
        // throws unless the lookup yields only a number.
        string session = ConfigParser.ExtractValue(response, "timeout", new char[] { '=' }, new char[] { });
        if (string.IsNullOrEmpty(session))
        {
            SessionTimeoutSeconds = 15;
        }
        else
        {
            SessionTimeoutSeconds = int.Parse(session);
        }
        // The session id ends at ';' or a line break, so a ";timeout=" suffix is not part of it.
        // Without a session id, the parse fails after the timeout is already stored.
        SessionId = ConfigParser.ExtractValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }
        // Channels come from "interleaved=a-b" and fall back to "client_port=a-b", so these two
        // fields hold either channel numbers or port numbers.
        VideoInterleavedStart = ConfigParser.ExtractValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(VideoInterleavedStart))
        {
            VideoInterleavedStart = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(VideoInterleavedStart))
            {
                return false;
            }
        }
        // The end value is looked up on its own. If either half is missing in both forms, the
        // parse fails with the start value already stored.
        VideoInterleavedEnd = ConfigParser.ExtractValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(VideoInterleavedEnd))
        {
            VideoInterleavedEnd = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(VideoInterleavedEnd))
            {
                return false;
            }
        }

        // Port halves are optional: each is parsed only when present, and otherwise the field
        // keeps its previous value.
        string temp = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(temp))
        {
            VideoClientRtpPort = int.Parse(temp);
        }
        temp = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(temp))
        {
            VideoClientRtcpPort = int.Parse(temp);
        }

        temp = ConfigParser.ExtractValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(temp))
        {
            VideoServerRtpPort = int.Parse(temp);
        }
        temp = ConfigParser.ExtractValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(temp))
        {
            VideoServerRtcpPort = int.Parse(temp);
        }
        return true;
    }

    /// <summary>
    /// Mirrors the video setup parsing for the audio fields but reads neither timeout nor session
    /// id, so SessionId and SessionTimeoutSeconds keep whatever ParseSetupResponse stored.
    /// </summary>
    public override bool ParseAudioSetupResponse(string response, bool option)
    {
        AudioInterleavedStart = ConfigParser.ExtractValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(AudioInterleavedStart))
        {
            AudioInterleavedStart = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(AudioInterleavedStart))
            {
                return false;
            }
        }
        AudioInterleavedEnd = ConfigParser.ExtractValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(AudioInterleavedEnd))
        {
            AudioInterleavedEnd = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(AudioInterleavedEnd))
            {
                return false;
            }
        }
        string temp = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(temp))
        {
            AudioClientRtpPort = Int32.Parse(temp);
        }
        temp = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(temp))
        {
            AudioClientRtcpPort = Int32.Parse(temp);
        }
        // As with video, the server port halves never fail the parse when absent.
        temp = ConfigParser.ExtractValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(temp))
        {
            AudioServerRtpPort = Int32.Parse(temp);
        }
        temp = ConfigParser.ExtractValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(temp))
        {
            AudioServerRtcpPort = Int32.Parse(temp);
        }
        return true;
    }
}
