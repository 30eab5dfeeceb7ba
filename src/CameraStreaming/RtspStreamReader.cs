/*
 * Reads an RTSP session's TCP-interleaved stream, splits it into RTP packets and hands each
 * payload to the StreamTrack registered for its channel and payload type. Each interleaved frame
 * is a 0x24 byte, a channel byte and a 16-bit big-endian length. Data sits in one buffer, and
 * ShiftToStart moves the unread tail to the front whenever more bytes are needed. For each track,
 * the last sequence number and marker decide whether a payload is delivered or replaced by null.
 * After each block is parsed, a keep-alive is sent when due: a prebuilt binary packet or an RTSP
 * OPTIONS request, as RtspSessionOptions selects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;

namespace CameraStreaming
{
    public class RtspStreamReader
    {
        /// <summary>
        /// Source of the interleaved data; it also receives OPTIONS keep-alives when no HTTP tunnel
        /// is used.
        /// </summary>
        Stream _inputStream;
        /// <summary>
        /// Used only for keep-alives: the binary packet when not tunnelling, and base64 text
        /// whenever tunnelling is on.
        /// </summary>
        Stream _outputStream;
        /// <summary>
        /// Registered tracks; a packet goes only to the first track whose ChannelId and PayloadType
        /// both match.
        /// </summary>
        List<StreamTrack> _streams;
        RtspSessionOptions config;

        public RtspStreamReader(Stream inputStream, Stream outputStream, List<StreamTrack> streams, RtspSessionOptions config)
        {
            _inputStream = inputStream;
            _outputStream = outputStream;
            _streams = streams;
            this.config = config;
        }

        public void RunReceiveLoop(CancellationToken cancel)
        {
            // Each read asks for at most this many bytes, while the buffer is twice this size.
            const int readBlockSize = 102400;

            uint timestamp = 0;
            // Varies with the current second of the clock, 0 to 59.
            uint senderSsrc = (uint)(-1034301696 + DateTime.Now.Second);

            // Keep-alive packet: an interleaved header in the same layout the parser reads
            // (channel 1, declared length 0x0034), followed by the metadata and SDES packets.
            byte[] cmd = new byte[] { 0x24, 0x01, 0x00, 0x34 };
            byte[] NTP_part = MetadataPacket.BuildMetadataPacket(timestamp, senderSsrc, 0, 0, 0, 0, 0, 0);
            byte[] source_part = SdesPacket.BuildSdesPacket(timestamp, 1, 10, Dns.GetHostName());
            cmd = StreamHelpers.ByteArrayJoiner.Concat(cmd, NTP_part).ToArray();
            cmd = StreamHelpers.ByteArrayJoiner.Concat(cmd, source_part).ToArray();

            // Interval state for IntervalTimer.HasElapsed, starting null and passed by reference
            // on each check.
            int? lastKeepAlive = null;
            byte[] buffer = new byte[readBlockSize * 2];
            uint lastTimestamp = 0;
            int readLen;

            // The outer read always fills from offset 0, because the inner loop consumes every
            // buffered byte before control returns here; cancellation is tested only after a read
            // has returned data.
            while ((readLen = _inputStream.Read(buffer, 0, readBlockSize)) > 0 && !cancel.IsCancellationRequested)
            {
                int position = 0;
                while (position < readLen)
                {
                    // Fewer than 4 bytes can hold neither a full frame header nor the "RTSP" test,
                    // so the tail is moved to the front and topped up first.
                    if (readLen - position < 4)
                    {
                        readLen = ShiftToStart(buffer, ref position, readLen);
                        int read = _inputStream.Read(buffer, readLen, readBlockSize - readLen);
                        if (read <= 0)
                            throw new Exception("Error reading from socket 1");
                        readLen += read;
                        continue;
                    }

                    if (buffer[position] == 0x24)
                    {
                        position++;
                        byte channel = buffer[position];

                        bool isKnownChannel = false;
                        foreach (StreamTrack stream in _streams)
                        {
                            if (stream.ChannelId == channel)
                            {
                                isKnownChannel = true;
                                break;
                            }
                        }

                        // The length is big-endian: bytes 0x01 0x2C give 300.
                        int packetLength = buffer[position + 1] << 8 | buffer[position + 2];
                        position += 3;

                        // Tops up until the whole packet is buffered. After a shift the packet
                        // starts at 0 and up to 102400 bytes fit, more than the 65535 that a
                        // 16-bit length allows.
                        while (readLen - position < packetLength)
                        {
                            readLen = ShiftToStart(buffer, ref position, readLen);
                            int read = _inputStream.Read(buffer, readLen, readBlockSize - readLen);
                            if (read <= 0)
                                throw new Exception("Error reading from socket 2");
                            readLen += read;
                        }

                        // Packets on unknown channels are still skipped by their length, which
                        // keeps the parser aligned with the stream.
                        if (isKnownChannel)
                        {
                            RtpPacket3 packet = new RtpPacket3(buffer, position, packetLength);
                            timestamp = packet.Ssrc;

                            // In this mode, marker bits can also be added from timestamps. The
                            // first packet only records its timestamp. A video packet whose
                            // timestamp differs from the recorded one gets Marker set and becomes
                            // the new reference.
                            if (config.MarkByTimestamp)
                            {
                                if (lastTimestamp == 0)
                                {
                                    lastTimestamp = packet.Timestamp;
                                }
                                else if (lastTimestamp != packet.Timestamp && config.VideoPayloadType == packet.PayloadTypeId)
                                {
                                    packet.Marker = true;
                                    lastTimestamp = packet.Timestamp;
                                }
                            }

                            StreamTrack track = null;
                            foreach (StreamTrack stream in _streams)
                            {
                                if (stream.ChannelId == channel && stream.PayloadType == packet.PayloadTypeId)
                                {
                                    track = stream;
                                    break;
                                }
                            }

                            if (track != null)
                            {
                                ushort sequence = packet.SequenceNumber;
                                // A marker on the track's previous packet means this one opens a
                                // new frame, so it is accepted even after a gap in sequence
                                // numbers.
                                bool frameStart = track.LastWasMarker;

                                // The ushort cast makes the comparison wrap: last 65535 and
                                // current 0 give (ushort)(0 - 65535) = 1, which counts as in
                                // order. Any other step sends null with the marker instead of the
                                // payload.
                                if ((ushort)(sequence - track.LastSequenceNumber) == 1 || frameStart)
                                {
                                    byte[] payload;
                                    // The prefix goes before every payload, or only before the
                                    // first payload of a frame when PrefixOnlyAtFrameStart is set.
                                    if (track.PayloadPrefix != null && (!track.PrefixOnlyAtFrameStart || frameStart))
                                    {
                                        payload = new byte[packet.PayloadLength + track.PayloadPrefix.Length];
                                        Buffer.BlockCopy(track.PayloadPrefix, 0, payload, 0, track.PayloadPrefix.Length);
                                        Buffer.BlockCopy(packet.RawData, packet.PayloadOffset, payload, track.PayloadPrefix.Length, packet.PayloadLength);
                                    }
                                    else
                                    {
                                        payload = new byte[packet.PayloadLength];
                                        Buffer.BlockCopy(packet.RawData, packet.PayloadOffset, payload, 0, packet.PayloadLength);
                                    }

                                    if (payload.Length != 0 && track.PayloadReceived != null)
                                        track.PayloadReceived(payload, packet.Marker);
                                }
                                else
                                {
                                    if (track.PayloadReceived != null)
                                        track.PayloadReceived(null, packet.Marker);
                                }

                                // Extension data is passed on whether or not the payload was
                                // delivered.
                                if (packet.HasExtension)
                                    track.ExtensionReceived(packet.ExtensionData);

                                // Stored after delivery so the next packet is compared with this
                                // one, even when this one was out of order.
                                track.LastSequenceNumber = sequence;
                                track.LastWasMarker = packet.Marker;
                            }
                        }

                        position += packetLength;
                    }
                    else if (buffer[position] == 0x52 && buffer[position + 1] == 0x54 && buffer[position + 2] == 0x53 && buffer[position + 3] == 0x50)
                    {
                        // Text beginning with "RTSP" inside the stream, such as a response to the
                        // OPTIONS keep-alive, is skipped up to the next 0x24 byte.
                        int next = StreamHelpers.ByteSearch.IndexOf(buffer, new byte[] { 0x24 }, position, readLen - position);
                        if (next != -1)
                        {
                            position = next;
                        }
                        else
                        {
                            // Keeps reading until a 0x24 appears or a full read block with none is
                            // buffered, then gives up.
                            bool found = false;
                            while (readLen - position < readBlockSize)
                            {
                                readLen = ShiftToStart(buffer, ref position, readLen);
                                int read = _inputStream.Read(buffer, readLen, readBlockSize - readLen);
                                if (read <= 0)
                                    throw new Exception("Foot reading error 4");
                                readLen += read;

                                next = StreamHelpers.ByteSearch.IndexOf(buffer, new byte[] { 0x24 }, position, readLen - position);
                                if (next != -1)
                                {
                                    position = next;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                                throw new Exception("The next RTP package is not found.");
                        }
                    }
                    else
                    {
                        int next = StreamHelpers.ByteSearch.IndexOf(buffer, new byte[] { 0x24 }, position, readLen - position);
                        if (next != -1)
                        {
                            position = next;
                        }
                        else
                        {
                            // The dump covers up to 200 bytes, starting 100 before the bad byte
                            // when possible and clipped to the buffer's end, read as ASCII.
                            int start = position - 100 >= 0 ? position - 100 : position;
                            int count = start + 200 <= buffer.Length ? 200 : buffer.Length - start;
                            string dump = Encoding.ASCII.GetString(buffer, start, count);
                            throw new Exception("Invalid heading TCP-interleaved package. \n" + dump);
                        }
                    }
                }

                // Checked once per outer read, after that block is parsed, so a silent stream
                // delays keep-alives until Read returns. The interval is KeepAliveIntervalSeconds
                // * 1000 ms, so 30 seconds gives 30000.
                if (config.KeepAliveEnabled && StreamHelpers.IntervalTimer.HasElapsed(ref lastKeepAlive, config.KeepAliveIntervalSeconds * 1000, false))
                {
                    if (config.UseRtcpKeepAlive)
                    {
                        // Writes the Ssrc of the latest known-channel packet, held in timestamp,
                        // big-endian into bytes 8 to 11 and 40 to 43; cmd must be at least 44
                        // bytes long.
                        cmd[8] = (byte)(timestamp >> 24);
                        cmd[9] = (byte)((timestamp & 0x00FF0000) >> 16);
                        cmd[10] = (byte)((timestamp & 0x0000FF00) >> 8);
                        cmd[11] = (byte)(timestamp & 0x000000FF);
                        cmd[40] = (byte)(timestamp >> 24);
                        cmd[41] = (byte)((timestamp & 0x00FF0000) >> 16);
                        cmd[42] = (byte)((timestamp & 0x0000FF00) >> 8);
                        cmd[43] = (byte)(timestamp & 0x000000FF);

                        var encodedText = System.Text.Encoding.UTF8.GetBytes(Convert.ToBase64String(cmd));
                        try
                        {
                            // A null input stream ends RunReceiveLoop itself, not just this send.
                            if (_inputStream == null)
                                return;

                            if (config.UseHttpTunnel)
                                _outputStream.Write(encodedText, 0, encodedText.Length);
                            else
                                _outputStream.Write(cmd, 0, cmd.Length);
                        }
                        catch (Exception ex)
                        {
                            // Send failures are logged and the loop goes on.
                            StreamHelpers.Logger.Error(ex, "Error when sending data Camera via RTCP: \n");
                        }
                    }
                    else
                    {
                        // CSeq is read and then incremented, so each OPTIONS request carries the
                        // next sequence number.
                        string request = string.Format("OPTIONS {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n",
                            config.Url, config.CSeq++, config.SessionId, config.Authorization);
                        byte[] requestBytes = Encoding.ASCII.GetBytes(request);
                        try
                        {
                            if (_inputStream == null)
                                return;

                            // Without HTTP tunnelling, OPTIONS is written on the input stream;
                            // with it, the request goes base64-encoded on _outputStream.
                            if (config.UseHttpTunnel)
                            {
                                byte[] encodedRequest = Encoding.UTF8.GetBytes(Convert.ToBase64String(requestBytes));
                                _outputStream.Write(encodedRequest, 0, encodedRequest.Length);
                            }
                            else
                                _inputStream.Write(requestBytes, 0, requestBytes.Length);
                        }
                        catch (Exception ex)
                        {
                            StreamHelpers.Logger.Error(ex, "Error when sending data Camera via RTCP: \n");
                        }
                    }
                }
            }

            // A loop that ends through cancellation leaves readLen positive and returns normally;
            // only a zero-byte read at the top of the loop throws here.
            if (readLen <= 0)
                throw new Exception("Error reading from socket 3");
        }

        /// <summary>
        /// Moves the unread bytes between position and length to the front and returns their count
        /// as the new length: length 10 and position 7 move 3 bytes and return 3.
        /// </summary>
        private static int ShiftToStart(byte[] buffer, ref int position, int length)
        {
            int remaining = length - position;
            Buffer.BlockCopy(buffer, position, buffer, 0, remaining);
            position = 0;
            return remaining;
        }
    }
}
