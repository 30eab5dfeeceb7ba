/*
 * Fills the RtspParserBase fields from RTSP reply text by pulling keyed values out with
 * TextParser.GetFieldValue, each call naming a key plus the characters that open and close its
 * value. ParseMediaDescription reads the video payload type, track and hex config, then, when
 * audio was requested, the audio payload type and codec, and sets StreamType. ParseSessionHeaders
 * and ParseTransportHeaders read channel and port pairs, preferring interleaved and falling back
 * to client_port, into the Session* and Transport* fields respectively.
 */
using System;
using System.IO;
using System.Text;
using Basic.Deprecated;
using MideDor.DevCon.Melradex.Basic.RTP.Core;

public class RtspSessionParser : RtspParserBase
{
    public byte[] ConfigData;

    public override bool ParseMediaDescription(string response, bool flag)
    {
        // CR and LF become '%', so a line end acts as the '%' terminator given to later lookups.
        response = response.Replace("\r", "%");
        response = response.Replace("\n", "%");
        // response is replaced by the lookup result for 'video', so every later lookup, audio ones
        // included, searches only that narrowed text.
        response = TextParser.GetFieldValue(response, "video", new char[] { ' ' }, new char[0]);
        string str = TextParser.GetFieldValue(response, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        // A missing video payload type returns false; non-numeric text makes int.Parse throw
        // instead.
        if (!string.IsNullOrEmpty(str))
            VideoPayloadType = int.Parse(str);
        else
            return false;
        TrackIdVideo = "track" + TextParser.GetFieldValue(response, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        string videoconfigstr = TextParser.GetFieldValue(response, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
        if (videoconfigstr == string.Empty)
            return false;
        // After upper-casing, each hex digit becomes its nibble value; any other character leaves
        // a 0.
        videoconfigstr = videoconfigstr.ToUpper();
        byte[] videoconfigarra = new byte[videoconfigstr.Length];
        for (int i = 0; i < videoconfigstr.Length; i++)
        {
            switch (videoconfigstr.Substring(i, 1))
            {
                case "0": videoconfigarra[i] = 0; break;
                case "1": videoconfigarra[i] = 1; break;
                case "2": videoconfigarra[i] = 2; break;
                case "3": videoconfigarra[i] = 3; break;
                case "4": videoconfigarra[i] = 4; break;
                case "5": videoconfigarra[i] = 5; break;
                case "6": videoconfigarra[i] = 6; break;
                case "7": videoconfigarra[i] = 7; break;
                case "8": videoconfigarra[i] = 8; break;
                case "9": videoconfigarra[i] = 9; break;
                case "A": videoconfigarra[i] = 10; break;
                case "B": videoconfigarra[i] = 11; break;
                case "C": videoconfigarra[i] = 12; break;
                case "D": videoconfigarra[i] = 13; break;
                case "E": videoconfigarra[i] = 14; break;
                case "F": videoconfigarra[i] = 15; break;
            }
        }
        // Pairs of nibbles make bytes, high nibble first, in an array of at least 29 bytes; an odd
        // trailing digit is dropped and unused bytes stay 0. Example: '0142c01e' gives 0x01, 0x42,
        // 0xC0, 0x1E followed by 25 zeros.
        byte[] videoconfig = new byte[Math.Max(29, videoconfigarra.Length / 2)];
        for (int j = 0; j < Math.Min(videoconfigarra.Length / 2, videoconfig.Length); j++)
            videoconfig[j] = (byte)(videoconfigarra[j * 2] * 16 + videoconfigarra[j * 2 + 1]);
        ConfigData = videoconfig;
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            // Audio lookups run on text narrowed again after 'audio' inside the video-narrowed
            // text.
            response = TextParser.GetFieldValue(response, "audio", new char[] { ' ' }, new char[0]);
            string audiotype = TextParser.GetFieldValue(response, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(audiotype))
            {
                AudioPayloadType = int.Parse(audiotype);
                TrackIdAudio = "track" + TextParser.GetFieldValue(response, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                string encodingformat = TextParser.GetFieldValue(response, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                // AudioConfigBlob is a 4-byte little-endian codec name length, the ASCII name, and
                // for MP3 and G726 extra ASCII text that has no length of its own and runs to the
                // blob's end. Example: G711 gives 4, 0, 0, 0 then 'G711', 8 bytes.
                MemoryStream memstream = new MemoryStream();
                BinaryWriter binwriter = new BinaryWriter(memstream);
                string codectype = string.Empty;
                // The checks run in this order and are case-sensitive; anything not containing
                // 'mpeg', '726' or 'AMR' is written as G711.
                if (encodingformat.Contains("mpeg"))
                {
                    codectype = EncodingFormats.MP3.ToString();
                    string audiomode = TextParser.GetFieldValue(response, "mode", new char[] { ';' }, new char[] { '%' });
                    binwriter.Write(codectype.Length);
                    binwriter.Write(Encoding.ASCII.GetBytes(codectype));
                    binwriter.Write(Encoding.ASCII.GetBytes(audiomode));
                }
                else if (encodingformat.Contains("726"))
                {
                    codectype = EncodingFormats.G726.ToString();
                    // The G726 extra text is looked up under '726', opening at '-' and closing at
                    // '/'.
                    string audiobitrate = TextParser.GetFieldValue(response, "726", new char[] { '-' }, new char[] { '/' });
                    binwriter.Write(codectype.Length);
                    binwriter.Write(Encoding.ASCII.GetBytes(codectype));
                    binwriter.Write(Encoding.ASCII.GetBytes(audiobitrate));
                }
                else if (encodingformat.Contains("AMR"))
                {
                    codectype = EncodingFormats.AMR_WEBM.ToString();
                    binwriter.Write(codectype.Length);
                    binwriter.Write(Encoding.ASCII.GetBytes(codectype));
                }
                else
                {
                    codectype = EncodingFormats.G711.ToString();
                    binwriter.Write(codectype.Length);
                    binwriter.Write(Encoding.ASCII.GetBytes(codectype));
                }
                // The whole stream is copied out from position 0 before the writer and stream are
                // closed.
                AudioConfigBlob = new byte[memstream.Length];
                memstream.Seek(0, SeekOrigin.Begin);
                memstream.Read(AudioConfigBlob, 0, (int)memstream.Length);
                binwriter.Close();
                memstream.Close();
                // VideoAndAudio is set whenever an audio payload type is found, even when
                // AudioOnly was requested.
                StreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                // Without an audio payload type the type drops to VideoOnly and an error is
                // logged, but the method still returns true.
                StreamType = RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            StreamType = RtspStreamType.VideoOnly;
        }
        return true;
    }

    public override bool ParseSessionHeaders(string response, bool flag)
    {
        // A missing Session value fails the parse; only SessionId has been written by then.
        SessionId = TextParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId)) return false;
        // The RTP value is read from interleaved between '=' and '-', and the RTCP value after
        // '-'; when interleaved is absent the client_port pair is used, e.g. client_port=5000-5001
        // gives '5000' here and '5001' below. Either value missing returns false.
        SessionRtpChannels = TextParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SessionRtpChannels))
        {
            SessionRtpChannels = TextParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SessionRtpChannels)) return false;
        }
        SessionRtcpChannels = TextParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionRtcpChannels))
        {
            SessionRtcpChannels = TextParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SessionRtcpChannels)) return false;
        }
        // Ports are parsed only when present, so fields for an absent client_port or server_port
        // keep their earlier values; non-numeric text throws.
        string strClientVideoPort = TextParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(strClientVideoPort))
            SessionClientRtpPort = int.Parse(strClientVideoPort);
        strClientVideoPort = TextParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(strClientVideoPort))
            SessionClientRtcpPort = int.Parse(strClientVideoPort);
        string strServerVideoPort = TextParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(strServerVideoPort))
            SessionServerRtpPort = int.Parse(strServerVideoPort);
        strServerVideoPort = TextParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(strServerVideoPort))
            SessionServerRtcpPort = int.Parse(strServerVideoPort);

        return true;
    }


    /// <summary>
    /// Same steps as ParseSessionHeaders but with no Session requirement, writing the Transport*
    /// fields.
    /// </summary>
    public override bool ParseTransportHeaders(string response, bool flag)
    {
        TransportRtpChannels = TextParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(TransportRtpChannels))
        {
            TransportRtpChannels = TextParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(TransportRtpChannels)) return false;
        }
        TransportRtcpChannels = TextParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(TransportRtcpChannels))
        {
            TransportRtcpChannels = TextParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(TransportRtcpChannels)) { return false; }
        }
        string strClientAudioPort = TextParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(strClientAudioPort))
            TransportClientRtpPort = int.Parse(strClientAudioPort);
        strClientAudioPort = TextParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(strClientAudioPort))
            TransportClientRtcpPort = int.Parse(strClientAudioPort);
        // server_port is optional here too; both server port fields keep their previous values
        // when the reply lacks it.
        string strServerAudioPort = TextParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(strServerAudioPort))
            TransportServerRtpPort = int.Parse(strServerAudioPort);
        strServerAudioPort = TextParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(strServerAudioPort))
            TransportServerRtcpPort = int.Parse(strServerAudioPort);

        return true;
    }
}
