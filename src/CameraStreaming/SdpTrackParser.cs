/*
 * Parses RTSP response text into inherited parser fields. ParseMediaDescription reads the session
 * description for the video payload type, track and hex config. When audio is requested, it also
 * reads the audio payload type, track and a small encoding descriptor. ParseSessionAndPorts and
 * ParseTransportPorts read session responses into the video fields and the audio fields
 * respectively. Every value is located with TextParser.ExtractBetweenChars using a keyword, start
 * delimiters and end delimiters, and numbers go through int.Parse, which throws on non-numeric
 * text.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Linq;
using System.Net.Sockets;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Basic;
using Basic.Device;
using Basic.IO;
using Basic.Device.Extentions;
using Basic.Device.Alarm;
using Basic.Deprecated;
using Basic.Configuration;
using Basic.Device.PTZ.PresetsStorage;
using ZALRAREX = MideDor.DevCon.ZalraRex.Basic;

namespace CameraStreaming
{
    public class SdpTrackParser : RtspParserBase
    {
        /// <summary>
        /// Holds the video config decoded from hex, always at least 29 bytes long, with zero
        /// padding.
        /// </summary>
        public byte[] ConfigData;
        public SdpTrackParser() { }
        public override bool ParseMediaDescription(string sdp, bool a)
        {
            // Both line-break characters become '%', which the later extractions use as an end
            // delimiter, so each value stops at the end of its line.
            sdp = sdp.Replace("\r", "%");
            sdp = sdp.Replace("\n", "%");
            // From here on, sdp holds only the text after the first "video" marker, so later
            // searches cannot pick up values from the lines before it.
            sdp = TextParser.ExtractBetweenChars(sdp, "video", new[] { ' ' }, new char[0]);
            string c = TextParser.ExtractBetweenChars(sdp, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
            // A video section without a payload type fails the whole parse.
            if (!string.IsNullOrEmpty(c))
            {
                VideoPayloadType = int.Parse(c);
            }
            else
            {
                return false;
            }

            // The "track" prefix is re-added because the extraction starts after the matched
            // "trac" and its 'k'.
            VideoTrack = "track" + TextParser.ExtractBetweenChars(sdp, "trac", new[] { 'k' }, new[] { '%', '?' });

            string audio = TextParser.ExtractBetweenChars(sdp, "config", new[] { '=' }, new[] { ';', '%', '.', ',', ' ', '\t' });
            // A missing config also fails the parse, even when audio is the only track wanted.
            if (audio == string.Empty)
            {
                return false;
            }

            // Upper-casing lets the switch cover a-f through its A-F cases; any other character
            // falls through and leaves that nibble at 0.
            audio = audio.ToUpper();
            byte[] array = new byte[audio.Length];
            for (int i = 0; i < audio.Length; i++)
            {
                string text = audio.Substring(i, 1);
                switch (text)
                {
                    case "0":
                        array[i] = 0;
                        break;
                    case "1":
                        array[i] = 1;
                        break;
                    case "2":
                        array[i] = 2;
                        break;
                    case "3":
                        array[i] = 3;
                        break;
                    case "4":
                        array[i] = 4;
                        break;
                    case "5":
                        array[i] = 5;
                        break;
                    case "6":
                        array[i] = 6;
                        break;
                    case "7":
                        array[i] = 7;
                        break;
                    case "8":
                        array[i] = 8;
                        break;
                    case "9":
                        array[i] = 9;
                        break;
                    case "A":
                        array[i] = 10;
                        break;
                    case "B":
                        array[i] = 11;
                        break;
                    case "C":
                        array[i] = 12;
                        break;
                    case "D":
                        array[i] = 13;
                        break;
                    case "E":
                        array[i] = 14;
                        break;
                    case "F":
                        array[i] = 15;
                        break;
                }
            }

            // Two nibbles form each byte, high nibble first. For config "1a2B", the nibbles 1, 10,
            // 2 and 11 give bytes 26 and 43, followed by 27 zero bytes of padding. An odd trailing
            // digit is dropped.
            byte[] array2 = new byte[Math.Max(29, array.Length / 2)];
            for (int j = 0; j < Math.Min(array.Length / 2, array2.Length); j++)
            {
                array2[j] = (byte)(array[j * 2] * 16 + array[j * 2 + 1]);
            }

            ConfigData = array2;

            // Audio is looked up only when the requested type includes sound; otherwise the result
            // is video only.
            if (RequestedStreamType == ZALRAREX.RTP.Core.RtspStreamType.AudioOnly ||
                RequestedStreamType == ZALRAREX.RTP.Core.RtspStreamType.VideoAndAudio)
            {
                // This search runs on text already cut after "video", so the audio section is
                // found only if it comes after the video section.
                sdp = TextParser.ExtractBetweenChars(sdp, "audio", new[] { ' ' }, new char[0]);
                var temp = TextParser.ExtractBetweenChars(sdp, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(temp))
                {
                    AudioPayloadType = int.Parse(temp);
                    AudioTrack = "track" + TextParser.ExtractBetweenChars(sdp, "trac", new[] { 'k' }, new[] { '%', '?' });

                    // rtpMap is the encoding name up to its first '/'. The case-sensitive Contains
                    // checks below choose the format from it.
                    string rtpMap = TextParser.ExtractBetweenChars(sdp, "rtpmap", new[] { ' ' }, new[] { '/' });

                    // AudioConfig layout: a 4-byte little-endian length of the format name written
                    // by BinaryWriter, then the name in ASCII, then, for some formats, a parameter
                    // string with no length prefix.
                    MemoryStream memStream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(memStream);
                    string encoding = string.Empty;

                    if (rtpMap.Contains("mpeg"))
                    {
                        encoding = EncodingFormats.MpegAAC.ToString();
                        string value = TextParser.ExtractBetweenChars(sdp, "mode", new[] { ';' }, new[] { '%' });

                        writer.Write(encoding.Length);
                        writer.Write(Encoding.ASCII.GetBytes(encoding));
                        writer.Write(Encoding.ASCII.GetBytes(value));
                    }
                    else if (rtpMap.Contains("726"))
                    {
                        encoding = EncodingFormats.G726.ToString();
                        // For an rtpmap such as "G726-32/8000" the value is "32". AudioConfig then
                        // becomes 4 length bytes, "G726" and "32", 10 bytes in all.
                        string value = TextParser.ExtractBetweenChars(sdp, "726", new[] { '-' }, new[] { '/' });

                        writer.Write(encoding.Length);
                        writer.Write(Encoding.ASCII.GetBytes(encoding));
                        writer.Write(Encoding.ASCII.GetBytes(value));
                    }
                    else if (rtpMap.Contains("AMR"))
                    {
                        encoding = EncodingFormats.AMR.ToString();

                        writer.Write(encoding.Length);
                        writer.Write(Encoding.ASCII.GetBytes(encoding));
                    }
                    else
                    {
                        // Any rtpmap not matched by the three checks above is treated as ADPCM.
                        encoding = EncodingFormats.ADPCM.ToString();

                        writer.Write(encoding.Length);
                        writer.Write(Encoding.ASCII.GetBytes(encoding));
                    }


                    AudioConfig = new byte[(int) memStream.Length];
                    // The writer leaves the position at the end of the stream, so it is rewound
                    // before the bytes are copied out.
                    memStream.Seek(0, SeekOrigin.Begin);
                    memStream.Read(AudioConfig, 0, (int) memStream.Length);
                    writer.Close();
                    memStream.Close();
                    // The stream type becomes VideoAndAudio even when AudioOnly was requested.
                    StreamType = ZALRAREX.RTP.Core.RtspStreamType.VideoAndAudio;
                }
                else
                {
                    // An audio section with no payload type falls back to video only instead of
                    // failing the parse.
                    StreamType = ZALRAREX.RTP.Core.RtspStreamType.VideoOnly;
                    StreamHelpers.Logger.Warning("The RTP message does not have information for the audio set.Perhaps the device does not support the sound.");
                }
            }
            else
            {
                StreamType = ZALRAREX.RTP.Core.RtspStreamType.VideoOnly;
            }

            return true;
        }
        public override bool ParseSessionAndPorts(string sessionResponse, bool b)
        {
            // The session id runs from "Session:" to the first ';' or line end, so any trailing
            // parameter such as a timeout is left out.
            SessionId = TextParser.ExtractBetweenChars(sessionResponse, "Session", new[] { ':' }, new[] { ';', '\n', '\r' });
            if(string.IsNullOrEmpty(SessionId))
            {
                return false;
            }

            // Interleaved channel numbers take priority, and client_port values are the fallback.
            // For example, "interleaved=0-1" gives RTP channel "0" and RTCP channel "1".
            VideoRtpChannel = TextParser.ExtractBetweenChars(sessionResponse, "interleaved", new[] { '=' }, new[] { '-' });
            if (string.IsNullOrEmpty(VideoRtpChannel))
            {
                VideoRtpChannel = TextParser.ExtractBetweenChars(sessionResponse, "client_port", new[] { '=' }, new[] { '-' });
                if (string.IsNullOrEmpty(VideoRtpChannel))
                {
                    return false;
                }
            }

            // Without an RTCP value from either source, the method returns false even though an
            // RTP value was found.
            VideoRtcpChannel = TextParser.ExtractBetweenChars(sessionResponse, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(VideoRtcpChannel))
            {
                VideoRtcpChannel = TextParser.ExtractBetweenChars(sessionResponse, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(VideoRtcpChannel))
                {
                    return false;
                }
            }

            // The port fields are parsed independently and are optional; a missing one keeps
            // whatever value the field already held.
            string temp = TextParser.ExtractBetweenChars(sessionResponse, "client_port", new[] { '=' }, new[] { '-' });
            if (!string.IsNullOrEmpty(temp))
            {
               VideoClientRtpPort = int.Parse(temp);
            }

            temp = TextParser.ExtractBetweenChars(sessionResponse, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(temp))
            {
                VideoClientRtcpPort = int.Parse(temp);
            }

            // A pair such as "server_port=6970-6971" sets the server RTP port to 6970 and the
            // server RTCP port to 6971.
            temp = TextParser.ExtractBetweenChars(sessionResponse, "server_port", new[] { '=' }, new[] { '-' });
            if (!string.IsNullOrEmpty(temp))
            {
                VideoServerRtpPort = int.Parse(temp);
            }

            temp = TextParser.ExtractBetweenChars(sessionResponse, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(temp))
            {
               VideoServerRtcpPort = int.Parse(temp);
            }
            return true;
        }
        public override bool ParseTransportPorts(string sessionResponse, bool b)
        {
            // Uses the same lookup order and failure rules as ParseSessionAndPorts, but writes the
            // audio fields instead of the video ones.
            AudioRtpChannel = TextParser.ExtractBetweenChars(sessionResponse, "interleaved", new[] { '=' }, new[] { '-' });
            if (string.IsNullOrEmpty(AudioRtpChannel))
            {
                AudioRtpChannel = TextParser.ExtractBetweenChars(sessionResponse, "client_port", new[] { '=' }, new[] { '-' });
                if (string.IsNullOrEmpty(AudioRtpChannel))
                {
                    return false;
                }
            }

            AudioRtcpChannel = TextParser.ExtractBetweenChars(sessionResponse, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(AudioRtcpChannel))
            {
                AudioRtcpChannel = TextParser.ExtractBetweenChars(sessionResponse, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(AudioRtcpChannel))
                {
                    return false;
                }
            }

            // Missing port values are skipped and leave those audio fields unchanged, while a
            // non-numeric value makes int.Parse throw.
            string temp = TextParser.ExtractBetweenChars(sessionResponse, "client_port", new[] { '=' }, new[] { '-' });
            if (!string.IsNullOrEmpty(temp))
            {
                AudioClientRtpPort = int.Parse(temp);
            }

            temp = TextParser.ExtractBetweenChars(sessionResponse, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(temp))
            {
                AudioClientRtcpPort = int.Parse(temp);
            }

            temp = TextParser.ExtractBetweenChars(sessionResponse, "server_port", new[] { '=' }, new[] { '-' });
            if (!string.IsNullOrEmpty(temp))
            {
                AudioServerRtpPort = int.Parse(temp);
            }

            temp = TextParser.ExtractBetweenChars(sessionResponse, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(temp))
            {
               AudioServerRtcpPort = int.Parse(temp);
            }
            return true;
        }
    }
}
