/*
 * Turns an RTSP camera's SDP text and SETUP replies into track names, payload types, RTP and RTCP
 * channel numbers, a session id and H.264 parameter sets, all stored on the base track parser's
 * properties. ParseMediaDescription fixes the video fields and builds SPS and PPS NAL units
 * prefixed with a start code. When audio was requested and found, it also packs an audio config
 * blob and sets StreamType. The two SETUP parsers each prefer the interleaved channel pair and
 * fall back to client_port. Missing-XML-comment warnings are suppressed for the whole file.
 */
#pragma warning disable 1591
using System;
using System.IO;
using System.Linq;
using Gardalor.Config;
using MideDor.DevCon.Trendnet.Basic.RTP.Core;
using StreamHelpers;

namespace CameraStreaming
{
    /// <summary>
    /// Represents the RTP channel protocol.
    /// </summary>
    public class RtspTrackSdpParser : RtspTrackParserBase
    {
        /// <summary>
        /// Holds the SPS as the start code followed by its base64-decoded bytes. It stays null
        /// until ParseMediaDescription gets past the sprop-parameter-sets step.
        /// </summary>
        public byte[] SpsNalUnits;
        /// <summary>
        /// Holds the PPS in the same layout as SpsNalUnits: start code, then decoded bytes.
        /// </summary>
        public byte[] PpsNalUnits;

        #region Parse Methods

        /// <summary>
        /// Create the channel parameters for the RTP protocol for the SDP message received from the camera.
        /// </summary>
        /// <param name="sdpMessage">SDP message from the camera</param>
        /// <param name="streamType">Stream type</param>
        /// <returns>true if the conversion was successful, otherwise false</returns>
        public override bool ParseMediaDescription(string sdpMessage, bool streamType)
        {
            string sdp = (string)sdpMessage.Clone();
            // CR and LF both become '%', so line ends act as a single delimiter character in the
            // end-character sets below. For example, "a=x\r\n" becomes "a=x%%".
            sdp = sdp.Replace("\r", "%");
            sdp = sdp.Replace("\n", "%");

            // Every later lookup runs on the result of this extraction rather than on the whole
            // SDP.
            sdp = TextParser.ExtractBetweenChars(sdp, "video", new[] { ' ' }, new char[0]);

            string videoPayload;

            // When streamType is false, the payload type comes from the text after RTP/AVP, and an
            // empty result fails the parse. When it is true, the type comes from rtpmap, and
            // int.Parse throws instead of returning false if that text is not a number.
            if (!streamType)
            {
                videoPayload = TextParser.ExtractBetweenChars(sdp, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(videoPayload))
                {
                    VideoPayloadType = int.Parse(videoPayload);
                }
                else
                {
                    return false;
                }

            }
            else
            {
                VideoPayloadType = int.Parse(TextParser.ExtractBetweenChars(sdp, "rtpmap", new[] { ':' }, new[] { ' ', 'H' }));
            }
            // The extracted text is appended to a literal "track", so the stored name always
            // starts with that word.
            VideoTrack = "track" + TextParser.ExtractBetweenChars(sdp, "trac", new[] { 'k' }, new[] { '%', '?' });
            string audioPayload;

            string parameterSets = TextParser.ExtractBetweenChars(sdp, "sprop-parameter-sets", new[] { '=' }, new[] { '%', '?', ' ', ';' });
            // The value is split at its first comma: "AAA,BBB" gives an SPS of "AAA" and a PPS of
            // "BBB". A value without a comma makes Substring throw.
            string spsBase64 = parameterSets.Substring(0, parameterSets.IndexOf(","));
            string ppsBase64 = parameterSets.Substring(parameterSets.IndexOf(",") + 1, parameterSets.Length - parameterSets.IndexOf(",") - 1);

            byte[] startCode = VideoFormatHelper.GetStartCode(VideoStreamFormats.H264);
            byte[] spsBytes = Convert.FromBase64String(spsBase64);
            byte[] ppsBytes = Convert.FromBase64String(ppsBase64);

            SpsNalUnits = ByteArrayJoiner.Join(startCode, spsBytes).ToArray();

            PpsNalUnits = ByteArrayJoiner.Join(startCode, ppsBytes).ToArray();

            // Audio is parsed only when it was requested. Otherwise StreamType is VideoOnly
            // whatever the SDP contains.
            if (RequestedStreamType == RtspStreamType.AudioOnly ||
                RequestedStreamType == RtspStreamType.VideoAndAudio)
            {

                // sdp is overwritten here, which is why every video field has to be read before
                // this point.
                sdp = TextParser.ExtractBetweenChars(sdp, "audio", new[] { ' ' }, new char[0]);
                audioPayload = TextParser.ExtractBetweenChars(sdp, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
                // Without an audio payload type, the parse still returns true, but it downgrades
                // to VideoOnly with a warning.
                if (!string.IsNullOrEmpty(audioPayload))
                {
                    AudioPayloadType = int.Parse(audioPayload);
                    AudioTrack = "track" + TextParser.ExtractBetweenChars(sdp, "trac", new[] { 'k' }, new[] { '%', '?' });
                    string rtpMap = TextParser.ExtractBetweenChars(sdp, "rtpmap", new[] { ' ' }, new[] { '/' });


                    // The AudioConfig layout is a 4-byte little-endian Int32 name length, the
                    // ASCII format name, then an optional ASCII parameter: the mode for AAC or the
                    // bitrate for G.726. For example, G_726 is written as 05 00 00 00, then
                    // "G_726", then the bitrate text.
                    MemoryStream configStream = new MemoryStream();
                    BinaryWriter configWriter = new BinaryWriter(configStream);
                    string formatName = string.Empty;

                    // The checks run in order: "mpeg", then "726", then "AMR", with PCM as the
                    // fallback. Contains is case-sensitive, so "MPEG" in upper case does not take
                    // the AAC branch.
                    if (rtpMap.Contains("mpeg"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.AAC.ToString();
                        string mode = TextParser.ExtractBetweenChars(sdp, "mode", new[] { ';' }, new[] { '%' });

                        configWriter.Write(formatName.Length);
                        configWriter.Write(System.Text.Encoding.ASCII.GetBytes(formatName));
                        configWriter.Write(System.Text.Encoding.ASCII.GetBytes(mode));
                    }
                    else if (rtpMap.Contains("726"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.G_726.ToString();
                        string bitrate = TextParser.ExtractBetweenChars(sdp, "726", new[] { '-' }, new[] { '/' });

                        configWriter.Write(formatName.Length);
                        configWriter.Write(System.Text.Encoding.ASCII.GetBytes(formatName));
                        configWriter.Write(System.Text.Encoding.ASCII.GetBytes(bitrate));
                    }
                    else if (rtpMap.Contains("AMR"))
                    {
                        formatName = Basic.Deprecated.EncodingFormats.AMR.ToString();
                        configWriter.Write(formatName.Length);
                        configWriter.Write(System.Text.Encoding.ASCII.GetBytes(formatName));
                    }
                    else
                    {
                        formatName = Basic.Deprecated.EncodingFormats.PCM.ToString();
                        configWriter.Write(formatName.Length);
                        configWriter.Write(System.Text.Encoding.ASCII.GetBytes(formatName));
                    }

                    AudioConfig = new byte[configStream.Length];
                    // Writing left the stream position at the end, so without this rewind the Read
                    // would copy nothing.
                    configStream.Seek(0, System.IO.SeekOrigin.Begin);
                    configStream.Read(AudioConfig, 0, (int)configStream.Length);

                    configWriter.Close();
                    configStream.Close();

                    // StreamType records what was actually found in the SDP, not what was
                    // requested.
                    StreamType = RtspStreamType.VideoAndAudio;
                }
                else
                {
                    StreamType = RtspStreamType.VideoOnly;
                    StreamHelpers.Logger.Warning("The RTP message does not have information for the audio set.Perhaps the device does not support the sound.");
                }
            }
            else
            {
                StreamType = RtspStreamType.VideoOnly;
            }

            return true;
        }

        /// <summary>
        /// Reads the session and the video channels from the RTSP "SETUP" response.
        /// </summary>
        /// <param name="header">Client RTSP header</param>
        /// <param name="streamType">Stream type</param>
        /// <returns>true - completed successfully</returns>
        public override bool ParseSessionAndTransport(string header, bool streamType)
        {

            // The session id is read after "Session:" up to ';' or the line end, so a suffix such
            // as ";timeout=60" is not kept. An empty result fails the parse before any channel is
            // set.
            SessionId = TextParser.ExtractBetweenChars(header, "Session", new[] { ':' }, new[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(SessionId))
            {
                return false;
            }

            // The RTP channel is the number before '-' and the RTCP channel the one after it, so
            // "interleaved=0-1" gives 0 and 1. When the header has no interleaved pair,
            // client_port is used instead.
            VideoRtpChannel = TextParser.ExtractBetweenChars(header, "interleaved", new[] { '=' }, new[] { '-' });

            if (VideoRtpChannel == String.Empty)
            {
                VideoRtpChannel = TextParser.ExtractBetweenChars(header, "client_port", new[] { '=' }, new[] { '-' });
                if (VideoRtpChannel == String.Empty)
                {
                    return false;
                }
            }

            // The RTCP channel is looked up independently of the RTP value, each with its own
            // client_port fallback.
            VideoRtcpChannel = TextParser.ExtractBetweenChars(header, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (VideoRtcpChannel == String.Empty)
            {
                VideoRtcpChannel = TextParser.ExtractBetweenChars(header, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
                if (VideoRtcpChannel == String.Empty)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the audio channels from the RTSP "SETUP" response.
        /// </summary>
        /// <param name="header">Client RTSP header</param>
        /// <param name="streamType">Stream type</param>
        /// <returns>true - completed successfully</returns>
        public override bool ParseInterleavedChannels(string header, bool streamType)
        {
            // The audio SETUP reply is read by the same rules as the video one, but the results go
            // into the audio channel properties.
            AudioRtpChannel = TextParser.ExtractBetweenChars(header, "interleaved", new[] { '=' }, new[] { '-' });
            if (string.IsNullOrEmpty(AudioRtpChannel))
            {
                AudioRtpChannel = TextParser.ExtractBetweenChars(header, "client_port", new[] { '=' }, new[] { '-' });
                if (string.IsNullOrEmpty(AudioRtpChannel))
                {
                    return false;
                }
            }

            AudioRtcpChannel = TextParser.ExtractBetweenChars(header, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(AudioRtcpChannel))
            {
                AudioRtcpChannel = TextParser.ExtractBetweenChars(header, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(AudioRtcpChannel))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion Methods
    }
}
#pragma warning restore 1591
