/*
 * Reads RTSP TCP-interleaved data from ConnectionStream until the stream ends, fails or the token
 * is cancelled. Each $-framed packet on a channel listed in the shared InterleavedPacket list is
 * parsed as RTP. Its payload goes to that entry's OnCompleted callback with the marker bit, or
 * null goes instead when the sequence breaks inside a frame. Per-entry SequenceNumber and IsActive
 * fields carry state from one packet to the next. After each read is parsed, an RTCP receiver
 * report plus source description is written to _writeStream once the session interval elapses,
 * Base64-encoded in HTTP mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

/// <summary>
/// Класс, непрерывно читающий из транспорта RTSP данные
/// </summary>
public class InterleavedStreamReader4
{
    private const int _readBufferSize = 102400;
    /// <summary>
    /// Packets shorter than the 12-byte fixed RTP header are skipped rather than parsed.
    /// </summary>
    private const int RtpFixedHeaderLength = 12;
    private readonly Stream ConnectionStream;
    private readonly Stream _writeStream;
    private readonly List<InterleavedPacket> m_listInterleaved;
    /// <summary>
    /// Set from isHttpMode. When true, RTCP is sent as Base64 ASCII text instead of raw bytes.
    /// </summary>
    private readonly bool RequiresAuth;
    /// <summary>
    /// Supplies IsSessionActive and SessionTimeout, which decide whether and how often RTCP is
    /// sent.
    /// </summary>
    private readonly RtspParserBase6 RtspSession4;

    /// <summary>
    /// Конструктор
    /// </summary>
    public InterleavedStreamReader4(Stream stream, Stream writeStream, List<InterleavedPacket> listInterleaved, RtspParserBase6 authorizer, bool isHttpMode)
    {
        ConnectionStream = stream;
        _writeStream = writeStream;
        // The list is kept by reference, and its entries' SequenceNumber and IsActive are updated
        // while reading, so the caller sees those changes.
        m_listInterleaved = listInterleaved;
        RtspSession4 = authorizer;
        RequiresAuth = isHttpMode;
    }

    /// <summary>
    /// Метод непрерывного чтения данных
    /// </summary>
    public void ReadInterleavedFrames(CancellationToken cLToken)
    {
        // Starts at zero and is overwritten with the SSRC of each accepted RTP packet, so RTCP
        // reports carry the source seen last.
        uint ssrcID = 0;
        uint eventDateT = (UInt32)(DateTime.Now.Second - 1034301696);
        // Interleaved prefix for the outgoing RTCP: $, channel 1 and a two-byte length. The
        // receiver report and the source description are appended below.
        byte[] rtcpSndPacket = new byte[] { 0x24, 0x01, 0x00, 0x34 };
        byte[] srpacket = ReceiverReport.BuildReceiverReport(ssrcID, eventDateT, 0, 0, 0, 0, 0, 0);
        byte[] scdpPacket = SourceDescriptionPacket4.BuildSourceDescription(ssrcID, 1, 10, Dns.GetHostName());
        rtcpSndPacket = ByteArrayJoiner.Concat2(rtcpSndPacket, srpacket).ToArray();
        rtcpSndPacket = ByteArrayJoiner.Concat2(rtcpSndPacket, scdpPacket).ToArray();
        // Null until the first RTCP send; after that it holds the Environment.TickCount of the
        // last send.
        int? dwSenderReportTime = null;
        int readCount = 0;
        int total = 0;
        // Twice the read size. The first read of each pass fills only the first half, while a
        // refill after compaction may read up to bufferSize minus the bytes kept.
        const int bufferSize = _readBufferSize * 2;
        var buffer = new byte[bufferSize];
        ushort lastRtpSeqNumber = 0;
        ushort curtRtpSeqNumber;

        //Формат пакета TCP-Interleaved:
        // $
        // channel id   (один байт)
        // length       (два байта)
        // Далее следует length-байт данных
        // Далее следует новый пакет TCP-Interleaved, начиная с $
        while ((readCount = ConnectionStream.Read(buffer, 0, _readBufferSize)) > 0 && !cLToken.IsCancellationRequested)
        {
            // Cancellation is checked only after a read has returned data, so a blocking read
            // delays it. A read returning zero ends the loop and leads to the exception at the
            // end.
            int startBufferPos = 0;

            while (startBufferPos < readCount)
            {
                // With fewer than four bytes left, the $, channel and length header may be split
                // across reads. The tail is moved to the start, more data is read after it, and
                // parsing resumes. A read returning nothing here throws.
                if (readCount - startBufferPos < 4)
                {
                    int reloadSize = readCount - startBufferPos;
                    Buffer.BlockCopy(buffer, startBufferPos, buffer, 0, reloadSize);
                    startBufferPos = 0;
                    readCount = reloadSize;
                    int readSize = _readBufferSize * 2 - readCount;
                    int reads = ConnectionStream.Read(buffer, readCount, readSize);
                    if (reads <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 1");
                    }
                    readCount = readCount + reads;
                    continue;
                }

                // Заголовок TCP-Interleaved пакета
                if (buffer[startBufferPos] == 0x24) // $
                {
                    // After $ come the channel byte and a big-endian 16-bit length; for example,
                    // 24 00 05 DC is channel 0 with 1500 bytes of data.
                    startBufferPos++;
                    byte channelId = buffer[startBufferPos];
                    bool isRightChannel = false;
                    // Only channels present in the list are delivered. Packets on other channels
                    // are still skipped by their length below.
                    foreach (var interleaved in m_listInterleaved)
                    {
                        if (interleaved.Channel == channelId)
                        {
                            isRightChannel = true;
                            break;
                        }
                    }
                    total = (buffer[startBufferPos + 1] << 8) | buffer[startBufferPos + 2];
                    startBufferPos = startBufferPos + 3;

                    // Keeps compacting and reading until the whole body of total bytes is in the
                    // buffer. A length of at most 65535 always fits beside the kept bytes. Running
                    // out of data in the middle of a packet throws.
                    while (readCount - startBufferPos < total)
                    {
                        int reloadSize = readCount - startBufferPos;
                        Buffer.BlockCopy(buffer, startBufferPos, buffer, 0, reloadSize);
                        startBufferPos = 0;
                        readCount = reloadSize;
                        int readSize = _readBufferSize * 2 - readCount;
                        int reads = ConnectionStream.Read(buffer, readCount, readSize);
                        if (reads <= 0)
                        {
                            throw new Exception("Ошибка чтения из сокета 2");
                        }
                        readCount = readCount + reads;
                    }


                    // данные только из таких каналов
                    if (isRightChannel && total >= RtpFixedHeaderLength)
                    {
                        var packet = new RtpPacket9(buffer, startBufferPos, total);
                        // The SSRC is taken before matching, so any packet on a listed channel
                        // updates it even if no entry's Timestamp equals its payload type.
                        ssrcID = packet.Ssrc;
                        //Это событие состоит из фрагментов, пришедших с разными sequenceNumber и одним и тем же timestamp
                        // маркерный бит 'M' будет равен нулю, если пакет является не последним в кадре
                        bool regularSeq = false;
                        foreach (var interleaved in m_listInterleaved)
                        {
                            // An entry matches when its channel equals the packet's and its
                            // Timestamp field equals the packet's payload type. The inner loops
                            // find the same first match again.
                            if (interleaved.Channel == channelId && interleaved.Timestamp == packet.PayloadType)
                            {
                                curtRtpSeqNumber = packet.SequenceNumber;
                                foreach (var interleaved1 in m_listInterleaved)
                                {
                                    if (interleaved1.Channel == channelId && interleaved1.Timestamp == packet.PayloadType)
                                    {
                                        lastRtpSeqNumber = interleaved1.SequenceNumber;
                                        regularSeq = interleaved1.IsActive;
                                        break;
                                    }
                                }
                                // A packet is delivered when its sequence number is exactly one
                                // after the stored one, with ushort arithmetic covering
                                // wrap-around (last 65535, current 0 gives 1). It is also
                                // delivered when the entry is active because the previous packet
                                // had the marker set, so a gap between frames is tolerated.
                                if ((ushort)(curtRtpSeqNumber - lastRtpSeqNumber) == 1 || regularSeq)
                                {
                                    foreach (var interleaved2 in m_listInterleaved)
                                    {
                                        if (interleaved2.Channel == channelId && interleaved2.Timestamp == packet.PayloadType)
                                        {
                                            byte[] data = null;
                                            // The entry's Data bytes are put in front of the
                                            // payload when Data is set and either the entry is not
                                            // reliable or this packet starts a frame. Otherwise
                                            // only the payload is copied.
                                            if (interleaved2.Data != null &&(interleaved2.IsReliable && regularSeq || !interleaved2.IsReliable))
                                            {
                                                data = new byte[packet.PayloadLength + interleaved2.Data.Length];
                                                Buffer.BlockCopy(interleaved2.Data, 0, data, 0, interleaved2.Data.Length);
                                                Buffer.BlockCopy(packet.PacketBytes, packet.PayloadOffset, data, interleaved2.Data.Length, packet.PayloadLength);
                                            }
                                            else
                                            {
                                                data = new byte[packet.PayloadLength];
                                                Buffer.BlockCopy(packet.PacketBytes, packet.PayloadOffset, data, 0, packet.PayloadLength);
                                            }
                                            if (data != null && data.Length != 0 && interleaved2.OnCompleted != null)
                                            {
                                                interleaved2.OnCompleted(data, packet.Marker);
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (var interleaved3 in m_listInterleaved)
                                    {
                                        if (interleaved3.Channel == channelId && interleaved3.Timestamp == packet.PayloadType)
                                        {
                                            // On a gap inside a frame, the callback receives null
                                            // with the marker, so the consumer can drop partial
                                            // data.
                                            interleaved3.OnCompleted(null, packet.Marker);
                                            break;
                                        }
                                    }
                                }
                                // установим параметры для следующего фрагмента
                                foreach (var interleaved4 in m_listInterleaved)
                                {
                                    if (interleaved4.Channel == channelId && interleaved4.Timestamp == packet.PayloadType)
                                    {
                                        // The sequence number is stored whether or not the packet
                                        // was delivered, so after a gap the next consecutive
                                        // packet is accepted again. IsActive ends up true only
                                        // after a marker packet, which marks the next packet as a
                                        // frame start.
                                        interleaved4.SequenceNumber = curtRtpSeqNumber;
                                        // после первого фрагмента
                                        interleaved4.IsActive = false;
                                        if (packet.Marker)
                                        {
                                            // последний фрагмент
                                            interleaved4.IsActive = true;
                                        }
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    // Moves past the body whether it was delivered, skipped because of its
                    // channel, or too short.
                    startBufferPos = startBufferPos + total;
                }
                else
                {
                    // Any other byte where a header should start aborts reading, and no attempt is
                    // made to find the next header.
                    throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                }
            }

            // Отсылка RTCP
            if (RtspSession4.IsSessionActive && IntervalTimer.HasTimedOut(ref dwSenderReportTime, (double)(RtspSession4.SessionTimeout * 1000), false))
            {
                // Checked once per outer read, after every complete packet in it has been handled.
                // SessionTimeout is multiplied by 1000 to compare with TickCount milliseconds; for
                // example, 60 gives 60000.
                dwSenderReportTime = Environment.TickCount;
                // On every send, the SSRC is written big-endian into bytes 8–11 and 40–43 of the
                // prepared packet.
                rtcpSndPacket[8] = (byte)(ssrcID >> 24);
                rtcpSndPacket[9] = (byte)((ssrcID & 0xFF0000) >> 16);
                rtcpSndPacket[10] = (byte)((ssrcID & 0xFF00) >> 8);
                rtcpSndPacket[11] = (byte)(ssrcID & 0xFF);
                rtcpSndPacket[40] = (byte)(ssrcID >> 24);
                rtcpSndPacket[41] = (byte)((ssrcID & 0xFF0000) >> 16);
                rtcpSndPacket[42] = (byte)((ssrcID & 0xFF00) >> 8);
                rtcpSndPacket[43] = (byte)(ssrcID & 0xFF);

                // In HTTP mode the whole packet, interleaved prefix included, is sent as Base64
                // ASCII.
                char[] rtcpSendMsgStringChars = Convert.ToBase64String(rtcpSndPacket).ToCharArray();
                byte[] rtcpSendMsgChars = Encoding.ASCII.GetBytes(rtcpSendMsgStringChars);

                try
                {
                    if(ConnectionStream == null)
                    {
                        return;
                    }
                    if (RequiresAuth) { _writeStream.Write(rtcpSendMsgChars, 0, rtcpSendMsgChars.Length); }
                    else { _writeStream.Write(rtcpSndPacket, 0, rtcpSndPacket.Length); }
                }
                catch (Exception ex)
                {
                    // Send errors are logged, and reading continues.
                    Logger.WriteExceptionInfo(ex, @"Ошибка при посылки данных камере по протоколу RTCP: " + "\n");
                }
            }
        }
        // Reached after a zero-byte read or after cancellation. Only the zero-byte read throws, so
        // cancellation exits quietly.
        if (readCount <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
