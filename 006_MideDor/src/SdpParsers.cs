/*
 * Parses SDP and RTSP SETUP replies into the track state inherited from RtspTrackBase, with one
 * H.264 variant and one generic variant. ParseMediaDescription reads payload types, track ids and,
 * for audio, a codec descriptor from the DESCRIBE body, and sets NegotiatedStreamType. The H.264
 * variant also pulls SPS and PPS from sprop-parameter-sets. ParseSessionTransport fills the
 * session id and channel fields, and ParseSetupResponse fills the Setup* copies of them. Each
 * parse returns false when a required field is missing, and throws when a number, or in the H.264
 * variant base64, can't be parsed.
 */
using System;
using System.Linq;
using System.Text;
using Basic.Deprecated;
using System.IO;
using Gardalor.Config;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;

/// <summary>
/// Beyond the generic parser, it requires sprop-parameter-sets in the video section and stores SPS
/// and PPS as start-code-prefixed byte arrays.
/// </summary>
public class H264SdpParser2 : RtspTrackBase
{
    /// <summary>
    /// Start code bytes for H.264 followed by the decoded SPS, set by a successful
    /// ParseMediaDescription.
    /// </summary>
    public byte[] SpsBytes;
    /// <summary>
    /// Start code bytes for H.264 followed by the decoded PPS, built the same way as SpsBytes.
    /// </summary>
    public byte[] PpsBytes;

    public H264SdpParser2() : base() { }

    public override bool ParseMediaDescription(string response, bool useRtpMap)
    {
        string sdp = (string)response.Clone();

        // CR and LF become '%', so later lookups can pass '%' in their terminator sets to stop at
        // a line end.
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");

        // The lookup takes an empty terminator set, and its result replaces sdp, so every later
        // lookup searches only that text.
        sdp = ResponseFieldReader.GetFieldValue(sdp, "video", new char[] { ' ' }, new char[0]);
        string payloadType;
        if (!useRtpMap)
        {
            // The number after "RTP/AVP" ends at '%', '?' or a space; a non-numeric value makes
            // int.Parse throw.
            payloadType = ResponseFieldReader.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(payloadType))
                VideoPayloadType = int.Parse(payloadType);
            else
                return false;
        }
        else
        {
            // In rtpmap mode the value runs from ':' to a space or 'H'; no empty check is made, so
            // a missing rtpmap makes int.Parse throw instead of returning false.
            VideoPayloadType = int.Parse(ResponseFieldReader.GetFieldValue(sdp, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
        }
        // The search key is "trac" and reading starts after 'k', so the prefix is added back: a
        // lookup result of "1" gives "track1".
        VideoTrackId = "track" + ResponseFieldReader.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        string VsSpropParameterSets = ResponseFieldReader.GetFieldValue(sdp, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });

        // sprop-parameter-sets must hold a comma. If it does not, the description is not accepted.
        if (string.IsNullOrEmpty(VsSpropParameterSets) || VsSpropParameterSets.IndexOf(",") < 0)
            return false;
        // Splits at the first comma: "AAA,BBB" gives SPS "AAA" and PPS "BBB"; with more commas the
        // PPS string keeps everything after the first.
        string spsString = VsSpropParameterSets.Substring(0, VsSpropParameterSets.IndexOf(","));
        // Length minus the comma index minus one is the remaining length: for "AAA,BBB" that is 7
        // - 3 - 1 = 3.
        string ppsString = VsSpropParameterSets.Substring(VsSpropParameterSets.IndexOf(",") + 1, VsSpropParameterSets.Length - VsSpropParameterSets.IndexOf(",") - 1);

        var startBytes = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264);
        // Convert.FromBase64String throws FormatException on invalid base64, so a malformed
        // parameter set ends the parse with an exception, not false.
        SpsBytes = ByteArrayJoiner.Concat2(startBytes, Convert.FromBase64String(spsString)).ToArray();
        PpsBytes = ByteArrayJoiner.Concat2(startBytes, Convert.FromBase64String(ppsString)).ToArray();
        
        // Audio is parsed only when requested, and video is parsed first either way, so an
        // AudioOnly request that succeeds still ends as VideoAndAudio.
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            // This narrows text that was already narrowed to the video section, so the audio
            // section is found only if it follows the video one.
            sdp = ResponseFieldReader.GetFieldValue(sdp, "audio", new char[] { ' ' }, new char[0]);
            payloadType = ResponseFieldReader.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(payloadType))
                AudioPayloadType = int.Parse(payloadType);
            else
                return false;

            AudioTrackId = "track" + ResponseFieldReader.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });

            // The codec is picked by substring in a fixed order (mpeg, 726, AMR), and anything
            // else falls back to G711.
            string rtpMap = ResponseFieldReader.GetFieldValue(sdp, "rtpmap", new char[] { ' ' }, new char[] { '/' });
            MemoryStream configStream = new MemoryStream();
            // AudioConfigBytes layout: BinaryWriter.Write(int) writes a 4-byte little-endian name
            // length, then the ASCII name, then for AAC and G726 extra ASCII text with no length
            // prefix. For G711 that is 04 00 00 00 followed by "G711", 8 bytes in all.
            var bw = new BinaryWriter(configStream);
            string codecName = string.Empty;
            if (rtpMap.Contains("mpeg"))
            {
                codecName = EncodingFormats.MPEG4_AAC.ToString();
                // For AAC, the extra text is everything after the ';' that follows "mode", up to
                // the line end.
                string config = ResponseFieldReader.GetFieldValue(sdp, "mode", new char[] { ';' }, new char[] { '%' });
                bw.Write(codecName.Length);
                bw.Write(Encoding.ASCII.GetBytes(codecName));
                bw.Write(Encoding.ASCII.GetBytes(config));
            }
            else if (rtpMap.Contains("726"))
            {
                codecName = EncodingFormats.G726.ToString();
                // For G726, the text between '-' and '/' after "726" is appended.
                string sub = ResponseFieldReader.GetFieldValue(sdp, "726", new char[] { '-' }, new char[] { '/' });
                bw.Write(codecName.Length);
                bw.Write(Encoding.ASCII.GetBytes(codecName));
                bw.Write(Encoding.ASCII.GetBytes(sub));
            }
            else if (rtpMap.Contains("AMR"))
            {
                codecName = EncodingFormats.AMR.ToString();
                bw.Write(codecName.Length);
                bw.Write(Encoding.ASCII.GetBytes(codecName));
            }
            else
            {
                codecName = EncodingFormats.G711.ToString();
                bw.Write(codecName.Length);
                bw.Write(Encoding.ASCII.GetBytes(codecName));
            }

            // The whole stream is read back from position 0 before the writer and stream are
            // closed.
            AudioConfigBytes = new byte[configStream.Length];
            configStream.Seek(0, SeekOrigin.Begin);
            configStream.Read(AudioConfigBytes, 0, (int)configStream.Length);
            bw.Close();
            configStream.Close();

            NegotiatedStreamType = RtspStreamType.VideoAndAudio;
        }
        else NegotiatedStreamType = RtspStreamType.VideoOnly;
        
        return true;
    }

    /// <summary>
    /// Called for the video SETUP reply; the raw response is searched, so terminators are '\n' and
    /// '\r' rather than '%'.
    /// </summary>
    public override bool ParseSessionTransport(string response, bool useRtpMap)
    {
        SessionId = ResponseFieldReader.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
            return false;

        // The RTP channel comes from "interleaved=" up to '-'; if that is empty, the client_port
        // value is stored in the same field instead.
        InterleavedRtpChannel = ResponseFieldReader.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (InterleavedRtpChannel == string.Empty)
        {
            InterleavedRtpChannel = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (InterleavedRtpChannel == string.Empty)
            {
                return false;
            }
        }

        // The RTCP value comes from after '-' to ';' or the line end, with the same fallback order
        // as the RTP value.
        InterleavedRtcpChannel = ResponseFieldReader.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (InterleavedRtcpChannel == string.Empty)
        {
            InterleavedRtcpChannel = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (InterleavedRtcpChannel == string.Empty)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Same lookups as ParseSessionTransport without the Session check, stored in the Setup*
    /// fields; TcpRtspSource3 builds its audio channel from these.
    /// </summary>
    public override bool ParseSetupResponse(string response, bool useRtpMap)
    {
        SetupInterleavedRtpChannel = ResponseFieldReader.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SetupInterleavedRtpChannel))
        {
            SetupInterleavedRtpChannel = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SetupInterleavedRtpChannel))
                return false;
        }

        SetupInterleavedRtcpChannel = ResponseFieldReader.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SetupInterleavedRtcpChannel))
        {
            SetupInterleavedRtcpChannel = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SetupInterleavedRtcpChannel))
                return false;
        }

        return true;
    }

}

/// <summary>
/// Parses the same fields as H264SdpParser2 with no sprop-parameter-sets, and also records client
/// and server ports.
/// </summary>
public class GenericSdpParser : RtspTrackBase
{
    public GenericSdpParser() : base() { }

    /// <summary>
    /// useRtpMap is ignored; the payload type always comes from the "RTP/AVP" line.
    /// </summary>
    public override bool ParseMediaDescription(string response, bool useRtpMap)
    {
        response = response.Replace("\r", "%");
        response = response.Replace("\n", "%");
        response = ResponseFieldReader.GetFieldValue(response, "video", new char[] { ' ' }, new char[0]);
        string payloadType = ResponseFieldReader.GetFieldValue(response, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(payloadType))
            VideoPayloadType = int.Parse(payloadType);
        else
            return false;

        VideoTrackId = "track" + ResponseFieldReader.GetFieldValue(response, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        if (RequestedStreamType == RtspStreamType.AudioOnly
            || RequestedStreamType == RtspStreamType.VideoAndAudio)
        {               
            // As in the H.264 variant, the audio search runs inside the text already narrowed to
            // the video section.
            response = ResponseFieldReader.GetFieldValue(response, "audio", new char[] { ' ' }, new char[0]);
            payloadType = ResponseFieldReader.GetFieldValue(response, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(payloadType))
                AudioPayloadType = int.Parse(payloadType);
            else
                return false;
            AudioTrackId = "track" + ResponseFieldReader.GetFieldValue(response, "trac", new char[] { 'k' }, new char[] { '%', '?' });

            string rtpMap = ResponseFieldReader.GetFieldValue(response, "rtpmap", new char[] { ' ' }, new char[] { '/' });
            MemoryStream configStream = new MemoryStream();
            var bw = new BinaryWriter(configStream);
            string codecName = string.Empty;
            if (rtpMap.Contains("mpeg"))
            {
                codecName = EncodingFormats.MPEG4_AAC.ToString();
                string config = ResponseFieldReader.GetFieldValue(response, "mode", new char[] { ';' }, new char[] { '%' });
                bw.Write(codecName.Length);
                bw.Write(Encoding.ASCII.GetBytes(codecName));
                bw.Write(Encoding.ASCII.GetBytes(config));
            }
            else if (rtpMap.Contains("726"))
            {
                codecName = EncodingFormats.G726.ToString();
                string sub = ResponseFieldReader.GetFieldValue(response, "726", new char[] { '-' }, new char[] { '/' });
                bw.Write(codecName.Length);
                bw.Write(Encoding.ASCII.GetBytes(codecName));
                bw.Write(Encoding.ASCII.GetBytes(sub));
            }
            else if (rtpMap.Contains("AMR"))
            {
                codecName = EncodingFormats.AMR.ToString();
                bw.Write(codecName.Length);
                bw.Write(Encoding.ASCII.GetBytes(codecName));
            }
            else
            {
                codecName = EncodingFormats.G711.ToString();
                bw.Write(codecName.Length);
                bw.Write(Encoding.ASCII.GetBytes(codecName));
            }

            AudioConfigBytes = new byte[configStream.Length];
            configStream.Seek(0, SeekOrigin.Begin);
            configStream.Read(AudioConfigBytes, 0, (int)configStream.Length);
            bw.Close();
            configStream.Close();

            NegotiatedStreamType = RtspStreamType.VideoAndAudio;
        }
        else NegotiatedStreamType = RtspStreamType.VideoOnly;
        return true;
    }

    public override bool ParseSessionTransport(string response, bool useRtpMap)
    {
        SessionId = ResponseFieldReader.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
            return false;

        InterleavedRtpChannel = ResponseFieldReader.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(InterleavedRtpChannel))
        {
            InterleavedRtpChannel = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(InterleavedRtpChannel))
                return false;
        }

        InterleavedRtcpChannel = ResponseFieldReader.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(InterleavedRtcpChannel))
        {
            InterleavedRtcpChannel = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(InterleavedRtcpChannel))
                return false;
        }

        // Port numbers are optional, so a missing value leaves the field unchanged, but a
        // non-numeric one makes int.Parse throw after the channels were already set.
        string portValue = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(portValue))
            ClientRtpPort = int.Parse(portValue);

        portValue = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(portValue))
            ClientRtcpPort = int.Parse(portValue);

        // The server_port pair is read the same way as client_port: the first number runs from '='
        // to '-', the second from '-' to ';' or the line end.
        portValue = ResponseFieldReader.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(portValue))
            ServerRtpPort = int.Parse(portValue);

        portValue = ResponseFieldReader.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(portValue))
            ServerRtcpPort = int.Parse(portValue);


        return true;
    }

    public override bool ParseSetupResponse(string response, bool useRtpMap)
    {
        SetupInterleavedRtpChannel = ResponseFieldReader.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SetupInterleavedRtpChannel))
        {
            SetupInterleavedRtpChannel = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SetupInterleavedRtpChannel))
                return false;
        }
        
        SetupInterleavedRtcpChannel = ResponseFieldReader.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SetupInterleavedRtcpChannel))
        {
            SetupInterleavedRtcpChannel = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SetupInterleavedRtcpChannel))
                return false;
        }            

        // Same optional port parsing as ParseSessionTransport, stored in the Setup* port fields.
        string portValue = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(portValue))
            SetupClientRtpPort = int.Parse(portValue);

        portValue = ResponseFieldReader.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(portValue))
            SetupClientRtcpPort = int.Parse(portValue);

        portValue = ResponseFieldReader.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(portValue))
            SetupServerRtpPort = int.Parse(portValue);

        portValue = ResponseFieldReader.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(portValue))
            SetupServerRtcpPort = int.Parse(portValue);

        return true;
    }
}
