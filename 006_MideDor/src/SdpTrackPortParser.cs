/*
 * Parses an SDP body and two SETUP replies into inherited session-state fields, covering both
 * interleaved TCP channels and UDP port pairs. ParseMediaDescription reads the video payload type
 * and track id. When audio was requested it also reads the audio payload type, the track id and a
 * codec descriptor for AudioConfig, then sets DetectedStreamType. ParseSessionResponse stores the
 * session id, the primary channel pair and the client and server ports; ParseTransportHeader does
 * the same for the second track into the secondary fields, without a session id.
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
public class SdpTrackPortParser : RtpMessageProcessorBase
{
    /// <summary>
    /// Создание контейнера.
    /// </summary>
    public SdpTrackPortParser()
    { }

    public override bool ParseMediaDescription(string input, bool skipUDP)
    {
        string s = input;
        // Strings are immutable, so reassigning input leaves the caller's text unchanged; line
        // breaks become '%' so the lookups can stop at line ends.
        input = input.Replace("\r", "%");
        input = input.Replace("\n", "%");


        // With no end characters, input is cut to everything after the first "video " match, so an
        // audio section is found only if it follows the video one.
        input = RtspTextParser.GetFieldValue(input, "video", new char[] { ' ' }, new char[0]);
        // Example: "m=video 0 RTP/AVP 96%" gives 96; an empty result fails the description before
        // anything else is set, and non-numeric text makes int.Parse throw.
        string temp = RtspTextParser.GetFieldValue(input, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!String.IsNullOrEmpty(temp))
            VideoPayloadType = int.Parse(temp);
        else
            return false;

        // Example: "a=control:trackID=1%" yields "trackID=1", since the text after "trac" and its
        // 'k' is appended to "track".
        VideoTrackId = "track" + RtspTextParser.GetFieldValue(input, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        // Audio is examined only when it was requested; otherwise the result is VideoOnly
        // regardless of the SDP.
        if (this.RequestedStreamType == RtspStreamType.AudioOnly || this.RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            input = RtspTextParser.GetFieldValue(input, "audio", new char[] { ' ' }, new char[0]);
            temp = RtspTextParser.GetFieldValue(input, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!String.IsNullOrEmpty(temp))
            {
                this.AudioPayloadType = int.Parse(temp);
                this.AudioTrackId = "track" + RtspTextParser.GetFieldValue(input, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                // Example: "a=rtpmap:97 MPEG4-GENERIC/16000" gives "MPEG4-GENERIC", which still
                // takes the first branch because the mpeg test ignores case.
                string ap = RtspTextParser.GetFieldValue(input, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(ms);
                string name = String.Empty;

                // Branches are tested in the order mpeg, 726, AMR; only the mpeg test ignores
                // case, and any other name, an empty one included, falls to G711.
                if (ap.IndexOf("mpeg", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    name = Basic.Deprecated.EncodingFormats.MPEG4GenericAudio.ToString();
                    // The parameter is the text after the first ';' following "mode", up to the
                    // line end.
                    string param = RtspTextParser.GetFieldValue(input, "mode", new char[] { ';' }, new char[] { '%' });
                    // AudioConfig holds a four-byte little-endian name length, the ASCII name and,
                    // for mpeg and 726, the ASCII parameter with no length of its own, so the
                    // parameter's extent is only the bytes left after the name.
                    writer.Write(name.Length);
                    writer.Write(Encoding.ASCII.GetBytes(name));
                    writer.Write(Encoding.ASCII.GetBytes(param));
                }
                else if (ap.Contains("726"))
                {
                    name = Basic.Deprecated.EncodingFormats.ADPCM.ToString();
                    // Example: "G726-32/8000" gives "32"; the search covers the trimmed section,
                    // so it finds the first "726" after the audio line.
                    string param = RtspTextParser.GetFieldValue(input, "726", new char[] { '-' }, new char[] { '/' });
                    writer.Write(name.Length);
                    writer.Write(Encoding.ASCII.GetBytes(name));
                    writer.Write(Encoding.ASCII.GetBytes(param));
                }
                else if (ap.Contains("AMR"))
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
                // the MemoryStream.
                this.AudioConfig = new byte[ms.Length];
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                ms.Read(this.AudioConfig, 0, (int)ms.Length);
                writer.Close();
                ms.Close();

                this.DetectedStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                // With no audio payload type the result is VideoOnly and is logged, yet the method
                // returns true.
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

        // The id runs from ':' to ';' or a line end, so a trailing timeout parameter is left out;
        // a reply without a Session header fails the step.
        this.SessionId = RtspTextParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(this.SessionId))
            return false;


        // Interleaved channels are preferred; for UDP the client_port pair takes their place, so
        // RtpChannelRange may then hold a port number such as "5000".
        this.RtpChannelRange = RtspTextParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.RtpChannelRange))
        {
            this.RtpChannelRange = RtspTextParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.RtpChannelRange))
                return false;
        }

        // The RTCP half is the value after the '-' following "interleaved" or "client_port", ended
        // by ';' or a line break.
        this.RtcpChannelRange = RtspTextParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.RtcpChannelRange))
        {
            this.RtcpChannelRange = RtspTextParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.RtcpChannelRange))
                return false;
        }

        // Ports are read separately and are optional: a missing value leaves its field as it was.
        // Example: "client_port=5000-5001;server_port=6970-6971" sets client RTP 5000, client RTCP
        // 5001, server RTP 6970 and server RTCP 6971, and non-numeric text makes int.Parse throw.
        string temp = RtspTextParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(temp))
            this.ClientRtpPort = int.Parse(temp);
        temp = RtspTextParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(temp))
            this.ClientRtcpPort = int.Parse(temp);
        temp = RtspTextParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(temp))
            this.ServerRtpPort = int.Parse(temp);
        temp = RtspTextParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(temp))
            this.ServerRtcpPort = int.Parse(temp);

        return true;
    }

    public override bool ParseTransportHeader(string response, bool skipUDP)
    {
        // Same channel lookup as ParseSessionResponse, but applied to the second track's reply and
        // stored in the secondary fields; no session id is read here.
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
        // The second track's client and server ports follow the same optional rules as the first
        // track's, and missing values leave the secondary fields unchanged.
        string temp = RtspTextParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(temp))
            this.SecondaryClientRtpPort = int.Parse(temp);
        temp = RtspTextParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(temp))
            this.SecondaryClientRtcpPort = int.Parse(temp);
        temp = RtspTextParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(temp))
            this.SecondaryServerRtpPort = int.Parse(temp);
        temp = RtspTextParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(temp))
            this.SecondaryServerRtcpPort = int.Parse(temp);
        return true;
    }
}
