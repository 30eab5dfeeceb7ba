/*
 * Reads RTSP reply text into the session fields of its base class, with every lookup going through
 * TextParser.GetFieldValue under the name RvUtils. ParseSessionDescription finds Content-Base, the
 * video payload type and track, and, when audio was requested, the audio payload, track and a
 * small audio format record. ParseSetupResponse and ParseTransportPorts read the same channel and
 * port keys into two separate sets of fields; only the first also reads the session ID and
 * timeout.
 */
using System;
using System.IO;
using System.Text;
using Basic.Deprecated;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using RvUtils = TextParser;

public class XH264 : RtspParserBase7
{
    public XH264() : base()
    {
    }

    public override bool ParseSessionDescription(string sdp, bool bIPv6)
    {
        string sdp_lower = (string)sdp.Clone();
        // Carriage returns and line feeds become '%' so that a line end can be passed to
        // GetFieldValue as an end character; e.g. a CRLF pair turns into '%%'.
        sdp_lower = sdp_lower.Replace("\r", "%");
        sdp_lower = sdp_lower.Replace("\n", "%");
        {
            string cb = RvUtils.GetFieldValue(sdp_lower, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
            if (!string.IsNullOrEmpty(cb)) {
                ContentBase = cb;
            }
        }
        // sdp_lower is replaced by the value found after "video" with no end characters, and every
        // later lookup, the audio ones included, searches only that value.
        sdp_lower = RvUtils.GetFieldValue(sdp_lower, "video", new char[] { ' ' }, new char[0]);
        VideoMediaId = RvUtils.GetFieldValue(sdp_lower, "0", new char[] { ' ' }, new char[] { ' ' });

        // The video payload number follows "RTP/AVP" and ends at a line end, '?' or space; when it
        // is missing the method returns false before StreamType is set, and non-numeric text makes
        // int.Parse throw.
        string sPayloadType = RvUtils.GetFieldValue(sdp_lower, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

        if ( !string.IsNullOrEmpty(sPayloadType) )
        {
            VideoPayloadType = int.Parse(sPayloadType);
        }
        else
        {
            return false;
        }

        // The lookup starts after "trac" and 'k' and stops at a line end or '?', then "track" is
        // put back in front; e.g. "trackID=1%" gives "trackID=1".
        VideoTrackId = "track" + RvUtils.GetFieldValue(sdp_lower, "trac", new char[] {'k'} , new char[] {'%' , '?'});

        if (RtspStreamType.AudioOnly == RequestedStreamType ||
            RtspStreamType.VideoAndAudio == RequestedStreamType)
        {
            // The audio lookups search only what follows "audio" inside the text already narrowed
            // after "video".
            sdp_lower = RvUtils.GetFieldValue(sdp_lower, "audio", new char[] { ' ' }, new char[0]);

            sPayloadType = RvUtils.GetFieldValue(sdp_lower, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            // Audio counts as present only when an audio payload number is found; without one the
            // stream falls back to VideoOnly and an error is logged, but the method still returns
            // true.
            if ( !string.IsNullOrEmpty(sPayloadType) )
            {
                AudioPayloadType = int.Parse(sPayloadType);

                AudioTrackId = "track" + RvUtils.GetFieldValue(sdp_lower, "trac", new char[] {'k'} , new char[] {'%' , '?'});


                // Lowercasing happens after the audio track ID is read, so AudioTrackId keeps its
                // case while the codec checks below compare against lowercase words.
                sdp_lower = sdp_lower.ToLower();
                string strMode = RvUtils.GetFieldValue(sdp_lower, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                // AudioSpecificConfig becomes a 4-byte little-endian length of the format name,
                // the name's UTF-8 bytes, and for some formats a trailing mode string with no
                // length; e.g. a three-letter name gives 03 00 00 00 followed by three name bytes.
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                string sFormat = string.Empty;
                // The codec is chosen from the rtpmap text up to '/': "mpeg" selects AAC, "726"
                // selects G726, "amr" selects AMR, and anything else falls back to G711U.
                if (strMode.Contains("mpeg"))
                {
                    sFormat = EncodingFormats.AAC.ToString();
                    string strModeType = RvUtils.GetFieldValue(sdp_lower, "mode", new char[] { ';' }, new char[] { '%'});
                    writer.Write(sFormat.Length);
                    writer.Write(Encoding.UTF8.GetBytes(sFormat));
                    writer.Write(Encoding.UTF8.GetBytes(strModeType));
                }
                else if (strMode.Contains("726"))
                {
                    sFormat = EncodingFormats.G726.ToString();
                    string strMode726 = RvUtils.GetFieldValue(sdp_lower, "726", new char[] { '-' }, new char[] { '/' });
                    writer.Write(sFormat.Length);
                    writer.Write(Encoding.UTF8.GetBytes(sFormat));
                    writer.Write(Encoding.UTF8.GetBytes(strMode726));
                }
                else if (strMode.Contains("amr"))
                {
                    sFormat = EncodingFormats.AMR.ToString();
                    writer.Write(sFormat.Length);
                    writer.Write(Encoding.UTF8.GetBytes(sFormat));
                }
                else
                {
                    sFormat = EncodingFormats.G711U.ToString();
                    writer.Write(sFormat.Length);
                    writer.Write(Encoding.UTF8.GetBytes(sFormat));
                }
                AudioSpecificConfig = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(AudioSpecificConfig, 0, (int)stream.Length);
                writer.Close();
                stream.Close();

                StreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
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

    public override bool ParseSetupResponse(string sdpMessage, bool bInterleaved)
    {
        // The timeout is read after "timeout" and '='; when absent it defaults to 15.
        string strTimeout = RvUtils.GetFieldValue(sdpMessage, "timeout", new char[]{'='}, new char[0]);
        if (string.IsNullOrEmpty(strTimeout))
        {
            SessionTimeout = 15;
        }
        else
        {
            SessionTimeout = int.Parse(strTimeout);
        }

        // A missing Session value fails the whole parse, though the timeout has already been
        // stored by then.
        SessionId = RvUtils.GetFieldValue(sdpMessage, "Session", new char[]{':'}, new char[]{';', '\n', '\r'});
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        // Interleaved channels are preferred, with client_port as the fallback; e.g.
        // "interleaved=0-1" gives RtpChannel "0" and, from the text after '-', RtcpChannel "1".
        // Either one missing returns false.
        RtpChannel = RvUtils.GetFieldValue(sdpMessage, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(RtpChannel))
        {
            RtpChannel = RvUtils.GetFieldValue(sdpMessage, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(RtpChannel))
            {
                return false;
            }
        }

        RtcpChannel = RvUtils.GetFieldValue(sdpMessage, "interleaved", new char[]{'-'}, new char[]{';', '\n', '\r'});
        if (string.IsNullOrEmpty(RtcpChannel))
        {
            RtcpChannel = RvUtils.GetFieldValue(sdpMessage, "client_port", new char[]{'-'}, new char[]{';', '\n', '\r'});
            if (string.IsNullOrEmpty(RtcpChannel))
            {
                return false;
            }
        }

        // Port numbers are parsed only when found, so absent ones keep their earlier values.
        string strH32Temp = RvUtils.GetFieldValue(sdpMessage, "client_port", new char[]{'='}, new char[]{'-'});
        if (!string.IsNullOrEmpty(strH32Temp))
        {
            ClientRtpPort = int.Parse(strH32Temp);
        }

        strH32Temp = RvUtils.GetFieldValue(sdpMessage, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(strH32Temp))
        {
            ClientRtcpPort = int.Parse(strH32Temp);
        }

        strH32Temp = RvUtils.GetFieldValue(sdpMessage, "server_port", new char[]{'='}, new char[]{'-'});
        if (!string.IsNullOrEmpty(strH32Temp))
        {
            ServerRtpPort = int.Parse(strH32Temp);
        }

        strH32Temp = RvUtils.GetFieldValue(sdpMessage, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(strH32Temp))
        {
            ServerRtcpPort = int.Parse(strH32Temp);
        }

        return true;
    }

    /// <summary>
    /// Reads the same channel and port keys as ParseSetupResponse into the Transport-prefixed
    /// fields, leaving SessionId and SessionTimeout untouched.
    /// </summary>
    public override bool ParseTransportPorts(string sdpMessage, bool bInterleaved)
    {
        TransportRtpChannel = RvUtils.GetFieldValue(sdpMessage, "interleaved", new char[]{'='}, new char[]{'-'});
        if (string.IsNullOrEmpty(TransportRtpChannel))
        {
            TransportRtpChannel = RvUtils.GetFieldValue(sdpMessage,"client_port", new char[]{'='}, new char[]{'-'});
            if (string.IsNullOrEmpty(TransportRtpChannel))
            {
                return false;
            }
        }

        TransportRtcpChannel = RvUtils.GetFieldValue(sdpMessage, "interleaved", new char[]{'-'}, new char[]{';', '\n', '\r'});
        if (string.IsNullOrEmpty(TransportRtcpChannel))
        {
            TransportRtcpChannel = RvUtils.GetFieldValue(sdpMessage, "client_port", new char[]{'-'}, new char[]{';', '\n', '\r'});
            if (string.IsNullOrEmpty(TransportRtcpChannel))
            {
                return false;
            }
        }

        string strTemp = RvUtils.GetFieldValue(sdpMessage, "client_port", new char[]{'='}, new char[]{'-'});
        if (!string.IsNullOrEmpty(strTemp))
        {
            TransportClientRtpPort = int.Parse(strTemp);
        }

        strTemp = RvUtils.GetFieldValue(sdpMessage, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(strTemp))
        {
            TransportClientRtcpPort = int.Parse(strTemp);
        }

        strTemp = RvUtils.GetFieldValue(sdpMessage, "server_port", new char[]{'='}, new char[]{'-'});
        if (!string.IsNullOrEmpty(strTemp))
        {
            TransportServerRtpPort = int.Parse(strTemp);
        }

        strTemp = RvUtils.GetFieldValue(sdpMessage, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(strTemp))
        {
            TransportServerRtcpPort = int.Parse(strTemp);
        }
        return true;
    }
}
