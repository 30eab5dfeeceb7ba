/*
 * Parses RTSP replies for one camera session. ParseMediaDescription reads the video payload type,
 * track id and hex config from a session description and, if audio was requested, the audio
 * payload type, track id and codec into AudioConfig. ParseSessionTransport and
 * ParseSecondTransport read the session id, channel values and RTP/RTCP ports from the first and
 * second transport replies. All three write into the inherited RtspSessionState2 fields and return
 * false when a required field is missing, keeping whatever they set before that point. Every field
 * is extracted through TextParser.GetFieldValue.
 */
using Basic.Deprecated;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;
using System;
using System.IO;
using System.Text;

public class CameraRtspSessionState : RtspSessionState2
{
    /// <summary>
    /// Decoded video config, at least 29 bytes long; bytes past the decoded hex stay zero.
    /// </summary>
    public byte[] ConfigBytes;

    public CameraRtspSessionState()
    {
    }

    public override bool ParseMediaDescription(string b, bool c)
    {
        // Both line-break characters become '%', so the terminator sets below that contain '%'
        // also stop at line ends.
        b = b.Replace("\r", "%");
        b = b.Replace("\n", "%");
        // From here b holds only what the "video" lookup returned, so every later lookup, the
        // audio ones included, searches that narrowed text rather than the whole description.
        b = TextParser.GetFieldValue(b, "video", new char[] { ' ' }, new char[0]);
        string videoPayloadType = TextParser.GetFieldValue(b, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(videoPayloadType))
        {
            // int.Parse throws on a non-numeric value instead of the method returning false.
            this.VideoPayloadType = int.Parse(videoPayloadType);
        }
        else
        {
            return false;
        }
        // The track id is rebuilt by putting "track" in front of whatever the lookup after "trac"
        // and the 'k' delimiter returns.
        this.VideoTrackId = "track" + TextParser.GetFieldValue(b, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        string config = TextParser.GetFieldValue(b, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
        // A missing config ends the parse with false after the payload type and track id have
        // already been stored.
        if (config == string.Empty)
        {
            return false;
        }
        config = config.ToUpper();
        // Characters outside 0-9 and A-F keep the default 0 in hexDigits, so they decode as a zero
        // nibble instead of failing.
        byte[] hexDigits = new byte[config.Length];
        for (int i = 0; i < config.Length; i++)
        {
            int digit = "0123456789ABCDEF".IndexOf(config[i]);
            if (digit >= 0)
            {
                hexDigits[i] = (byte) digit;
            }
        }
        // Example: config "1a2b" becomes "1A2B", then digits 1,10,2,11, then bytes 0x1A,0x2B, and
        // the array still has 29 bytes with the last 27 zero. With an odd digit count the integer
        // division drops the last digit, and the Min bound below always equals Length/2 because
        // the array is never shorter than that.
        byte[] configBytes = new byte[Math.Max(0x1d, hexDigits.Length / 2)];
        for (int i = 0; i < Math.Min(hexDigits.Length / 2, configBytes.Length); i++)
        {
            configBytes[i] = (byte) ((hexDigits[i * 2] * 0x10) + hexDigits[(i * 2) + 1]);
        }
        this.ConfigBytes = configBytes;
        // Audio is parsed only when the requested type includes audio; otherwise ActualStreamType
        // becomes VideoOnly.
        if ((base.RequestedStreamType == RtspStreamType.AudioOnly) || (base.RequestedStreamType == RtspStreamType.VideoAndAudio))
        {
            b = TextParser.GetFieldValue(b, "audio", new char[] { ' ' }, new char[0]);
            string audioPayloadType = TextParser.GetFieldValue(b, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(audioPayloadType))
            {
                this.AudioPayloadType = int.Parse(audioPayloadType);
                this.AudioTrackId = "track" + TextParser.GetFieldValue(b, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                // The codec is chosen by substring on this value, checked in the order mpeg, 726,
                // AMR, with ADPCM as the fallback for anything else, an empty value included.
                string audioEncoding = TextParser.GetFieldValue(b, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                MemoryStream stream = new MemoryStream();
                // AudioConfig layout: a 4-byte little-endian int holding the format name's
                // character count, the name in ASCII, then for AAC the mode text or for G.726 the
                // bitrate text, without a length prefix, so a reader takes the name by its length
                // and the rest up to the end.
                BinaryWriter writer = new BinaryWriter(stream);
                string formatName = string.Empty;
                if (audioEncoding.Contains("mpeg"))
                {
                    formatName = EncodingFormats.AAC.ToString();
                    string aacMode = TextParser.GetFieldValue(b, "mode", new char[] { ';' }, new char[] { '%' });
                    writer.Write(formatName.Length);
                    writer.Write(Encoding.ASCII.GetBytes(formatName));
                    writer.Write(Encoding.ASCII.GetBytes(aacMode));
                }
                else if (audioEncoding.Contains("726"))
                {
                    formatName = EncodingFormats.G_726.ToString();
                    string g726Bitrate = TextParser.GetFieldValue(b, "726", new char[] { '-' }, new char[] { '/' });
                    writer.Write(formatName.Length);
                    writer.Write(Encoding.ASCII.GetBytes(formatName));
                    writer.Write(Encoding.ASCII.GetBytes(g726Bitrate));
                }
                else if (audioEncoding.Contains("AMR"))
                {
                    formatName = EncodingFormats.AMRReal.ToString();
                    writer.Write(formatName.Length);
                    writer.Write(Encoding.ASCII.GetBytes(formatName));
                }
                else
                {
                    formatName = EncodingFormats.ADPCM.ToString();
                    writer.Write(formatName.Length);
                    writer.Write(Encoding.ASCII.GetBytes(formatName));
                }
                // The stream is rewound before the read because writing left its position at the
                // end.
                this.AudioConfig = new byte[(int) stream.Length];
                stream.Seek(0L, SeekOrigin.Begin);
                stream.Read(this.AudioConfig, 0, (int) stream.Length);
                writer.Close();
                stream.Close();
                // VideoAndAudio is reported only when an audio payload type was found; audio that
                // was requested but is absent falls back to VideoOnly with a logged error.
                base.ActualStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                base.ActualStreamType = RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            base.ActualStreamType = RtspStreamType.VideoOnly;
        }
        return true;
    }

    public override bool ParseSessionTransport(string b, bool c)
    {
        // The session id is required; without it no other field is parsed.
        this.SessionId = TextParser.GetFieldValue(b, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.SessionId))
        {
            return false;
        }
        // Each channel value comes from the interleaved parameter first and from client_port when
        // interleaved yields nothing; if both are empty the method returns false.
        this.ChannelFirst = TextParser.GetFieldValue(b, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.ChannelFirst))
        {
            this.ChannelFirst = TextParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.ChannelFirst))
            {
                return false;
            }
        }
        this.ChannelSecond = TextParser.GetFieldValue(b, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.ChannelSecond))
        {
            this.ChannelSecond = TextParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.ChannelSecond))
            {
                return false;
            }
        }
        // Port fields are set only when their key is present, so a missing key leaves the value
        // from an earlier parse or the default 0, and a non-numeric value makes int.Parse throw.
        string testDevice = TextParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(testDevice))
        {
            this.ClientRtpPort = int.Parse(testDevice);
        }
        testDevice = TextParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(testDevice))
        {
            this.ClientRtcpPort = int.Parse(testDevice);
        }
        testDevice = TextParser.GetFieldValue(b, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(testDevice))
        {
            this.ServerRtpPort = int.Parse(testDevice);
        }
        testDevice = TextParser.GetFieldValue(b, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(testDevice))
        {
            this.ServerRtcpPort = int.Parse(testDevice);
        }
        return true;
    }

    public override bool ParseSecondTransport(string b, bool c)
    {
        // Mirrors ParseSessionTransport for the second stream and writes the Second* fields, but
        // it neither reads nor requires a session id.
        this.SecondChannelFirst = TextParser.GetFieldValue(b, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.SecondChannelFirst))
        {
            this.SecondChannelFirst = TextParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.SecondChannelFirst))
            {
                return false;
            }
        }
        this.SecondChannelSecond = TextParser.GetFieldValue(b, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.SecondChannelSecond))
        {
            this.SecondChannelSecond = TextParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.SecondChannelSecond))
            {
                return false;
            }
        }
        string testDevice = TextParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(testDevice))
        {
            this.SecondClientRtpPort = int.Parse(testDevice);
        }
        testDevice = TextParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(testDevice))
        {
            this.SecondClientRtcpPort = int.Parse(testDevice);
        }
        testDevice = TextParser.GetFieldValue(b, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(testDevice))
        {
            this.SecondServerRtpPort = int.Parse(testDevice);
        }
        testDevice = TextParser.GetFieldValue(b, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(testDevice))
        {
            this.SecondServerRtcpPort = int.Parse(testDevice);
        }
        return true;
    }
}
