/*
 * Turns RTSP response text into the fields of RtspParserBase3. ParseDescribe reads a DESCRIBE
 * answer: Content-Base, the video payload type and track, and a hex config string that it decodes
 * into ConfigBytes. When audio was requested, it also reads the audio payload, the track and a
 * small format blob. ParseSessionHeaders reads a SETUP answer for the session id, timeout, channel
 * pair and ports. ParseTransport reads only the channel pair and ports, into the separate
 * Transport fields. Every method returns false when a required value is missing, and fields
 * assigned before that point keep their new values.
 */
using System;
using Basic; using System.Linq; using System.Net; using System.Xml.Linq; using System.IO; using System.Collections; using System.Xml; using System.Xml.XPath; using System.Runtime.Serialization.Json; using System.Text; using System.Collections.Generic; using System.Threading;

public class RtspResponseParser9 : RtspParserBase3
{
    public byte[] ConfigBytes;

    public RtspResponseParser9() : base() {
    }
    public override bool ParseDescribe(string response, bool flag) {
        // Works on a copy in which CR and LF both become '%', so later lookups can pass '%' as the
        // end delimiter meaning end of line. For example, "a\r\nb" becomes "a%%b".
        string sdp = (string)response.Clone();
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");
        string videoPayload;
        string audioPayload;
        string contentBase = StringHelper.GetFieldValue(sdp, "Content-Base", new char[]{':', ' '}, new char[]{'%'});
        // Content-Base is stored only when present, so a value from an earlier call survives a
        // response that lacks it.
        if (!string.IsNullOrEmpty(contentBase))
            this.ContentBase = contentBase;
        // From here on, sdp is replaced by the text GetFieldValue returns for "video". Every later
        // lookup, including the audio ones, searches only that narrowed text and not the whole
        // response.
        sdp = StringHelper.GetFieldValue(sdp, "video", new char[]{' '}, new char[0]);
        this.PayloadType = StringHelper.GetFieldValue(sdp, "0", new char[]{' '}, new char[]{' '});
        videoPayload = StringHelper.GetFieldValue(sdp, "RTP/AVP", new char[]{' '}, new char[]{'%', '?', ' '});
        // A missing video payload number ends parsing with false. Text that is not numeric makes
        // int.Parse throw a FormatException.
        if (!string.IsNullOrEmpty(videoPayload))
            this.VideoPayloadType = int.Parse(videoPayload);
        else
            return false;
        // "track" is put back in front of what follows "trac" and "k", so the id keeps its full
        // name.
        this.VideoTrackId = "track" + StringHelper.GetFieldValue(sdp, "trac", new char[]{'k'}, new char[]{'%', '?'});
        string configHex = StringHelper.GetFieldValue(sdp, "config", new char[]{'='}, new char[]{';', '%', '.', ',', ' ', '\t'});
        // The config value is required. Without it the method returns false before ConfigBytes or
        // StreamType change.
        if (configHex == string.Empty)
            return false;
        // Upper-casing lets one set of cases cover both lower- and upper-case hex letters. Any
        // other character matches no case and leaves its nibble at 0.
        configHex = configHex.ToUpper();
        byte[] nibbles = new byte[configHex.Length];
        byte[] configBytes;
        {
            int i = 0;
            while (i < configHex.Length)
            {
                switch (configHex.Substring(i, 1))
                {
                    case "0":
                        nibbles[i] = (byte)0;
                        break;
                    case "1":
                        nibbles[i] = (byte)1;
                        break;
                    case "2":
                        nibbles[i] = (byte)2;
                        break;
                    case "3":
                        nibbles[i] = (byte)3;
                        break;
                    case "4":
                        nibbles[i] = (byte)4;
                        break;
                    case "5":
                        nibbles[i] = (byte)5;
                        break;
                    case "6":
                        nibbles[i] = (byte)6;
                        break;
                    case "7":
                        nibbles[i] = (byte)7;
                        break;
                    case "8":
                        nibbles[i] = (byte)8;
                        break;
                    case "9":
                        nibbles[i] = (byte)9;
                        break;
                    case "A":
                        nibbles[i] = (byte)10;
                        break;
                    case "B":
                        nibbles[i] = (byte)11;
                        break;
                    case "C":
                        nibbles[i] = (byte)12;
                        break;
                    case "D":
                        nibbles[i] = (byte)13;
                        break;
                    case "E":
                        nibbles[i] = (byte)14;
                        break;
                    case "F":
                        nibbles[i] = (byte)15;
                        break;
                }

                i += 1;
            }
        }

        // Two nibbles make one byte, and an odd trailing nibble is dropped. The array is at least
        // 29 bytes long, and bytes not filled stay 0. For example, "1210" gives nibbles 1,2,1,0,
        // then bytes 0x12 and 0x10, followed by 27 zero bytes.
        configBytes = new byte[System.Math.Max(29, nibbles.Length / 2)];
        {
            int j = 0;
            while (j < System.Math.Min(nibbles.Length / 2, configBytes.Length))
            {
                // The even-index nibble is the high half and the next one is the low half: 0x1 and
                // 0x2 give 1*16+2 = 0x12.
                configBytes[j] = (byte)(nibbles[j * 2] * 16 + nibbles[j * 2 + 1]);
                j += 1;
            }
        }

        this.ConfigBytes = configBytes;
        // Audio is parsed only for AudioOnly or VideoAndAudio requests. For any other request
        // StreamType becomes VideoOnly.
        if (this.RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly || this.RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
        {
            sdp = StringHelper.GetFieldValue(sdp, "audio", new char[]{' '}, new char[0]);
            audioPayload = StringHelper.GetFieldValue(sdp, "RTP/AVP", new char[]{' '}, new char[]{'%', '?', ' '});
            if (!string.IsNullOrEmpty(audioPayload))
            {
                this.AudioPayloadType = int.Parse(audioPayload);
                this.AudioTrackId = "track" + StringHelper.GetFieldValue(sdp, "trac", new char[]{'k'}, new char[]{'%', '?'});
                // The rtpmap text up to '/' picks the codec. The checks run in order, so "mpeg"
                // wins over "726" or "AMR", and anything unmatched is written as ALaw.
                string rtpMap = StringHelper.GetFieldValue(sdp, "rtpmap", new char[]{' '}, new char[]{'/'});
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
                string formatName = string.Empty;
                if (rtpMap.Contains("mpeg"))
                {
                    formatName = Basic.Deprecated.EncodingFormats.AAC.ToString();
                    string mode = StringHelper.GetFieldValue(sdp, "mode", new char[]{';'}, new char[]{'%'});
                    // Blob layout: BinaryWriter writes the name length as a 4-byte little-endian
                    // int, then the UTF-8 name. For AAC the mode text follows and for G726 the
                    // bitrate text, neither with a length prefix, so a reader takes the rest of
                    // the blob as that parameter. The length counts chars, which equals the UTF-8
                    // byte count only for ASCII names.
                    writer.Write(formatName.Length);
                    writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                    writer.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                }
                else if (rtpMap.Contains("726"))
                {
                    formatName = Basic.Deprecated.EncodingFormats.G726_24.ToString();
                    string bitrate = StringHelper.GetFieldValue(sdp, "726", new char[]{'-'}, new char[]{'/'});
                    writer.Write(formatName.Length);
                    writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                    writer.Write(System.Text.Encoding.UTF8.GetBytes(bitrate));
                }
                else if (rtpMap.Contains("AMR"))
                {
                    formatName = Basic.Deprecated.EncodingFormats.AMRNB.ToString();
                    writer.Write(formatName.Length);
                    writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                }
                else
                {
                    formatName = Basic.Deprecated.EncodingFormats.ALaw.ToString();
                    writer.Write(formatName.Length);
                    writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                }

                // The bytes are copied out before the writer and stream are closed, because a
                // closed MemoryStream can no longer be read.
                this.AudioConfigBlob = new byte[stream.Length];
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                stream.Read(this.AudioConfigBlob, 0, (int)stream.Length);
                writer.Close();
                stream.Close();
                // VideoAndAudio is set whenever an audio payload number is found, even when only
                // audio was requested.
                this.StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
            }
            else
            {
                this.StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
                // A missing audio payload does not fail the method. It falls back to VideoOnly,
                // logs the error and still returns true.
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            this.StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }

        return true;
    }
    public override bool ParseSessionHeaders(string response, bool flag) {
        // A missing timeout gives the default of 15. Text that is present must be numeric, or
        // int.Parse throws.
        string timeout = StringHelper.GetFieldValue(response, "timeout", new char[]{'='}, new char[0]);
        if (string.IsNullOrEmpty(timeout))
            this.SessionTimeout = 15;
        else
            this.SessionTimeout = int.Parse(timeout);
        // The session id is required. It ends at ';' or a line break, so a trailing ";timeout="
        // part is not included.
        this.SessionId = StringHelper.GetFieldValue(response, "Session", new char[]{':'}, new char[]{';', '\n', '\r'});
        if (string.IsNullOrEmpty(this.SessionId))
            return false;
        // The first number of the pair comes from interleaved and falls back to client_port. For
        // "interleaved=0-1", this gives "0" here and "1" for the RTCP value below.
        this.RtpChannelRange = StringHelper.GetFieldValue(response, "interleaved", new char[]{'='}, new char[]{'-'});
        if (string.IsNullOrEmpty(this.RtpChannelRange))
        {
            this.RtpChannelRange = StringHelper.GetFieldValue(response, "client_port", new char[]{'='}, new char[]{'-'});
            if (string.IsNullOrEmpty(this.RtpChannelRange))
                return false;
        }

        // If either half is missing in both forms, the method returns false, with SessionTimeout
        // and SessionId already set.
        this.RtcpChannelRange = StringHelper.GetFieldValue(response, "interleaved", new char[]{'-'}, new char[]{';', '\n', '\r'});
        if (string.IsNullOrEmpty(this.RtcpChannelRange))
        {
            this.RtcpChannelRange = StringHelper.GetFieldValue(response, "client_port", new char[]{'-'}, new char[]{';', '\n', '\r'});
            if (string.IsNullOrEmpty(this.RtcpChannelRange))
                return false;
        }

        // Ports are optional. Each is parsed on its own, and a missing one leaves its field as it
        // was. For example, "client_port=5000-5001" gives ClientRtpPort 5000 and ClientRtcpPort
        // 5001.
        string port = StringHelper.GetFieldValue(response, "client_port", new char[]{'='}, new char[]{'-'});
        if (!string.IsNullOrEmpty(port))
            this.ClientRtpPort = int.Parse(port);
        port = StringHelper.GetFieldValue(response, "client_port", new char[]{'-'}, new char[]{';', '\n', '\r'});
        if (!string.IsNullOrEmpty(port))
            this.ClientRtcpPort = int.Parse(port);
        // The server ports use the same '='/'-' split as the client ports, taken from server_port.
        port = StringHelper.GetFieldValue(response, "server_port", new char[]{'='}, new char[]{'-'});
        if (!string.IsNullOrEmpty(port))
            this.ServerRtpPort = int.Parse(port);
        port = StringHelper.GetFieldValue(response, "server_port", new char[]{'-'}, new char[]{';', '\n', '\r'});
        if (!string.IsNullOrEmpty(port))
            this.ServerRtcpPort = int.Parse(port);
        return true;
    }
    public override bool ParseTransport(string response, bool flag) {
        // Uses the same lookups as ParseSessionHeaders but writes the Transport fields and reads
        // no session id or timeout. Calling it therefore never overwrites the session values.
        this.TransportInterleaved = StringHelper.GetFieldValue(response, "interleaved", new char[]{'='}, new char[]{'-'});
        if (string.IsNullOrEmpty(this.TransportInterleaved))
        {
            this.TransportInterleaved = StringHelper.GetFieldValue(response, "client_port", new char[]{'='}, new char[]{'-'});
            if (string.IsNullOrEmpty(this.TransportInterleaved))
                return false;
        }

        // If the second number is missing in both interleaved and client_port forms, the method
        // returns false, with TransportInterleaved already set.
        this.TransportRtcpInterleaved = StringHelper.GetFieldValue(response, "interleaved", new char[]{'-'}, new char[]{';', '\n', '\r'});
        if (string.IsNullOrEmpty(this.TransportRtcpInterleaved))
        {
            this.TransportRtcpInterleaved = StringHelper.GetFieldValue(response, "client_port", new char[]{'-'}, new char[]{';', '\n', '\r'});
            if (string.IsNullOrEmpty(this.TransportRtcpInterleaved))
                return false;
        }

        // As in ParseSessionHeaders, an absent port leaves its Transport port field unchanged, and
        // text that is not numeric makes int.Parse throw.
        string port = StringHelper.GetFieldValue(response, "client_port", new char[]{'='}, new char[]{'-'});
        if (!string.IsNullOrEmpty(port))
            this.TransportClientRtpPort = int.Parse(port);
        port = StringHelper.GetFieldValue(response, "client_port", new char[]{'-'}, new char[]{';', '\n', '\r'});
        if (!string.IsNullOrEmpty(port))
            this.TransportClientRtcpPort = int.Parse(port);
        port = StringHelper.GetFieldValue(response, "server_port", new char[]{'='}, new char[]{'-'});
        if (!string.IsNullOrEmpty(port))
            this.TransportServerRtpPort = int.Parse(port);
        port = StringHelper.GetFieldValue(response, "server_port", new char[]{'-'}, new char[]{';', '\n', '\r'});
        if (!string.IsNullOrEmpty(port))
            this.TransportServerRtcpPort = int.Parse(port);
        return true;
    }
}
