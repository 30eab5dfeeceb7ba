/*
 * Reads RTSP text for an H.264 track into fields inherited from RtspTrackParserBase. ParseSdpMedia
 * fills in the video and audio payload types, the track ids, the SPS/PPS byte arrays and an audio
 * config blob, and sets DetectedStreamType. ParseSetupResponse and ParseInterleavedChannels read
 * the session id, the timeout and the channel or port ranges from a reply. Every value is found
 * with ConfigParser.ExtractValue, given a key plus start and end delimiter sets.
 * RequestedStreamType must be set before ParseSdpMedia runs, because it decides whether audio is
 * searched for at all.
 */
using Basic.Deprecated;
using MideDor.DevCon.J2000.Basic.RTP.Core;
using System;
using System.IO;
using System.Linq;
using System.Text;

public class H264SdpTrackParser : RtspTrackParserBase
{
    /// <summary>
    /// LTV1.0.9 формат видео
    /// </summary>
    public byte[] SpropSpsBytes;

    /// <summary>
    /// PPS counterpart of SpropSpsBytes: the item after the comma in sprop-parameter-sets, decoded
    /// from Base64 and prefixed with the same frame start bytes; it keeps its old value when the
    /// SDP has no comma-separated pair.
    /// </summary>
    public byte[] SpropPpsBytes;

    /// <summary>
    /// Returns false only when useRtpMap is false and no RTP/AVP payload number is found; every
    /// other path returns true, including requested audio that is missing or unsupported, where
    /// DetectedStreamType falls back to VideoOnly.
    /// </summary>
    public override bool ParseSdpMedia(string sdp, bool useRtpMap)
    {
        string text = (string)sdp.Clone();
        // Line breaks become '%' so later lookups can stop a value at the end of its SDP line by
        // listing '%' among the end delimiters; Replace returns new strings, so the caller's sdp
        // is unchanged.
        text = text.Replace("\r", "%");
        text = text.Replace("\n", "%");
        
        var url = ConfigParser.ExtractValue(text, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        // A missing Content-Base leaves the ContentBase stored earlier in place.
        if (!String.IsNullOrEmpty(url))
        {
            ContentBase = url;
        }

        
        // From here on, text holds only what the video lookup returned, so every later lookup,
        // including the audio search, sees just that part.
        text = ConfigParser.ExtractValue(text, "video", new char[] { ' ' });
        PayloadTypeText = ConfigParser.ExtractValue(sdp, "0", new char[] { ' ' }, new char[] { ' ' });

        string videoPayload;

        // Without useRtpMap the payload number is the value after RTP/AVP, ended by a space, '%'
        // or '?'; with it, the number comes from rtpmap and is read up to a space or 'H', so
        // rtpmap:96 H264/90000 yields 96.
        if (!useRtpMap)
        {
            videoPayload = ConfigParser.ExtractValue(text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!String.IsNullOrEmpty(videoPayload))
            {
                VideoPayloadType = int.Parse(videoPayload);
            }
            else
            {
                return false;
            }
        }
        else
        {
            // This branch has no empty check, so a missing rtpmap value makes int.Parse throw
            // FormatException instead of returning false.
            VideoPayloadType = int.Parse(ConfigParser.ExtractValue(text, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
        }

        // Prepends track to the value read after the trac fragment, so the stored id always starts
        // with track.
        VideoTrackId = "track" + ConfigParser.ExtractValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        
        // The value also stops at ';', so any fmtp parameter that follows it on the same line is
        // left out.
        var sps_pps = ConfigParser.ExtractValue(text, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ',';' });

        // Expects "SPS,PPS" in Base64; without a comma (or without the attribute) the parameter sets
        // stay unset. Bad Base64 makes FromBase64String throw FormatException.
        if (sps_pps.IndexOf(",") >= 0)
        {
            string spsBase64 = sps_pps.Substring(0, sps_pps.IndexOf(","));
            string ppsBase64 =  sps_pps.Substring(sps_pps.IndexOf(",") + 1, sps_pps.Length - sps_pps.IndexOf(",") - 1);

            // Both decoded sets get the frame start bytes returned for LTV1_0_9 in front, so
            // SpropSpsBytes and SpropPpsBytes begin with the same prefix.
            var frameStart = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.LTV1_0_9);

            SpropSpsBytes = ByteArrayHelper.Concat(frameStart, Convert.FromBase64String(spsBase64)).ToArray();
            SpropPpsBytes = ByteArrayHelper.Concat(frameStart, Convert.FromBase64String(ppsBase64)).ToArray();
        }

        // Audio is looked for only when the caller asked for it; a VideoOnly request goes straight
        // to DetectedStreamType = VideoOnly.
        if (RequestedStreamType == RtspStreamType.AudioOnly||
           RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            // The audio section is searched only inside the text kept from the video lookup.
            text = ConfigParser.ExtractValue(text, "audio", new char[] { ' ' });
            var audioPayload = ConfigParser.ExtractValue(text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!String.IsNullOrEmpty(audioPayload))
            {
                AudioPayloadType = int.Parse(audioPayload);
                AudioTrackId = "track" + ConfigParser.ExtractValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                // Lowercasing makes the codec matches below case-insensitive, so PCMA and pcma
                // both select A_LAW; it runs after the track lookup, so AudioTrackId keeps the
                // SDP's case.
                text = text.ToLower();
                var rtp = ConfigParser.ExtractValue(text, "rtpmap", new char[] { ' ' }, new char[] { '/' });// "audio/dvise4810"rtpmap:8/PCMA/8000

                // AudioConfigBytes layout: a 4-byte little-endian int with the codec name's
                // character count, then the name's UTF-8 bytes, then, for MPEG4 and G726 only, an
                // extra UTF-8 value with no length prefix that runs to the end. For G726 this
                // gives 04 00 00 00, the four bytes of G726, and then the rate text.
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                string codecName = String.Empty;
                
                // The branches are tried in order and the first substring hit wins, so a name
                // containing both mpeg and 726 is treated as MPEG4.
                if (rtp.Contains("mpeg"))//"audio/mpeg-4"
                {
                    codecName = EncodingFormats.MPEG4.ToString();
                    // For MPEG4 the extra value is the text after the mode key, from ';' to the
                    // end of the line.
                    var value = ConfigParser.ExtractValue(text, "mode", new char[] { ';' }, new char[] { '%' });
                    writer.Write(codecName.Length);
                    writer.Write(UTF8Encoding.UTF8.GetBytes(codecName));
                    writer.Write(UTF8Encoding.UTF8.GetBytes(value));
                }
                else if (rtp.Contains("726"))//"audio/AAL2-g726-24"
                {
                    codecName = EncodingFormats.G726.ToString();
                    // For G726 the extra value lies between '-' and '/' after 726, so g726-24
                    // yields 24.
                    var value = ConfigParser.ExtractValue(text, "726", new char[] { '-' }, new char[] { '/' });
                    writer.Write(codecName.Length);
                    writer.Write(UTF8Encoding.UTF8.GetBytes(codecName));
                    writer.Write(UTF8Encoding.UTF8.GetBytes(value));
                }
                else if (rtp.Contains("amr"))//"audio/AMR"
                {
                    codecName = EncodingFormats.AMR.ToString();
                    writer.Write(codecName.Length);
                    writer.Write(UTF8Encoding.UTF8.GetBytes(codecName));
                }
                else if (rtp.Contains("pcma"))//"audio/PCMA/8000"
                {
                    codecName = EncodingFormats.A_LAW.ToString();
                    writer.Write(codecName.Length);
                    writer.Write(UTF8Encoding.UTF8.GetBytes(codecName));
                }
                else if (rtp.Contains("pcmu"))//"audio/PCMU"
                {
                    codecName = EncodingFormats.U_LAW.ToString();
                    writer.Write(codecName.Length);
                    writer.Write(UTF8Encoding.UTF8.GetBytes(codecName));
                }
                else
                {
                    // An unsupported codec still leaves AudioPayloadType and AudioTrackId set, but
                    // AudioConfigBytes is not written and the stream is reported as VideoOnly.
                    Logger.Warn("LtvGorizont не поддерживает тип кодека " + rtp);
                    DetectedStreamType = RtspStreamType.VideoOnly;
                    return true;
                }

                // The bytes are copied into an array of exactly the stream's length before
                // closing, since a closed MemoryStream can no longer be read.
                AudioConfigBytes = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(AudioConfigBytes, 0, (int)stream.Length);
                writer.Close();
                stream.Close();

                DetectedStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                DetectedStreamType = RtspStreamType.VideoOnly;
                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            DetectedStreamType = RtspStreamType.VideoOnly;
        }
        return true;
    }

    public override bool ParseSetupResponse(string response, bool flag)
    {
        // The timeout follows '='; when it is absent, SessionTimeout defaults to 15.
        var timeout = ConfigParser.ExtractValue(response, "timeout", new char[] { '=' });

        if (String.IsNullOrEmpty((string)timeout))
        {
            SessionTimeout = 15;
        }
        else
        {
            SessionTimeout = int.Parse(timeout);
        }

        // The session id is required, and without it the method returns false before any range is
        // read.
        SessionId = ConfigParser.ExtractValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        // The range start comes from interleaved= and falls back to client_port= when no
        // interleaved value is found, ending at '-'; for interleaved=0-1 this yields 0 here and 1
        // below.
        SessionInterleavedStart = ConfigParser.ExtractValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (SessionInterleavedStart == String.Empty)
        {
            SessionInterleavedStart = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (SessionInterleavedStart == String.Empty)
            {
                return false;
            }
        }

        // The range end is read after '-' up to ';' or a line break; if the fallback also fails,
        // the method returns false with SessionInterleavedStart already set.
        SessionInterleavedEnd = ConfigParser.ExtractValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (SessionInterleavedEnd == String.Empty)
        {
            SessionInterleavedEnd = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (SessionInterleavedEnd == String.Empty)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Uses the same range lookup as ParseSetupResponse but stores into RtpChannelRange and
    /// RtcpChannelRange, treating null and empty alike as missing.
    /// </summary>
    public override bool ParseInterleavedChannels(string response, bool flag)
    {
        RtpChannelRange = ConfigParser.ExtractValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (String.IsNullOrEmpty(RtpChannelRange))
        {
            RtpChannelRange = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(RtpChannelRange))
            {
                return false;
            }
        }

        // Returns false when neither key gives an end value, while RtpChannelRange keeps the start
        // already stored.
        RtcpChannelRange = ConfigParser.ExtractValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(RtcpChannelRange))
        {
            RtcpChannelRange = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(RtcpChannelRange))
            {
                return false;
            }
        }
        return true;
    }
}
