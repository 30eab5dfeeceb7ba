/*
 * Splits an RTSP-over-TCP byte stream into interleaved messages and passes their RTP payloads to
 * registered media connections. Each message is a '$' byte, a channel byte and a two-byte
 * big-endian length. ReadInterleavedPackets reads into one buffer, moves any partial tail to the
 * front before reading more, and matches each message to the PendingFrame2 entries by channel
 * (Flags) and RTP payload type (PayloadLength). For each connection it keeps the last sequence
 * number in Channel and, in IsEnabled, whether the previous packet carried the marker bit. These
 * two values decide whether a payload is passed on as is, prefixed with Payload, or replaced by a
 * null loss signal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

/// <summary>
/// Чтение из потока по RTSP
/// </summary>
public class InterleavedPacketReader4
{
    /// <summary>
    /// Bytes requested per socket read; the buffer is twice this size, and a message length field
    /// is at most 65535, so a whole message fits after compaction.
    /// </summary>
    private const int BUFFER_UDP_LENGTH = 102400;
    private Stream BaseStream;
    /// <summary>
    /// Shared with the caller; the reader writes per-connection state (Channel, IsEnabled) back
    /// into these entries, so that state persists across packets and calls.
    /// </summary>
    private List<PendingFrame2> mediaConnections;

    public InterleavedPacketReader4(Stream groupSocket, List<PendingFrame2> describedMediaConnections)
    {
        BaseStream = groupSocket;
        mediaConnections = describedMediaConnections;
    }
    
    /// <summary>
    /// Runs until the stream ends, cancellation is seen, or a read or format error throws. Read is
    /// evaluated before the token, so cancellation takes effect only after a read returns data.
    /// </summary>
    public void ReadInterleavedPackets(CancellationToken token)
    {
        int streamMsgLen = 0;
        int msgStartOffset = 0;
        bool channelIdFound;
        
        // These hold values copied from the matching connection for the current packet; the
        // initial values are overwritten before they are used.
        ushort prevSequenceNumber = 0;
        ushort SeqNumber = 0;
        bool isFirstPacket = true;
        
        var udpBuffer = new byte[BUFFER_UDP_LENGTH * 2];
        int readBytes;
        while ((readBytes = BaseStream.Read(udpBuffer, 0, BUFFER_UDP_LENGTH)) > 0
            && !token.IsCancellationRequested)
        {
            // Each fresh read fills the buffer from offset 0, because the inner loop leaves a
            // batch only once its data is used up.
            msgStartOffset = 0;
            
            while (true)
            {
                // Fewer than 4 bytes cannot hold a full header, so the tail is moved to the buffer
                // start and the rest is appended by another read; a zero-byte read here means the
                // stream closed mid-header.
                if (readBytes - msgStartOffset < 4)
                {
                    int leftLen = readBytes - msgStartOffset;
                    Buffer.BlockCopy(udpBuffer, msgStartOffset, udpBuffer, 0, leftLen);
                    msgStartOffset = 0;
                    readBytes = leftLen;

                    int reallyBytes = BaseStream.Read(udpBuffer, readBytes, BUFFER_UDP_LENGTH - readBytes);
                    if (reallyBytes <= 0)
                        throw new Exception("Ошибка чтения из сокета 1");
                    
                    readBytes += reallyBytes;
                    continue;
                }

                //Магическое число $ - Признак потока с interleaved
                if (udpBuffer[msgStartOffset] == 0x24)
                {
                    msgStartOffset++;

                    // Only messages whose channel matches some connection's Flags are parsed;
                    // others are still skipped by their length below.
                    byte channelId = udpBuffer[msgStartOffset];
                    channelIdFound = false;
                    foreach (PendingFrame2 onMedia in mediaConnections)
                    {
                        if (onMedia.Flags == channelId)
                        {
                            channelIdFound = true;
                            break;
                        }
                    }
                    
                    //Длина пакета
                    streamMsgLen = (udpBuffer[msgStartOffset + 1] << 8) | udpBuffer[msgStartOffset + 2];
                    // Skips the channel and length bytes to reach the RTP packet. Example: header
                    // 24 01 05 DC gives channel 1 and length 0x05DC = 1500.
                    msgStartOffset += 3;

                    //Недочитанный пакет, дозагрузим из потока, если сокет не вернул
                    while (readBytes - msgStartOffset < streamMsgLen)
                    {
                        // Same compaction as for the header: the partial message moves to the
                        // front and reads repeat until streamMsgLen bytes are present, so
                        // RtpPacket12 is built from a complete message.
                        int lenLeft = readBytes - msgStartOffset;
                        Buffer.BlockCopy(udpBuffer, msgStartOffset, udpBuffer, 0, lenLeft);
                        msgStartOffset = 0;
                        readBytes = lenLeft;

                        int reallyBytes = BaseStream.Read(udpBuffer, readBytes, BUFFER_UDP_LENGTH - readBytes);
                        if (reallyBytes <= 0)
                            throw new Exception("Ошибка чтения из сокета 2");
                        
                        readBytes += reallyBytes;
                    }

                    if (channelIdFound)
                    {
                        var pck = new RtpPacket12(udpBuffer, msgStartOffset, streamMsgLen);

                        // A channel match alone is not enough: the RTP payload type must also
                        // equal the connection's PayloadLength, otherwise the packet is dropped
                        // without any callback.
                        bool isInClientRange = false;
                        foreach (var onMedia in mediaConnections)
                        {
                            if (onMedia.Flags == channelId && onMedia.PayloadLength == pck.PayloadType)
                            {
                                isInClientRange = true;
                                break;
                            }
                        }
                        
                        if (isInClientRange)
                        {
                            SeqNumber = pck.SequenceNumber;
                            
                            //------ Тут накапливается очередное видео/аудио сообщение -----
                            foreach (var onMedia in mediaConnections)
                            {
                                if (onMedia.Flags == channelId && onMedia.PayloadLength == pck.PayloadType)
                                {
                                    // Channel holds the last sequence number seen; IsEnabled is
                                    // true when that packet had the marker bit, so this packet
                                    // starts a new frame.
                                    prevSequenceNumber = onMedia.Channel;
                                    isFirstPacket = onMedia.IsEnabled;
                                    break;
                                }
                            }

                            // The ushort cast makes the gap test wrap: prev 65535 and seq 0 give
                            // (ushort)(-65535) = 1, which counts as consecutive. The
                            // non-short-circuit OR also accepts any packet right after a marker,
                            // even after a gap.
                            if (((ushort)(SeqNumber - prevSequenceNumber) == 1) | isFirstPacket)
                            {
                                //RTSP
                                foreach (var onMedia in mediaConnections)
                                {
                                    if (onMedia.Flags == channelId && onMedia.PayloadLength == pck.PayloadType)
                                    {
                                        byte[] portionToReallyRead = null;
                                        if (onMedia.Payload != null)
                                        {
                                            // With IsKeyFrame set, Payload is prepended only to
                                            // the first packet after a marker; otherwise it is
                                            // prepended to every packet. Example: a 4-byte Payload
                                            // and a 1400-byte RTP payload give a 1404-byte buffer.
                                            if (((onMedia.IsKeyFrame && isFirstPacket)) || (!onMedia.IsKeyFrame))
                                            {
                                                portionToReallyRead = new byte[pck.PayloadLength + onMedia.Payload.Length];
                                                Buffer.BlockCopy(onMedia.Payload, 0, portionToReallyRead, 0, onMedia.Payload.Length);
                                                Buffer.BlockCopy(pck.PacketBytes, pck.PayloadOffset, portionToReallyRead, onMedia.Payload.Length, pck.PayloadLength);
                                            }
                                            else
                                            {
                                                portionToReallyRead = new byte[pck.PayloadLength];
                                                Buffer.BlockCopy(pck.PacketBytes, pck.PayloadOffset, portionToReallyRead, 0, pck.PayloadLength);
                                            }
                                        }
                                        else
                                        {
                                            portionToReallyRead = new byte[pck.PayloadLength];
                                            Buffer.BlockCopy(pck.PacketBytes, pck.PayloadOffset, portionToReallyRead, 0, pck.PayloadLength);
                                        }

                                        // Marker is passed along so the consumer can tell which
                                        // packet ends a frame.
                                        if (portionToReallyRead != null && portionToReallyRead.Length > 0 && onMedia.Callback != null)
                                        {
                                            onMedia.Callback(portionToReallyRead, pck.Marker);
                                        }

                                        break;
                                    }
                                }
                            }
                            else
                            {
                                //Послать недокументированный фрейм, означающий проблемы
                                foreach (var onMedia in mediaConnections)
                                {
                                    if (onMedia.Flags == channelId && onMedia.PayloadLength == pck.PayloadType)
                                    {
                                        // A null buffer tells the consumer that packets were lost.
                                        if (onMedia.Callback != null)
                                            onMedia.Callback(null, pck.Marker);
                                        break;
                                    }
                                }
                            }

                            // State is updated whether the packet was delivered or reported as
                            // lost, so after a gap the next consecutive packet is accepted again.
                            foreach (var onMedia in mediaConnections)
                            {
                                if (onMedia.Flags == channelId && onMedia.PayloadLength == pck.PayloadType)
                                {
                                    onMedia.Channel = SeqNumber;
                                    // IsEnabled is cleared on every packet and set again only on a
                                    // marker, so only the packet following a marker counts as
                                    // first.
                                    onMedia.IsEnabled = false;

                                    if (pck.Marker)
                                    {
                                        onMedia.IsEnabled = true;
                                    }
                                    
                                    break;
                                }
                            }
                        }
                    }

                    // Advances past the body for delivered, dropped and unknown-channel messages
                    // alike.
                    msgStartOffset += streamMsgLen;

                    // Leaves the batch only when its bytes are used up; a leftover partial message
                    // goes back through the header check and compaction.
                    if (msgStartOffset >= readBytes)
                        break; // Прочитали пакет до конца
                }
                else
                {
                    //Кривой пакет, нужно пересобрать соединение
                    throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                }
            }
        }
        
        // Reached after the loop exits: a zero read from a closed stream throws, while
        // cancellation seen after a successful read returns normally.
        if (readBytes <= 0)
            throw new Exception("Ошибка чтения из сокета 3");
    }
}
