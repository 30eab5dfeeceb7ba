/*
 * Sets up an RTSP session for one camera family and parses the camera's responses.
 * `RtspStreamSession` runs the base client's handshake, and after each base check passes it hands
 * the response text to its own `RtspResponseParser`. That parser stores the media ports, tracks,
 * control URLs, session id and interleave channels it finds. `StartReceiving` reads that stored
 * state, so it depends on the describe and setup parsing having run. It then builds one
 * interleaved channel per stream the SDP confirmed and starts a receiver over the connection.
 * `ActiVideoHeader` measures framed video packets, and `AlarmDigitalInputsParser` turns
 * "DI=n;level=m" text into digital input states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor.Config;
using Basic.Deprecated;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Parsing.TransportLevel.Custom;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.Video;

namespace CameraStreaming
{
    public class RtspStreamSession : RtspClientBase
    {
        /// <summary>
        /// Only login, password, stream type, host, port, channel, packetization mode and the
        /// TCP/UDP flag reach the base. The remaining flags are kept only on the parser.
        /// </summary>
        public RtspStreamSession(string login, string password,
    RtspStreamType streamType, string host, int port, string channel,
    bool packetizationMode, bool advHeaderPresence, bool multiCastEnable,
    bool ignoreVideoPorts, bool useTrackNames, bool useSeparateRecognStream,
    bool tcpOrUdp)
    : base(login, password, streamType, host, port, channel, packetizationMode, tcpOrUdp)
        {
            // Each session owns one parser, which holds all negotiated state that `StartReceiving`
            // later reads. `multiCastEnable` is forced to false. The caller's multicast choice is
            // kept only in `multiCastRequested`.
            parser = new RtspResponseParser();
            parser.multiCastEnable = false;
            parser.login = login;
            parser.password = password;
            parser.advHeaderPresence = advHeaderPresence;
            parser.ignoreVideoPorts = ignoreVideoPorts;
            parser.useSeparateRecognStream = useSeparateRecognStream;
            parser.streamType = streamType;
            parser.multiCastRequested = multiCastEnable;
            parser.streamState = default(StreamState2);
            parser.useTrackNames = useTrackNames;
            // `urlStr` is read after the base constructor has run, and it is joined to host and
            // port with no separator. `ParseSdpBody` can later replace this URL with the
            // Content-Base value.
            parser.OptionRequestURL = String.Format("rtsp://{0}:{1}{2}", host, port, urlStr);
        }

        protected override bool ValidateBaseResponse(string data)
        {
            // Adds no check of its own; the base result is returned as is.
            if (!base.ValidateBaseResponse(data))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each parse override runs the base parsing first. A false from the base returns before
        /// the parser touches its state.
        /// </summary>
        protected override bool ParseDescribeResponse(string data)
        {
            if (!base.ParseDescribeResponse(data))
            {
                return false;
            }

            return parser.ParseSdpBody(data, false);
        }

        protected override bool ParseSetupResponse(string data)
        {
            if (!base.ParseSetupResponse(data))
            {
                return false;
            }
            return parser.ParseSessionHeaders(data, false);
        }

        protected override bool ParseVideoTransport(string data)
        {
            if (!base.ParseVideoTransport(data))
            {
                return false;
            }

            return parser.ParseAudioTransport(data, false);
        }

        protected override bool ParseMetadataTransport(string data)
        {
            if (!base.ParseMetadataTransport(data))
            {
                return false;
            }
            return parser.ParseMetadataPorts(data, false);
        }

        /// <summary>
        /// The callbacks are split by stream. Video frames go to the first callback, through an
        /// H264 payload parser. Audio goes to the second callback and metadata to `archieveRecord`.
        /// Every channel also passes raw data to `getAbsolutelyAllRawData`.
        /// </summary>
        public override void StartReceiving(Action<byte[], bool> recogProgesItemSen_StreamFrameRecieved, Action<byte[], bool> progressItemSen_StreamFrameRecieved, Action<byte[], bool> archieveRecord, Action<byte[]> getAbsolutelyAllRawData, System.Threading.CancellationToken token)
        {

            List<InterleavedChannel> workList = new List<InterleavedChannel>();
            // `activeStreamType` comes from `ParseSdpBody`, not from the requested stream type.
            // Only the four video-bearing values add a video channel.
            if (parser.activeStreamType == RtspStreamType.VideoAndAudio ||
                parser.activeStreamType == RtspStreamType.VideoOnly ||
                parser.activeStreamType == RtspStreamType.VideoaAndAudioAndMetadata ||
                parser.activeStreamType == RtspStreamType.VideoAndMetadata)
            {
                // The interleave values are strings filled by `ParseSessionHeaders`.
                // `Convert.ToByte` throws if a value is not numeric or is above 255. Example:
                // "interleaved=0-1" gives channels 0 and 1.
                InterleavedChannel videoStreamTask = new InterleavedChannel(
                    Convert.ToByte(parser.interleaved),
                    Convert.ToByte(parser.interleavedEnd), parser.videoStreamPort,
                    StreamHelpers.VideoFormatHelper.GetPayloadParser(VideoStreamFormats.H264), false,
                    recogProgesItemSen_StreamFrameRecieved,
                    getAbsolutelyAllRawData);
                workList.Add(videoStreamTask);
            }

            if (parser.activeStreamType == RtspStreamType.VideoAndAudio ||
                parser.activeStreamType == RtspStreamType.AudioOnly)
            {
                InterleavedChannel audioStreamTask = new InterleavedChannel(
                    Convert.ToByte(parser.audioInterleaved),
                    Convert.ToByte(parser.audioInterleavedEnd), parser.audioStreamPort,
                    null, false, progressItemSen_StreamFrameRecieved,
                    getAbsolutelyAllRawData);
                workList.Add(audioStreamTask);
            }

            if (parser.activeStreamType == RtspStreamType.VideoaAndAudioAndMetadata ||
                parser.activeStreamType == RtspStreamType.VideoAndMetadata)
            {
                InterleavedChannel metaDataStreamTask =
                    new InterleavedChannel(Convert.ToByte(parser.metadataInterleaved),
                        Convert.ToByte(parser.metadataInterleavedEnd), parser.metadataStreamPort, null,
                        false, archieveRecord, getAbsolutelyAllRawData);
                workList.Add(metaDataStreamTask);
            }

            // When `ParseSdpBody` runs to its end, it sets one of four video-bearing types, so the
            // list then has a video channel. The exception is reached only when `activeStreamType`
            // holds some other value. The receiver is given the proxy stream twice, as separate
            // arguments.
            if (workList.Count > 0)
            {
                RtspReceiver workTasks = new RtspReceiver(
                    _proxy.GetStream(), _proxy.GetStream(), workList, parser);
                workTasks.Start(token);
            }
            else
            {
                throw new ApplicationException("Failed to start receiving data on RTSP");
            }
        }
    }

    public class RtspResponseParser : RtspParserBase2
    {
        public RtspResponseParser()
        {
        }

        public override bool ParseSdpBody(string responceStr, bool multiCastEnable)
        {
            // CR and LF both become '%', so every line end is a delimiter that the extraction
            // calls can stop on. "\r\n" becomes "%%".
            string sdpText = (string)responceStr.Clone();
            sdpText = sdpText.Replace("\r", "%");
            sdpText = sdpText.Replace("\n", "%");
            string videoPortStr, audioPortStr, metadataPortStr;

            // A Content-Base header, when present, replaces the request URL built in the session
            // constructor.
            string contentBase = TextParser.ExtractBetweenChars(sdpText, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
            if (!string.IsNullOrEmpty(contentBase))
            {
                OptionRequestURL = contentBase;
            }

            // The pattern allows optional whitespace around '='. `sdpText` is replaced by what is
            // extracted after the video media line, and every later search runs on that shortened
            // text. The audio and metadata steps shorten it again, so each search depends on the
            // steps before it.
            Regex videoMediaRegex = new Regex("m\\s?=\\s?video");
            Match mediaLine = videoMediaRegex.Match(sdpText);
            sdpText = TextParser.ExtractBetweenChars(sdpText, mediaLine.Value, new char[] { ' ' }, new char[0]);
            videoMediaDescription = TextParser.ExtractBetweenChars(sdpText, "0", new char[] { ' ' }, new char[] { ' ' });
            // The port is the text after "RTP/AVP", up to '%', '?' or a space. With no port, the
            // method returns false before any port or state is set. `Int32.Parse` throws on
            // non-numeric text.
            videoPortStr = TextParser.ExtractBetweenChars(sdpText, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (string.IsNullOrEmpty(videoPortStr))
            {
                return false;
            }
            videoStreamPort = Int32.Parse(videoPortStr);

            if (useTrackNames)
            {
                videoTrack = "track" + TextParser.ExtractBetweenChars(sdpText, "trac", new char[] { 'k' }, new char[] { '%', '?' });
            }
            videoControlUrl = TextParser.ExtractBetweenChars(sdpText, "control", new char[] { ':' }, new char[] { '%' });
            // A control value without "rtsp" is cleared, so only values containing an rtsp URL are
            // kept.
            if (!videoControlUrl.Contains("rtsp"))
            {
                videoControlUrl = "";
            }
            // Flags are reset here, before any branch sets them. Sections that are not requested
            // keep the reset values.
            streamState.Reset();

            // Audio is looked for only when the requested type includes audio.
            if (streamType == RtspStreamType.AudioOnly ||
                streamType == RtspStreamType.VideoAndAudio ||
                streamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                Regex audioMediaRegex = new Regex("m\\s?=\\s?audio");
                mediaLine = audioMediaRegex.Match(sdpText);
                sdpText = TextParser.ExtractBetweenChars(sdpText, mediaLine.Value, new char[] { ' ' }, new char[0]);
                audioPortStr = TextParser.ExtractBetweenChars(sdpText, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audioPortStr))
                {
                    audioStreamPort = Int32.Parse(audioPortStr);
                    if (useTrackNames)
                    {
                        audioTrack = "track" + TextParser.ExtractBetweenChars(sdpText, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                    }
                    audioControlUrl = TextParser.ExtractBetweenChars(sdpText, "control", new char[] { ':' }, new char[] { '%' });
                    if (!audioControlUrl.Contains("rtsp"))
                    {
                        audioControlUrl = "";
                    }

                    // A lowercased copy is used for the rtpmap, mode and bitrate searches, so the
                    // codec names match regardless of case. `sdpText` itself keeps its case.
                    string lowerSdpText = sdpText.ToLower();
                    string rtpMap = TextParser.ExtractBetweenChars(lowerSdpText, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                    // `audioFormatInfo` layout is a 4-byte little-endian int from `BinaryWriter`
                    // holding the name's character count, then the UTF-8 name. AAC adds the mode
                    // text and G726 adds the bitrate text, both with no length prefix.
                    using (MemoryStream formatStream = new MemoryStream())
                    using (BinaryWriter formatWriter = new BinaryWriter(formatStream))
                    {
                        string formatName;
                        // Checks run in order "mpeg", "726", "amr"; any other rtpmap falls through
                        // to G711.
                        if (rtpMap.Contains("mpeg"))
                        {
                            formatName = EncodingFormats.AAC.ToString();
                            string mode = TextParser.ExtractBetweenChars(lowerSdpText, "mode", new char[] { ';' }, new char[] { '%' });
                            formatWriter.Write(formatName.Length);
                            formatWriter.Write(Encoding.UTF8.GetBytes(formatName));
                            formatWriter.Write(Encoding.UTF8.GetBytes(mode));
                        }
                        else if (rtpMap.Contains("726"))
                        {
                            formatName = EncodingFormats.G726.ToString();
                            string bitrate = TextParser.ExtractBetweenChars(lowerSdpText, "726", new char[] { '-' }, new char[] { '/' });
                            formatWriter.Write(formatName.Length);
                            formatWriter.Write(Encoding.UTF8.GetBytes(formatName));
                            formatWriter.Write(Encoding.UTF8.GetBytes(bitrate));
                        }
                        else if (rtpMap.Contains("amr"))
                        {
                            formatName = EncodingFormats.AMR.ToString();
                            formatWriter.Write(formatName.Length);
                            formatWriter.Write(Encoding.UTF8.GetBytes(formatName));
                        }
                        else
                        {
                            formatName = EncodingFormats.G711.ToString();
                            formatWriter.Write(formatName.Length);
                            formatWriter.Write(Encoding.UTF8.GetBytes(formatName));
                        }
                        audioFormatInfo = formatStream.ToArray();
                    }
                    // `HasAudio` is true only when an audio port was found. Otherwise it is set
                    // false and a message is logged.
                    streamState.HasAudio = true;
                }
                else
                {
                    streamState.HasAudio = false;
                    StreamHelpers.Logger.Write("The RTP message does not have information for the audio set.Perhaps the device does not support the sound.");
                }
            }

            if (streamType == RtspStreamType.MetadataOnly ||
                streamType == RtspStreamType.VideoAndMetadata ||
                streamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                Regex metadataMediaRegex = new Regex("m\\s?=\\s?audio");
                mediaLine = metadataMediaRegex.Match(sdpText);
                // The text is shortened twice here, first after the matched media line and then
                // after the next "m=". The port, track and control searches below read from what
                // remains.
                sdpText = TextParser.ExtractBetweenChars(sdpText, mediaLine.Value, new char[] { ' ' }, new char[0]);
                sdpText = TextParser.ExtractBetweenChars(sdpText, "m=", new char[] { ' ' }, new char[0]);
                metadataPortStr = TextParser.ExtractBetweenChars(sdpText, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                // As with audio, `HasMetadata` is true only when a port was found.
                if (!string.IsNullOrEmpty(metadataPortStr))
                {
                    metadataStreamPort = Int32.Parse(metadataPortStr);
                    if (useTrackNames)
                    {
                        metadataTrack = "track" + TextParser.ExtractBetweenChars(sdpText, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                    }
                    metadataControlUrl = TextParser.ExtractBetweenChars(sdpText, "control", new char[] { ':' }, new char[] { '%' });
                    if (!metadataControlUrl.Contains("rtsp"))
                    {
                        metadataControlUrl = "";
                    }
                    streamState.HasMetadata = true;
                }
                else
                {
                    streamState.HasMetadata = false;
                    StreamHelpers.Logger.Write("The RTP message does not have information for metadata.Perhaps the device does not support metadata.");
                }
            }

            // A video-only request clears both flags, whatever values the reset left.
            if (streamType == RtspStreamType.VideoOnly)
            {
                streamState.HasAudio = false;
                streamState.HasMetadata = false;
            }

            // The four branches cover every flag combination, so `activeStreamType` is always set
            // here. Example: a VideoAndAudio request whose SDP lacks an audio port ends as
            // VideoOnly.
            if (streamState.HasMetadata && streamState.HasAudio)
            {
                activeStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else if (streamState.HasMetadata && !streamState.HasAudio)
            {
                activeStreamType = RtspStreamType.VideoAndMetadata;
            }
            else if (!streamState.HasMetadata && streamState.HasAudio)
            {
                activeStreamType = RtspStreamType.VideoAndAudio;
            }
            else if (!streamState.HasMetadata && !streamState.HasAudio)
            {
                activeStreamType = RtspStreamType.VideoOnly;
            }
            return true;
        }

        /// <summary>
        /// Parses the setup response. A missing timeout becomes 15. The session id runs from ':' to
        /// ';' or a line end, so "Session: 1234;timeout=60" stops the id before ";timeout".
        /// </summary>
        public override bool ParseSessionHeaders(string responceStr, bool multiCastEnable)
        {
            string tmpString = TextParser.ExtractBetweenChars(responceStr, "timeout", new char[] { '=' }, new char[0]);
            if (string.IsNullOrEmpty(tmpString))
            {
                timeout_ = 15;
            }
            else
            {
                timeout_ = Int32.Parse(tmpString);
            }
            serviceIdV_ = TextParser.ExtractBetweenChars(responceStr, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(serviceIdV_))
            {
                return false;
            }

            // The interleave pair is read from "interleaved=a-b", or from "client_port=a-b" when
            // interleaved is absent. Both ends must be found, or the method returns false after
            // `timeout_` and `serviceIdV_` have already been set.
            interleaved = TextParser.ExtractBetweenChars(responceStr, "interleaved", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(interleaved))
            {
                interleaved = TextParser.ExtractBetweenChars(responceStr, "client_port", new char[] { '=' }, new char[] { '-' });
                if (string.IsNullOrEmpty(interleaved))
                {
                    return false;
                }
            }
            interleavedEnd = TextParser.ExtractBetweenChars(responceStr, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(interleavedEnd))
            {
                interleavedEnd = TextParser.ExtractBetweenChars(responceStr, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(interleavedEnd))
                {
                    return false;
                }
            }

            // The client and server port pairs are optional. A missing one leaves its field as it
            // was.
            tmpString = TextParser.ExtractBetweenChars(responceStr, "client_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(tmpString))
            {
                clientVideoPortBegin = Int32.Parse(tmpString);
            }
            tmpString = TextParser.ExtractBetweenChars(responceStr, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(tmpString))
            {
                clientVideoPortEnd = Int32.Parse(tmpString);
            }
            tmpString = TextParser.ExtractBetweenChars(responceStr, "server_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(tmpString))
            {
                serverVideoPortBegin = Int32.Parse(tmpString);
            }
            tmpString = TextParser.ExtractBetweenChars(responceStr, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(tmpString))
            {
                serverVideoPortEnd = Int32.Parse(tmpString);
            }
            return true;

        }

        /// <summary>
        /// Uses the same interleaved-then-client_port fallback as `ParseSessionHeaders`, but fills
        /// the audio fields. Here too, both ends are required.
        /// </summary>
        public override bool ParseAudioTransport(string responceStr, bool multiCastEnable)
        {
            audioInterleaved = TextParser.ExtractBetweenChars(responceStr, "interleaved", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(audioInterleaved))
            {
                audioInterleaved = TextParser.ExtractBetweenChars(responceStr, "client_port", new char[] { '=' }, new char[] { '-' });
                if (string.IsNullOrEmpty(audioInterleaved))
                {
                    return false;
                }
            }
            audioInterleavedEnd = TextParser.ExtractBetweenChars(responceStr, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(audioInterleavedEnd))
            {
                audioInterleavedEnd = TextParser.ExtractBetweenChars(responceStr, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(audioInterleavedEnd))
                {
                    return false;
                }
            }
            string tmpString = TextParser.ExtractBetweenChars(responceStr, "client_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(tmpString))
            {
                clientAudioPortBegin = Int32.Parse(tmpString);
            }
            tmpString = TextParser.ExtractBetweenChars(responceStr, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(tmpString))
            {
                clientAudioPortEnd = Int32.Parse(tmpString);
            }
            tmpString = TextParser.ExtractBetweenChars(responceStr, "server_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(tmpString))
            {
                serverAudioPortBegin = Int32.Parse(tmpString);
            }
            tmpString = TextParser.ExtractBetweenChars(responceStr, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(tmpString))
            {
                serverAudioPortEnd = Int32.Parse(tmpString);
            }
            return true;
        }

        /// <summary>
        /// Only the metadata interleave pair is read; no port fields are set here.
        /// </summary>
        public override bool ParseMetadataPorts(string responceStr, bool multiCastEnable)
        {
            metadataInterleaved = TextParser.ExtractBetweenChars(responceStr, "interleaved", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(metadataInterleaved))
            {
                metadataInterleaved = TextParser.ExtractBetweenChars(responceStr, "client_port", new char[] { '=' }, new char[] { '-' });
                if (string.IsNullOrEmpty(metadataInterleaved))
                {
                    return false;
                }
            }
            metadataInterleavedEnd = TextParser.ExtractBetweenChars(responceStr, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(metadataInterleavedEnd))
            {
                metadataInterleavedEnd = TextParser.ExtractBetweenChars(responceStr, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(metadataInterleavedEnd))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Video packets start with the 4-byte signature 00 00 01 B2. At least 44 bytes are needed,
    /// which is the larger of the two header lengths this class uses.
    /// </summary>
    public class ActiVideoHeader : CustomHeaderBase
    {
        public B2type VideoCodec;

        public byte ChannelId;

        public override int MinRecievedBytes
        {
            get
            {
                return 44;
            }
        }

        public override byte[] Signature
        {
            get
            {
                return new byte[] { 0, 0, 1, 0xb2 };
            }
        }

        public override bool IsCorrect()
        {
            // A length field smaller than the amount subtracted below gives a negative payload,
            // and the packet is rejected.
            return PayloadLength >= 0;
        }

        protected override void _Initialize(byte[] data, int offset)
        {
            // Byte 4 after the signature start selects the codec, and byte 5 is the channel.
            VideoCodec = (B2type)data[offset + 4];
            ChannelId = data[offset + 5];

            if (VideoCodec == B2type.H264 || VideoCodec == B2type.MJPEG || VideoCodec == B2type.MPEG4_Part2)
            {

                // Bytes 8–11 form a little-endian 32-bit value. H264, MJPEG and MPEG4 Part 2
                // subtract 32 and use a 44-byte header. Other codecs subtract 16 and use a 28-byte
                // header. Either way, the packet length is the field plus 12. Example: bytes
                // 0x20,0x01,0,0 = 288 give H264 payload 256 and packet 300.
                PayloadLength = ((int)data[offset + 11] << 24 | (int)data[offset + 10] << 16
                                 | (int)data[offset + 9] << 8 | (int)data[offset + 8]) - 32;

                HeaderLength = 44;
                PacketLength = HeaderLength + PayloadLength;

            }
            else
            {
                PayloadLength = ((int)data[offset + 11] << 24 | (int)data[offset + 10] << 16
                                 | (int)data[offset + 9] << 8 | (int)data[offset + 8]) - 16;
                HeaderLength = 28;
                PacketLength = HeaderLength + PayloadLength;
            }
        }
    }
    /// <summary>
    /// Turns digital-input status text into port states for the base helper.
    /// </summary>
    public class AlarmDigitalInputsParser : DigitalInputsHelperBase<string>
    {
        public AlarmDigitalInputsParser(Action<int, int> onDigitalInputChanged)
      : base(onDigitalInputChanged)
        { }
        protected override void _ProcessDigitalInputsData(string responseStr)
        {
            // Each "DI=n;level=d" in the text becomes one port state; text with no match adds
            // nothing. The level is a single digit. Input numbers in the text start at 1 and are
            // stored from 0. Example: "DI=2;level=1" gives port 1 at level 1.
            foreach (Match match in Regex.Matches(responseStr, @"DI=(?<input>\d+);level=(?<level>\d)"))
            {
                var input = int.Parse(match.Groups["input"].Value);
                var signalLevel = int.Parse(match.Groups["level"].Value);
                AddCurrentDigitalInput(new Gardalor.IpDevices.IO.DigitalPort(input - 1, signalLevel));
            }
        }
    }
}
