/*
 * Extracts H.264 and audio track details from an SDP body, and the transport parameters from two
 * SETUP replies, into inherited session-state fields. ParseMediaDescription reads the video
 * payload type, track id and sprop-parameter-sets, storing the sets as start-code-prefixed SPS and
 * PPS arrays. When audio was requested it also reads the audio payload type, the track id and a
 * small codec descriptor for AudioConfig, then sets DetectedStreamType. ParseSessionResponse takes
 * the session id and primary channel pair, and ParseTransportHeader the secondary pair; both
 * prefer interleaved channels and fall back to client ports.
 */
using System;
using System.Linq;
using System.Text;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
// RtspTextParser.GetFieldValue is the built TextParser.GetFieldValue (the same four arguments); the base SdpTrackParser here is
// the ZalraRex session state RtpMessageProcessorBase (its ParseMediaDescription/ParseSessionResponse/ParseTransportHeader hooks).
using RtspTextParser = TextParser;

/// <summary>
/// Контейнер для описания среды RTP-данных, получаемых от устройства.
/// </summary>
public class SdpTrackParser5 : RtpMessageProcessorBase
{
    /// <summary>
    /// Набор параметров последовательности (SPS) с кодом начала кадра.
    /// </summary>
    public byte[] SpropSpsBytes;

    /// <summary>
    /// Набор параметров изображения (PPS) с кодом начала кадра.
    /// </summary>
    public byte[] SpropPpsBytes;

    /// <summary>
    /// Создание контейнера.
    /// </summary>
    public SdpTrackParser5()
    { }

    public override bool ParseMediaDescription(string input, bool useRtpMap)
    {
        // Works on a copy so that input stays unchanged. The 726 branch below reads its parameter
        // from the trimmed audio section.
        string s = (string)input.Clone();
        // Line breaks become '%' so that every lookup below can stop at '%' as its end-of-line
        // marker.
        s = s.Replace("\r", "%");
        s = s.Replace("\n", "%");

        // No end characters are given, so s becomes everything after the first "video " match;
        // every later lookup, audio included, searches only from there on.
        s = RtspTextParser.GetFieldValue(s, "video", new char[] { ' ' }, new char[0]);
        string  temp;
        if(!useRtpMap)
        {
            // Example: "m=video 0 RTP/AVP 96%" yields "96"; an empty result makes the whole
            // description fail before anything else is stored.
            temp = RtspTextParser.GetFieldValue(s, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!String.IsNullOrEmpty(temp))
                VideoPayloadType = int.Parse(temp);
            else
                return false;
        }
        else
        {
            // With rtpmap the number sits between ':' and the encoding name, so "rtpmap:96
            // H264/90000" yields "96"; int.Parse throws if the text found is not numeric.
            VideoPayloadType = int.Parse(RtspTextParser.GetFieldValue(s, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
        }

        // The text after "trac" and its 'k' is appended to "track", so "a=control:trackID=1%"
        // gives "trackID=1".
        VideoTrackId = "track" + RtspTextParser.GetFieldValue(s, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        string parameterSets = RtspTextParser.GetFieldValue(s, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });
        // The value is split at its first comma, so "A,B" gives SPS "A" and PPS "B"; without a
        // comma IndexOf returns -1 and Substring throws.
        string sps = parameterSets.Substring(0, parameterSets.IndexOf(","));
        string pps = parameterSets.Substring(parameterSets.IndexOf(",") + 1, parameterSets.Length - parameterSets.IndexOf(",") - 1);

        byte[] startCode = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264);
        // Each set is Base64-decoded, where invalid text throws FormatException, and prefixed with
        // the H.264 frame start code so the arrays can be fed to a decoder as they are.
        this.SpropSpsBytes = startCode.Concat(Convert.FromBase64String(sps)).ToArray();
        this.SpropPpsBytes = startCode.Concat(Convert.FromBase64String(pps)).ToArray();
        
        // Audio is parsed only when the caller asked for it; otherwise the result is VideoOnly
        // whatever the SDP holds.
        if(this.RequestedStreamType == RtspStreamType.AudioOnly || this.RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            s = RtspTextParser.GetFieldValue(s, "audio", new char[] { ' ' }, new char[0]);
            temp = RtspTextParser.GetFieldValue(s, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!String.IsNullOrEmpty(temp))
            {
                this.AudioPayloadType = int.Parse(temp);
                this.AudioTrackId = "track" + RtspTextParser.GetFieldValue(s, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                // The encoding name runs from the space after "rtpmap" to '/', so "a=rtpmap:97
                // mpeg4-generic/16000" gives "mpeg4-generic".
                string ap = RtspTextParser.GetFieldValue(s, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(ms);
                string name = String.Empty;

                // Names are tested in the order mpeg, 726, AMR, each match case-sensitive; any
                // other encoding, an empty one included, is recorded as G711.
                if (ap.Contains("mpeg"))
                {
                    name = Basic.Deprecated.EncodingFormats.MPEG4GenericAudio.ToString();
                    // The parameter is the text after the first ';' following "mode", up to the
                    // line end.
                    string param = RtspTextParser.GetFieldValue(s, "mode", new char[] { ';' }, new char[] { '%' });
                    // AudioConfig layout: a four-byte little-endian name length from
                    // BinaryWriter.Write(int), the ASCII name, then for mpeg and 726 the ASCII
                    // parameter with no length of its own; ASCII names keep the char count equal
                    // to the byte count.
                    writer.Write(name.Length);
                    writer.Write(Encoding.ASCII.GetBytes(name));
                    writer.Write(Encoding.ASCII.GetBytes(param));
                }
                else if (ap.Contains("726"))
                {
                    name = Basic.Deprecated.EncodingFormats.ADPCM.ToString();
                    // This lookup runs on the trimmed audio section, so it finds the first "726"
                    // after the audio m= line.
                    string param = RtspTextParser.GetFieldValue(s, "726", new char[] { '-' }, new char[] { '/' });
                    writer.Write(name.Length);
                    writer.Write(Encoding.ASCII.GetBytes(name));
                    writer.Write(Encoding.ASCII.GetBytes(param));
                }
                else if(ap.Contains("AMR"))
                {
                    name = Basic.Deprecated.EncodingFormats.AMR.ToString();
                    writer.Write(name.Length);
                    writer.Write(Encoding.ASCII.GetBytes(name));
                }
                else
                {
                    name = Basic.Deprecated.EncodingFormats.G711.ToString();
                    writer.Write(name.Length);
                    writer.Write(Encoding.ASCII.GetBytes(name));
                }

                // The bytes are copied out before closing; closing the BinaryWriter also closes
                // the MemoryStream it wraps.
                this.AudioConfig = new byte[ms.Length];
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                ms.Read(this.AudioConfig, 0, (int)ms.Length);
                writer.Close();
                ms.Close();

                this.DetectedStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                // A missing audio payload type downgrades the result to VideoOnly and is logged,
                // but the method still returns true.
                this.DetectedStreamType = RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
            this.DetectedStreamType = RtspStreamType.VideoOnly;
                    
        return true;
    }

    public override bool ParseSessionResponse(string response, bool skipUDP)
    {

        // The id runs from ':' to ';' or a line break, so a trailing parameter such as a timeout
        // is dropped; a reply without a Session header fails this step.
        this.SessionId = RtspTextParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(this.SessionId))
            return false;


        // Example: "interleaved=0-1;" gives RTP "0" here and RTCP "1" below; without interleaved
        // the client_port pair is used, and only an empty string (not null) triggers that
        // fallback.
        this.RtpChannelRange = RtspTextParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if(this.RtpChannelRange == string.Empty)
        {
            this.RtpChannelRange = RtspTextParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (this.RtpChannelRange == string.Empty)
                return false;
        }
        
        // The RTCP value runs from the '-' after "interleaved" to ';' or a line end, so it needs
        // the dash form of the channel pair.
        this.RtcpChannelRange = RtspTextParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (this.RtcpChannelRange == string.Empty)
        {
            this.RtcpChannelRange = RtspTextParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (this.RtcpChannelRange == string.Empty)
                return false;
        }

        return true;
    }

    public override bool ParseTransportHeader(string response, bool skipUDP)
    {
        // Same lookups as ParseSessionResponse, applied to the second SETUP reply and stored in
        // the secondary fields, with no session id read; it fails only when neither interleaved
        // nor client_port gives a value.
        this.SecondaryRtpChannelRange = RtspTextParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });

        if (String.IsNullOrEmpty(this.SecondaryRtpChannelRange))
        {
            this.SecondaryRtpChannelRange = RtspTextParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(this.SecondaryRtpChannelRange))
                return false;
        }

        this.SecondaryRtcpChannelRange = RtspTextParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (String.IsNullOrEmpty(this.SecondaryRtcpChannelRange))
        {
            this.SecondaryRtcpChannelRange = RtspTextParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(this.SecondaryRtcpChannelRange))
                return false;
        }

        return true;
    }
}
