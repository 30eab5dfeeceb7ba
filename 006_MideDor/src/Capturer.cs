/*
 * Parses SDP text and RTSP SETUP responses for an H.264 video stream with optional audio, storing
 * the results in fields inherited from RtspParserBase6. ParseSdp reads the video payload type and
 * track id, and optionally an audio description, which it packs into AudioDecoderConfig.
 * ParseSessionHeaders fills the session id, timeout and primary channel or port range, and
 * ParseTransportPorts fills the secondary range the same way. RtspSdpMediaParser also extracts SPS
 * and PPS from sprop-parameter-sets, while RtspSdpMediaPortParser skips them and also stores
 * numeric client_port and server_port bounds.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Gardalor.Config;
using Basic.Deprecated;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

#region Capturer Specific

/// <summary>
/// Each audio branch writes the encoding name with its length in front, so AudioDecoderConfig can
/// be read back without a separator.
/// </summary>
public class RtspSdpMediaParser : RtspParserBase6
{

    /// <summary>
    /// Each holds one decoded base64 set from sprop-parameter-sets with the H.264 start bytes in
    /// front, so it can be passed on as a standalone unit; both are set only when ParseSdp gets
    /// past the sprop lookup.
    /// </summary>
    public byte[] SpsData, PpsData;

    public RtspSdpMediaParser()
    {
    }

    /// <summary>
    /// Video is parsed first and a missing video payload type returns false before any audio work;
    /// audio is parsed only when RequestedStreamType asks for it, and StreamType records what was
    /// found.
    /// </summary>
    public override bool ParseSdp(string strSdpData, bool bRTCP)
    {
        string _str = (string)strSdpData.Clone();
        // Carriage returns and line feeds become '%', which is why '%' appears among the
        // terminating characters of the later lookups.
        _str = _str.Replace("\r", "%");
        _str = _str.Replace("\n", "%");

        // find video-parameters(only parameters of video-stream are parsed) 
        _str = FieldParser.GetFieldValue(_str, "video", new char[] { ' ' }, new char[] { });

        // All later video and audio lookups run on the text returned by the "video" lookup, so the
        // audio section must still be inside that text to be found.
        string tmp;
        // Without RTCP an empty payload type returns false, while the rtpmap path calls int.Parse
        // directly and throws FormatException if the value is missing or not numeric.
        if (!bRTCP)
        {
            // Payload type - [RTP/AVP] <payload type>
            tmp = FieldParser.GetFieldValue(_str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            if (!string.IsNullOrEmpty(tmp))
                VideoPayloadType = int.Parse(tmp);
            else
                return false;
        }
        else
        {
            // Payload type - rtpmap:<payload type>
            VideoPayloadType = int.Parse(FieldParser.GetFieldValue(_str, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
        }

        // field "TRACK"
        VideoTrackId = "track" + FieldParser.GetFieldValue(_str, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        string _parameters;
        // field "SPS and PPS"
        string _sdp = FieldParser.GetFieldValue(_str, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });

        // Everything before the first comma is taken as the SPS and everything after it as the
        // PPS; for "abc,de" IndexOf gives 3, so _1 = Substring(0, 3) = "abc" and _2 = Substring(4,
        // 6 - 3 - 1 = 2) = "de". A value with no comma makes Substring throw.
        string _1 = _sdp.Substring(0, _sdp.IndexOf(","));
        string _2 = _sdp.Substring(_sdp.IndexOf(",") + 1, _sdp.Length - _sdp.IndexOf(",") - 1);

        // The same start-byte array is prefixed to both sets.
        byte[] startBytes = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264);
        SpsData = ByteArrayJoiner.Concat2(startBytes, Convert.FromBase64String(_1)).ToArray();
        PpsData = ByteArrayJoiner.Concat2(startBytes, Convert.FromBase64String(_2)).ToArray();

        // A request for AudioOnly still yields VideoAndAudio here once audio is found, because
        // video has already been parsed.
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            // audio-parameters(only parameters of audio-stream are parsed) 
            _str = FieldParser.GetFieldValue(_str, "audio", new char[] { ' ' }, new char[] { });

            // Payload type - [RTP/AVP] <payload type>
            _parameters = FieldParser.GetFieldValue(_str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            // An empty audio payload type is not an error; the method logs it, falls back to
            // VideoOnly and still returns true.
            if (!string.IsNullOrEmpty(_parameters))
            {
                AudioPayloadType = int.Parse(_parameters);

                // field "TRACK"
                AudioTrackId = "track" + FieldParser.GetFieldValue(_str, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                // The branches below are tested in order, so a format containing both "mpeg" and
                // "726" is treated as AAC, and any format matching none of the three is recorded
                // as G711.
                string audioFormat = FieldParser.GetFieldValue(_str, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                // The writer and stream are closed only after the bytes are copied out.
                MemoryStream _ms = new MemoryStream();
                BinaryWriter _bw = new BinaryWriter(_ms);
                string strEncodingFormat = string.Empty;
                if (audioFormat.Contains("mpeg"))
                {
                    // mode : AAC-hbr / AAC-lbr
                    strEncodingFormat = EncodingFormats.AAC.ToString();
                    _parameters = FieldParser.GetFieldValue(_str, "mode", new char[] { ';' }, new char[] { '%' });
                    // BinaryWriter.Write(int) emits four little-endian bytes, so a three-character
                    // name starts the config with 03 00 00 00, followed by the three ASCII name
                    // bytes.
                    _bw.Write(strEncodingFormat.Length);
                    _bw.Write(Encoding.ASCII.GetBytes(strEncodingFormat));
                    // The AAC mode text (and the G726 value below) is appended with no length
                    // prefix, so its length is whatever remains after the name.
                    _bw.Write(Encoding.ASCII.GetBytes(_parameters));
                }
                else if (audioFormat.Contains("726"))
                {
                    strEncodingFormat = EncodingFormats.G726.ToString();
                    _parameters = FieldParser.GetFieldValue(_str, "726", new char[] { '-' }, new char[] { '/' });
                    _bw.Write(strEncodingFormat.Length);
                    _bw.Write(Encoding.ASCII.GetBytes(strEncodingFormat));
                    _bw.Write(Encoding.ASCII.GetBytes(_parameters));
                }
                else if (audioFormat.Contains("AMR"))
                {
                    strEncodingFormat = EncodingFormats.AMR.ToString();
                    _bw.Write(strEncodingFormat.Length);
                    _bw.Write(Encoding.ASCII.GetBytes(strEncodingFormat));
                }
                else
                {
                    // G711 and AMR configs hold only the length and the name.
                    strEncodingFormat = EncodingFormats.G711.ToString();
                    _bw.Write(strEncodingFormat.Length);
                    _bw.Write(Encoding.ASCII.GetBytes(strEncodingFormat));
                }

                // The stream is rewound and copied into a new array of its exact length, so
                // AudioDecoderConfig holds precisely the bytes written above.
                AudioDecoderConfig = new byte[_ms.Length];
                _ms.Seek(0, SeekOrigin.Begin);
                _ms.Read(AudioDecoderConfig, 0, (int)_ms.Length);
                _bw.Close();
                _ms.Close();

                StreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                StreamType = RtspStreamType.VideoOnly;
                // This path also runs for AudioOnly requests, leaving the stream as video only.
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            StreamType = RtspStreamType.VideoOnly;
        }
        return true;
    }

    /// <summary>
    /// Fills the session fields from a SETUP response; returns false if there is no session id or
    /// no channel or port range, but an absent timeout is not a failure.
    /// </summary>
    public override bool ParseSessionHeaders(string response, bool RTCP)
    {
        string timeout;
        timeout = FieldParser.GetFieldValue(response, "timeout", new char[] { '=' }, new char[] { });

        // With no timeout attribute SessionTimeout defaults to 15; a non-numeric value makes
        // int.Parse throw.
        if (string.IsNullOrEmpty(timeout))
            SessionTimeout = 15;
        else
            SessionTimeout = int.Parse(timeout);

        // The id stops at ';' or a line break, so a trailing ";timeout=" part is not included in
        // SessionId.
        SessionId = FieldParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
            return false;

        // The start is bounded by '=' and '-' and the end by '-' and ';' or a line break, matching
        // a range written as start-end; interleaved channels are tried first and client_port is
        // the fallback.
        PrimaryInterleavedStart = FieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (PrimaryInterleavedStart == string.Empty)
        {
            // non interleaved
            PrimaryInterleavedStart = FieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (PrimaryInterleavedStart == string.Empty)
                return false;
        }

        // The end is looked up on its own, so it can come from client_port even when the start
        // came from interleaved.
        PrimaryInterleavedEnd = FieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (PrimaryInterleavedEnd == string.Empty)
        {
            // non interleaved
            PrimaryInterleavedEnd = FieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (PrimaryInterleavedEnd == string.Empty)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Fills the Secondary range from a later SETUP response in the same way as the Primary range,
    /// without touching session id or timeout.
    /// </summary>
    public override bool ParseTransportPorts(string response, bool RTCP)
    {
        SecondaryInterleavedStart = FieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SecondaryInterleavedStart))
        {
            SecondaryInterleavedStart = FieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SecondaryInterleavedStart))
                return false;
        }

        SecondaryInterleavedEnd = FieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SecondaryInterleavedEnd))
        {
            SecondaryInterleavedEnd = FieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SecondaryInterleavedEnd))
                return false;
        }

        return true;
    }
}

/// <summary>
/// Same SDP handling as RtspSdpMediaParser but without the RTCP branch and without SPS/PPS
/// extraction; its header parsers also store numeric client and server port bounds.
/// </summary>
public class RtspSdpMediaPortParser : RtspParserBase6
{
    public RtspSdpMediaPortParser()
    {
    }

    /// <summary>
    /// bRTCP is not read here, so the payload type always comes from the RTP/AVP lookup.
    /// </summary>
    public override bool ParseSdp(string strSdpData, bool bRTCP)
    {
        string _str = strSdpData;

        // find video-parameters(only parameters of video-stream are parsed) 
        _str = _str.Replace("\r", "%");
        _str = _str.Replace("\n", "%");
        // From here on every lookup runs on the text after "video", as in RtspSdpMediaParser.
        _str = FieldParser.GetFieldValue(_str, "video", new char[] { ' ' }, new char[] { });

        string tmp = FieldParser.GetFieldValue(_str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

        if (!string.IsNullOrEmpty(tmp))
            VideoPayloadType = int.Parse(tmp);
        else
            return false;

        VideoTrackId = "track" + FieldParser.GetFieldValue(_str, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        // The audio handling is the same as in RtspSdpMediaParser: the same branch order, the same
        // AudioDecoderConfig layout and the same VideoOnly fallback.
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            // audio-parameters(only parameters of audio-stream are parsed) 
            _str = FieldParser.GetFieldValue(_str, "audio", new char[] { ' ' }, new char[] { });

            // Payload type - [RTP/AVP] <payload type>
            string audioPayloadType = FieldParser.GetFieldValue(_str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            if (!string.IsNullOrEmpty(audioPayloadType))
            {
                AudioPayloadType = int.Parse(audioPayloadType);
                AudioTrackId = "track" + FieldParser.GetFieldValue(_str, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                string audioFormat = FieldParser.GetFieldValue(_str, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                MemoryStream _ms = new MemoryStream();
                BinaryWriter _bw = new BinaryWriter(_ms);
                string strEncodingFormat = string.Empty;
                if (audioFormat.Contains("mpeg"))
                {
                    // mode : AAC-hbr / AAC-lbr
                    strEncodingFormat = EncodingFormats.AAC.ToString();
                    string parameters = FieldParser.GetFieldValue(_str, "mode", new char[] { ';' }, new char[] { '%' });
                    _bw.Write(strEncodingFormat.Length);
                    _bw.Write(Encoding.ASCII.GetBytes(strEncodingFormat));
                    _bw.Write(Encoding.ASCII.GetBytes(parameters));
                }
                else if (audioFormat.Contains("726"))
                {
                    strEncodingFormat = EncodingFormats.G726.ToString();
                    string parameters = FieldParser.GetFieldValue(_str, "726", new char[] { '-' }, new char[] { '/' });
                    _bw.Write(strEncodingFormat.Length);
                    _bw.Write(Encoding.ASCII.GetBytes(strEncodingFormat));
                    _bw.Write(Encoding.ASCII.GetBytes(parameters));
                }
                else if (audioFormat.Contains("AMR"))
                {
                    strEncodingFormat = EncodingFormats.AMR.ToString();
                    _bw.Write(strEncodingFormat.Length);
                    _bw.Write(Encoding.ASCII.GetBytes(strEncodingFormat));
                }
                else
                {
                    strEncodingFormat = EncodingFormats.G711.ToString();
                    _bw.Write(strEncodingFormat.Length);
                    _bw.Write(Encoding.ASCII.GetBytes(strEncodingFormat));
                }

                AudioDecoderConfig = new byte[_ms.Length];
                _ms.Seek(0, SeekOrigin.Begin);
                _ms.Read(AudioDecoderConfig, 0, (int)_ms.Length);
                _bw.Close();
                _ms.Close();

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

    /// <summary>
    /// Everything up to the return-false checks matches RtspSdpMediaParser.ParseSessionHeaders; the
    /// port lookups below only run once those checks pass.
    /// </summary>
    public override bool ParseSessionHeaders(string response, bool RTCP)
    {
        string timeout;
        timeout = FieldParser.GetFieldValue(response, "timeout", new char[] { '=' }, new char[] { });

        if (string.IsNullOrEmpty(timeout))
            SessionTimeout = 15;
        else
            SessionTimeout = int.Parse(timeout);

        SessionId = FieldParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
            return false;

        PrimaryInterleavedStart = FieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(PrimaryInterleavedStart))
        {
            PrimaryInterleavedStart = FieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(PrimaryInterleavedStart))
                return false;
        }

        PrimaryInterleavedEnd = FieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(PrimaryInterleavedEnd))
        {
            PrimaryInterleavedEnd = FieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(PrimaryInterleavedEnd))
                return false;
        }


        // Each numeric port field is set only when its value is present, so an absent client_port
        // or server_port leaves the previous value in place; a non-numeric value makes int.Parse
        // throw.
        string _PortString;

        // In non-interleaved responses these client_port values are the same ones already stored
        // as strings in PrimaryInterleavedStart and End.
        _PortString = FieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(_PortString))
        {
            PrimaryClientPortStart = int.Parse(_PortString);
        }

        _PortString = FieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(_PortString))
        {
            PrimaryClientPortEnd = int.Parse(_PortString);
        }

        _PortString = FieldParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(_PortString))
        {
            PrimaryServerPortStart = int.Parse(_PortString);
        }

        _PortString = FieldParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(_PortString))
        {
            PrimaryServerPortEnd = int.Parse(_PortString);
        }

        return true;
    }

    /// <summary>
    /// Like ParseSessionHeaders for the Secondary fields: the string range is required, and the
    /// numeric client and server bounds are optional and left unchanged when absent.
    /// </summary>
    public override bool ParseTransportPorts(string response, bool RTCP)
    {
        SecondaryInterleavedStart = FieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SecondaryInterleavedStart))
        {
            SecondaryInterleavedStart = FieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SecondaryInterleavedStart))
                return false;
        }

        SecondaryInterleavedEnd = FieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SecondaryInterleavedEnd))
        {
            SecondaryInterleavedEnd = FieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SecondaryInterleavedEnd))
                return false;
        }


        // These bounds are set only after both string checks have passed.
        string _PortString;
        _PortString = FieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(_PortString))
        {
            SecondaryClientPortStart = int.Parse(_PortString);
        }

        _PortString = FieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(_PortString))
        {
            SecondaryClientPortEnd = int.Parse(_PortString);
        }

        _PortString = FieldParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(_PortString))
        {
            SecondaryServerPortStart = int.Parse(_PortString);
        }

        _PortString = FieldParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(_PortString))
        {
            SecondaryServerPortEnd = int.Parse(_PortString);
        }
        return true;
    }
}

#endregion
