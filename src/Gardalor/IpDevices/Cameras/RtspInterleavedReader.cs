/*
 * Parses RTSP interleaved framing from a stream and sends each RTP payload to the handler of the
 * matching RtpChannel. Each frame is a '$' byte, a channel id byte and a 16-bit big-endian length,
 * followed by that many bytes of RTP packet. A packet is matched first by channel id, then by
 * channel id plus RTP payload type. The sequencing state (LastSequenceNumber, FrameBoundary) lives
 * on the RtpChannel objects and is rewritten after every matched packet, so the handler learns of
 * gaps. Reading goes on until the stream ends or the framing breaks, and both cases end in an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Gardalor.IpDevices.Cameras
{
    public class RtspInterleavedReader
    {
        /// <summary>
        /// This is the upper limit for each read and for the bytes held in the buffer. A packet of
        /// at most 65535 bytes, plus its header, always fits, so the refill loops always have room
        /// to read into.
        /// </summary>
        private const int ReadBlockSize = 100 * 1024;

        private Stream stream;
        /// <summary>
        /// These objects are shared with the caller, and their LastSequenceNumber and FrameBoundary
        /// are changed in place as packets arrive.
        /// </summary>
        private List<RtpChannel> channels;

        public RtspInterleavedReader(Stream stream, List<RtpChannel> channels)
        {
            this.stream = stream;
            this.channels = channels;
        }

        public void ProcessInterleavedStream()
        {
            int packetLength = 0, position = 0;
            bool channelKnown;
            ushort lastSequenceNumber = 0, sequenceNumber = 0;
            bool frameBoundary = true;
            byte[] buffer = new byte[200 * 1024];

            int bytesRead = 0;

            while ((bytesRead = stream.Read(buffer, 0, ReadBlockSize)) > 0) // считываем с сокета
            {
                position = 0;
                while (position < bytesRead)
                {
                    // When fewer than the 4 header bytes remain, the unread tail moves to the
                    // start of the buffer and new data is appended after it, so the header can be
                    // read in one piece. If the stream ends here, the method throws.
                    while (bytesRead - position < 1 + 1 + 2)
                    {
                        int remaining = bytesRead - position;
                        Buffer.BlockCopy(buffer, position, buffer, 0, remaining);
                        position = 0;
                        bytesRead = remaining;
                        int received = stream.Read(buffer, bytesRead, ReadBlockSize - bytesRead);
                        if (received <= 0) { throw new Exception("Ошибка чтения из сокета 1"); }
                        bytesRead += received;
                    }
                    // 36 is '$', the interleaved frame marker. Any other byte at the start of a
                    // frame throws, so after reading starts the stream must carry nothing but
                    // interleaved frames.
                    if (buffer[position] == 36)
                    {
                        position++;
                        byte currChannelId = buffer[position];
                        channelKnown = false;
                        foreach (var item in channels)
                        {
                            if (item.ChannelId == currChannelId)
                            {
                                channelKnown = true;
                                break;
                            }
                        }
                        // Big-endian length: for example, bytes 0x05 0xDC give 1500. It counts
                        // only the RTP packet, not the 4 header bytes.
                        packetLength = buffer[position + 1] << 8 | buffer[position + 2]; // 16-bit packet length
                        position += 1 + 2;
                        // Uses the same compaction as above until the whole packet is in the
                        // buffer. Because the length is at most 65535, reading always stays below
                        // ReadBlockSize.
                        while (bytesRead - position < packetLength)
                        {
                            int remaining = bytesRead - position;
                            Buffer.BlockCopy(buffer, position, buffer, 0, remaining);
                            position = 0;
                            bytesRead = remaining;
                            int received = stream.Read(buffer, bytesRead, ReadBlockSize - bytesRead);
                            if (received <= 0) { throw new Exception("Ошибка чтения из сокета 2"); }
                            bytesRead += received;
                        }
                        if (channelKnown)
                        {
                            RtpPacket2 packet = new RtpPacket2(buffer, position, packetLength);
                            // A matching channel id alone is not enough, because the payload type
                            // must also match the same channel. This keeps a media channel and the
                            // metadata channel apart when both use id 0.
                            bool payloadKnown = false;
                            foreach (var item in channels)
                            {
                                if (item.ChannelId == currChannelId && item.PayloadType == packet.PayloadType)
                                {
                                    payloadKnown = true;
                                    break;
                                }
                            }
                            if (payloadKnown)
                            {
                                sequenceNumber = packet.SequenceNumber;
                                foreach (var item in channels)
                                {
                                    if (item.ChannelId == currChannelId && item.PayloadType == packet.PayloadType)
                                    {
                                        lastSequenceNumber = item.LastSequenceNumber;
                                        frameBoundary = item.FrameBoundary;
                                        break;
                                    }
                                }
                                // The unsigned cast counts wraparound as consecutive: last 65535
                                // and next 0 give 1. A gap is ignored when the previous packet on
                                // this channel had the marker. For example, last 100 with marker,
                                // then 105, is delivered. Last 100 without marker, then 102, takes
                                // the loss branch.
                                if ((ushort)(sequenceNumber - lastSequenceNumber) == 1 || frameBoundary)
                                {
                                    foreach (var item in channels)
                                    {
                                        if (item.ChannelId == currChannelId && item.PayloadType == packet.PayloadType)
                                        {
                                            byte[] data = null;
                                            if (item.FrameStartBytes != null && (item.PrefixOnlyAtFrameStart & frameBoundary || !item.PrefixOnlyAtFrameStart)) // префикс добавляется только в начале кадра
                                            {
                                                // When PrefixOnlyAtFrameStart is false, every packet
                                                // gets the prefix. When it is true, only the first
                                                // packet after a marker does. Either way the payload
                                                // is copied into a new array, so the handler can
                                                // keep it after the buffer is reused.
                                                data = new byte[packet.PayloadLength + item.FrameStartBytes.Length];
                                                Buffer.BlockCopy(item.FrameStartBytes, 0, data, 0, item.FrameStartBytes.Length);
                                                Buffer.BlockCopy(packet.Data, packet.PayloadOffset, data, item.FrameStartBytes.Length, packet.PayloadLength);
                                            }
                                            else
                                            {
                                                data = new byte[packet.PayloadLength];
                                                Buffer.BlockCopy(packet.Data, packet.PayloadOffset, data, 0, packet.PayloadLength);
                                            }

                                            // Empty payloads that have no prefix are not
                                            // delivered. The packet's marker bit is passed with
                                            // the data.
                                            if (data != null && data.Length > 0 && item.DataReceived != null)
                                                item.DataReceived(data, packet.Marker); //for video and audio
                                            break;
                                        }
                                    }
                                    // Header extension data goes to the first channel whose
                                    // payload type equals the packet's extension type, with
                                    // HasExtension as the flag. This happens on both branches,
                                    // whether or not the payload itself was delivered.
                                    foreach (var item in channels)
                                    {
                                        if (item.PayloadType == packet.ExtensionType)
                                        {
                                            item.DataReceived(packet.ExtensionData, packet.HasExtension);
                                            break;
                                        }
                                    }
                                }
                                else
                                {  // если порядковый номер пакета скачет
                                    foreach (var item in channels)   // это нужно оповещать о потере пакета
                                    {
                                        if (item.ChannelId == currChannelId && item.PayloadType == packet.PayloadType)
                                        {
                                            if (item.DataReceived != null)
                                                item.DataReceived(null, packet.Marker);
                                            break;
                                        }
                                    }
                                    foreach (var item in channels)
                                    {
                                        if (item.PayloadType == packet.ExtensionType)
                                        {
                                            item.DataReceived(packet.ExtensionData, packet.HasExtension);
                                            break;
                                        }
                                    }
                                }
                                // The state update runs on both branches. The next packet is
                                // checked against this sequence number, and it counts as a frame
                                // start only if this packet had the marker bit.
                                foreach (var item in channels)
                                {
                                    if (item.ChannelId == currChannelId && item.PayloadType == packet.PayloadType)
                                    {
                                        item.LastSequenceNumber = sequenceNumber;
                                        item.FrameBoundary = false;
                                        if (packet.Marker)
                                        {
                                            item.FrameBoundary = true;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        // Advancing past the packet also skips frames on unknown channels and
                        // packets with unknown payload types.
                        position += packetLength;
                    }
                    else
                    {
                        throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                    }
                }
            } // конец прочтения
            // The read loop exits only when Read returns 0 or less, so the end of the stream
            // always raises this exception and the method never returns normally.
            if (bytesRead <= 0) { throw new Exception("Ошибка чтения из сокета 3"); }
        }
    }
}
