/*
 * Fills the inherited session state from RTSP reply text. ParseMediaDescription reads the video
 * and optional audio payload types, the track ids and an audio format blob from SDP text.
 * ParseSessionTransport reads the session id, the channel pair and the ports from a transport
 * reply, and ParseSecondTransport reads the same transport values into the Second* fields. Every
 * value comes from StringFieldParser.GetFieldValue, given a key and two character sets that bound
 * the value. Each method returns false as soon as a required value is missing and leaves any
 * fields it already set in place.
 */
using System.IO;
using System.Text;

public class RtspPortTrackParser : RtspSessionState2
{
    public RtspPortTrackParser()
    {
    }

    public override bool ParseMediaDescription(string response, bool flag)
    {
        // Line breaks become '%', so a '%' in a closing set ends a value at the end of its line
        // whether the text used CR, LF or both.
        response = response.Replace("\r", "%").Replace("\n", "%");
        // The result replaces response, so every later lookup, the audio ones included, searches
        // only the text returned for the video key.
        response = StringFieldParser.GetFieldValue(response, "video", new char[] { ' ' }, new char[0]);
        string videoPayloadText = StringFieldParser.GetFieldValue(response, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

        // A missing video payload type fails the parse before any track id or audio field is set;
        // a non-numeric one makes int.Parse throw.
        if (!string.IsNullOrEmpty(videoPayloadText))
            VideoPayloadType = int.Parse(videoPayloadText);
        else
            return false;

        // The id is "track" plus the text found after "trac" and 'k', so the k of the key is
        // restored in front of the value.
        VideoTrackId = "track" + StringFieldParser.GetFieldValue(response, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        // Audio is looked for only when AudioOnly or VideoAndAudio was requested; any other
        // request records VideoOnly without reading audio.
        if (RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly || 
            RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
        {
            response = StringFieldParser.GetFieldValue(response, "audio", new char[] { ' ' }, new char[0]);
            string audioPayloadText = StringFieldParser.GetFieldValue(response, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(audioPayloadText))
            {
                AudioPayloadType = int.Parse(audioPayloadText);
                AudioTrackId = "track" + StringFieldParser.GetFieldValue(response, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                string audioCodec = StringFieldParser.GetFieldValue(response, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                // AudioConfig layout: a 4-byte little-endian count of the format name's
                // characters, then the name in ASCII. For MPEG the mode text follows and for G.726
                // the bit-rate text follows, both raw with no length prefix, so a reader takes
                // them as the rest of the array.
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                string formatName = string.Empty;

                // The tests run in this order and are case-sensitive, so an rtpmap name holding
                // both "mpeg" and "726" counts as MPEG, and a name matching none is treated as
                // PCM.
                if (audioCodec.Contains("mpeg"))
                {
                    formatName = Basic.Deprecated.EncodingFormats.MPEG4GenericAudio.ToString();
                    string mode = StringFieldParser.GetFieldValue(response, "mode", new char[] { ';' }, new char[] { '%' });
                    writer.Write(formatName.Length);
                    writer.Write(Encoding.ASCII.GetBytes(formatName));
                    writer.Write(Encoding.ASCII.GetBytes(mode));
                }
                else if (audioCodec.Contains("726"))
                {
                    formatName = Basic.Deprecated.EncodingFormats.G726.ToString();
                    string bitRate = StringFieldParser.GetFieldValue(response, "726", new char[] { '-' }, new char[] { '/' });
                    writer.Write(formatName.Length);
                    writer.Write(Encoding.ASCII.GetBytes(formatName));
                    writer.Write(Encoding.ASCII.GetBytes(bitRate));
                }
                else if (audioCodec.Contains("AMR"))
                {
                    formatName = Basic.Deprecated.EncodingFormats.AMR.ToString();
                    writer.Write(formatName.Length);
                    writer.Write(Encoding.ASCII.GetBytes(formatName));
                }
                else
                {
                    formatName = Basic.Deprecated.EncodingFormats.PCM.ToString();
                    writer.Write(formatName.Length);
                    writer.Write(Encoding.ASCII.GetBytes(formatName));
                }

                // The bytes are copied out before the writer is closed, because closing the writer
                // also closes the stream and a read afterwards would throw.
                AudioConfig = new byte[(int)stream.Length];
                stream.Seek(0L, SeekOrigin.Begin);
                stream.Read(AudioConfig, 0, (int)stream.Length);
                writer.Close();
                stream.Close();
                // When audio is found the result is always VideoAndAudio, also when only audio was
                // requested.
                ActualStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
            }
            else
            {
                // Without an audio payload type the method still returns true: it records
                // VideoOnly and logs an error.
                ActualStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
            ActualStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;

        return true;
    }

    public override bool ParseSessionTransport(string response, bool flag)
    {
        // The session id stops at ';' or the line end, so a suffix such as ";timeout=60" is not
        // kept.
        SessionId = StringFieldParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
            return false;

        // Channels come from "interleaved=a-b" when present and otherwise from "client_port=a-b".
        // The first value ends at '-', and the second runs from '-' to ';' or the line end.
        // Example: client_port=5000-5001 gives 5000 and 5001.
        ChannelFirst = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(ChannelFirst))
        {
            ChannelFirst = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(ChannelFirst))
                return false;
        }

        ChannelSecond = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(ChannelSecond))
        {
            ChannelSecond = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(ChannelSecond))
                return false;
        }

        // Ports are optional: each is parsed only when found, and a missing one keeps its earlier
        // value. A non-numeric port makes int.Parse throw.
        string portText = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(portText))
            ClientRtpPort = int.Parse(portText);

        portText = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(portText))
            ClientRtcpPort = int.Parse(portText);

        portText = StringFieldParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(portText))
            ServerRtpPort = int.Parse(portText);

        portText = StringFieldParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(portText))
            ServerRtcpPort = int.Parse(portText);

        return true;
    }

    /// <summary>
    /// Repeats the channel and port reading of ParseSessionTransport into the Second* fields,
    /// without reading or checking a session id, so SessionId keeps its earlier value.
    /// </summary>
    public override bool ParseSecondTransport(string response, bool flag)
    {
        SecondChannelFirst = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SecondChannelFirst))
        {
            SecondChannelFirst = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SecondChannelFirst))
                return false;
        }

        SecondChannelSecond = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SecondChannelSecond))
        {
            SecondChannelSecond = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SecondChannelSecond))
                return false;
        }

        string portText = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(portText))
            SecondClientRtpPort = int.Parse(portText);

        portText = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(portText))
            SecondClientRtcpPort = int.Parse(portText);

        portText = StringFieldParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(portText))
            SecondServerRtpPort = int.Parse(portText);

        portText = StringFieldParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(portText))
            SecondServerRtcpPort = int.Parse(portText);

        return true;
    }
}
