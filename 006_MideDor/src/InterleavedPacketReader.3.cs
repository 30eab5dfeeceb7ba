/*
 * Splits interleaved TCP data from a stream into RTP packets and hands their payloads to matching
 * RtpFrameBuffer3 subscribers. Each packet starts with the byte 0x24, a channel byte and a 16-bit
 * big-endian length. The RTP packet itself follows. ReadPackets compacts the buffer and reads more
 * whenever a header or packet body is incomplete. A subscriber matches when its PayloadType equals
 * the channel and its Timestamp equals the packet's PayloadType. Per-subscriber SequenceNumber and
 * IsEnabled, written after each packet, decide whether the next payload is delivered, merged with
 * the subscriber's stored Payload, or replaced by a null notification.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

public class InterleavedPacketReader
{
    /// <summary>
    /// Each read is capped at this size even though the buffer is twice as large, so the largest
    /// packet (4 header bytes plus 65535) always fits: 65539 &lt; 102400.
    /// </summary>
    private const int ReadBlockSize = 1024 * 100; //Вычитывать блоками
    
    private System.IO.Stream stream;
    /// <summary>
    /// The caller's list is used as given, and ReadPackets writes SequenceNumber and IsEnabled on
    /// its entries, so that state outlives a call.
    /// </summary>
    private List<RtpFrameBuffer3> subscribers;

    public InterleavedPacketReader(System.IO.Stream stream, List<RtpFrameBuffer3> subscribers)
    {
        this.stream = stream;
        this.subscribers = subscribers;
    }

    public void ReadPackets()
    {
        // These locals persist across packets; lastSequence and isEnabled are reloaded from the
        // matching subscriber before each delivery decision.
        int packetLength = 0;
        int index = 0;
        bool channelFound;
        ushort lastSequence = 0;

        byte[] buffer = new byte[1024 * 200];
        ushort sequence = 0;
        bool isEnabled = true;

        int bytesRead;
        while ((bytesRead = stream.Read(buffer, 0, ReadBlockSize)) > 0)
        {
            index = 0;
            while (index < bytesRead)
            {
                // Ensures the 4 header bytes are present: with 2 bytes left at the end, they are
                // moved to offset 0, bytesRead becomes 2, and the next read appends after them; a
                // read of zero or less throws.
                while (bytesRead - index < 4)
                {
                    int rest = bytesRead - index;
                    System.Buffer.BlockCopy(buffer, index, buffer, 0, rest);
                    index = 0;
                    bytesRead = rest;

                    int count = stream.Read(buffer, bytesRead, ReadBlockSize - bytesRead);
                    if (count <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 1");
                    }

                    bytesRead += count;
                }

                // Any other first byte means the stream is out of step with the framing, and
                // reading stops with an exception.
                if (buffer[index] != 0x24)
                {
                    throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                }

                index++;
                var channel = buffer[index];

                channelFound = false;
                // channelFound only decides whether the packet is parsed; the packet body is still
                // read and skipped below either way.
                foreach (var item in subscribers)
                {
                    if (item.PayloadType == channel)
                    {
                        channelFound = true;
                        break;
                    }
                }

                // The length is big-endian: bytes 0x05 0xDC give 1500.
                packetLength = (buffer[index + 1] << 8 | buffer[index + 2]);

                // Skips the channel and both length bytes, so index now points at the first byte
                // of the RTP packet.
                index += 3;

                // Same compaction as for the header, so after this loop the whole packet lies in
                // the buffer starting at index.
                while (bytesRead - index < packetLength)
                {
                    int remaining = bytesRead - index;
                    System.Buffer.BlockCopy(buffer, index, buffer, 0, remaining);
                    index = 0;
                    bytesRead = remaining;

                    int received = stream.Read(buffer, bytesRead, ReadBlockSize - bytesRead);
                    if (received <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 2");
                    }

                    bytesRead += received;
                }

                if (channelFound)
                {
                    RtpPacket19 packet = new RtpPacket19(buffer, index, packetLength);

                    bool hasSubscriber = false;
                    foreach (var candidate in subscribers)
                    {
                        // The match needs both the channel and the RTP PayloadType; a packet whose
                        // channel is known but whose PayloadType matches no subscriber is skipped.
                        if (candidate.PayloadType == channel && candidate.Timestamp == packet.PayloadType)
                        {
                            hasSubscriber = true;
                            break;
                        }
                    }

                    if (hasSubscriber)
                    {
                        sequence = packet.SequenceNumber;

                        foreach (var source in subscribers)
                        {
                            if (source.PayloadType == channel && source.Timestamp == packet.PayloadType)
                            {
                                lastSequence = source.SequenceNumber;
                                isEnabled = source.IsEnabled;
                                break;
                            }
                        }

                        // The ushort cast handles wraparound: after 65535, sequence 0 gives a
                        // difference of 1. A payload is delivered if it directly follows the
                        // previous one or the subscriber is enabled.
                        if ((ushort)(sequence - lastSequence) == 1 || isEnabled)
                        {
                            foreach (var subscriber in subscribers)
                            {
                                if (subscriber.PayloadType == channel && subscriber.Timestamp == packet.PayloadType)
                                {
                                    byte[] frame = null;

                                    if (subscriber.Payload != null)
                                    {
                                        // The stored Payload is put in front when the subscriber's
                                        // Marker is false, or when Marker is true and the
                                        // subscriber is enabled; 10 stored bytes plus a 1400-byte
                                        // payload give a 1410-byte frame.
                                        if (subscriber.Marker == true
                                            && isEnabled == true
                                            || subscriber.Marker == false)
                                        {
                                            frame = new byte[packet.PayloadLength + subscriber.Payload.Length];
                                            System.Buffer.BlockCopy(subscriber.Payload, 0, frame, 0, subscriber.Payload.Length);
                                            System.Buffer.BlockCopy(packet.RawData, packet.PayloadOffset, frame, subscriber.Payload.Length, packet.PayloadLength);
                                        }
                                    }

                                    // Without a usable stored Payload, the frame is just a copy of
                                    // this packet's payload.
                                    if (frame == null)
                                    {
                                        frame = new byte[packet.PayloadLength];
                                        System.Buffer.BlockCopy(packet.RawData, packet.PayloadOffset, frame, 0, packet.PayloadLength);
                                    }

                                    // An empty frame or a missing handler skips delivery but still
                                    // falls through to the state update below.
                                    if (frame == null || frame.Length == 0 || subscriber.FrameHandler == null)
                                    {
                                        break;
                                    }

                                    subscriber.FrameHandler(frame, packet.Marker);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (var subscriber in subscribers)
                            {
                                if (subscriber.PayloadType == channel && subscriber.Timestamp == packet.PayloadType)
                                {
                                    // On a sequence gap while the subscriber is disabled, the
                                    // handler receives null with the packet's marker in place of
                                    // data.
                                    subscriber.FrameHandler((byte[])null, packet.Marker);
                                    break;
                                }
                            }
                        }

                        // The stored sequence is updated after every matched packet. IsEnabled
                        // becomes true only after a marker packet, so after packet 100 without a
                        // marker, a following 102 takes the null path.
                        foreach (var subscriber in subscribers)
                        {
                            if (subscriber.PayloadType == channel && subscriber.Timestamp == packet.PayloadType)
                            {
                                subscriber.SequenceNumber = sequence;
                                subscriber.IsEnabled = false;

                                if (packet.Marker)
                                {
                                    subscriber.IsEnabled = true;
                                }

                                break;
                            }
                        }

                    }
                }

                // Advances past the packet, whether it was delivered or skipped.
                index += packetLength; //На момент перехода сюда, в памяти находится пакет
            }
        }

        // The outer loop ends only when Read returns zero or less, so reaching this point always
        // throws.
        if (bytesRead <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }


    }



}
