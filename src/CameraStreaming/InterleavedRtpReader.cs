/*
 * Reads RTSP-over-TCP interleaved data from a stream, splits it into '$'-framed packets and passes
 * RTP payloads to the matching StreamChannel callbacks. ReceiveLoop keeps a compacting buffer and
 * skips or resynchronises past bytes that do not start a frame. For each channel it checks
 * sequence continuity against the state stored in that StreamChannel and sends null to the frame
 * callback after a gap. After each outer read it may send a keep-alive: either a prebuilt RTCP
 * receiver report with source description on the RTCP stream, or a GET_PARAMETER request on the
 * data stream. Cancellation ends the loop normally, while end of stream or a failed refill throws.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.IO;

using DevCon.Common;
using MideDor.DevCon.IPc.Basic.RTP.Core;

namespace CameraStreaming
{
    public class InterleavedRtpReader
    {
        /// <summary>
        /// Source of the interleaved frames; GET_PARAMETER keep-alives are also written here.
        /// </summary>
        Stream stream;
        /// <summary>
        /// Target for the RTCP keep-alive packets when the session supports TCP interleaving.
        /// </summary>
        Stream rtcpStream;
        /// <summary>
        /// The list is shared with the caller, and the loop reads and updates each channel's
        /// lastSequence and lastMarker in place.
        /// </summary>
        System.Collections.Generic.List<StreamChannel> channels;
        /// <summary>
        /// Read for track flags, payload types, keep-alive settings and request headers; CSeq is
        /// incremented on each GET_PARAMETER sent.
        /// </summary>
        RtspSessionState4 session;

        public InterleavedRtpReader(Stream stream, Stream rtcpStream, System.Collections.Generic.List<StreamChannel> channels, RtspSessionState4 session)
        {
            this.stream = stream;
            this.rtcpStream = rtcpStream;
            this.channels = channels;
            this.session = session;
        }

        /// <summary>
        /// Blocks the calling thread. The token is checked only after a Read returns data, so a
        /// Read that blocks also delays cancellation.
        /// </summary>
        public void ReceiveLoop(System.Threading.CancellationToken cancellationToken)
        {
            // Updated from every parsed RTP packet on a known channel and written into the
            // keep-alive packet before each send.
            uint remoteSsrc = 0;
            int ssrcBase = -1034301696;
            // The fixed base plus the current second (0 to 59), so localSsrc takes one of only 60
            // values.
            uint localSsrc = (uint)(ssrcBase + DateTime.Now.Second);
            // Interleaved frame header (marker, channel byte and 16-bit length) that precedes the
            // report and description joined below.
            byte[] rtcpPacket = new byte[] { 0x24, 0x01, 0x00, 0x34 };

            // Both blocks are built once while remoteSsrc is still 0; the SSRC bytes are patched
            // at send time.
            byte[] receiverReport = RtcpReceiverReport2.BuildReceiverReport(remoteSsrc,
                localSsrc, 0, 0, 0, 0, 0, 0);
            byte[] sdes = RtcpSourceDescription.BuildSourceDescription(remoteSsrc,
                1, 10, System.Net.Dns.GetHostName()); 

            // The order header, report, description fixes the byte offsets 8 to 11 and 40 to 43
            // patched in the RTCP block.
            rtcpPacket = ByteArrayJoiner.Join(rtcpPacket, receiverReport).ToArray();
            rtcpPacket = ByteArrayJoiner.Join(rtcpPacket, sdes).ToArray();

            int? rtcpTimer = default(int?);
            int payloadLength = 0;
            int position = 0;
            ushort lastSequence = 0;
            // Every Read is capped at 50 * 2048 = 102400 bytes. A frame length is 16-bit (at most
            // 65535), so after leftovers are compacted to the front a whole frame always fits.
            byte[] buffer = new byte[100 * 2048];
            ushort sequence = 0;
            bool lastMarker = true;

            uint lastTimestamp = 0;
            int received = 0;
            // Each outer pass parses every frame in the data read so far; the RTCP block below
            // runs once per pass.
            while ((received = stream.Read(buffer, 0, 50 * 2048)) > 0 && !cancellationToken.IsCancellationRequested)
            {
                position = 0;

                while (true)
                {
                    // Four bytes are needed both for the '$' header and for the four-byte
                    // signature compare below. Leftover bytes move to offset 0 before reading
                    // more, and a closed stream throws.
                    while (received - position < 4)
                    {
                        int remaining = received - position;
                        Buffer.BlockCopy(buffer, position, buffer, 0, remaining);
                        position = 0;
                        received = remaining;

                        int read = stream.Read(buffer, received, 50 * 2048 - received);
                        if (read <= 0)
                        {
                            throw new Exception("Error reading from socket 1");
                        }
                        received += read;
                    }

                    // '$' starts an interleaved frame: one channel byte and a two-byte length
                    // follow.
                    if (buffer[position] == 0x24)
                    {
                        position++;

                        byte channelId = buffer[position];
                        // A frame whose channel byte matches no channelId is skipped by its length
                        // without parsing; rtcpChannelId is not consulted here.
                        bool isKnownChannel = false;
                        for (int i = 0; i < channels.Count; i++)
                        {
                            if (channels[i].channelId == channelId)
                            {
                                isKnownChannel = true;
                                break;
                            }
                        }

                        // Big-endian length; for example, bytes 0x05 0xDC give 1280 + 220 = 1500.
                        payloadLength = (int)(buffer[position + 1]) << 8 | (int)(buffer[position + 2]);
                        // Steps past the channel byte and both length bytes, so position now
                        // points at the RTP packet itself.
                        position += 3;

                        // Compacts and reads until the whole packet is buffered, so RtpPacket sees
                        // contiguous bytes; position is 0 after any compaction.
                        while (received - position < payloadLength)
                        {
                            int remaining = received - position;
                            Buffer.BlockCopy(buffer, position, buffer, 0, remaining);
                            position = 0;
                            received = remaining;
                            int read = stream.Read(buffer, received, 50 * 2048 - received);
                            if (read <= 0)
                            {
                                throw new Exception("Error reading from socket 2");
                            }
                            received += read;
                        }
                        // 12 bytes is the fixed RTP header size; shorter frames are skipped.
                        if (isKnownChannel && payloadLength >= 12)
                        {
                            RtpPacket packet = new RtpPacket(buffer, position, payloadLength);
                            // If the payload bounds are outside the packet bytes, or longer than
                            // the frame minus its header, the packet is ignored, including
                            // sequence tracking. remoteSsrc and the timestamp logic below still
                            // run for it.
                            bool payloadInBounds = packet.PacketBytes != null
                                && packet.PayloadOffset >= 0
                                && packet.PayloadLength >= 0
                                && packet.PayloadLength <= payloadLength - 12
                                && packet.PayloadOffset + packet.PayloadLength <= packet.PacketBytes.Length;
                            remoteSsrc = packet.Ssrc;

                            // The first packet on any channel seeds lastTimestamp. After that,
                            // each video-payload-type packet with a new timestamp gets Marker set
                            // and becomes the reference; for example, video timestamps 9000, 9000,
                            // 12000 mark only the third.
                            if (session.HasAudioTrack)
                            {
                                if (lastTimestamp == 0)
                                {
                                    lastTimestamp = packet.Timestamp;
                                }
                                else if (lastTimestamp != packet.Timestamp && session.VideoPayloadType == packet.PayloadType)
                                {
                                    packet.Marker = true;
                                    lastTimestamp = packet.Timestamp;
                                }
                            }

                            // Delivery needs both the channel id and the payload type to match; a
                            // known channel carrying another payload type is skipped and its state
                            // is left unchanged.
                            bool hasChannel = false;
                            for (int i = 0; i < channels.Count; i++)
                            {
                                if (channels[i].channelId == channelId && channels[i].payloadType == packet.PayloadType)
                                {
                                    hasChannel = true;
                                    break;
                                }
                            }

                            if (hasChannel && payloadInBounds)
                            {
                                sequence = packet.SequenceNumber;

                                for (int i = 0; i < channels.Count; i++)
                                {
                                    if (channels[i].channelId == channelId && channels[i].payloadType == packet.PayloadType)
                                    {
                                        lastSequence = channels[i].lastSequence;
                                        lastMarker = channels[i].lastMarker;
                                        break;
                                    }
                                }

                                // Accepts a packet that directly follows the stored sequence
                                // number, with ushort wrap-around (stored 65535, current 0 gives
                                // 1), or any packet after one that carried the marker. Because
                                // lastMarker starts true, this also covers a channel's first
                                // packet.
                                if ((ushort)(sequence - lastSequence) == 1 | lastMarker)
                                {
                                    for (int i = 0; i < channels.Count; i++)
                                    {
                                        if (channels[i].channelId == channelId
                                            && channels[i].payloadType == packet.PayloadType)
                                        {
                                            byte[] frame = null;
                                            if (channels[i].prefixData != null)
                                            {
                                                // With prependPrefix false the prefix goes before
                                                // every payload; with true it goes only before a
                                                // packet that follows a marker.
                                                if (channels[i].prependPrefix & lastMarker
                                                    || !channels[i].prependPrefix)
                                                {
                                                    frame = new byte[packet.PayloadLength + channels[i].prefixData.Length];
                                                    Buffer.BlockCopy(channels[i].prefixData, 0,
                                                        frame, 0, channels[i].prefixData.Length);
                                                    Buffer.BlockCopy(packet.PacketBytes, packet.PayloadOffset,
                                                        frame, channels[i].prefixData.Length, packet.PayloadLength);
                                                }
                                            }
                                            // Covers a channel with no prefix, or a prefix skipped
                                            // mid-frame: the payload is copied alone.
                                            if (frame == null)
                                            {
                                                frame = new byte[packet.PayloadLength];
                                                Buffer.BlockCopy(packet.PacketBytes, packet.PayloadOffset, frame, 0, packet.PayloadLength);
                                            }
                                            // Empty payloads are never delivered.
                                            if (frame != null && frame.Length > 0)
                                            {
                                                if (channels[i].frameCallback != null)
                                                {
                                                    channels[i].frameCallback(frame, packet.Marker);
                                                }
                                            }
                                            // Extension data goes to endCallback on both the
                                            // accepted path and the gap path.
                                            if (packet.HasExtension)
                                            {
                                                channels[i].endCallback(packet.ExtensionData);
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Sequence gap without a preceding marker: the loss is
                                    // signalled by passing null data with the packet's marker.
                                    // RtpCameraBase's handlers ignore null data.
                                    for (int i = 0; i < channels.Count; i++)
                                    {
                                        if (channels[i].channelId == channelId
                                            && channels[i].payloadType == packet.PayloadType)
                                        {
                                            if (channels[i].frameCallback != null)
                                            {
                                                channels[i].frameCallback(null, packet.Marker);
                                            }

                                            if (packet.HasExtension)
                                            {
                                                channels[i].endCallback(packet.ExtensionData);
                                            }
                                            break;
                                        }
                                    }
                                }

                                // State is stored after both paths, so the next packet is compared
                                // with this one. lastMarker ends up true only if this packet had
                                // the marker, including one forced above.
                                for (int i = 0; i < channels.Count; i++)
                                {
                                    if (channels[i].channelId == channelId
                                        && channels[i].payloadType == packet.PayloadType)
                                    {
                                        channels[i].lastSequence = sequence;
                                        channels[i].lastMarker = false;
                                        if (packet.Marker)
                                        {
                                            channels[i].lastMarker = true;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        // Skips the frame body in every case, including unknown channels and
                        // rejected packets.
                        position += payloadLength;
                    }
                    else if (buffer[position] == 0x52 && buffer[position + 1] == 0x54 && buffer[position + 2] == 0x53 && buffer[position + 3] == 0x50)
                    {
                        // A block starting with this four-byte signature is skipped up to the next
                        // '$' in the buffered data.
                        int nextPacket = ByteArrayExtentions.IndexOf(buffer, new byte[] { 0x24 /*$*/ }, position, received - position);
                        if (nextPacket != -1)
                        {
                            position = nextPacket;
                        }
                        else
                        {
                            bool found = false;

                            // No '$' is buffered yet, so the loop compacts and reads more,
                            // searching again from offset 0. It throws if the 50 * 2048 window
                            // fills without finding one.
                            while (received - position < 50 * 2048)
                            {
                                int remaining = received - position;
                                System.Buffer.BlockCopy(buffer, position, buffer, 0, remaining);
                                position = 0;
                                received = remaining;

                                int read = stream.Read(buffer, received, 50 * 2048 - received);
                                if (read <= 0)
                                {
                                    throw new Exception("Foot reading error 4");
                                }
                                received += read;

                                nextPacket = ByteArrayExtentions.IndexOf(buffer, new byte[] { 0x24 /*$*/ }, position, received - position);
                                if (nextPacket != -1)
                                {
                                    position = nextPacket;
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
                        // Any other leading byte means framing was lost. The loop resyncs at the
                        // next '$' already buffered and throws if there is none, without reading
                        // more.
                        int nextPacket = ByteArrayExtentions.IndexOf(buffer, new byte[] { 0x24 /*$*/ }, position, received - position);
                        if (nextPacket != -1)
                        {
                            position = nextPacket;
                        }
                        else
                        {
                            throw new Exception("Invalid heading TCP-interleaved package.");
                        }
                    }

                    // When all data is consumed, control returns to the outer Read; otherwise
                    // parsing continues, and the four-byte check above refills a partial header.
                    if (position >= received)
                    {
                        break;
                    }
                }

                
                #region RTCP
                // Keep-alive runs at most once per outer read, once TimeoutSeconds seconds have
                // elapsed.
                if (session.KeepAliveEnabled
                    && IntervalTimer.HasTimedOut(ref rtcpTimer, session.TimeoutSeconds * 1000.0, false))
                {
                    if (session.SupportsTcpInterleaving)
                    {
                        // Writes remoteSsrc big-endian at two fixed offsets of the joined packet;
                        // these offsets depend on the sizes the builders produce.
                        rtcpPacket[8] = (byte)(remoteSsrc >> 24);
                        rtcpPacket[9] = (byte)((remoteSsrc & 0x00FF0000) >> 16);
                        rtcpPacket[10] = (byte)((remoteSsrc & 0x0000FF00) >> 8);
                        rtcpPacket[11] = (byte)(remoteSsrc & 0x000000FF);
                        rtcpPacket[40] = (byte)(remoteSsrc >> 24);
                        rtcpPacket[41] = (byte)((remoteSsrc & 0x00FF0000) >> 16);
                        rtcpPacket[42] = (byte)((remoteSsrc & 0x0000FF00) >> 8);
                        rtcpPacket[43] = (byte)(remoteSsrc & 0x000000FF);

                        byte[] encodedRtcp = System.Text.Encoding.UTF8.GetBytes(System.Convert.ToBase64String(rtcpPacket));

                        // Send failures are only logged, and receiving continues.
                        try
                        {
                            if (stream == null)
                            {
                                return;
                            }
                            else
                            {
                                // With a video track the Base64 text bytes are sent; otherwise the
                                // raw packet bytes are sent.
                                if (session.HasVideoTrack)
                                {
                                    rtcpStream.Write(encodedRtcp, 0, encodedRtcp.Length);
                                }
                                else
                                {
                                    rtcpStream.Write(rtcpPacket, 0, rtcpPacket.Length);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Error when sending data Camera via RTCP: \n");
                        }
                    }
                    else
                    {
                        // Without TCP interleaving the keep-alive is a GET_PARAMETER request on
                        // the data stream. CSeq is read and then incremented, so each request uses
                        // a new number.
                        string request = string.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n", session.ContentBaseUrl, session.CSeq++, session.SessionId, session.Authorization);
                        byte[] requestBytes = System.Text.Encoding.ASCII.GetBytes(request);

                        try
                        {
                            if (stream == null)
                            {
                                return;
                            }
                            else
                            {
                                stream.Write(requestBytes, 0, requestBytes.Length);
                            }

                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Error when sending data Camera via RTCP: \n");
                        }
                    }
                }
                #endregion
            }
            // Leaving the loop with received at 0 or below means the stream ended, and this
            // throws; leaving through cancellation returns normally.
            if (received <= 0)
            {
                throw new Exception("Error reading from socket 3");
            }
        }
    }
}
