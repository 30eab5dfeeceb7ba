/*
 * Parses an RTSP session description and then reads RTP data carried over TCP-interleaved framing,
 * handing each payload to a per-channel callback. RtspStreamSession2 runs each base-class check
 * first and then passes the SDP text, the SETUP reply and the PLAY reply to its settings object.
 * The stream type, codec numbers and local port fields that this fills in decide which channels
 * StartReceiving builds. StartReceiving then blocks inside InterleavedStreamReader.ReceiveLoop,
 * which splits '$' blocks, checks sequence continuity per channel and sends periodic keep-alives.
 * SimpleRtspClientBase routes depacketizer output to the dispatcher, and MediaHeader decodes a
 * length-prefixed named header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Deprecated;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using SdpParser = StreamHelpers.SdpParser;
using Logger = StreamHelpers.Logger;
using ByteSearch = StreamHelpers.ByteSearch;
using IntervalTimer = StreamHelpers.IntervalTimer;
using FrameDispatcher = StreamHelpers.FrameDispatcher;

namespace CameraStreaming
{
    /// <summary>
    /// Fills the description fields from SDP text: base address, control values, video and audio
    /// payload type numbers, an optional binary decoder config and a small audio codec descriptor
    /// (ASDP).
    /// </summary>
    public class SdpDescriptionParser : RtspDescriptionBase
    {
        /// <summary>
        /// Decoder config bytes decoded from the hex "config=" value. When set, it is at least 29
        /// bytes long, zero-padded past the decoded pairs.
        /// </summary>
        public byte[] Mpeg4Config;

        /// <summary>
        /// Returns false when no video RTP/AVP payload number is found, or when a config value is
        /// required but missing. int.Parse throws FormatException if the extracted payload text is
        /// not numeric.
        /// </summary>
        public override bool ParseSdp(String sdpMessage, bool withAudio)
        {
            String tempString = (String)sdpMessage.Clone();
            // CR and LF are both turned into '%' so every line end works as a one-character
            // delimiter for the extractions below. A CRLF becomes "%%".
            tempString = tempString.Replace("\r", "%");
            tempString = tempString.Replace("\n", "%");

            //Get basic information
            String codecIndexString;
            String audioCodecIndexString;

            var contentBase = TextParser.ExtractBetweenChars(tempString, "Content-Base", new[] { ':', ' ' }, new[] { '%' }).Trim();
            // Only a non-empty Content-Base replaces BaseAddress; otherwise the address set before
            // parsing stays.
            if (!string.IsNullOrEmpty(contentBase))
            {
                BaseAddress = contentBase;
            }

            // Match MAIN codec
            // Example: "m = video 0 RTP/AVP 96"
            var mediaFormat = new Regex(@"m\s?=\s?video");
            // The pattern allows one optional space on each side of '=', so it matches both
            // "m=video" and "m = video".
            Match matchMediaFormat = mediaFormat.Match(tempString);

            // Trim media format string
            tempString = TextParser.ExtractBetweenChars(tempString, matchMediaFormat.Value, new[] { ' ' }, new char[0]);

            // Reads the token delimited by spaces after "0", as in the port field of "m=video 0
            // RTP/AVP 96".
            ControlPath = TextParser.ExtractBetweenChars(tempString, "0", new[] { ' ' }, new[] { ' ' });

            // matching VIDEO CODEC
            codecIndexString = TextParser.ExtractBetweenChars(tempString, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
            // For "m=video 0 RTP/AVP 96", the payload number read here is "96", which becomes
            // serverVideoParameterCodec. An empty result ends parsing with false.
            if (!string.IsNullOrEmpty(codecIndexString))
            {
                serverVideoParameterCodec = int.Parse(codecIndexString);
            }
            else
            {
                return false;
            }

            // Matching TRACK NAME for video
            if (withTrackNames) trackNameMain = "track" + TextParser.ExtractBetweenChars(tempString, "trac", new[] { 'k' }, new[] { '%', '?' });


            // Matching VIDEO CONTROL parameter file
            controlMain = TextParser.ExtractBetweenChars(tempString, "control", new[] { ':' }, new[] { '%' });
			// Keeps the control value only when it contains "rtsp" (an absolute URL); relative
			// control values are cleared to empty.
			controlMain = controlMain.Contains("rtsp")?controlMain:"";
            // Matching decoder config header
            if (getSpsPpsPicture)
            {
                // The value ends at the first of ; % . , space or tab, so "config=1410;..." yields
                // "1410".
                var configParam = TextParser.ExtractBetweenChars(tempString, "config", new[] { '=' }, new[] { ';', '%', '.', ',', ' ', '\t' });
                if (configParam == String.Empty)
                {
                    return false;
                }
                // Upper-casing lets lowercase hex digits hit the A–F cases. Any non-hex character
                // falls to default and leaves a 0 nibble.
                configParam = configParam.ToUpper();
                var ll = new byte[configParam.Length];
                for (int i = 0; i < configParam.Length; i++)
                {
                    switch (configParam.Substring(i, 1))
                    {
                        case "0":
                            ll[i] = 0;
                            break;
                        case "1":
                            ll[i] = 1;
                            break;
                        case "2":
                            ll[i] = 2;
                            break;
                        case "3":
                            ll[i] = 3;
                            break;
                        case "4":
                            ll[i] = 4;
                            break;
                        case "5":
                            ll[i] = 5;
                            break;
                        case "6":
                            ll[i] = 6;
                            break;
                        case "7":
                            ll[i] = 7;
                            break;
                        case "8":
                            ll[i] = 8;
                            break;
                        case "9":
                            ll[i] = 9;
                            break;
                        case "A":
                            ll[i] = 10;
                            break;
                        case "B":
                            ll[i] = 11;
                            break;
                        case "C":
                            ll[i] = 12;
                            break;
                        case "D":
                            ll[i] = 13;
                            break;
                        case "E":
                            ll[i] = 14;
                            break;
                        case "F":
                            ll[i] = 15;
                            break;
                        default:
                            break;
                    }
                }

                // Pairs of nibbles form bytes, high nibble first. "1410" gives ll = {1,4,1,0} and
                // then gg[0]=0x14, gg[1]=0x10, with the remaining 27 bytes left at 0. With an odd
                // digit count the last nibble is dropped by the integer division.
                var gg = new byte[Math.Max(29, ll.Length / 2)];
                for (int i = 0; i < Math.Min(ll.Length / 2, gg.Length); i++)
                {
                    gg[i] = (byte)(ll[i * 2] * 0x10 + ll[i * 2 + 1]);
                }
                Mpeg4Config = gg;
            }

            // Audio is parsed only when the requested stream type includes audio; otherwise the
            // result is always VideoOnly.
            if (requestedStreamType == RtspStreamType.AudioOnly || requestedStreamType == RtspStreamType.VideoAndAudio)
            {

                // AUDIO

                // Match AUDIO codec 
                // Example: "m = audio 0 RTP/AVP 8"
                var audiomediaFormat = new Regex(@"m\s?=\s?audio");
                // The audio "m=audio" line is searched only in the text left after the video
                // narrowing above.
                matchMediaFormat = audiomediaFormat.Match(tempString);

                // Trim media format string
                tempString = TextParser.ExtractBetweenChars(tempString, matchMediaFormat.Value, new[] { ' ' }, new char[0]);

                // Matching AUDIO CODEC
                audioCodecIndexString = TextParser.ExtractBetweenChars(tempString, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audioCodecIndexString))
                {
                    serverAudioParameterCodec = int.Parse(audioCodecIndexString);

                    if (withTrackNames) trackNameAudio = "track" + TextParser.ExtractBetweenChars(tempString, "trac", new[] { 'k' }, new[] { '%', '?' });

                    controlAudio = TextParser.ExtractBetweenChars(tempString, "control", new[] { ':' }, new[] { '%' });
					controlAudio = controlAudio.Contains("rtsp")?controlAudio:"";

                    // Во всех случаях ищем значение "rtpmap" - описание кодека для rtp потока.
                    tempString = tempString.ToLower();
                    string rtpmap = TextParser.ExtractBetweenChars(tempString, "rtpmap", new[] { ' ' }, new[] { '/' });

                    // ASDP layout: a 4-byte little-endian int (BinaryWriter) holding the codec
                    // name's character count, then the name's UTF-8 bytes, then, for MPEG-4 and
                    // G.726 only, an extra string with no length prefix that runs to the end of
                    // the array.
                    MemoryStream str = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(str);

                    string mime_type_str = string.Empty;

                    if (rtpmap.Contains("mpeg")) // a=rtpmap:97 mpeg4-generic/16000/1
                    {
                        mime_type_str = EncodingFormats.audio_mpeg4_generic.ToString();

                        // For "...;mode=AAC-hbr;..." the text after "mode" up to the next '%' is
                        // appended. After lower-casing, that includes the rest of the fmtp line.
                        string mode = TextParser.ExtractBetweenChars(tempString, "mode", new[] { ';' }, new[] { '%' });
                        bw.Write(mime_type_str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(mime_type_str));
                        bw.Write(Encoding.UTF8.GetBytes(mode)); // a=fmtp:97 profile-level-id=1;mode=AAC-hbr;sizelength=13;indexlength=3;indexdeltalength=3;config=1410
                    }
                    else if (rtpmap.Contains("726")) // a=rtpmap:8 G726-32/8000/1
                    {
                        mime_type_str = EncodingFormats.audio_G726.ToString();
                        // For "a=rtpmap:8 g726-32/8000/1" the text between '-' and '/' gives
                        // bitrate "32".
                        string bitrate = TextParser.ExtractBetweenChars(tempString, "726", new[] { '-' }, new[] { '/' });
                        bw.Write(mime_type_str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(mime_type_str));
                        bw.Write(Encoding.UTF8.GetBytes(bitrate)); // a=rtpmap:8 G726-32/8000/1
                    }
                    else if (rtpmap.Contains("amr"))
                    {
                        mime_type_str = EncodingFormats.audio_AMR_WB.ToString();
                        bw.Write(mime_type_str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(mime_type_str));
                    }
                    else if (rtpmap.Contains("l16"))
                    {
                        mime_type_str = "l16";
                        bw.Write(mime_type_str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(mime_type_str));
                    }

                    else
                    {
                        mime_type_str = EncodingFormats.default_audio_decoder.ToString();
                        bw.Write(mime_type_str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(mime_type_str));

                    }



                    // Copies the whole writer output into ASDP; the stream position is reset first
                    // so Read starts at byte 0.
                    ASDP = new byte[(int)str.Length];
                    str.Seek(0L, SeekOrigin.Begin);
                    str.Read(ASDP, 0, (int)str.Length);

                    bw.Close();
                    str.Close();

                    // Set to VideoAndAudio whenever an audio payload number is found, even if
                    // AudioOnly was requested.
                    streamType = RtspStreamType.VideoAndAudio;
                }
                else
                {
                    // Without an audio RTP/AVP number, the session falls back to video only and
                    // still returns true.
                    streamType = RtspStreamType.VideoOnly;
                    Logger.Trace("The RTP message does not have information for the audio set.Perhaps the device does not support the sound.");
                }

            }
            else
            {
                streamType = RtspStreamType.VideoOnly;
            }
            return true;
        }
    }

    /// <summary>
    /// RTSP session that adds SDP, SETUP and PLAY reply handling on top of the base session's own
    /// checks. Each override returns false as soon as the base check fails.
    /// </summary>
    public class RtspStreamSession2 : RtspUdpSession
    {
        public RtspStreamSession2(string devName, string devSn, RtspStreamType streamType, string rtspServer, int rtspServerPort, String rtspRequestFilename, bool useNat, bool useRtcpSynch, bool forceStrictSequence, bool useSpsPictures, bool withTrackNames, bool getSpsPpsPicture, bool android)
            : base(devName, devSn, streamType, rtspServer, rtspServerPort, rtspRequestFilename, useNat, useRtcpSynch, forceStrictSequence, useSpsPictures, withTrackNames, getSpsPpsPicture, android)
        {

            // Copies the constructor options into a fresh settings object. Authentication starts
            // disabled.
            sdpInformation = new RtspSessionSettings();
            sdpInformation.needAuthenification = false;
            sdpInformation.deviceName = devName;
            sdpInformation.deviceSerial = devSn;
            sdpInformation.useRtcpSynch = useRtcpSynch;
            sdpInformation.useSpsPictures = useSpsPictures;
            sdpInformation.getSpsPpsPicture = getSpsPpsPicture;
            sdpInformation.requestedStreamType = streamType;
            sdpInformation.forceStrictSequence = forceStrictSequence;
            sdpInformation.withTrackNames = withTrackNames;

            // Default RTSP URL built from host, port and request name. This is the address later
            // used in GET_PARAMETER keep-alives unless parsing replaces it.
            sdpInformation.BaseAddress = $"rtsp://{rtspServer}:{rtspServerPort}{rtspRequestName}";
        }

        protected override bool ValidateRtspUrl(String receivedString)
        {
            if (!base.ValidateRtspUrl(receivedString))
            {
                return false;
            }
            return true;
        }

        protected override bool ValidateVideoTrack(String sdpMessage)
        {
            if (!base.ValidateVideoTrack(sdpMessage))
            {
                return false;
            }

            // SDP parsing runs only after the base accepts the description. The false argument is
            // the withAudio flag.
            return sdpInformation.ParseSdp(sdpMessage, false); // no audio
        }

        protected override bool HandleSetupRequestResult(string receivedString)
        {
            if (!base.HandleSetupRequestResult(receivedString))
            {
                return false;
            }
            return sdpInformation.HandleSetupRequestResult(receivedString, false);
        }

        protected override bool ValidateMetadataTrack(string receivedString)
        {
            if (!base.ValidateMetadataTrack(receivedString))
            {
                return false;
            }
            // The metadata-track step is where the PLAY reply is handed to the settings object.
            return sdpInformation.HandlePlayRequestResult(receivedString, false);
        }


        /// <summary>
        /// Blocks the caller until the receive loop ends by cancellation, by an early return or by
        /// an exception.
        /// </summary>
        public override void StartReceiving(Action<byte[], bool> handleNewVideoFrame, Action<byte[], bool> handleNewAudioFrame, Action<byte[]> handleEncryptVideoOrAudio, CancellationToken cancellationToken)
        {
            var listMediaStreamInfo = new List<RtpChannel2>();

            if (sdpInformation.streamType == RtspStreamType.VideoAndAudio ||
                sdpInformation.streamType == RtspStreamType.VideoOnly)
            {
                // Convert.ToByte throws OverflowException for values outside 0–255, so these port
                // fields must hold small numbers here. Video frames go to handleNewVideoFrame.
                RtpChannel2 vsi = new RtpChannel2(Convert.ToByte(sdpInformation.VideoRtcpListeningLocalPort), Convert.ToByte(sdpInformation.VideoAnswerRtpListeningLocalPort), sdpInformation.serverVideoParameterCodec, null, false, handleNewVideoFrame, handleEncryptVideoOrAudio);
                listMediaStreamInfo.Add(vsi);
            }

            if (sdpInformation.streamType == RtspStreamType.VideoAndAudio ||
                sdpInformation.streamType == RtspStreamType.AudioOnly)
            {
                RtpChannel2 asi = new RtpChannel2(Convert.ToByte(sdpInformation.AudioRtcpListeningLocalPort), Convert.ToByte(sdpInformation.AudioAnswerRtpListeningLocalPort), sdpInformation.serverAudioParameterCodec, null, false, handleNewAudioFrame, handleEncryptVideoOrAudio);
                listMediaStreamInfo.Add(asi);
            }

            // With no channel (for example, a stream type matching neither case) nothing is read
            // and an exception is thrown instead.
            if (listMediaStreamInfo.Count > 0)
            {
                // The same provider stream is requested for both data and RTCP, so keep-alives are
                // written to the connection that carries the media.
                InterleavedStreamReader dataReciever = new InterleavedStreamReader(UdpStreamProvider.GetStream(), UdpStreamProvider.GetStream(), listMediaStreamInfo, sdpInformation);
                dataReciever.ReceiveLoop(cancellationToken);
            }
            else
            {
                throw new ApplicationException("Failed to start receiving data on RTSP");
            }
        }

    }

    /// <summary>
    /// Reads '$'-framed interleaved blocks from a stream and dispatches each payload to the channel
    /// whose id and payload type match. Per-channel sequence state is kept on the RtpChannel2
    /// objects.
    /// </summary>
    public class InterleavedStreamReader
    {
        /// <summary>
        /// Reads never ask for more than BufferSize bytes, while the buffer is twice that size. A
        /// 16-bit block length (at most 65535) always fits after compaction.
        /// </summary>
        private const int BufferSize = 102400;

        private Stream TcpNetworkStream;
        private Stream RTCPStream;
        private List<RtpChannel2> IncomingStreams;

        private ReceiverSettings sdpInformation;

        public InterleavedStreamReader(Stream tcpNetworkStream, Stream rtcpstream, List<RtpChannel2> incomingStreams, ReceiverSettings sdpInformation)
        {
            this.TcpNetworkStream = tcpNetworkStream;
            this.RTCPStream = rtcpstream;
            this.IncomingStreams = incomingStreams;

            this.sdpInformation = sdpInformation;
        }

        /// <summary>
        /// Loop condition: Read runs before the cancellation check, so cancellation is only noticed
        /// after a read returns data. A read of 0 ends the loop and leads to the exception at the
        /// end.
        /// </summary>
        public void ReceiveLoop(CancellationToken cancellationToken)
        {

            UInt32 lastRtcpTimestamp = 0;
            Int32 keepAliveTokenBase = -1034301696;
            // The token changes only with the current second (0–59), so at most 60 distinct values
            // occur.
            UInt32 uniqueKeepAliveToken = (UInt32)(keepAliveTokenBase + DateTime.Now.Second);
            // Interleaved header for outgoing RTCP: '$', channel 1, then a big-endian 16-bit
            // length of 0x0034 (52). The RR and SDES packets are appended after it.
            byte[] rtcp_packet = new byte[4] { 0x24, 0x01, 0x00, 52 };

            byte[] rrPacket = RtcpPacketBuilder.CreatePacketOfTypeReceive(0, uniqueKeepAliveToken, 0, 0, 0, 0, 0, 0);
            // SDES packet carrying this machine's host name.
            byte[] sdesPacket = RtcpNameBuilder.CreatePacketOfTypeSdesForReceive(0, 1, 10, Dns.GetHostName());

            rtcp_packet = rtcp_packet.Concat(rrPacket).ToArray();
            rtcp_packet = rtcp_packet.Concat(sdesPacket).ToArray();

            int? lastTimeSendingRtcp_ms = null;

            int dataBlocksize = 0;
            int frameOffset = 0;

            ushort Sequencce = 0;
            ushort Framebuffer = 0;
            byte ChannelId = 0xff;

            // Each block is parsed as '$', channel byte, big-endian 16-bit length, then payload.
            // Bytes 24 00 05 DC give channel 0 and a length of 1500.
            byte[] buffer = new byte[BufferSize * 2];

            bool ForceStrictSequence = true;
            uint LastHash = 0;

            int bytesRead;

            while ((bytesRead = TcpNetworkStream.Read(buffer, 0, BufferSize)) > 0 && !cancellationToken.IsCancellationRequested)
            {
                frameOffset = 0;
                while (frameOffset < bytesRead)
                {
                    // Fewer than 4 bytes cannot hold a header. The tail moves to the buffer start,
                    // more data is appended, and parsing restarts at offset 0. This guarantees the
                    // +1..+3 indexes below are in range.
                    if (bytesRead - frameOffset < 4)
                    {
                        var memcpysz = bytesRead - frameOffset;
                        Buffer.BlockCopy(buffer, frameOffset, buffer, 0, memcpysz);
                        frameOffset = 0;
                        bytesRead = memcpysz;

                        var read_more = TcpNetworkStream.Read(buffer, bytesRead, BufferSize - bytesRead);
                        if (read_more <= 0)
                        {
                            // A closed or failed read in the middle of a header is fatal.
                            throw new Exception("Error reading from socket 1");
                        }
                        bytesRead += read_more;
                        continue;
                    }

                    if (buffer[frameOffset] == 0x24)
                    {
                        frameOffset++;
                        ChannelId = buffer[frameOffset];
                        var recognize = false;
                        // A channel is recognized if any configured stream has that id; blocks on
                        // unknown channels are skipped whole at the end.
                        foreach (var eachStream in IncomingStreams)
                        {
                            if (eachStream.Ceid == ChannelId)
                            {
                                recognize = true;
                                break;
                            }
                        }
                        dataBlocksize = buffer[frameOffset + 1] << 8 | buffer[frameOffset + 2];
                        frameOffset += 3;
                        // Keeps compacting and reading until the whole payload sits after
                        // frameOffset. frameOffset is 0 after the first pass, so the payload
                        // always starts at the buffer start in that case.
                        while (bytesRead - frameOffset < dataBlocksize)
                        {
                            var memcpysz = bytesRead - frameOffset;
                            Buffer.BlockCopy(buffer, frameOffset, buffer, 0, memcpysz);
                            frameOffset = 0;
                            bytesRead = memcpysz;
                            var read_more = TcpNetworkStream.Read(buffer, bytesRead, BufferSize - bytesRead);
                            if (read_more <= 0)
                            {
                                throw new Exception("Error reading from socket 2");
                            }
                            bytesRead += read_more;
                        }
                        if (recognize)
                        {
                            var Wrap = new InterleavedPacket2(buffer, frameOffset, dataBlocksize);
                            // Every recognized packet updates the timestamp later copied into RTCP
                            // keep-alives.
                            lastRtcpTimestamp = Wrap.Timestamp;
                            // With strict sequencing enabled, a change of packet hash on the video
                            // payload type forces the marker on. A new hash therefore starts a new
                            // frame. A LastHash of 0 counts as "not yet set".
                            if (sdpInformation.forceStrictSequence)
                            {
                                if (LastHash == 0)
                                {
                                    LastHash = Wrap.Hash;
                                }
                                else if (LastHash != Wrap.Hash && sdpInformation.serverVideoParameterCodec == Wrap.PayloadType)
                                {
                                    Wrap.Marker = true;
                                    LastHash = Wrap.Hash;
                                }
                            }
                            // Dispatch needs both the channel id and the payload type to match a
                            // configured stream; otherwise the block is skipped.
                            var stage = false;
                            foreach (var eachStream in IncomingStreams)
                            {
                                if (eachStream.Ceid == ChannelId && eachStream.PayloadType == Wrap.PayloadType)
                                {
                                    stage = true;
                                    break;
                                }
                            }
                            if (stage)
                            {
                                Sequencce = Wrap.SequenceNumber;
                                foreach (var eachStream in IncomingStreams)
                                {
                                    if (eachStream.Ceid == ChannelId && eachStream.PayloadType == Wrap.PayloadType)
                                    {
                                        Framebuffer = eachStream.Sequencce;
                                        ForceStrictSequence = eachStream.ForceStrictSequence;
                                        break;
                                    }
                                }
                                // Accepts the packet if its number is exactly one past the
                                // stream's last number, with ushort wrap (last 65535, new 0 gives
                                // 1). It is also accepted when the stream's flag is set, which
                                // happens after a marker packet, so the first packet of a new
                                // frame passes despite a gap.
                                if (unchecked((ushort)(Sequencce - Framebuffer)) == 1 | ForceStrictSequence == true)
                                {
                                    foreach (var eachStream in IncomingStreams)
                                    {
                                        if (eachStream.Ceid == ChannelId && eachStream.PayloadType == Wrap.PayloadType)
                                        {
                                            byte[] frameData = null;
                                            // The stream's prefix bytes are prepended when the
                                            // channel does not use the buffer at all, or when it
                                            // does and this packet starts a new frame (flag set).
                                            // Otherwise the payload alone is copied.
                                            if (eachStream.FrameBufferForHighlight != null &&
                                                (eachStream.UseBufferForThatChannel != false && ForceStrictSequence == true ||
                                                eachStream.UseBufferForThatChannel == false))
                                            {
                                                frameData = new byte[Wrap.Size + eachStream.FrameBufferForHighlight.Length];
                                                Buffer.BlockCopy(eachStream.FrameBufferForHighlight, 0, frameData, 0, eachStream.FrameBufferForHighlight.Length);
                                                Buffer.BlockCopy(Wrap.SourceBuffer, Wrap.dataOffset, frameData, eachStream.FrameBufferForHighlight.Length, Wrap.Size);
                                            }
                                            else
                                            {
                                                frameData = new byte[Wrap.Size];
                                                Buffer.BlockCopy(Wrap.SourceBuffer, Wrap.dataOffset, frameData, 0, Wrap.Size);
                                            }

                                            // Empty payloads are not delivered, but the
                                            // encrypted-payload callback below still runs.
                                            if (frameData != null && frameData.Length > 0 && eachStream.HandleNewFrame != null)
                                            {
                                                eachStream.HandleNewFrame(frameData, Wrap.Marker);
                                            }

                                            // Packets with an encrypted payload also pass their
                                            // Sequences to the stream's encrypted callback.
                                            if (Wrap.HasEncryptedPayload)
                                            {
                                                eachStream.EncyptedFunction(Wrap.Sequences);
                                            }
                                            break;
                                        }
                                    }

                                }
                                else
                                {
                                    // On a sequence gap the handler receives null with the marker,
                                    // so the consumer can drop the partial frame.
                                    foreach (var eachStream in IncomingStreams)
                                    {
                                        if (eachStream.Ceid == ChannelId && eachStream.PayloadType == Wrap.PayloadType)
                                        {
                                            if (eachStream.HandleNewFrame != null)
                                                eachStream.HandleNewFrame(null, Wrap.Marker);
                                            if (Wrap.HasEncryptedPayload)
                                            {
                                                eachStream.EncyptedFunction(Wrap.Sequences);
                                            }
                                            break;
                                        }
                                    }
                                }
                                // The stream's last sequence is always updated, even after a gap.
                                // Its flag is true only if this packet carried the marker, which
                                // lets the next packet through regardless of numbering.
                                foreach (var eachStream in IncomingStreams)
                                {
                                    if (eachStream.Ceid == ChannelId && eachStream.PayloadType == Wrap.PayloadType)
                                    {
                                        eachStream.Sequencce = Sequencce;
                                        eachStream.ForceStrictSequence = false;
                                        if (Wrap.Marker)
                                        {
                                            eachStream.ForceStrictSequence = true; break;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        // Moves past the payload whether it was dispatched or skipped.
                        frameOffset += dataBlocksize;
                        continue;
                    }
                    else if (buffer[frameOffset] == 0x52 &&
                             buffer[frameOffset + 1] == 0x54 &&
                             buffer[frameOffset + 2] == 0x53 &&
                             buffer[frameOffset + 3] == 0x50)
                    {
                        var tryStep = ByteSearch.IndexOfOverflowSafe(buffer, new byte[] { 0x24 }, frameOffset, bytesRead - frameOffset);
                        if (tryStep != -1)
                        {
                            frameOffset = tryStep;
                        }
                        else
                        {
                            var found = false;
                            // Without a '$' in the current data, the tail is compacted and more is
                            // read until a '$' appears. If BufferSize bytes build up with none, or
                            // a read fails, an exception is thrown.
                            while (bytesRead - frameOffset < BufferSize)
                            {
                                var memcpysz = bytesRead - frameOffset;
                                Buffer.BlockCopy(buffer, frameOffset, buffer, 0, memcpysz);
                                frameOffset = 0;
                                bytesRead = memcpysz;
                                var read_more = TcpNetworkStream.Read(buffer, bytesRead, BufferSize - bytesRead);
                                if (read_more <= 0)
                                {
                                    throw new Exception("Foot reading error 4");
                                }
                                bytesRead += read_more;
                                tryStep = ByteSearch.IndexOfOverflowSafe(buffer, new byte[] { 0x24 }, frameOffset, bytesRead - frameOffset);
                                if (tryStep != -1)
                                {
                                    frameOffset = tryStep;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                throw new Exception("The next RTP package is not found.");
                            }
                        }
                    }
                    else
                    {
                        // Any other leading byte is treated as noise: parsing resyncs at the next
                        // '$' in the buffered data, or throws if there is none.
                        var tryStep = ByteSearch.IndexOfOverflowSafe(buffer, new byte[] { 0x24 }, frameOffset, bytesRead - frameOffset);
                        if (tryStep != -1)
                        {
                            frameOffset = tryStep;
                            continue;
                        }
                        else
                        {
                            var capSt = frameOffset - 100 >= 0 ? frameOffset - 100 : frameOffset;
                            var capLe = (capSt + 200) <= buffer.Length ? capSt + 200 : 100;
                            Encoding.ASCII.GetString(buffer, capSt, capLe);
                            throw new Exception("Invalid heading TCP-interleaved package.");
                        }
                    }

                }

                // Keep-alive is checked once per outer read batch, not per packet. The interval
                // setting is multiplied by 1000, so it is in seconds and the timer receives
                // milliseconds.
                if (sdpInformation.useRtcpSynch && IntervalTimer.DoDelayedAction(ref lastTimeSendingRtcp_ms, (double)(sdpInformation.controllingIntervalRtcpSend * 1000), false))
                {
                    if (sdpInformation.useSpsPictures)
                    {
                        // The last RTP timestamp is written big-endian at two fixed offsets of the
                        // prebuilt packet. Offset 8 falls inside the RR part after the 4-byte
                        // interleave header.
                        rtcp_packet[8] = (byte)((lastRtcpTimestamp >> 24) & 0xFF);
                        rtcp_packet[9] = (byte)((lastRtcpTimestamp >> 16) & 0xFF);
                        rtcp_packet[10] = (byte)((lastRtcpTimestamp >> 8) & 0xFF);
                        rtcp_packet[11] = (byte)(lastRtcpTimestamp & 0xFF);

                        rtcp_packet[40] = (byte)((lastRtcpTimestamp >> 24) & 0xFF);
                        rtcp_packet[41] = (byte)((lastRtcpTimestamp >> 16) & 0xFF);
                        rtcp_packet[42] = (byte)((lastRtcpTimestamp >> 8) & 0xFF);
                        rtcp_packet[43] = (byte)(lastRtcpTimestamp & 0xFF);

                        // When authentication is needed, the packet is sent as the UTF-8 bytes of
                        // its Base64 text instead of raw bytes.
                        byte[] rtcpPacketNewType = Encoding.UTF8.GetBytes(Convert.ToBase64String(rtcp_packet));
                        try
                        {
                            // A null stream returns from ReceiveLoop without an exception, ending
                            // reception.
                            if (TcpNetworkStream == null) return;
                            if (sdpInformation.needAuthenification)
                            {
                                RTCPStream.Write(rtcpPacketNewType, 0, rtcpPacketNewType.Length);
                            }
                            else
                            {
                                RTCPStream.Write(rtcp_packet, 0, rtcp_packet.Length);
                            }

                        }
                        catch (Exception ex)
                        {
                            // Send errors are only logged; reception continues.
                            Logger.Error(ex, "Error when sending data Camera via RTCP: \n");
                        }
                    }
                    else
                    {
                        // Without the SPS flag, the keep-alive is an RTSP GET_PARAMETER request.
                        // rtspCSeq++ sends the current CSeq and then advances it, so each request
                        // gets the next number.
                        string msgRtcp = string.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n",
                                                sdpInformation.BaseAddress,
                                                sdpInformation.rtspCSeq++,
                                                sdpInformation.serverSessionIdString,
                                                sdpInformation.base64Authentification
                                                );
                        byte[] msgRtcpBuffer = Encoding.ASCII.GetBytes(msgRtcp);
                        try
                        {
                            if (TcpNetworkStream == null) return;
                            TcpNetworkStream.Write(msgRtcpBuffer, 0, msgRtcpBuffer.Length);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Error when sending data Camera via RTCP: \n");
                        }
                    }
                }
            }
            // Reached when the loop ends. Only a read of 0 or less is an error; a
            // cancellation-only exit returns normally.
            if (bytesRead <= 0)
            {
                throw new Exception("Error reading from socket 3");
            }
        }

    }



    /// <summary>
    /// Dispatcher base that feeds depacketized MPEG-4 frames back into the dispatcher.
    /// </summary>
    public abstract class SimpleRtspClientBase : FrameDispatcher
    {
        protected FrameDepacketizer depacketizer = new FrameDepacketizer();

        public SimpleRtspClientBase(ConnectionParameters cp, SubStreamParameters ssp) : base(cp, ssp)
        {
            // Every frame the depacketizer completes is routed to OnMpeg4Frame.
            depacketizer.HandRequestInfo = OnMpeg4Frame;
        }

        /// <summary>
        /// Each open clears depacketizer state and starts with fresh, distinct current and previous
        /// session ids and zeroed counters, so nothing carries over from an earlier connection.
        /// </summary>
        protected override bool OpenStream(CancellationToken cts)
        {
            depacketizer.Reset();

            currentSession = Guid.NewGuid();
            sessionNameLengthCounterIterator = 0;
            prevSession = Guid.NewGuid();
            encryptedTxtBuffer = 0;
            return true;
        }

        /// <summary>
        /// The frame is passed to Public first and then to the base GetFrame, in that order.
        /// </summary>
        protected void OnMpeg4Frame(RawMPEG4Frame frame)
        {
            Public(frame);
            base.GetFrame(frame);
        }

    }

    /// <summary>
    /// Header layout: 4-byte big-endian payload length, one flags byte, one name-length byte, then
    /// that many UTF-8 name bytes. The header spans 6 + NameLength bytes.
    /// </summary>
    public class MediaHeader
    {
        public int PayloadLength;
        public byte Flags;
        public byte NameLength;
        public string Name;

        public MediaHeader(byte[] src, int offset)
        {
            // Bytes 00 00 01 00 give PayloadLength 256. A first byte of 0x80 or above makes the
            // int negative.
            PayloadLength = src[offset] << 24 | src[offset + 1] << 16 | src[offset + 2] << 8 | src[offset + 3];
            Flags = src[offset + 4];
            NameLength = src[offset + 5];
            // Throws if src does not hold offset + 6 + NameLength bytes.
            Name = Encoding.UTF8.GetString(src, offset + 6, NameLength);
        }
    }
}
