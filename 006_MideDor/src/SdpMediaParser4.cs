/*
 * Reads RTSP/SDP text into the base parser's properties: the video and audio payload types, track
 * names and an audio configuration blob from the media description, and the channels and ports
 * from the Session and Transport headers. Each method pulls fields out of the raw text with
 * TextParser.GetFieldValue, which takes the text after a key's start character up to the first end
 * character. A method returns false when a required field is missing. Numeric fields go through
 * Int32.Parse, so a non-numeric value throws instead of returning false.
 */
using System;
using System.Linq;
using System.Text;
using MideDor.DevCon.Melradex.Basic.RTP.Core;

using MideDor.DevCon.Melradex.Basic;
using Basic.Deprecated;
using LinesHelper = TextParser;
using System.IO;

public class SdpMediaParser4 : RtspParserBase
{
    public SdpMediaParser4() 
    {
    }


    public override bool ParseMediaDescription(string line, bool haveValue)
    {
        // CR and LF both become '%', so end sets that contain '%' stop a field at the end of its
        // line.
        line = line.Replace("\r", "%");
        line = line.Replace("\n", "%");


        // Narrows the text to whatever follows "video ". The video lookups search only this
        // remainder, while the audio lookup searches the whole text, so section order does not
        // matter.
        string fullLine = line;
        line = LinesHelper.GetFieldValue(line, "video", new char[] { ' ' }, new char[0]);
        // The end set includes ' ', so only the first payload number after "RTP/AVP" is taken. For
        // "RTP/AVP 96 97%" the result is 96.
        string streamPayload = LinesHelper.GetFieldValue(line, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        // With no video payload the method returns false before reading any audio, so neither
        // StreamType nor the audio fields are set.
        if (!string.IsNullOrEmpty(streamPayload))
            VideoPayloadType = Int32.Parse(streamPayload);
        else
            return false;


        // The lookup starts after the 'k' of "track", so the prefix is put back. For "trackID=1%"
        // the field is "ID=1" and TrackIdVideo becomes "trackID=1".
        TrackIdVideo = "track" + LinesHelper.GetFieldValue(line, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        // audio
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            // Narrows the whole text, so the audio attributes are read from after the
            // "m=audio " media line.
            line = LinesHelper.GetFieldValue(fullLine, "m=audio", new char[] { ' ' }, new char[0]);
            streamPayload = LinesHelper.GetFieldValue(line, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(streamPayload))
            {
                AudioPayloadType = Int32.Parse(streamPayload);

                TrackIdAudio = "track" + LinesHelper.GetFieldValue(line, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                // This is the codec name in the rtpmap line, up to the '/' before the clock rate.
                // Only the "mpeg" test ignores case; "726" and "AMR" must match exactly.
                string audioLine = LinesHelper.GetFieldValue(line, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                MemoryStream ms = new MemoryStream();
                // Blob layout: a 4-byte little-endian name length, the ASCII name, then any config
                // bytes. The config has no length prefix, so it runs to the end of the blob. For
                // AMR the blob is the length 3 followed by "AMR", 7 bytes in all.
                BinaryWriter bw = new BinaryWriter(ms);

                string Name = string.Empty;
                if (audioLine.IndexOf("mpeg", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Name = EncodingFormats.AAC.ToString();

                    // The config is the text after the first ';' that follows "mode", up to the
                    // end of that line.
                    string Config = LinesHelper.GetFieldValue(line, "mode", new char[] { ';' }, new char[] { '%' });

                    bw.Write((int)Name.Length);
                    bw.Write(Encoding.ASCII.GetBytes(Name));
                    bw.Write(Encoding.ASCII.GetBytes(Config));
                }
                else if (audioLine.Contains("726"))
                {
                    Name = EncodingFormats.G726.ToString();

                    // Takes the text between '-' and '/', so "G726-16/8000" gives "16". The name
                    // stays G726 whatever rate is given.
                    string Config = LinesHelper.GetFieldValue(line, "726", new char[] { '-' }, new char[] { '/' });

                    bw.Write((int)Name.Length);
                    bw.Write(Encoding.ASCII.GetBytes(Name));
                    bw.Write(Encoding.ASCII.GetBytes(Config));
                }
                else if (audioLine.Contains("AMR"))
                {
                    Name = EncodingFormats.AMR.ToString();

                    bw.Write((int)Name.Length);
                    bw.Write(Encoding.ASCII.GetBytes(Name));
                }
                else
                {
                    // Any codec not matched above, including an empty rtpmap name, is recorded as
                    // ADPCM.
                    Name = EncodingFormats.ADPCM.ToString();

                    bw.Write((int)Name.Length);
                    bw.Write(Encoding.ASCII.GetBytes(Name));
                }

                AudioConfigBlob = new byte[ms.Length];
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(AudioConfigBlob, 0, (int)ms.Length);
                bw.Close();
                ms.Close();

                // VideoAndAudio is set only when an audio payload type was found. Otherwise the
                // stream falls back to video only.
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

    public override bool ParseSessionHeaders(string line, bool haveValue)
    {
        // SessionId is required. If it is missing, the method returns false before any channel or
        // port is read.
        SessionId = LinesHelper.GetFieldValue(line, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
            return false;
        // For "interleaved=0-1" the RTP channel is the text between '=' and '-', here "0". If
        // there is no interleaved field, the client_port range is used instead.
        SessionRtpChannels = LinesHelper.GetFieldValue(line, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SessionRtpChannels))
        {
            SessionRtpChannels = LinesHelper.GetFieldValue(line, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SessionRtpChannels))
                return false;
        }

        // The RTCP channel is the text after '-' up to ';' or the line end, here "1". Both channel
        // values stay strings and are not parsed.
        SessionRtcpChannels = LinesHelper.GetFieldValue(line, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionRtcpChannels))
        {
            SessionRtcpChannels = LinesHelper.GetFieldValue(line, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SessionRtcpChannels))
                return false;
        }
        // The ports are optional: each one is set only when present and is otherwise left
        // unchanged. For "client_port=5000-5001" the RTP port is 5000 and the RTCP port is 5001.
        string rtpPort = LinesHelper.GetFieldValue(line, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(rtpPort))
            SessionClientRtpPort = Int32.Parse(rtpPort);
        rtpPort = LinesHelper.GetFieldValue(line, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(rtpPort))
            SessionClientRtcpPort = Int32.Parse(rtpPort);

        rtpPort = LinesHelper.GetFieldValue(line, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(rtpPort))
            SessionServerRtpPort = Int32.Parse(rtpPort);
        rtpPort = LinesHelper.GetFieldValue(line, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(rtpPort))
            SessionServerRtcpPort = Int32.Parse(rtpPort);

        return true;
    }

    /// <summary>
    /// Uses the same lookups as ParseSessionHeaders but fills the Transport properties and needs no
    /// Session field. It returns false only when no channel pair can be found.
    /// </summary>
    public override bool ParseTransportHeaders(string line, bool haveValue)
    {
        TransportRtpChannels = LinesHelper.GetFieldValue(line, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(TransportRtpChannels))
        {
            TransportRtpChannels = LinesHelper.GetFieldValue(line, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(TransportRtpChannels))
                return false;
        }

        TransportRtcpChannels = LinesHelper.GetFieldValue(line, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(TransportRtcpChannels))
        {
            TransportRtcpChannels = LinesHelper.GetFieldValue(line, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(TransportRtcpChannels))
                return false;
        }

        string rtpPort = LinesHelper.GetFieldValue(line, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(rtpPort))
            TransportClientRtpPort = Int32.Parse(rtpPort);
        rtpPort = LinesHelper.GetFieldValue(line, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(rtpPort))
            TransportClientRtcpPort = Int32.Parse(rtpPort);

        rtpPort = LinesHelper.GetFieldValue(line, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(rtpPort))
            TransportServerRtpPort = Int32.Parse(rtpPort);
        rtpPort = LinesHelper.GetFieldValue(line, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(rtpPort))
            TransportServerRtcpPort = Int32.Parse(rtpPort);


        return true;
    }
}
