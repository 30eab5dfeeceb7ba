/*
 * Splits framed packets read from a stream among the callbacks of a list of SendRequest entries.
 * ReadTimer loops on blocking reads, parses each frame header and wraps the body as an
 * RtpPacket17. It then routes the packet to the entry whose Channel matches the frame channel and
 * whose Timestamp matches the packet payload type. Each entry keeps per-stream state between
 * packets, its last SequenceNumber and an IsPending flag set after a marker packet, and these
 * decide whether a packet is delivered or reported as a gap. Metadata and default payload types
 * come from the RtspClientBase6 instance.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using MacroscopH264Packet = RtpPacket17;

public class InterleavedReader
{
    /// <summary>
    /// Reads request at most this many bytes in total, so only the first half of the doubled buffer
    /// is ever filled.
    /// </summary>
    const int BUFFER_LENGTH = 102400;
    private Stream clientStream;
    /// <summary>
    /// Entries are searched linearly for every packet, and their SequenceNumber and IsPending
    /// fields are rewritten here, so the list is mutable state shared with whoever built it.
    /// </summary>
    private List<SendRequest> portList;
    private RtspClientBase6 protocolInfo;

    public InterleavedReader(Stream stream, List<SendRequest> ports, RtspClientBase6 protocol)
    {
        clientStream = stream;
        portList = ports;
        protocolInfo = protocol;
    }

    /// <summary>
    /// Blocks on the stream until it ends or cancellation is seen. Cancellation is checked only
    /// after a read returns data, so a blocked read delays it. End of stream and a failed read
    /// inside a frame throw, while cancellation returns normally.
    /// </summary>
    public void ReadTimer(CancellationToken token)
    {
        int packetLength = 0;
        int position = 0;
        bool haveBuffer = false;
        ushort currPacket = 0;

        byte[] buffer = new byte[BUFFER_LENGTH * 2];
        ushort lastPacket = 0;
        bool packetLost = true;

        bool eventPortHaveMeta = false;
        uint eventPortMetaId = 0;
        // Counts metadata packets, plus default-type packets with a new timestamp once counting
        // has begun. Above 10 it triggers the reset callback and goes back to zero.
        int eventPortIdle = 0;

        byte[] idleData = new byte[] { 0 };

        // Last timestamp seen on a routed packet, used to force the marker when a default-type
        // packet starts a new timestamp. Zero means not yet seeded.
        uint eventPortMetaLost = 0;

        int testTotalLength;

        // Each outer read writes from offset zero. This works only because the inner loop exits
        // after every buffered byte has been consumed.
        while ((testTotalLength = clientStream.Read(buffer, 0, BUFFER_LENGTH)) > 0)
        {
            if (token.IsCancellationRequested)
            {
                break;
            }
            position = 0;
            while (true)
            {
                // Eight bytes must be buffered before a header is parsed. Unread bytes are moved
                // to the front, and the stream is topped up until enough are present.
                while (testTotalLength - position < 8)
                {
                    Buffer.BlockCopy(buffer, position, buffer, 0, testTotalLength - position);
                    testTotalLength = testTotalLength - position;
                    position = 0;
                    int _testTotalLength = clientStream.Read(buffer, testTotalLength, BUFFER_LENGTH - testTotalLength);
                    if (_testTotalLength <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 1");
                    }
                    testTotalLength += _testTotalLength;
                }
                // Every frame must start with 0x24. Any other byte at a frame start throws,
                // because there is no resynchronisation.
                if (buffer[position] == 0x24) //'$'
                {
                    position += 1;
                    byte channel = buffer[position];
                    bool portCorrect = false;
                    foreach (SendRequest iInfo in portList)
                    {
                        if (iInfo.Channel == channel)
                        {
                            portCorrect = true;
                            break;
                        }
                    }

                    
                    // The header is eight bytes: marker, channel, four bytes that are skipped,
                    // then a big-endian body length. For example, 0x01 0x2C at offsets 6 and 7
                    // gives 300. Adding 7 to the already advanced position lands on the first body
                    // byte.
                    packetLength = buffer[position + 5] << 8 | buffer[position + 6];
                    position += 7;
                    // Same compaction as above, repeated until the whole body is buffered, so
                    // RtpPacket17 always gets a complete packet.
                    while (testTotalLength - position < packetLength)
                    {
                        //Нет полного пакета
                        //Требуется перезаполнить буфер
                        Buffer.BlockCopy(buffer, position, buffer, 0, testTotalLength - position);
                        testTotalLength = testTotalLength - position;
                        position = 0;
                        int _testTotalLength = clientStream.Read(buffer, testTotalLength, BUFFER_LENGTH - testTotalLength);
                        if (_testTotalLength <= 0)
                        {
                            throw new Exception("Ошибка чтения из сокета 2");
                        }
                        testTotalLength += _testTotalLength;
                    }
                    
                    // Frames on channels with no entry are still skipped by their length, which
                    // keeps the stream aligned.
                    if (portCorrect)
                    {
                        MacroscopH264Packet reader = new MacroscopH264Packet(buffer, position, packetLength);
                        if (reader.PayloadType == protocolInfo.MetadataPayloadType)
                        {
                            eventPortIdle++;
                        }
                        else if (reader.PayloadType == protocolInfo.DefaultPayloadType)
                        {
                            if (eventPortIdle > 0 && eventPortMetaId != reader.Timestamp)
                            {
                                eventPortMetaId = reader.Timestamp;
                                eventPortIdle++;
                            }
                            else if (eventPortIdle == 10 && eventPortMetaId != reader.Timestamp)
                            {
                                eventPortIdle++;
                            }
                        }

                        // The first routed packet seeds the timestamp. After that, a default-type
                        // packet with a different timestamp gets Marker set. A later packet with
                        // timestamp 0 reseeds instead of setting the marker.
                        if (eventPortMetaLost == 0)
                        {
                            eventPortMetaLost = reader.Timestamp;
                        }
                        else if (eventPortMetaLost != reader.Timestamp && protocolInfo.DefaultPayloadType == reader.PayloadType)
                        {
                            //Тривиальный случай, когда потеря, если Rtp отличается все равно нужно устанавливать
                            reader.Marker = true;
                            eventPortMetaLost = reader.Timestamp;
                        }

                        bool isHaveEventPort = false;

                        // Only packets whose payload type equals an entry's Timestamp on this
                        // channel are routed. Others are parsed and then dropped.
                        foreach (SendRequest portItem in portList)
                        {
                            if (portItem.Channel == channel && portItem.Timestamp == reader.PayloadType)
                            {
                                isHaveEventPort = true;
                                break;
                            }
                        }
                        
                        if (isHaveEventPort)
                        {
                            currPacket = reader.SequenceNumber;
                            bool packetRamain = false;
                            foreach (SendRequest portItem in portList)
                            {
                                if (portItem.Channel == channel && portItem.Timestamp == reader.PayloadType)
                                {
                                    lastPacket = portItem.SequenceNumber;
                                    packetLost = portItem.IsPending;
                                    break;
                                }
                            }

                            // A packet is delivered if it follows the stored sequence number by
                            // one, is metadata, or comes after a marker packet on the entry. The
                            // ushort cast handles wraparound: a last value of 65535 and a current
                            // value of 0 give a difference of 1.
                            if (((ushort)(currPacket - lastPacket) == 1 || reader.PayloadType == protocolInfo.MetadataPayloadType) || packetLost)
                            {
                                // After more than 10 idle counts, every metadata entry gets a
                                // single zero byte with marker true. RegionUpdateParser.Receive
                                // treats exactly that payload as a clear request.
                                if (eventPortIdle > 10)
                                {
                                    foreach (SendRequest lItemPort in portList)
                                    {
                                        if (lItemPort.Timestamp == protocolInfo.MetadataPayloadType)
                                        {
                                            lItemPort.CompletedCallback(idleData, true);
                                            eventPortIdle = 0;
                                        }
                                    }
                                }
                                //Пакет по порядку
                                foreach (SendRequest lItemPort in portList)
                                {
                                    if (lItemPort.Channel == channel && lItemPort.Timestamp == reader.PayloadType)
                                    {
                                        byte[] data = null;
                                        // A non-null Payload is prepended to the packet body. With
                                        // IsFinal set, the prefix is added only to the first
                                        // packet after a marker; without it, to every packet. A
                                        // 4-byte prefix and a 100-byte body give 104 bytes of
                                        // data.
                                        if (lItemPort.Payload != null)
                                        {
                                            if ((lItemPort.IsFinal && packetLost) || !lItemPort.IsFinal)
                                            {
                                                data = new byte[reader.PayloadLength + lItemPort.Payload.Length];
                                                Buffer.BlockCopy(lItemPort.Payload, 0, data, 0, lItemPort.Payload.Length);
                                                Buffer.BlockCopy(reader.PacketBytes, reader.PayloadOffset, data, lItemPort.Payload.Length, reader.PayloadLength);
                                            }
                                            else
                                            {
                                                data = new byte[reader.PayloadLength];
                                                Buffer.BlockCopy(reader.PacketBytes, reader.PayloadOffset, data, 0, reader.PayloadLength);
                                            }
                                        }
                                        else
                                        {
                                            data = new byte[reader.PayloadLength];
                                            Buffer.BlockCopy(reader.PacketBytes, reader.PayloadOffset, data, 0, reader.PayloadLength);
                                        }
                                        // Empty bodies are not delivered.
                                        if (data != null && data.Length > 0)
                                        {
                                            if (lItemPort.CompletedCallback != null)
                                            {
                                                lItemPort.CompletedCallback(data, reader.Marker);
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                //Пронумерованный пакет с пропуском
                                foreach (SendRequest lItemPort in portList)
                                {
                                    // An out-of-sequence packet passes null instead of data,
                                    // together with the packet's marker, and its body is
                                    // discarded.
                                    if (lItemPort.Channel == channel && lItemPort.Timestamp == reader.PayloadType)
                                    {
                                        //Пакет с номером отличающимся от предыдущего или устанавливаем флаг пропущенного пакета
                                        if (lItemPort.CompletedCallback != null)
                                            lItemPort.CompletedCallback(null, reader.Marker);
                                        break;
                                    }
                                }
                            }
                            // The entry always records this packet's sequence number, even after a
                            // gap. IsPending mirrors the marker, so the packet after a frame end
                            // is accepted whatever its number.
                            foreach (SendRequest lItemPort in portList)
                            {
                                if (lItemPort.Channel == channel && lItemPort.Timestamp == reader.PayloadType)
                                {
                                    lItemPort.SequenceNumber = currPacket;
                                    lItemPort.IsPending = false;
                                    if (reader.Marker)
                                    {
                                        lItemPort.IsPending = true;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    // Both routed and unrouted frames are skipped by their body length.
                    position += packetLength;
                }
                else
                {
                    throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                }
                // Complete headers and bodies are always buffered before use, so position can only
                // equal the count here. The loop therefore ends exactly at a frame boundary.
                if (position >= testTotalLength)
                {
                    break;
                }

            }
        }

        // Reached after end of stream, which throws, or after cancellation, which leaves a
        // positive count and returns normally.
        if (testTotalLength <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
