/*
 * Reads an RTSP TCP-interleaved stream and splits it into RTP packets. Each packet starts with a
 * 0x24 byte, a channel byte and a two-byte big-endian length. The buffer is compacted and refilled
 * until the whole header or payload is present. A packet is handled only when some record has its
 * channel and a Timestamp equal to the packet's payload type. Each handled payload goes to that
 * record's callback, with the record's Data in front of it in the cases set out below. A null is
 * sent instead when sequence numbers break inside a frame. The same records then keep each
 * channel's last sequence number and whether the last packet closed a frame.
 */
using System;
using System.IO;  // Для работы с потоками
using System.Collections.Generic;

public class InterleavedPacketReader3 {
    protected const int ReadBufferSize = 102400;
    protected Stream SourceStream;
    protected List<PendingFrameRecord> Channels;
    public InterleavedPacketReader3(Stream stream, List<PendingFrameRecord> channels)
    {
        SourceStream = stream;
        Channels = channels;
    }
    public void ReadInterleavedFrames(System.Threading.CancellationToken cancellationToken)
    {
        int length = 0;
        int offset = 0;
        bool known;
        ushort lastSequence = 0;
        // Twice the read size is allocated, but reads never fill beyond ReadBufferSize; a packet
        // payload is at most 65535 bytes, so it always fits after compaction.
        byte[] buffer = new byte[ReadBufferSize << 1]; // Двойной буфер.
        ushort sequence = 0;
        bool isActive = true;
        int count;
        // Cancellation is only checked after a Read returns, so a blocked read delays the exit.
        while ((count = SourceStream.Read(buffer, 0, ReadBufferSize)) > 0 && !cancellationToken.IsCancellationRequested) {
            offset = 0;
            while (offset < count) {
                // Four bytes are needed before the header can be read: the marker, the channel and
                // two length bytes; unread bytes are moved to the front and more are read after
                // them.
                while (count - offset < 4) {
                    int rest = count - offset;
                    System.Buffer.BlockCopy(buffer, offset, buffer, 0, rest);
                    offset = 0;
                    count = rest;
                    int received = SourceStream.Read(buffer, count, ReadBufferSize - count);
                    if (received <= 0) {
                        throw new Exception("Ошибка чтения из сокета 1");
                    }
                    count += received;
                }
                // Any other byte here means the stream is out of step, and reading stops with an
                // exception.
                if (buffer[offset] == 36) { // Должен быть 0x24.
                    ++offset;
                    byte channel = buffer[offset];
                    known = false;
                    foreach (var record in Channels) {
                        if (record.Channel == channel) {
                            known = true;
                            break;
                        }
                    }
                    // Example: length bytes 0x01 and 0x2C give 300 payload bytes.
                    length = ((int)buffer[offset + 1] << 8) | (int)buffer[offset + 2];
                    offset += 3;
                    
                    // Refills until the whole payload is in the buffer; a stream that ends in the
                    // middle of a packet raises an exception.
                    while (count - offset < length) {
                        int remaining = count - offset;
                        System.Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                        offset = 0;
                        count = remaining;
                        int read = SourceStream.Read(buffer, count, ReadBufferSize - count);
                        if (read <= 0) {
                            throw new Exception("Ошибка чтения из сокета 2");
                        }
                        count += read;
                    }
                    
                    if (known) {
                        var pak = new RtpPacket11(buffer, offset, length);
                        bool matched = false;
                        foreach(var record in Channels) {
                            if ((record.Channel == channel)
                                && (record.Timestamp == pak.PayloadType)) {
                                matched = true;
                                break;
                            }
                        }
                        if (matched) {
                            sequence = pak.SequenceNumber;
                            foreach(var record in Channels) {
                                if ((record.Channel == channel)
                                    && (record.Timestamp == pak.PayloadType)) {
                                    // isActive comes from the record: it is true only when the
                                    // previous packet on this record had the marker set, which
                                    // means a frame had just ended.
                                    lastSequence = record.Sequence;
                                    isActive = record.IsActive;
                                    break;
                                }
                            }

                            // The unchecked ushort difference handles wrap-around; for example, 0
                            // after 65535 gives 1. A packet is delivered when it directly follows
                            // the previous one, or when it starts a new frame after a marker, even
                            // if there was a gap.
                            if ((unchecked((ushort)(sequence - lastSequence)) == 1) | isActive) {
                                foreach(var record in Channels) {
                                    if ((record.Channel == channel)
                                 && (record.Timestamp == pak.PayloadType)) {
                                        byte[] cmd = null;
                                        if (record.Data != null) {
                                            // Data goes in front of every packet when IsKeyFrame
                                            // is false, and in front of only the first packet
                                            // after a marker when it is true.
                                            if ((record.IsKeyFrame & isActive)
                                                || !record.IsKeyFrame) {
                                                cmd = new byte[pak.PayloadLength + record.Data.Length];
                                                System.Buffer.BlockCopy(record.Data,
                                                    0, cmd, 0,
                                                    record.Data.Length);
                                                System.Buffer.BlockCopy(pak.RawData,
                                                    pak.PayloadOffset,
                                                    cmd, record.Data.Length,
                                                    pak.PayloadLength);
                                            } else {
                                                cmd = new byte[pak.PayloadLength];
                                                System.Buffer.BlockCopy(pak.RawData,
                                                    pak.PayloadOffset, cmd, 0,
                                                    pak.PayloadLength);
                                            }
                                        } else {
                                            cmd = new byte[pak.PayloadLength];
                                            System.Buffer.BlockCopy(pak.RawData,
                                                pak.PayloadOffset, cmd, 0,
                                                pak.PayloadLength);
                                        }
                                        if (cmd != null && cmd.Length > 0) {
                                            if (record.Callback != null) {
                                                record.Callback(cmd, pak.Marker);
                                            }
                                        }
                                        break;
                                    }
                                }
                            } else {
                                foreach(var record in Channels) {
                                    if ((record.Channel == channel)
                                 && (record.Timestamp == pak.PayloadType)) {
                                        if (record.Callback != null)
                                            record.Callback(null, pak.Marker);
                                        break;
                                    }
                                }
                            }

                            foreach(var record in Channels) {
                                if ((record.Channel == channel)
                                    && (record.Timestamp
                                        == pak.PayloadType)) {
                                    // The sequence number is stored whether or not the packet was
                                    // delivered, and IsActive ends up equal to this packet's
                                    // marker.
                                    record.Sequence = sequence;
                                    record.IsActive = false;
                                    if (!pak.Marker) {
                                        break;
                                    }
                                    record.IsActive = true;
                                    break;
                                }
                            }
                        }
                    }
                    // Packets on unknown channels or with an unmatched payload type are skipped
                    // over here.
                    offset += length;
                } else {
                    throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                }
            }
        }
        // After the stream ends, count is 0 and an exception is raised; a cancelled loop leaves
        // count above zero and returns normally.
        if (count <= 0) {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
