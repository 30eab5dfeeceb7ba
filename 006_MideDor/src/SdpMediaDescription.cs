/*
 * Pulls stream settings out of RTSP replies and keeps them for the client. ParseMediaDescription
 * reads the DESCRIBE SDP and sets payload types, track ids, SPS and PPS, audio config bytes and
 * StreamType. ParseTransportHeader takes SessionId and the video channel pair from the video SETUP
 * reply. ParseInterleavedPorts takes the audio pair from the audio SETUP reply. Each lookup calls
 * StringParser.GetFieldValue with a key, start characters and end characters.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Gardalor.Config;
using System.IO;

public class SdpMediaDescription : RtspResponseParserBase
{
    /// <summary>
    /// Each holds the H.264 frame start bytes followed by the decoded parameter set.
    /// </summary>
    public byte[] SpropSps;
    public byte[] SpropPps;


    public SdpMediaDescription()
        : base()
    {

    }

    public override bool ParseMediaDescription(string response, bool isHik)
    {
        string respData = (string)response.Clone();
        // CR and LF both become '%', so a line end can act as an end character in the lookups
        // below; e.g. "96\r\n" becomes "96%%".
        respData = respData.Replace("\r", "%").Replace("\n", "%");

        // From here on only the text after "video" is searched, and the audio lookups later also
        // run within it.
        respData = StringParser.GetFieldValue(respData, "video", new char[] { ' ' }, new char[0]);

        if (!isHik)
        {
            // Example: "m=video 0 RTP/AVP 96%" gives 96; a missing value fails, and non-numeric
            // text makes Int32.Parse throw.
            var sValue = StringParser.GetFieldValue(respData, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(sValue))
            {
                this.VideoPayloadType = Int32.Parse(sValue);
            }
            else
            {
                return false;
            }
        }
        else
        {
            // The type sits between "rtpmap:" and a space or 'H', e.g. "rtpmap:96 H264/90000"
            // gives 96; an empty result throws FormatException instead of returning false.
            this.VideoPayloadType = Int32.Parse(StringParser.GetFieldValue(respData, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
        }
        // Example: "control:track1%" yields "1", and "track" is put back to give "track1".
        this.VideoTrackId = "track" + StringParser.GetFieldValue(respData, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        var sProp = StringParser.GetFieldValue(respData, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });
        // sprop-parameter-sets is "SPS,PPS" in Base64; without it or without a comma the SDP
        // is not usable.
        if (string.IsNullOrEmpty(sProp) || sProp.IndexOf(",") < 0)
        {
            return false;
        }
        string seq = sProp.Substring(0, sProp.IndexOf(","));
        // The split is at the first comma, so "AAAA,BBBB" gives "AAAA" and "BBBB"; any further
        // comma stays in the PPS part and makes FromBase64String throw.
        string pic = sProp.Substring(sProp.IndexOf(",") + 1, sProp.Length - sProp.IndexOf(",") - 1);

        var startArr = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264);

        SpropSps = ByteArrayJoiner.Concat2(startArr, Convert.FromBase64String(seq)).ToArray();
        SpropPps = ByteArrayJoiner.Concat2(startArr, Convert.FromBase64String(pic)).ToArray();

        if ((DesiredStreamType == RtspStreamType.AudioOnly) || (DesiredStreamType == RtspStreamType.VideoAndAudio) )
        {
            respData = StringParser.GetFieldValue(respData, "audio", new char[] { ' ' }, new char[0]);

            var audioStr = StringParser.GetFieldValue(respData, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            
            if (!string.IsNullOrEmpty(audioStr))
            {
                this.AudioPayloadType = Int32.Parse(audioStr);
                this.AudioTrackId = "track" + StringParser.GetFieldValue(respData, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                // The codec name lies between a space and '/', e.g. "rtpmap:97
                // mpeg4-generic/16000" gives "mpeg4-generic".
                string audioType = StringParser.GetFieldValue(respData, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                MemoryStream stream = new MemoryStream();

                BinaryWriter bWriter = new BinaryWriter(stream);

                string audioString = string.Empty;
                if (audioType.Contains("mpeg"))
                {
                    audioString =  Basic.Deprecated.EncodingFormats.mpeg4_generic.ToString();
                    string audioValue = StringParser.GetFieldValue(respData, "mode", new char[] { ';' }, new char[] { '%' });

                    // AudioConfigData holds the name length as a 4-byte little-endian int, then
                    // the ASCII name, then, for MPEG and G726 only, the extra value with no length
                    // prefix.
                    bWriter.Write(audioString.Length);
                    bWriter.Write(Encoding.ASCII.GetBytes(audioString));
                    bWriter.Write(Encoding.ASCII.GetBytes(audioValue));

                }
                else if(audioType.Contains("726"))
                {
                    audioString =  Basic.Deprecated.EncodingFormats.G726.ToString();
                    // Example: "G726-32/8000" gives "32".
                    string audioValue = StringParser.GetFieldValue(respData, "726", new char[] { '-' }, new char[] { '/' });
                    bWriter.Write(audioString.Length);
                    bWriter.Write(Encoding.ASCII.GetBytes(audioString));
                    bWriter.Write(Encoding.ASCII.GetBytes(audioValue));
                }
                else if(audioType.Contains("AMR"))
                {
                    audioString = Basic.Deprecated.EncodingFormats.AMR.ToString();
                    bWriter.Write(audioString.Length);
                    bWriter.Write(Encoding.ASCII.GetBytes(audioString));
                }
                else
                {
                    // Any other codec name, an empty one included, is recorded as G711_U.
                    audioString = Basic.Deprecated.EncodingFormats.G711_U.ToString();
                    bWriter.Write(audioString.Length);
                    bWriter.Write(Encoding.ASCII.GetBytes(audioString));
                }

                this.AudioConfigData = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(AudioConfigData, 0, (int)stream.Length);

                bWriter.Close();
                stream.Close();

                // A found audio payload type sets VideoAndAudio even when AudioOnly was asked for.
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

    public override bool ParseTransportHeader(string response, bool isHik)
    {
        //SessionId
        SessionId = StringParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        // SessionId ends at ';' or a line end, so "Session: 1234;timeout=60" loses the timeout
        // part; without a session the later requests cannot run, so parsing fails here.
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        //Video Interlv
        SessionChannelLow = StringParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        // Example: "interleaved=0-1" gives low "0" and high "1"; client_port is tried when
        // interleaved is absent. StartStreaming converts these with Convert.ToByte, which throws
        // above 255.
        if (SessionChannelLow == string.Empty)
        {
            SessionChannelLow = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (SessionChannelLow == string.Empty)
            {
                return false;
            }
        }

        SessionChannelHigh = StringParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (SessionChannelHigh == string.Empty)
        {
            SessionChannelHigh = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (SessionChannelHigh == string.Empty)
            {
                return false;
            }
        }

        return true;
    }

    public override bool ParseInterleavedPorts(string response, bool isHik)
    {
        //Audio Interlv
        TransportChannelLow = StringParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        // Same rule for the audio pair, e.g. "interleaved=2-3", which feeds the audio handler in
        // StartStreaming.
        if (string.IsNullOrEmpty(TransportChannelLow))
        {
            TransportChannelLow = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(TransportChannelLow))
            {
                return false;
            }
        }

        TransportChannelHigh = StringParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(TransportChannelHigh))
        {
            TransportChannelHigh = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(TransportChannelHigh))
            {
                return false;
            }
        }

        return true;
    }

}
