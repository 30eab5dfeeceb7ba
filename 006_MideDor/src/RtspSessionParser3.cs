/*
 * Reads RTSP reply text and stores the results in properties inherited from RtspParserBase4.
 * ParseSdp reads the video media section, then the audio and metadata sections as
 * RequestedStreamType asks, setting payload types, track and control URLs, a binary CodecHeader
 * and ResultStreamType. ParseSetupResponse, ParseTransportPorts and ValidateTransport read
 * interleaved channels, falling back to client_port, into a primary, second or third set of
 * fields; the first two also read ports. All lookups go through ResponseParser.GetFieldValue with
 * a key plus separator and terminator characters, and a missing required value makes the method
 * return false.
 */
using System;

public class RtspSessionParser3 : MideDor.DevCon.IPc.Basic.RTP.RtspParserBase4
{
    public RtspSessionParser3() { }

    public override bool ParseSdp(string rtspMessage, bool isRtsp)
    {
        // Line breaks become '%' so that the '%' terminators passed below end a value at the end
        // of its line.
        string msg = (string)rtspMessage.Clone();
        msg = msg.Replace("\r", "%");
        msg = msg.Replace("\n", "%");

        string codec;
        string audioCodec;
        string metaCodec;

        string contentBase = ResponseParser.GetFieldValue(msg, "Content-Base", ": ".ToCharArray(), "%".ToCharArray()).Trim();
        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBase = contentBase;
        }

        // msg is replaced by what GetFieldValue returns for the matched video media key, so every
        // later lookup in this method, audio and metadata included, works on that narrowed text
        // rather than on the full message.
        System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("m\\s?=\\s?video");
        System.Text.RegularExpressions.Match match = reg.Match(msg);
        msg = ResponseParser.GetFieldValue(msg, match.Value, " ".ToCharArray(), "".ToCharArray());
        StaticPayloadType = ResponseParser.GetFieldValue(msg, "0", " ".ToCharArray(), " ".ToCharArray());

        codec = ResponseParser.GetFieldValue(msg, "RTP/AVP", " ".ToCharArray(), "%? ".ToCharArray());

        // Without a video payload type the method returns false before StreamState.Reset and the
        // audio and metadata steps run. Int32.Parse throws FormatException on a non-numeric value
        // instead of returning false.
        if (!string.IsNullOrEmpty(codec))
        {
            VideoPayloadType = Int32.Parse(codec);
        }
        else
        {
            return false;
        }

        if (ExtractTrackNames)
        {
            // The value found after "trac" and its separator 'k' is appended to "track" to rebuild
            // the track name.
            VideoTrackUrl = "track" + ResponseParser.GetFieldValue(msg, "trac", "k".ToCharArray(), "%?".ToCharArray());
        }

        VideoControlUrl = ResponseParser.GetFieldValue(msg, "control", ":".ToCharArray(), "%".ToCharArray());

        // A control value is kept only if it contains "rtsp"; anything else becomes an empty
        // string.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";


        StreamState.Reset();

        // Audio is parsed for each requested type that includes audio, and its media key is
        // searched in msg as narrowed by the video step.
        if (RequestedStreamType == global::MideDor.DevCon.IPc.Basic.RTP.Core.RtspStreamType.AudioOnly ||
            RequestedStreamType == global::MideDor.DevCon.IPc.Basic.RTP.Core.RtspStreamType.VideoAndAudio ||
            RequestedStreamType == global::MideDor.DevCon.IPc.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
        {
            reg = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
            match = reg.Match(msg);
            msg = ResponseParser.GetFieldValue(msg, match.Value, " ".ToCharArray(), "".ToCharArray());
            audioCodec = ResponseParser.GetFieldValue(msg, "RTP/AVP", " ".ToCharArray(), "%? ".ToCharArray());

            if (!string.IsNullOrEmpty(audioCodec))
            {
                AudioPayloadType = Int32.Parse(audioCodec);

                if (ExtractTrackNames)
                {
                    AudioTrackUrl = "track" + ResponseParser.GetFieldValue(msg, "trac", "k".ToCharArray(), "%?".ToCharArray());
                }

                AudioControlUrl = ResponseParser.GetFieldValue(msg, "control", ":".ToCharArray(), "%".ToCharArray());

                AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                // The lowered copy is used for the rtpmap and mode lookups, so the codec tests
                // below match regardless of case.
                string loweMsg = msg.ToLower();

                string rtpmap = ResponseParser.GetFieldValue(loweMsg, "rtpmap", " ".ToCharArray(), "/".ToCharArray());
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
                string codecStr = String.Empty;


                // The rtpmap value is tested in order for "mpeg", "726" and "amr"; any other value
                // falls back to G711alaw.
                if (rtpmap.Contains("mpeg"))
                {
                    codecStr = Basic.Deprecated.EncodingFormats.MPEG4_AUDIO.ToString();

                    string subCodec = ResponseParser.GetFieldValue(loweMsg, "mode", ";".ToCharArray(), "%".ToCharArray());

                    // CodecHeader layout: BinaryWriter writes the name's character count as a
                    // 4-byte little-endian int, then the UTF-8 name bytes, then, in this branch,
                    // the sub-codec bytes with no length prefix.
                    bw.Write(codecStr.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(codecStr));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(subCodec));
                }

                else if (rtpmap.Contains("726"))
                {
                    codecStr = Basic.Deprecated.EncodingFormats.ADPCMA.ToString();

                    string subCodec = ResponseParser.GetFieldValue(loweMsg, "726", "-".ToCharArray(), "/".ToCharArray());

                    bw.Write(codecStr.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(codecStr));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(subCodec));
                }

                else if (rtpmap.Contains("amr"))
                {
                    codecStr = Basic.Deprecated.EncodingFormats.AMR.ToString();
                    // Example: if the name is "AMR", the header is the 4-byte count 3 followed by
                    // the three bytes of AMR, 7 bytes in all.
                    bw.Write(codecStr.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(codecStr));
                }

                else
                {
                    codecStr = Basic.Deprecated.EncodingFormats.G711alaw.ToString();
                    bw.Write(codecStr.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(codecStr));
                }

                CodecHeader = new byte[ms.Length];
                // The writer leaves the position at the end, so without this seek Read would copy
                // nothing into CodecHeader.
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                ms.Read(CodecHeader, 0, (int)ms.Length);

                bw.Close();
                ms.Close();
                StreamState.HasAudio = true;
            }
            else
            {
                StreamState.HasAudio = false;
                // A missing audio payload type only sets HasAudio to false and logs an error;
                // parsing continues, and the method can still return true.
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }

        if (RequestedStreamType == global::MideDor.DevCon.IPc.Basic.RTP.Core.RtspStreamType.MetadataOnly ||
            RequestedStreamType == global::MideDor.DevCon.IPc.Basic.RTP.Core.RtspStreamType.VideoAndMetadata ||
            RequestedStreamType == global::MideDor.DevCon.IPc.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // msg is narrowed at the audio media key and then at the next "m=" key, so the
            // metadata section is read from after the audio section. In the three-stream case this
            // starts from text already narrowed by the audio block.
            reg = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
            match = reg.Match(msg);
            msg = ResponseParser.GetFieldValue(msg, match.Value, " ".ToCharArray(), "".ToCharArray());
            msg = ResponseParser.GetFieldValue(msg, "m=", " ".ToCharArray(), "".ToCharArray());

            metaCodec = ResponseParser.GetFieldValue(msg, "RTP/AVP", " ".ToCharArray(), "%? ".ToCharArray());

            if (!string.IsNullOrEmpty(metaCodec))
            {
                MetadataPayloadType = Int32.Parse(metaCodec);

                if (ExtractTrackNames)
                {
                    MetadataTrackUrl = "track" + ResponseParser.GetFieldValue(msg, "trac", "k".ToCharArray(), "%?".ToCharArray());
                }

                MetadataControlUrl = ResponseParser.GetFieldValue(msg, "control", ":".ToCharArray(), "%".ToCharArray());

                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";


                StreamState.HasMetadata = true;
            }
            else
            {
                StreamState.HasMetadata = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        if (RequestedStreamType == global::MideDor.DevCon.IPc.Basic.RTP.Core.RtspStreamType.VideoOnly)
        {
            StreamState.HasAudio = false;
            StreamState.HasMetadata = false;
        }

        // The four branches cover every flag combination, and each result includes video, so a
        // requested AudioOnly becomes VideoAndAudio or VideoOnly, and MetadataOnly becomes
        // VideoAndMetadata or VideoOnly.
        if (StreamState.HasMetadata && StreamState.HasAudio)
        {
            ResultStreamType = global::MideDor.DevCon.IPc.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (StreamState.HasMetadata && !StreamState.HasAudio)
        {
            ResultStreamType = global::MideDor.DevCon.IPc.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
        }
        else if (!StreamState.HasMetadata && StreamState.HasAudio)
        {
            ResultStreamType = global::MideDor.DevCon.IPc.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        }
        else if (!StreamState.HasMetadata && !StreamState.HasAudio)
        {
            ResultStreamType = global::MideDor.DevCon.IPc.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }

        return true;
    }

    /// <summary>
    /// Reads the primary session values from a reply. Example: with these separator and terminator
    /// arguments, interleaved=0-1 gives start "0" through '=' and '-', and end "1" through '-' and
    /// ';', CR or LF. Line breaks are not rewritten here, so CR and LF are passed as terminators
    /// directly.
    /// </summary>
    public override bool ParseSetupResponse(string msg,
        bool isRtsp)
    {
        string timeout = ResponseParser.GetFieldValue(msg, "timeout", "=".ToCharArray(), "".ToCharArray());

        if (string.IsNullOrEmpty(timeout))
        {
            // 15 is used when the reply names no timeout; a non-numeric value throws from
            // Int32.Parse.
            TimeoutSeconds = 15;
        }
        else
        {
            TimeoutSeconds = Int32.Parse(timeout);
        }

        SessionId = ResponseParser.GetFieldValue(msg, "Session", ":".ToCharArray(), ";\n\r".ToCharArray());

        // A reply without a Session value fails before any channel or port field is changed.
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        InterleavedStartChannel = ResponseParser.GetFieldValue(msg, "interleaved", "=".ToCharArray(), "-".ToCharArray());

        // Without interleaved, the channel fields take the client_port numbers instead, so they
        // may hold ports rather than channel numbers. If neither is present the method returns
        // false.
        if (string.IsNullOrEmpty(InterleavedStartChannel))
        {
            InterleavedStartChannel = ResponseParser.GetFieldValue(msg, "client_port", "=".ToCharArray(), "-".ToCharArray());

            if (string.IsNullOrEmpty(InterleavedStartChannel))
            {
                return false;
            }
        }

        // The start field is stored before the end is checked, so on false it may already be
        // updated.
        InterleavedEndChannel = ResponseParser.GetFieldValue(msg, "interleaved", "-".ToCharArray(), ";\n\r".ToCharArray());

        if (string.IsNullOrEmpty(InterleavedEndChannel))
        {
            InterleavedEndChannel = ResponseParser.GetFieldValue(msg, "client_port", "-".ToCharArray(), ";\n\r".ToCharArray());

            if (string.IsNullOrEmpty(InterleavedEndChannel))
            {
                return false;
            }
        }

        string temp;
        temp = ResponseParser.GetFieldValue(msg,
             "client_port", "=".ToCharArray(), "-".ToCharArray());

        // Each port is parsed only when present, so an absent one keeps its earlier value.
        if (!string.IsNullOrEmpty(temp))
        {
            PrimaryClientRtpPort = Int32.Parse(temp);
        }

        temp = ResponseParser.GetFieldValue(msg,
             "client_port", "-".ToCharArray(), ";\n\r".ToCharArray());

        if (!string.IsNullOrEmpty(temp))
        {
            PrimaryClientRtcpPort = Int32.Parse(temp);
        }

        temp = ResponseParser.GetFieldValue(msg,
             "server_port", "=".ToCharArray(), "-".ToCharArray());

        if (!string.IsNullOrEmpty(temp))
        {
            PrimaryServerRtpPort = Int32.Parse(temp);
        }

        temp = ResponseParser.GetFieldValue(msg,
             "server_port", "-".ToCharArray(), ";\n\r".ToCharArray());

        if (!string.IsNullOrEmpty(temp))
        {
            PrimaryServerRtcpPort = Int32.Parse(temp);
        }

        return true;
    }

    /// <summary>
    /// Follows the same steps as ParseSetupResponse without timeout or Session, filling the Second
    /// and Secondary fields.
    /// </summary>
    public override bool ParseTransportPorts(
        string msg, bool isRtsp)
    {
        SecondInterleavedStart = ResponseParser.GetFieldValue(msg, "interleaved", "=".ToCharArray(), "-".ToCharArray());

        if (string.IsNullOrEmpty(SecondInterleavedStart))
        {
            SecondInterleavedStart = ResponseParser.GetFieldValue(msg, "client_port", "=".ToCharArray(), "-".ToCharArray());

            if (string.IsNullOrEmpty(SecondInterleavedStart))
            {
                return false;
            }
        }

        SecondInterleavedEnd = ResponseParser.GetFieldValue(msg, "interleaved", "-".ToCharArray(), ";\n\r".ToCharArray());

        if (string.IsNullOrEmpty(SecondInterleavedEnd))
        {
            SecondInterleavedEnd = ResponseParser.GetFieldValue(msg, "client_port", "-".ToCharArray(), ";\n\r".ToCharArray());

            if (string.IsNullOrEmpty(SecondInterleavedEnd))
            {
                return false;
            }
        }

        string temp;
        temp = ResponseParser.GetFieldValue(msg,
             "client_port", "=".ToCharArray(), "-".ToCharArray());

        if (!string.IsNullOrEmpty(temp))
        {
            SecondaryClientRtpPort = Int32.Parse(temp);
        }

        temp = ResponseParser.GetFieldValue(msg,
             "client_port", "-".ToCharArray(), ";\n\r".ToCharArray());

        if (!string.IsNullOrEmpty(temp))
        {
            SecondaryClientRtcpPort = Int32.Parse(temp);
        }

        temp = ResponseParser.GetFieldValue(msg,
             "server_port", "=".ToCharArray(), "-".ToCharArray());

        if (!string.IsNullOrEmpty(temp))
        {
            SecondaryServerRtpPort = Int32.Parse(temp);
        }

        temp = ResponseParser.GetFieldValue(msg,
             "server_port", "-".ToCharArray(), ";\n\r".ToCharArray());

        if (!string.IsNullOrEmpty(temp))
        {
            SecondaryServerRtcpPort = Int32.Parse(temp);
        }

        return true;
    }

    /// <summary>
    /// Reads only the third interleaved or client_port pair into strings, with no ports parsed;
    /// false means either value is missing.
    /// </summary>
    public override bool ValidateTransport(string msg, bool isRtsp)
    {
        ThirdInterleavedStart = ResponseParser.GetFieldValue(msg, "interleaved", "=".ToCharArray(), "-".ToCharArray());

        if (string.IsNullOrEmpty(ThirdInterleavedStart))
        {
            ThirdInterleavedStart = ResponseParser.GetFieldValue(msg, "client_port", "=".ToCharArray(), "-".ToCharArray());

            if (string.IsNullOrEmpty(ThirdInterleavedStart))
            {
                return false;
            }
        }

        ThirdInterleavedEnd = ResponseParser.GetFieldValue(msg, "interleaved", "-".ToCharArray(), ";\n\r".ToCharArray());

        if (string.IsNullOrEmpty(ThirdInterleavedEnd))
        {
            ThirdInterleavedEnd = ResponseParser.GetFieldValue(msg, "client_port", "-".ToCharArray(), ";\n\r".ToCharArray());

            if (string.IsNullOrEmpty(ThirdInterleavedEnd))
            {
                return false;
            }
        }

        return true;
    }
}
