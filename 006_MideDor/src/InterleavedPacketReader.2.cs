/*
 * Reads RTSP interleaved RTP packets from a stream and hands each payload to the SendRequest
 * registered for its channel and SSRC. ReadPackets parses the four-byte header ('$', channel,
 * 16-bit big-endian length) and refills the buffer until the whole packet is present. It then
 * checks sequence continuity per request and calls CompletedCallback with the payload, optionally
 * prefixed with the request's Payload bytes, or with null after a gap. The SendRequest objects in
 * the shared list carry the per-channel state, SequenceNumber and IsPending, which is updated
 * after every matched packet.
 */
using Gardalor;
using Gardalor.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

public class InterleavedPacketReader
{
    /// <summary>
    /// 100 &lt;&lt; 10 is 102400 bytes. Each read asks for at most this many bytes; an interleaved
    /// length tops out at 65535, so leftover bytes moved to the front plus one refill always fit.
    /// </summary>
    private const int ReadChunkSize = 100 << 10;
    private List<SendRequest> _channels;
    private Stream _stream;

    public InterleavedPacketReader(Stream stream, List<SendRequest> channels)
    {
        _stream = stream;
        _channels = channels;
    }

    public void ReadPackets(CancellationToken cancellation)
    {
        int frameLength = 0;
        int bufLastBytePosition = 0;
        bool find;
        ushort prevSeqNum = 0;

        byte[] buf = new byte[ReadChunkSize * 2];
        bool skipSeqNum = true;

        int readCount;
        // Read runs before the cancellation check, so cancellation is noticed only after the next
        // read returns. A zero-byte read ends the loop.
        while ((readCount = _stream.Read(buf, 0, ReadChunkSize)) > 0 && !cancellation.IsCancellationRequested)
        {
            bufLastBytePosition = 0;
            while (bufLastBytePosition < readCount)
            {
                // дочитывание шапки пакета
                while (readCount - bufLastBytePosition < 4)
                {
                    // With fewer than four header bytes left, the tail is moved to offset 0 and
                    // more data is appended behind it, repeating until a full header is present.
                    // End of stream here throws.
                    int restLength = readCount - bufLastBytePosition;
                    Buffer.BlockCopy(buf, bufLastBytePosition, buf, 0, restLength);
                    bufLastBytePosition = 0;
                    readCount = restLength;
                    int num1 = _stream.Read(buf, readCount, ReadChunkSize - readCount);
                    if (num1 <= 0)
                        throw new Exception("Ошибка чтения из сокета 1");

                    readCount += num1;
                }

                // шапка пакета
                if (buf[bufLastBytePosition] == 0x24)
                {
                    bufLastBytePosition++;
                    byte channel = buf[bufLastBytePosition];

                    // Only tests whether any request listens on this channel. The packet body is
                    // consumed either way, so parsing stays aligned on packet boundaries.
                    find = false;
                    foreach (SendRequest channelClient in _channels)
                    {
                        if ((channelClient.Channel == channel))
                        {
                            find = true;
                            break;
                        }
                    }

                    // Big-endian length: bytes 0x05 0xDC give 1500. Skipping three bytes leaves
                    // bufLastBytePosition on the first RTP byte.
                    frameLength = buf[bufLastBytePosition + 1] << 8 | buf[bufLastBytePosition + 2];
                    bufLastBytePosition += 3;
                    // проверка на то, что пакет прочитан целиком
                    while (readCount - bufLastBytePosition < frameLength)
                    {
                        // Same move-and-append refill as for the header, until frameLength bytes
                        // follow. After a refill the packet starts at buffer offset 0.
                        int cpyLength = readCount - bufLastBytePosition;
                        Buffer.BlockCopy(buf, bufLastBytePosition, buf, 0, cpyLength);
                        bufLastBytePosition = 0;
                        readCount = cpyLength;
                        int num2 = _stream.Read(buf, readCount, ReadChunkSize - readCount);
                        if (num2 <= 0)
                            throw new Exception("Ошибка чтения из сокета 2");

                        readCount += num2;
                    }

                    if (find)
                    {
                        RtpPacket buff = new RtpPacket(buf, bufLastBytePosition, frameLength);

                        // A delivering match also requires the request's Timestamp to equal the
                        // packet's Ssrc. Packets from another source on a known channel are
                        // skipped.
                        bool find2 = false;
                        foreach (SendRequest channelClient in _channels)
                        {
                            if ((channelClient.Channel == channel) &&
                               (channelClient.Timestamp == buff.Ssrc))
                            {
                                find2 = true;
                                break;
                            }
                        }

                        if (find2)
                        {
                            ushort seqNum = buff.SequenceNumber;

                            foreach (SendRequest channelClient in _channels)
                            {
                                if ((channelClient.Channel == channel) &&
                                   (channelClient.Timestamp == buff.Ssrc))
                                {
                                    // prevSeqNum and skipSeqNum are loaded from the matching
                                    // request, so continuity is tracked per request rather than
                                    // per reader.
                                    prevSeqNum = channelClient.SequenceNumber;
                                    skipSeqNum = channelClient.IsPending;
                                    break;
                                }
                            }

                            // Unsigned 16-bit subtraction makes wraparound count as consecutive:
                            // previous 65535 and current 0 give 1. A packet is also accepted after
                            // any gap when IsPending is set, which happens after a marker packet,
                            // so a new frame may start at any sequence number.
                            if (((ushort)(seqNum - prevSeqNum) == 1) | skipSeqNum)
                            {
                                foreach (SendRequest media in _channels)
                                {
                                    if ((media.Channel == channel) &&
                                       (media.Timestamp == buff.Ssrc))
                                    {
                                        byte[] header = null;
                                        if (media.Payload != null)
                                        {
                                            // With IsFinal set, the Payload prefix is added only
                                            // to the first packet after a marker; without IsFinal
                                            // it is added to every packet. Otherwise the RTP
                                            // payload is copied alone.
                                            if ((media.IsFinal && skipSeqNum) || !media.IsFinal)
                                            {
                                                header = new byte[buff.PayloadLength + media.Payload.Length];
                                                Buffer.BlockCopy(media.Payload, 0, header, 0, media.Payload.Length);
                                                Buffer.BlockCopy(buff.Buffer, buff.PayloadOffset, header, media.Payload.Length, buff.PayloadLength);
                                            }
                                        }

                                        if (header == null)
                                        {
                                            header = new byte[buff.PayloadLength];
                                            Buffer.BlockCopy(buff.Buffer, buff.PayloadOffset, header, 0, buff.PayloadLength);
                                        }


                                        // A packet with an empty payload produces no callback.
                                        if (header != null && header.Length > 0)
                                        {

                                            if (media.CompletedCallback != null)
                                                media.CompletedCallback(header, buff.Marker);
                                        }

                                        break;
                                    }
                                }


                            }
                            else
                            {
                                foreach (SendRequest media in _channels)
                                {
                                    if ((media.Channel == channel) &&
                                       (media.Timestamp == buff.Ssrc))
                                    {
                                        // A gap is reported as a null buffer with this packet's
                                        // marker bit, and this packet's payload is dropped.
                                        if (media.CompletedCallback != null)
                                            media.CompletedCallback(null, buff.Marker);
                                        break;
                                    }
                                }
                            }

                            foreach (SendRequest media in _channels)
                            {
                                if ((media.Channel == channel) &&
                                   (media.Timestamp == buff.Ssrc))
                                {
                                    // Runs for accepted and dropped packets alike, so the next
                                    // packet is compared with this one. IsPending ends up equal to
                                    // the marker bit.
                                    media.SequenceNumber = seqNum;
                                    media.IsPending = false;
                                    if (buff.Marker)
                                    {
                                        media.IsPending = true;
                                    }
                                    break;
                                }
                            }
                        }



                    }

                    bufLastBytePosition += frameLength;
                }
                else
                    throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
            }
        }

        // Reached when the read loop ends. A zero-byte read leaves readCount at 0 and throws,
        // while cancellation after a non-empty read returns normally.
        if (readCount <= 0)
            throw new Exception("Ошибка чтения из сокета 3");
    }
}
