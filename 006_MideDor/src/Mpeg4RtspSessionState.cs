/*
 * Reads RTSP replies for an MPEG-4 video stream with optional audio. ParseSdp records Content-Base
 * and narrows the text to the video part to get the payload number, the track id and the hex
 * config, which it decodes into VideoSpecificConfig. When audio was requested, it narrows the text
 * again to build AudioSpecificConfig and set StreamType. ParseSetupResponse and ParseTransport
 * read the same Transport values into the base class's Setup* and Transport* fields.
 */
using System;
using System.IO;
using System.Text;
using Basic.Deprecated;
using MideDor.DevCon.J2000.Basic.RTP.Core;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;

public class Mpeg4RtspSessionState : RtspSessionState5
{
    /// <summary>
    /// Decoder configuration bytes decoded from the SDP config hex; the array is at least 29 bytes
    /// long, and bytes that were not filled stay zero.
    /// </summary>
    public byte[] VideoSpecificConfig;

    public override bool ParseSdp(string reply, bool flag)
    {
        // Works on a copy in which CR and LF both become '%', so each line end is a single
        // character that lookups can use as a field terminator; a CRLF pair becomes '%%'.
        string sdp = (string)reply.Clone();
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");
        string videoPayload;
        string audioPayload;

        // The Content-Base value runs to the end of its line; an empty value leaves any earlier
        // ContentBase2 in place.
        string contentBase = RtspTextHelper.GetFieldValue(sdp, "Content-Base", new[] { ':', ' ' }, new[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBase2 = contentBase;
        }

        // Replaces sdp with the field found after "video", passing no end characters, so every
        // lookup below searches this narrowed text and not the whole reply.
        sdp = RtspTextHelper.GetFieldValue(sdp, "video", new[] { ' ' }, new char[0]);
        VideoPayloadType = RtspTextHelper.GetFieldValue(sdp, "0", new[] { ' ' }, new[] { ' ' });
        // The payload number after RTP/AVP is required: without it the method fails before the
        // track or config is read, and a non-numeric value makes int.Parse throw.
        videoPayload = RtspTextHelper.GetFieldValue(sdp, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(videoPayload))
        {
            VideoPayloadNumber = int.Parse(videoPayload);
        }
        else
        {
            return false;
        }
        // The lookup key and its 'k' delimiter consume the start of "track", so the prefix is
        // added back to form the track id.
        VideoTrackId = "track" + RtspTextHelper.GetFieldValue(sdp, "trac", new[] { 'k' }, new[] { '%', '?' });

        // The config value ends at the first separator, space, tab or line end; an empty value
        // fails the parse because no decoder configuration can be built from it.
        string configHex = RtspTextHelper.GetFieldValue(sdp, "config", new[] { '=' }, new[] { ';', '%', '.', ',', ' ', '\t' });
        if (configHex == string.Empty)
        {
            return false;
        }

        // Upper-casing lets lower-case hex digits match the A to F cases below; the switch has no
        // default, so any non-hex character leaves a 0 nibble.
        configHex = configHex.ToUpper();
        var nibbles = new byte[configHex.Length];
        for (int index = 0; index < configHex.Length; index++)
        {
            string digit = configHex.Substring(index, 1);
            switch (digit)
            {
                case "0":
                    nibbles[index] = 0;
                    break;
                case "1":
                    nibbles[index] = 1;
                    break;
                case "2":
                    nibbles[index] = 2;
                    break;
                case "3":
                    nibbles[index] = 3;
                    break;
                case "4":
                    nibbles[index] = 4;
                    break;
                case "5":
                    nibbles[index] = 5;
                    break;
                case "6":
                    nibbles[index] = 6;
                    break;
                case "7":
                    nibbles[index] = 7;
                    break;
                case "8":
                    nibbles[index] = 8;
                    break;
                case "9":
                    nibbles[index] = 9;
                    break;
                case "A":
                    nibbles[index] = 10;
                    break;
                case "B":
                    nibbles[index] = 11;
                    break;
                case "C":
                    nibbles[index] = 12;
                    break;
                case "D":
                    nibbles[index] = 13;
                    break;
                case "E":
                    nibbles[index] = 14;
                    break;
                case "F":
                    nibbles[index] = 15;
                    break;
            }
        }
        // Allocates one byte per nibble pair, but never fewer than 29 bytes; an odd trailing
        // nibble is dropped. Each byte is the high nibble times 16 plus the low nibble. For
        // example, "000001B0F5" fills 5 bytes (00 00 01 B0 F5, where "B0" is 11 * 16 + 0 = 176)
        // and leaves the other 24 bytes zero.
        var videoConfig = new byte[Math.Max(29, nibbles.Length / 2)];
        for (int index = 0; index < Math.Min(nibbles.Length / 2, videoConfig.Length); index++)
        {
            videoConfig[index] = (byte)(nibbles[index * 2] * 16 + nibbles[index * 2 + 1]);
        }
        VideoSpecificConfig = videoConfig;

        // Audio is looked for only when audio was requested; an AudioOnly request still needed the
        // video payload above to reach this point.
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            // Narrows again within the text kept from the video step, so the audio section is
            // found only if it follows the word "video".
            sdp = RtspTextHelper.GetFieldValue(sdp, "audio", new[] { ' ' }, new char[0]);
            audioPayload = RtspTextHelper.GetFieldValue(sdp, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(audioPayload))
            {
                AudioPayloadNumber = int.Parse(audioPayload);
                AudioTrackId2 = "track" + RtspTextHelper.GetFieldValue(sdp, "trac", new[] { 'k' }, new[] { '%', '?' });
                // The codec checks below match lower-case names, so the rtpmap encoding name is
                // read from a lower-cased copy, up to the '/' before the clock rate.
                string lowerSdp = sdp.ToLower();
                string audioCodec = RtspTextHelper.GetFieldValue(lowerSdp, "rtpmap", new[] { ' ' }, new[] { '/' });
                // AudioSpecificConfig layout: a 4-byte little-endian int holding the format name's
                // character count, then the name's UTF-8 bytes, then the AAC mode text or the
                // G.726 bit-rate text with no length or terminator, so a reader takes whatever
                // bytes remain.
                var memoryStream = new MemoryStream();
                var binaryWriter = new BinaryWriter(memoryStream);
                string formatName = string.Empty;
                if (audioCodec.Contains("mpeg"))
                {
                    formatName = EncodingFormats.AAC.ToString();
                    string mode = RtspTextHelper.GetFieldValue(lowerSdp, "mode", new[] { ';' }, new[] { '%' });
                    binaryWriter.Write(formatName.Length);
                    binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));
                    binaryWriter.Write(Encoding.UTF8.GetBytes(mode));
                }
                else if (audioCodec.Contains("726"))
                {
                    formatName = EncodingFormats.G726.ToString();
                    // The bit rate sits between '-' and '/' after "726"; for "g726-32/8000" it is
                    // "32".
                    string bitRate = RtspTextHelper.GetFieldValue(lowerSdp, "726", new[] { '-' }, new[] { '/' });
                    binaryWriter.Write(formatName.Length);
                    binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));
                    binaryWriter.Write(Encoding.UTF8.GetBytes(bitRate));
                }
                else if (audioCodec.Contains("amr"))
                {
                    formatName = EncodingFormats.AMR.ToString();
                    binaryWriter.Write(formatName.Length);
                    binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));
                }
                else
                {
                    // Any encoding name not matched above is treated as G.711 and gets only the
                    // length-prefixed name.
                    formatName = EncodingFormats.G711.ToString();
                    binaryWriter.Write(formatName.Length);
                    binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));
                }
                // The writes leave the stream position at the end, so the stream is rewound before
                // its whole content is copied into the array.
                AudioSpecificConfig = new byte[(int)memoryStream.Length];
                memoryStream.Seek(0L, SeekOrigin.Begin);
                memoryStream.Read(AudioSpecificConfig, 0, (int)memoryStream.Length);
                binaryWriter.Close();
                memoryStream.Close();
                // The stream type becomes VideoAndAudio even when only audio was requested.
                StreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                // An audio request without an audio payload number falls back to video only and
                // logs that the reply lacks information for the audio decoder and that the device
                // may not support sound.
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

    public override bool ParseSetupResponse(string reply, bool flag)
    {
        // The session timeout defaults to 15 when the reply carries none; a value that is present
        // but not numeric makes int.Parse throw.
        string timeout = RtspTextHelper.GetFieldValue(reply, "timeout", new[] { '=' }, new[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(timeout))
        {
            SessionTimeout2 = 15;
        }
        else
        {
            SessionTimeout2 = int.Parse(timeout);
        }
        // The session id stops at ';', which leaves out any timeout parameter after it; a reply
        // without a session id fails the parse.
        SessionId3 = RtspTextHelper.GetFieldValue(reply, "Session", new[] { ':' }, new[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId3))
        {
            return false;
        }
        // Interleaved channel numbers are preferred, and the client port pair is used when they
        // are absent. The assignment inside the condition runs the fallback only when the first
        // lookup is empty, and it stores the result. For "interleaved=0-1" the start and end are
        // "0" and "1"; for "client_port=5000-5001" they are "5000" and "5001".
        SetupInterleavedStart = RtspTextHelper.GetFieldValue(reply, "interleaved", new[] { '=' }, new[] { '-' });
        if (string.IsNullOrEmpty(SetupInterleavedStart) && string.IsNullOrEmpty(SetupInterleavedStart = RtspTextHelper.GetFieldValue(reply, "client_port", new[] { '=' }, new[] { '-' })))
        {
            return false;
        }
        SetupInterleavedEnd = RtspTextHelper.GetFieldValue(reply, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SetupInterleavedEnd) && string.IsNullOrEmpty(SetupInterleavedEnd = RtspTextHelper.GetFieldValue(reply, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' })))
        {
            return false;
        }
        // Ports are optional: a missing value leaves the field as it was, while a non-numeric
        // value makes int.Parse throw.
        string clientRtpPort = RtspTextHelper.GetFieldValue(reply, "client_port", new[] { '=' }, new[] { '-' });
        if (!string.IsNullOrEmpty(clientRtpPort))
        {
            SetupClientRtpPort = int.Parse(clientRtpPort);
        }
        string clientRtcpPort = RtspTextHelper.GetFieldValue(reply, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(clientRtcpPort))
        {
            SetupClientRtcpPort = int.Parse(clientRtcpPort);
        }
        string serverRtpPort = RtspTextHelper.GetFieldValue(reply, "server_port", new[] { '=' }, new[] { '-' });
        if (!string.IsNullOrEmpty(serverRtpPort))
        {
            SetupServerRtpPort = int.Parse(serverRtpPort);
        }
        string serverRtcpPort = RtspTextHelper.GetFieldValue(reply, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(serverRtcpPort))
        {
            SetupServerRtcpPort = int.Parse(serverRtcpPort);
        }
        return true;
    }

    /// <summary>
    /// Reads the same Transport values as ParseSetupResponse, but into the Transport* fields and
    /// without the timeout or session id; it returns false only when neither interleaved nor
    /// client_port values are present.
    /// </summary>
    public override bool ParseTransport(string reply, bool flag)
    {
        TransportInterleavedStart = RtspTextHelper.GetFieldValue(reply, "interleaved", new[] { '=' }, new[] { '-' });
        if (string.IsNullOrEmpty(TransportInterleavedStart) && string.IsNullOrEmpty(TransportInterleavedStart = RtspTextHelper.GetFieldValue(reply, "client_port", new[] { '=' }, new[] { '-' })))
        {
            return false;
        }
        TransportInterleavedEnd = RtspTextHelper.GetFieldValue(reply, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(TransportInterleavedEnd) && string.IsNullOrEmpty(TransportInterleavedEnd = RtspTextHelper.GetFieldValue(reply, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' })))
        {
            return false;
        }
        string clientRtpPort = RtspTextHelper.GetFieldValue(reply, "client_port", new[] { '=' }, new[] { '-' });
        if (!string.IsNullOrEmpty(clientRtpPort))
        {
            TransportClientRtpPort2 = int.Parse(clientRtpPort);
        }
        string clientRtcpPort = RtspTextHelper.GetFieldValue(reply, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(clientRtcpPort))
        {
            TransportClientRtcpPort2 = int.Parse(clientRtcpPort);
        }
        string serverRtpPort = RtspTextHelper.GetFieldValue(reply, "server_port", new[] { '=' }, new[] { '-' });
        if (!string.IsNullOrEmpty(serverRtpPort))
        {
            TransportServerRtpPort2 = int.Parse(serverRtpPort);
        }
        string serverRtcpPort = RtspTextHelper.GetFieldValue(reply, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(serverRtcpPort))
        {
            TransportServerRtcpPort2 = int.Parse(serverRtcpPort);
        }
        return true;
    }
}
