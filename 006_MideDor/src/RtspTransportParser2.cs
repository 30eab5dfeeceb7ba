/*
 * Turns text replies from an RTSP server into the session fields inherited from RtspSessionState5.
 * ParseSdp reads the Content-Base and the video media description, plus the audio one when audio
 * was requested. It chooses StreamType and packs an audio format description into
 * AudioSpecificConfig. ParseSetupResponse and ParseTransport read the same Transport-style
 * parameters (interleaved channels or client ports, plus client and server port pairs) into two
 * separate sets of properties, and ParseSetupResponse also takes the session id and timeout. Every
 * lookup goes through RtspHeaderParser.GetFieldValue with start and end delimiter characters, and
 * each method returns false when a field it needs is missing.
 */
using Basic;
using Basic.Deprecated;

using MideDor.DevCon.J2000.Basic.RTP.Core;

using System;
using System.IO;
using System.Text;

public class RtspTransportParser2 : RtspSessionState5
{

    #region Public

    public RtspTransportParser2()
    {

    }

    public override bool ParseSdp( string response, bool flag )
    {
        string text = (string)response.Clone();
        // Line breaks become '%' so that later lookups can use '%' as the end-of-line delimiter.
        text = text.Replace( "\r", "%" );
        text = text.Replace( "\n", "%" );

        string videoPayload, audioPayload;

        string contentBase = RtspHeaderParser.GetFieldValue(text, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBase2 = contentBase;
        }

        // From here on, text is narrowed to what follows the "video" key, so the payload and track
        // lookups below, and the later audio search, see only that part.
        text = RtspHeaderParser.GetFieldValue(text, "video", new char[] { ' ' }, new char[0]);
        VideoPayloadType = RtspHeaderParser.GetFieldValue(text, "0", new char[] { ' ' }, new char[] { ' ' });
        videoPayload = RtspHeaderParser.GetFieldValue(text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

        if (!string.IsNullOrEmpty(videoPayload))
        {
            // int.Parse throws on a non-numeric value instead of returning false.
            VideoPayloadNumber = int.Parse(videoPayload);
        }
        else
        {
            // Without a video payload number nothing else is parsed, and StreamType keeps its
            // previous value.
            return false;
        }

        // The lookup starts after "trac" and the 'k' delimiter, so the prefix is added back: a
        // value such as "ID=1" becomes "trackID=1".
        VideoTrackId = "track" + RtspHeaderParser.GetFieldValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            // The audio search runs on the already narrowed text, so an audio description is found
            // only if it comes after the video one.
            text = RtspHeaderParser.GetFieldValue(text, "audio", new char[] { ' ' }, new char[0]);
            audioPayload = RtspHeaderParser.GetFieldValue(text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(audioPayload))
            {
                AudioPayloadNumber = int.Parse(audioPayload);
                AudioTrackId2 = "track" + RtspHeaderParser.GetFieldValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                // Lowercasing happens after the track id is read, so the id keeps its case while
                // the codec checks below match regardless of case.
                text = text.ToLower();
                string rtpMap = RtspHeaderParser.GetFieldValue(text, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                string formatName = string.Empty;

                // The checks run in the order mpeg, 726, amr; any other rtpmap value, including an
                // empty one, falls back to G.711 u-law.
                if (rtpMap.Contains("mpeg"))
                {
                    formatName = EncodingFormats.MPEG4.ToString();
                    string mode = RtspHeaderParser.GetFieldValue(text, "mode", new char[] { ';' }, new char[] { '%' });

                    // Layout of AudioSpecificConfig: a 4-byte little-endian int holding the name's
                    // character count, then the UTF-8 name. For MPEG4 and G.726 the mode or
                    // bit-rate text follows with no length prefix, so a reader must take it as the
                    // rest of the buffer. The count equals the byte count only because these enum
                    // names are ASCII.
                    writer.Write(formatName.Length);
                    writer.Write(Encoding.UTF8.GetBytes(formatName));
                    writer.Write(Encoding.UTF8.GetBytes(mode));
                }
                else if (rtpMap.Contains("726"))
                {
                    formatName = EncodingFormats.ITU_T_G_726.ToString();
                    string bitRate = RtspHeaderParser.GetFieldValue(text, "726", new char[] { '-' }, new char[] { '/' });

                    writer.Write(formatName.Length);
                    writer.Write(Encoding.UTF8.GetBytes(formatName));
                    writer.Write(Encoding.UTF8.GetBytes(bitRate));
                }
                else if (rtpMap.Contains("amr"))
                {
                    formatName = EncodingFormats.AMR.ToString();

                    writer.Write(formatName.Length);
                    writer.Write(Encoding.UTF8.GetBytes(formatName));
                }
                else
                {
                    formatName = EncodingFormats.G_711_ulaw.ToString();

                    writer.Write(formatName.Length);
                    writer.Write(Encoding.UTF8.GetBytes(formatName));
                }

                // The stream is read back from its start after all writes, so the array holds
                // every part written above.
                AudioSpecificConfig = new byte[(int)stream.Length];

                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(AudioSpecificConfig, 0, (int)stream.Length);

                writer.Close();
                stream.Close();

                StreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                StreamType = RtspStreamType.VideoOnly;
                // Audio was requested but the SDP gives no audio payload number, so the session
                // falls back to video only and the error is logged.
                Logger.LogError( "В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук." );
            }
        }
        else
        {
            // Audio was not requested, so VideoOnly is set even if the SDP describes audio.
            StreamType = RtspStreamType.VideoOnly;
        }

        return true;
    }

    public override bool ParseSetupResponse( string response, bool flag )
    {
        // A missing timeout gives the default of 15; a timeout that is present but non-numeric
        // makes int.Parse throw.
        string timeout = RtspHeaderParser.GetFieldValue(response, "timeout", new char[] { '=' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(timeout))
        {
            SessionTimeout2 = 15;
        }
        else
        {
            SessionTimeout2 = int.Parse(timeout);
        }

        SessionId3 = RtspHeaderParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });

        // A reply without a session id is rejected before any transport fields are read, and the
        // timeout set above stays.
        if (string.IsNullOrEmpty(SessionId3))
        {
            return false;
        }

        // The start and end values come from "interleaved" when it is present and from
        // "client_port" otherwise, so these properties hold either channel numbers or client port
        // numbers. Example: "client_port=5000-5001" gives start "5000" and end "5001".
        SetupInterleavedStart = RtspHeaderParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SetupInterleavedStart))
        {
            SetupInterleavedStart = RtspHeaderParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SetupInterleavedStart))
            {
                return false;
            }
        }

        SetupInterleavedEnd = RtspHeaderParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SetupInterleavedEnd))
        {
            SetupInterleavedEnd = RtspHeaderParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SetupInterleavedEnd))
            {
                return false;
            }
        }

        // The port pairs are optional, and a missing value leaves its property unchanged. With
        // "client_port=5000-5001" the RTP port becomes 5000 and the RTCP port 5001.
        string port = RtspHeaderParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(port))
        {
            SetupClientRtpPort = int.Parse(port);
        }

        port = RtspHeaderParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port))
        {
            SetupClientRtcpPort = int.Parse(port);
        }

        port = RtspHeaderParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(port))
        {
            SetupServerRtpPort = int.Parse(port);
        }

        port = RtspHeaderParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port))
        {
            SetupServerRtcpPort = int.Parse(port);
        }

        return true;
    }

    public override bool ParseTransport( string response, bool flag )
    {
        // Follows the same rules as the transport part of ParseSetupResponse, but stores results
        // in the Transport* properties and needs no session id or timeout. A missing end value
        // returns false with the start value already stored.
        TransportInterleavedStart = RtspHeaderParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(TransportInterleavedStart))
        {
            TransportInterleavedStart = RtspHeaderParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(TransportInterleavedStart))
            {
                return false;
            }
        }

        TransportInterleavedEnd = RtspHeaderParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(TransportInterleavedEnd))
        {
            TransportInterleavedEnd = RtspHeaderParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(TransportInterleavedEnd))
            {
                return false;
            }
        }

        // The ports are optional, as in ParseSetupResponse: absent values leave the properties
        // unchanged, and malformed ones make int.Parse throw.
        string port = RtspHeaderParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(port))
        {
            TransportClientRtpPort2 = int.Parse(port);
        }

        port = RtspHeaderParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port))
        {
            TransportClientRtcpPort2 = int.Parse(port);
        }

        port = RtspHeaderParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(port))
        {
            TransportServerRtpPort2 = int.Parse(port);
        }

        port = RtspHeaderParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port))
        {
            TransportServerRtcpPort2 = int.Parse(port);
        }

        return true;
    }
    #endregion

}
