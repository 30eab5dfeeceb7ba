/*
 * Fills the fields of the RtspParserBase3 base from session text by pulling named fields out with
 * TextParser.GetFieldValue. ParseDescribe reads a session description. It takes the content base
 * and the video payload type and track. When audio was requested, it also takes the audio payload
 * type and track and builds a binary AudioConfigBlob naming the codec, then sets StreamType.
 * ParseSessionHeaders and ParseTransport read the same channel and port pairs: the first into
 * session fields along with a timeout and session id, the second into Transport-prefixed fields.
 * Each returns false when a required field is empty, and fields assigned before that point keep
 * their new values.
 */
using System;
using System.Text;
using Basic.Deprecated;
using System.IO;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using HeaderParser = TextParser;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;

public class SdpParser2 : RtspParserBase3
{
    public override bool ParseDescribe(string s, bool isProxy)
    {
        // CR and LF both become '%', so any line end, CRLF included, is matched by the '%' end
        // character used below.
        string sdp = (string)s.Clone(); sdp = sdp.Replace('\r', '%'); sdp = sdp.Replace('\n', '%');

        string target;

        string contentBase = HeaderParser.GetFieldValue(sdp, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' });
        if (!string.IsNullOrEmpty(contentBase)) { this.ContentBase = contentBase; }

        // sdp is replaced by the 'video' field's value, so every later lookup, the audio ones
        // included, searches only that text; reordering these lines changes what they find.
        sdp = HeaderParser.GetFieldValue(sdp, "video", new char[] { ' ' }, new char[] { });

        this.PayloadType = HeaderParser.GetFieldValue(sdp, "0", new char[] { ' ' }, new char[] { ' ' });

        target = HeaderParser.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(target))
        {
            // int.Parse throws FormatException on non-numeric text instead of returning false; an
            // empty value returns false with ContentBase already updated.
            this.VideoPayloadType = int.Parse(target);
        }
        else
        {
            return false;
        }

        // The lookup starts after 'trac' and 'k', so the prefix 'track' is added back.
        this.VideoTrackId = "track" + HeaderParser.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        // Audio is parsed only when requested; otherwise the stream is video-only whatever the
        // description offers.
        if (this.RequestedStreamType == RtspStreamType.AudioOnly || this.RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            sdp = HeaderParser.GetFieldValue(sdp, "audio", new char[] { ' ' }, new char[] { });

            target = HeaderParser.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(target))
            {
                this.AudioPayloadType = int.Parse(target);
                this.AudioTrackId = "track" + HeaderParser.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                string extraData = HeaderParser.GetFieldValue(sdp, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                // Blob layout: BinaryWriter.Write(int) stores the name's character count as 4
                // little-endian bytes, then come the name's UTF-8 bytes, then, for MPEG4 and G726
                // only, extra text with no length prefix. For AMR this gives 03 00 00 00 'A' 'M'
                // 'R', 7 bytes.
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                string audioEncodingName = string.Empty;
                // The tests are case-sensitive and run in this order, so text holding both 'mpeg'
                // and '726' counts as MPEG4; text matching none falls back to Speex.
                if (extraData.Contains("mpeg"))
                {
                    // 4 - MPEG4-generic
                    audioEncodingName = EncodingFormats.MPEG4var.ToString();
                    string fmtp = HeaderParser.GetFieldValue(sdp, "mode", new char[] { ';' }, new char[] { '%' });
                    bw.Write(audioEncodingName.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(audioEncodingName));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(fmtp));
                }
                else if (extraData.Contains("726"))
                {
                    // 12 - G726-16
                    audioEncodingName = EncodingFormats.G726_16.ToString();
                    string bitrate = HeaderParser.GetFieldValue(sdp, "726", new char[] { '-' }, new char[] { '/' });
                    bw.Write(audioEncodingName.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(audioEncodingName));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(bitrate));
                }
                else if (extraData.Contains("AMR"))
                {
                    // 14 - AMR
                    audioEncodingName = EncodingFormats.AMR.ToString();
                    bw.Write(audioEncodingName.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(audioEncodingName));
                }
                else
                {
                    // 10 - Speex
                    audioEncodingName = EncodingFormats.Speex.ToString();
                    bw.Write(audioEncodingName.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(audioEncodingName));
                }

                // The blob is copied out before bw.Close, because closing the writer also closes
                // ms and its Length could no longer be read.
                this.AudioConfigBlob = new byte[ms.Length];
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(this.AudioConfigBlob, 0, (int)ms.Length);
                bw.Close();
                ms.Close();

                // Set to VideoAndAudio even when AudioOnly was requested.
                this.StreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                this.StreamType = RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            this.StreamType = RtspStreamType.VideoOnly;
        }


        return true;
    }

    /// <summary>Разбор заголовков сессии: таймаут, идентификатор сессии, каналы и порты.</summary>
    public override bool ParseSessionHeaders(string s, bool isProxy)
    {
        // A missing timeout gives 15; a present but non-numeric one makes int.Parse throw.
        string target = HeaderParser.GetFieldValue(s, "timeout", new char[] { '=' }, new char[] { });
        if (string.IsNullOrEmpty(target)) { this.SessionTimeout = 15; }
        else { this.SessionTimeout = int.Parse(target); }

        this.SessionId = HeaderParser.GetFieldValue(s, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        // A missing session id returns false after SessionTimeout has already been set.
        if (string.IsNullOrEmpty(this.SessionId)) { return false; }

        // video & audio interleaved
        this.RtpChannelRange = HeaderParser.GetFieldValue(s, "interleaved", new char[] { '=' }, new char[] { '-' });
        // Interleaved channels take precedence; client_port supplies the pair only when no
        // interleaved value is found. Each field is read twice, once between '=' and '-' for the
        // RTP half and once from '-' to ';' or a line end for the RTCP half.
        if (string.IsNullOrEmpty(this.RtpChannelRange))
        {
            // video unicast (client port)
            this.RtpChannelRange = HeaderParser.GetFieldValue(s, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.RtpChannelRange)) { return false; }
        }

        this.RtcpChannelRange = HeaderParser.GetFieldValue(s, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.RtcpChannelRange))
        {
            this.RtcpChannelRange = HeaderParser.GetFieldValue(s, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.RtcpChannelRange)) { return false; }
        }

        // Ports are assigned only when present, so a port absent from s keeps whatever value it
        // held before this call.
        string port = HeaderParser.GetFieldValue(s, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(port)) { this.ClientRtpPort = int.Parse(port); }
        port = HeaderParser.GetFieldValue(s, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port)) { this.ClientRtcpPort = int.Parse(port); }

        port = HeaderParser.GetFieldValue(s, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(port)) { this.ServerRtpPort = int.Parse(port); }
        port = HeaderParser.GetFieldValue(s, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port)) { this.ServerRtcpPort = int.Parse(port); }

        return true;
    }

    /// <summary>Разбор заголовка Transport: каналы чередования и порты.</summary>
    public override bool ParseTransport(string s, bool isProxy)
    {
        // interleaved
        this.TransportInterleaved = HeaderParser.GetFieldValue(s, "interleaved", new char[] { '=' }, new char[] { '-' });
        // Same channel and port logic as ParseSessionHeaders, but into the Transport fields, with
        // no timeout or session id required.
        if (string.IsNullOrEmpty(this.TransportInterleaved))
        {
            // unicast (client port)
            this.TransportInterleaved = HeaderParser.GetFieldValue(s, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.TransportInterleaved)) { return false; }
        }

        this.TransportRtcpInterleaved = HeaderParser.GetFieldValue(s, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.TransportRtcpInterleaved))
        {
            this.TransportRtcpInterleaved = HeaderParser.GetFieldValue(s, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.TransportRtcpInterleaved)) { return false; }
        }

        string port = HeaderParser.GetFieldValue(s, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(port)) { this.TransportClientRtpPort = int.Parse(port); }
        port = HeaderParser.GetFieldValue(s, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port)) { this.TransportClientRtcpPort = int.Parse(port); }

        port = HeaderParser.GetFieldValue(s, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(port)) { this.TransportServerRtpPort = int.Parse(port); }
        port = HeaderParser.GetFieldValue(s, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port)) { this.TransportServerRtcpPort = int.Parse(port); }

        return true;
    }
}
