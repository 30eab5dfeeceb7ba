/*
 * Reads RTP packets multiplexed over one stream in interleaved framing, where each packet is
 * preceded by '$', a channel byte and a two-byte big-endian length. ReadPackets loops over the
 * stream until a read returns zero or the token is cancelled, compacting the buffer whenever a
 * header or body is cut off. Each packet is matched against the TransportRule list by channel and
 * by Size compared with the RTP payload type, and the first matching rule's Callback gets the
 * payload, optionally prefixed with rule.Payload. The rules also carry per-channel state between
 * packets: the last sequence number and whether a frame just ended, which drives gap detection.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;


/// <summary>
/// Holds no state of its own between calls beyond the stream and the rule list; per-channel
/// progress lives in the TransportRule objects, which ReadPackets updates in place.
/// </summary>
public class InterleavedPacketReader2
    {
        /// <summary>
        /// Amount requested per read; every read writes at most this many bytes from the buffer
        /// start, so only the first half of the doubled buffer is filled.
        /// </summary>
        const int size = 102400;

        private Stream _stream;
        private List<TransportRule> _rules;

        public InterleavedPacketReader2(Stream stream, List<TransportRule> rules)
        {
            _stream = stream;
            _rules = rules;
        }

        /// <summary>
        /// Blocks until the stream ends or the token is cancelled; it throws when a read returns no
        /// data mid-packet, when the data does not begin with '$', or when the stream ends.
        /// </summary>
        public void ReadPackets(CancellationToken token)
        {
            int count = 0;
            int startIndex = 0;
            bool isLoadedFrame;
            // Both values are reloaded from the matching rule before use, so their initial values
            // only matter for packets no rule matches.
            UInt16 peviousSequenceNumber = 0;
            // данные полученные из сокета (не один RTP пакет)
            byte[] buffer = new byte[size * 2];
            ushort sequenceNumber = 0;
            // Reloaded from the matching rule's IsPending for each accepted packet.
            bool request = true;

            int bytesReceived;
            // The token is checked only after a read returns, so cancellation takes effect once
            // the next chunk arrives.
            while ((bytesReceived = _stream.Read(buffer, 0, size)) > 0 && !token.IsCancellationRequested)
            {
                startIndex = 0; // индекс начала пакета (интересующего нас) в буфере buffer
                while (startIndex < bytesReceived)
                {
                    // Fewer than four bytes cannot hold a full header, so the tail is moved to the
                    // buffer start and more data is appended after it.
                    if (bytesReceived - startIndex < 4)
                    {
                        int validDataSize = bytesReceived - startIndex;
                        Buffer.BlockCopy(buffer, startIndex, buffer, 0, validDataSize);

                        startIndex = 0; // индекс начала пакета (интересующего нас) в буфере buffer
                        bytesReceived = validDataSize;

                        // Appends right after the kept bytes so the header stays contiguous; a
                        // zero-length read here is treated as a broken connection.
                        int length = _stream.Read(buffer, bytesReceived, size - bytesReceived);

                        if (length <= 0)
                            throw new Exception("Ошибка чтения из сокета 1");

                        bytesReceived += length;
                    }

                    while (bytesReceived - startIndex >= 4)
                    {
                        // Every packet must start with '$'; any other byte is fatal because the
                        // reader has no way to resynchronise.
                        if (buffer[startIndex] == '$')
                        {
                            startIndex++;
                            // The channel byte follows '$' and selects which rules apply.
                            byte rtpChannel = buffer[startIndex];

                            isLoadedFrame = false;
                            // First pass only checks whether any rule listens on this channel;
                            // packets on other channels are still skipped by their length below.
                            foreach (TransportRule rule in _rules)
                            {
                                if (rule.Channel == rtpChannel)
                                {
                                    isLoadedFrame = true;
                                    break;
                                }
                            }

                            // Big-endian 16-bit length: bytes 0x01 0xF4 give 500 bytes of RTP
                            // data.
                            count = buffer[startIndex + 2] | (buffer[startIndex + 1] << 8);

                            // startIndex now points at the first RTP byte, just past channel and
                            // length.
                            startIndex += 3;

                            // Repeats until the whole body is in the buffer, moving the partial
                            // body to the start each time, so RtpPacket20 always gets a contiguous
                            // packet.
                            while (bytesReceived - startIndex < count)
                            {
                                // данные в буфере не полные, пакет разбит на несколько отрезков - ждем весь пакет
                                int validDataSize = bytesReceived - startIndex;
                                Buffer.BlockCopy(buffer, startIndex, buffer, 0, validDataSize);

                                startIndex = 0;
                                bytesReceived = validDataSize;

                                int receivedDataBytes = _stream.Read(buffer, bytesReceived, size - bytesReceived);

                                if (receivedDataBytes <= 0)
                                    throw new Exception("Ошибка чтения из сокета 2");

                                bytesReceived += receivedDataBytes;
                            }

                            // Only packets on a listened channel are parsed as RTP; the rest are
                            // skipped without parsing.
                            if (isLoadedFrame)
                            {
                                // пакет видеопотока
                                RtpPacket20 rtpPacket = new RtpPacket20(buffer, startIndex, count);

                                // The rule must also match the RTP payload type through its Size
                                // field; a packet on a known channel with another payload type is
                                // dropped.
                                bool include = false;
                                foreach (TransportRule rule in _rules)
                                {
                                    if (rule.Channel == rtpChannel && rule.Size == rtpPacket.PayloadType)
                                    {
                                        include = true;
                                        break;
                                    }
                                }

                                if (include)
                                {
                                    // The previous number and pending flag come from the same
                                    // first matching rule, so every later loop in this block acts
                                    // on that rule.
                                    sequenceNumber = rtpPacket.SequenceNumber;
                                    foreach (TransportRule rule in _rules)
                                    {// найти последний индекс в предыдущем потоке
                                        if (rule.Channel == rtpChannel && rule.Size == rtpPacket.PayloadType)
                                        {
                                            peviousSequenceNumber = rule.SequenceNumber;
                                            // Equal to rule.IsPending, which is true only after
                                            // that rule's previous packet carried the marker bit.
                                            request = true && rule.IsPending;
                                            break;
                                        }
                                    }

                                    // The ushort cast handles wraparound, so 65535 followed by 0
                                    // counts as consecutive; after a frame end any sequence number
                                    // is accepted.
                                    if ((ushort)(sequenceNumber - peviousSequenceNumber) == 1 || request)
                                    {
                                        foreach (TransportRule rule in _rules)
                                        {// контейнер для callback-для - содержит байты всего video-сэмпла
                                            if (rule.Channel == rtpChannel && rule.Size == rtpPacket.PayloadType)
                                            {
                                                byte[] command = null;
                                                // & binds tighter than ||, so an unreliable rule
                                                // always gets the prefix, while a reliable rule gets
                                                // it only on the first packet after a frame end.
                                                if (rule.Payload != null && (rule.IsReliable & request || !rule.IsReliable))
                                                {
                                                    command = new byte[rtpPacket.PayloadLength + rule.Payload.Length];
                                                    Buffer.BlockCopy(rule.Payload, 0, command, 0, rule.Payload.Length);
                                                    Buffer.BlockCopy(rtpPacket.RawData, rtpPacket.PayloadOffset, command, rule.Payload.Length, rtpPacket.PayloadLength);
                                                }
                                                else
                                                {
                                                    command = new byte[rtpPacket.PayloadLength];
                                                    Buffer.BlockCopy(rtpPacket.RawData, rtpPacket.PayloadOffset, command, 0, rtpPacket.PayloadLength);
                                                }

                                                // Zero-length payloads are not passed on, so the
                                                // callback only sees non-empty data here.
                                                if (command != null)
                                                {
                                                    if (command.Length != 0)
                                                    {
                                                        rule.Callback?.Invoke(command, rtpPacket.Marker);
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {// потеря пакетов - значит видеокадр не полный!
                                        // A gap within a frame reports null data, letting the
                                        // callback discard the partial frame.
                                        foreach (TransportRule rule in _rules)
                                        {
                                            if (rule.Channel == rtpChannel && rule.Size == rtpPacket.PayloadType)
                                            {
                                                // контейнер для callback-для - видео сэмпл не полный
                                                rule.Callback?.Invoke(null, rtpPacket.Marker);
                                                break;
                                            }
                                        }
                                    }

                                    // Runs for both accepted and lost packets, so after a gap the
                                    // next consecutive packet is accepted again.
                                    foreach (TransportRule rule in _rules)
                                    {
                                        if (rule.Channel == rtpChannel && rule.Size == rtpPacket.PayloadType)
                                        {
                                            rule.SequenceNumber = sequenceNumber;
                                            rule.IsPending = false;
                                            // A marker packet ends a frame, so the next packet on
                                            // this rule starts a new one and may carry the prefix.
                                            if (rtpPacket.Marker)
                                            {
                                                rule.IsPending = true;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }

                            // Skips the body whether or not it was used, landing on the next '$'.
                            startIndex += count; // начало следующего пакета
                        }
                        else
                        {
                            // Also reached when the previous length field was wrong, since
                            // startIndex then lands inside or past a packet.
                            throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                        }
                    }
                }
            }

            // A zero-length read ends the loop with bytesReceived at zero and raises this
            // exception, while cancellation after a successful read returns normally.
            if (bytesReceived <= 0)
                throw new Exception("Ошибка чтения из сокета 3");
        }
    }
