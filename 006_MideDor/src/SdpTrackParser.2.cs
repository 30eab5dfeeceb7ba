/*
 * Reads RTSP text into fields of RtspTrackParserBase, in the same way as the H.264 parser but with
 * no sprop-parameter-sets handling and no rtpmap payload option. It also fills the numeric client
 * and server port fields. ParseSdpMedia reads the payload types, the track ids and the audio
 * config blob, and sets DetectedStreamType. ParseSetupResponse and ParseInterleavedChannels read
 * the session data and ranges, then fill the port numbers only where the reply contains them.
 * Numeric values go through int.Parse, so a non-numeric match throws FormatException instead of
 * returning false.
 */
using Basic.Deprecated;
using MideDor.DevCon.J2000.Basic.RTP.Core;
using System;
using System.IO;
using System.Linq;
using System.Text;


public class SdpTrackParser : RtspTrackParserBase
{
    /// <summary>
    /// Returns false only when no RTP/AVP payload number follows the video lookup; every other path
    /// returns true, even when requested audio is missing.
    /// </summary>
    public override bool ParseSdpMedia(string sdp, bool useRtpMap)
    {
        string text = (string)sdp.Clone();
        // Line breaks become '%' so that the '%' end delimiters used below stop a value at the end
        // of its SDP line.
        text = text.Replace("\r", "%");
        text = text.Replace("\n", "%");

        var url = ConfigParser.ExtractValue(text, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        // A missing Content-Base keeps the ContentBase stored earlier.
        if (!String.IsNullOrEmpty(url))
        {
            ContentBase = url;
        }

        // From here on, text holds only the video lookup's result, and all later lookups,
        // including the audio one, search inside it.
        text = ConfigParser.ExtractValue(
            text, "video", new char[] { ' ' });

        // Read from the narrowed text, bounded by a space on both sides.
        PayloadTypeText = ConfigParser.ExtractValue(
            text, "0", new char[] { ' ' }, new char[] { ' ' });

        var videoPayload = ConfigParser.ExtractValue(
            text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        // An empty payload number makes the method fail before any track id or audio field is
        // touched.
        if (!String.IsNullOrEmpty(videoPayload))
        {
            VideoPayloadType = int.Parse(videoPayload);
        }
        else
        {
            return false;
        }

        // Prepends track to the value read after the trac fragment.
        VideoTrackId = "track" + ConfigParser.ExtractValue(
            text, "trac", new char[] { 'k' }, new char[] { '%', '?' });


        // Audio is searched for only when the caller requested it; otherwise the stream is
        // reported as VideoOnly.
        if (RequestedStreamType == RtspStreamType.AudioOnly ||
           RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            text = ConfigParser.ExtractValue(
                text, "audio", new char[] { ' ' });

            var audioPayload = ConfigParser.ExtractValue(
                text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!String.IsNullOrEmpty(audioPayload))
            {
                AudioPayloadType = int.Parse(audioPayload);
                AudioTrackId = "track" + ConfigParser.ExtractValue(
                    text, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                // Lowercasing after the track lookup makes the codec matches case-insensitive
                // while AudioTrackId keeps the SDP's case.
                text = text.ToLower();
                var rtp = ConfigParser.ExtractValue(
                    text, "rtpmap", new char[] { ' ' }, new char[] { '/' });// "audio/dvise4810"rtpmap:8/PCMA/8000

                // Blob layout: a 4-byte little-endian character count, then the codec name's UTF-8
                // bytes, then, for MPEG4 and G726, an unprefixed UTF-8 value. For AMR this gives
                // 03 00 00 00 followed by the three bytes of AMR.
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                string codecName = String.Empty;

                // The first branch whose substring matches wins, so mpeg is checked before 726 and
                // amr.
                if (rtp.Contains("mpeg"))//"audio/mpeg-4"
                {
                    codecName = EncodingFormats.MPEG4.ToString();
                    // The MPEG4 value is the text after mode, from ';' to the end of the line.
                    var value = ConfigParser.ExtractValue(
                        text, "mode", new char[] { ';' }, new char[] { '%' });

                    writer.Write(codecName.Length);
                    writer.Write(UTF8Encoding.UTF8.GetBytes(codecName));
                    writer.Write(UTF8Encoding.UTF8.GetBytes(value));
                }
                else if (rtp.Contains("726"))//"audio/AAL2-g726-24"
                {
                    codecName = EncodingFormats.G726.ToString();
                    // The G726 value is the rate between '-' and '/', so g726-24 yields 24.
                    var value = ConfigParser.ExtractValue(
                        text, "726", new char[] { '-' }, new char[] { '/' });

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
                else
                {
                    // Any codec not matched above, including PCMA, is recorded as U_LAW, so a
                    // present audio payload always ends in VideoAndAudio.
                    codecName = EncodingFormats.U_LAW.ToString();
                    writer.Write(codecName.Length);
                    writer.Write(UTF8Encoding.UTF8.GetBytes(codecName));
                }

                // The bytes are copied out before closing, because a closed MemoryStream can no
                // longer be read.
                AudioConfigBytes = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(AudioConfigBytes, 0, (int)stream.Length);
                writer.Close();
                stream.Close();

                DetectedStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                // With no audio payload number, the result is VideoOnly with a warning and the
                // method still returns true.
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
        // The timeout ends at ';' or a line break, so timeout=60; gives 60; when it is absent,
        // SessionTimeout defaults to 15.
        var timeout = ConfigParser.ExtractValue(
            response, "timeout", new char[] { '=' }, new char[] { ';', '\n', '\r' });
        
        if (String.IsNullOrEmpty((string)timeout))
        {
            SessionTimeout = 15;
        }
        else
        {
            SessionTimeout = int.Parse(timeout);
        }

        // The session id is required, and without it no range or port is read.
        SessionId = ConfigParser.ExtractValue(
            response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });

        if (String.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        // The range start comes from interleaved= or, failing that, client_port=, up to '-'; for
        // client_port=5000-5001 the start is 5000 and the end below is 5001.
        SessionInterleavedStart = ConfigParser.ExtractValue(
            response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (String.IsNullOrEmpty(SessionInterleavedStart))
        {
            SessionInterleavedStart = ConfigParser.ExtractValue(
                response, "client_port", new char[] { '=' }, new char[] { '-' });

            if (String.IsNullOrEmpty(SessionInterleavedStart))
            {
                return false;
            }
        }

        // The end is read after '-' up to ';' or a line break, with the same fallback; when both
        // fail the method returns false.
        SessionInterleavedEnd = ConfigParser.ExtractValue(
            response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(SessionInterleavedEnd))
        {
            SessionInterleavedEnd = ConfigParser.ExtractValue(
                response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

            if (String.IsNullOrEmpty(SessionInterleavedEnd))
            {
                return false;
            }
        }

        // Port fields are set only when their key is present, so a reply with interleaved and no
        // client_port leaves ClientRtpPort and ClientRtcpPort at their earlier values; they are
        // reached only after the range checks succeed.
        var port = ConfigParser.ExtractValue(
            response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(port))
        {
            ClientRtpPort = int.Parse(port);
        }

        port = ConfigParser.ExtractValue(
            response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(port))
        {
            ClientRtcpPort = int.Parse(port);
        }

        // For server_port=6970-6971, ServerRtpPort becomes 6970 and ServerRtcpPort becomes 6971.
        port = ConfigParser.ExtractValue(
            response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(port))
        {
            ServerRtpPort = int.Parse(port);
        }

        port = ConfigParser.ExtractValue(
            response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(port))
        {
            ServerRtcpPort = int.Parse(port);
        }
        return true;
    }

    /// <summary>
    /// Applies the same range rules as ParseSetupResponse, storing into RtpChannelRange and
    /// RtcpChannelRange, and then fills the Channel port fields.
    /// </summary>
    public override bool ParseInterleavedChannels(string response, bool flag)
    {
        RtpChannelRange = ConfigParser.ExtractValue(
            response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (String.IsNullOrEmpty(RtpChannelRange))
        {
            RtpChannelRange = ConfigParser.ExtractValue(
                response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(RtpChannelRange))
            {
                return false;
            }
        }

        RtcpChannelRange = ConfigParser.ExtractValue(
            response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(RtcpChannelRange))
        {
            RtcpChannelRange = ConfigParser.ExtractValue(
                response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(RtcpChannelRange))
            {
                return false;
            }
        }

        // Each Channel port field changes only when its key is present, and these fields are
        // reached only after both ranges have been found.
        var port = ConfigParser.ExtractValue(
            response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(port))
        {
            ChannelClientRtp = int.Parse(port);
        }

        port = ConfigParser.ExtractValue(
            response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(port))
        {
            ChannelClientRtcp = int.Parse(port);
        }

        port = ConfigParser.ExtractValue(
            response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(port))
        {
            ChannelServerRtp = int.Parse(port);
        }

        // The server RTCP port is the number after '-' in server_port, ended by ';' or a line
        // break.
        port = ConfigParser.ExtractValue(
            response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(port))
        {
            ChannelServerRtcp = int.Parse(port);
        }
        return true;
    }
}
