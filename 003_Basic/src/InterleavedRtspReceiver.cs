/*
 * Reads an RTSP connection on which media arrives interleaved: each frame is a 0x24 marker, a
 * channel byte and a big-endian 16-bit length, followed by an RTP or RTCP packet, while blocks
 * that open with a fixed four-byte marker go to ProcessRtspResponse. InitializeParameters must run
 * before RunAsync, because it supplies the parser settings, streams and channel list that the loop
 * reads. RunAsync fills one buffer from TransportStream, and ReadFromBuffer compacts and refills
 * that buffer whenever a frame is only partly buffered. Frames whose channel equals an entry's
 * Ssrc are checked, counted in Statistics and delivered to that entry's Context callback, while
 * frames on an entry's Channel are parsed as RTCP.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Basic.Exceptions;
using Basic.Data;
using Basic;

public class InterleavedRtspReceiver : RtspRtpStreamBase
{
    /// <summary>
    /// Start index for every read and compaction, set by RunAsync to the longest entry Payload so
    /// that a prefix can always be copied in front of a frame's payload.
    /// </summary>
    private int receiveBufferOffset = 0;
    /// <summary>
    /// Set by RequestResync and cleared after the next RTP packet that passes the header check;
    /// while set, the delivering entry's ReceiveTicks is reset to zero.
    /// </summary>
    private bool probablyIFrame = false;
    private double maxTrafficValueMB;

    /// <summary>
    /// Safe to call from outside the receive loop because it only raises a flag. The effect lasts
    /// for a single accepted RTP packet.
    /// </summary>
    public void RequestResync()
    {
        probablyIFrame = true;
    }

    /// <summary>
    /// Any argument that is not RtpParserSettings leaves every property unchanged. TransportStream
    /// is the stream RunAsync reads, and InputStream is the stream it passes to SendRtcpReports, so
    /// both are taken from differently named settings.
    /// </summary>
    public override void InitializeParameters(ParserParameters parameters)
    {
        RtpParserSettings rtpParameters = parameters as RtpParserSettings;
        if (rtpParameters != null)
        {
            SdpParser = rtpParameters.RtpParser;
            IsSecure = SdpParser.IsSecure;
            TransportStream = rtpParameters.InputStream;
            InputStream = rtpParameters.RtcpStream;
            Packets = rtpParameters.Channels;
            Authentication = rtpParameters.Authentication;
            RtspStream = rtpParameters.RtpStream;
            // IsEnabled later decides whether each delivered payload is registered with logger.
            IsInitialized = rtpParameters.IsEnabled;
        }
    }

    /// <summary>
    /// Guarantees that at least leftToRead unread bytes lie between bufferOffset and total,
    /// updating both through ref. Each pass moves the unread tail down to receiveBufferOffset and
    /// reads into the free space behind it. Example: BufferSize 100, receiveBufferOffset 10,
    /// bufferOffset 90, total 100, need 20: ten bytes move to index 10, bufferOffset becomes 10,
    /// total becomes 20, and up to 80 bytes are read at index 20.
    /// </summary>
    private void ReadFromBuffer(byte[] buffer, ref int bufferOffset, ref int total, int leftToRead)
    {
        while (total - bufferOffset < leftToRead)
        {
            int remaining = total - bufferOffset;
            System.Buffer.BlockCopy(buffer, bufferOffset, buffer, receiveBufferOffset, remaining);
            bufferOffset = receiveBufferOffset;
            total = receiveBufferOffset + remaining;
            // Zero free space means the frame cannot fit even after compaction, so waiting for
            // more data would never succeed.
            int bytesRead = BufferSize - total;
            if (bytesRead == 0)
            {
                throw new DataSizeOutOfRangeException("Буфер достиг предела");
            }
            // Offsets that callers computed before this call go stale after compaction, so callers
            // must work only from the updated bufferOffset.
            int delta = TransportStream.Read(buffer, total, bytesRead);
            if (delta == 0)
            {
                throw new EndOfStreamException("Достигнут конец потока");
            }
            total += delta;
        }
    }

    public override void RunAsync(CancellationToken cancelToken)
    {
        // The three counters below make each kind of error reach LogErrorMessage once per RunAsync
        // call, while the throttled debug logger receives every occurrence.
        RateLimitedLogger rateLimitedLogger = new RateLimitedLogger(1800000, false);
        int cancelEchoRtpCount = 0;
        int extenstionError = 0;
        int headerSkipError = 0;
        // A bitrate of zero falls back to 500, giving 0.05 * 500 * 1024 / 8 = 3200 for
        // maxTrafficValueMB.
        int totalSpeedPeriod = SdpParser.VideoBitrate == 0 ? 500 : SdpParser.VideoBitrate;
        maxTrafficValueMB = 0.05 * totalSpeedPeriod * 1024.0 / 8.0;
        RtcpDelay = 2500;
        if (SdpParser.TimeoutSeconds != 0)
        {
            // Integer division comes first: a timeout of 60 gives 30000, and a timeout of 5 gives
            // 2 * 1000 = 2000.
            KeepAliveDelay = SdpParser.TimeoutSeconds / 2 * 1000;
        }
        else
        {
            SdpParser.UseTrafficControl = false;
        }
        // Without the GET_PARAMETER keep-alive the RTCP reports keep the session.
        RtcpEnabled = !SdpParser.SupportsGetParameter || SdpParser.DisableRtspKeepAlive;
        int received = 0;
        // Any frame whose channel byte is above every Ssrc and Channel value is not parsed, so the
        // scan resyncs from the byte after its marker.
        int max = Packets.Max(x => Math.Max(x.Ssrc, x.Channel));
        // Zero when no entry has a Payload, so reads then start at index 0.
        receiveBufferOffset = Packets.Max(x => x.Payload != null ? x.Payload.Length : 0);
        byte[] receiveBuffer = new byte[BufferSize];
        RtspRtpHeader packetHeader = new RtspRtpHeader();
        // These two chunks are reused for every packet; only BeginOffset and Length change.
        Basic.Data.ByteDataChunk content = new Basic.Data.ByteDataChunk(receiveBuffer, 0, 0);
        Basic.Data.ByteDataChunk extention = new Basic.Data.ByteDataChunk(receiveBuffer, 0, 0);
        // received starts at zero, so a cancellation before the first read also ends in the
        // exception at the bottom.
        while (!cancelToken.IsCancellationRequested && !IsActive
            && (received = TransportStream.Read(receiveBuffer, receiveBufferOffset,
                    BufferSize - receiveBufferOffset)) > 0)
        {
            int bufferOffset = receiveBufferOffset;
            // From here on, received is the end index of valid data in the buffer, not a byte
            // count.
            received += receiveBufferOffset;
            while (bufferOffset < received)
            {
                if (SdpParser.IsRtpStarted)
                {
                    SendRtcpReports(InputStream);
                    SendKeepAlive();
                }
                // The four bytes are the frame header, and they are also what the four-byte marker
                // check below reads.
                ReadFromBuffer(receiveBuffer, ref bufferOffset, ref received, 4);
                if (receiveBuffer[bufferOffset] == 0x24)
                {
                    bufferOffset++;
                    byte channel = receiveBuffer[bufferOffset];
                    if (channel <= max)
                    {
                        // Example: bytes 0x01 and 0x2C give a length of 300. The value cannot be
                        // negative, so only zero fails the next test.
                        int packetLength = (receiveBuffer[bufferOffset + 1] << 8) | receiveBuffer[bufferOffset + 2];
                        if (packetLength <= 0)
                        {
                            string message = string.Format("Неверный размер пакета {0}", packetLength);
                            if (headerSkipError < 1)
                            {
                                LogFacade.LogErrorMessage(message);
                                headerSkipError++;
                            }
                            rateLimitedLogger.ThrottledDebug("BadBodySize", message, false);
                            // bufferOffset points at the channel byte here, so the scan resumes
                            // one byte into the rejected frame.
                            continue;
                        }
                        // bufferOffset now points at the first byte of the packet that follows the
                        // four-byte frame header.
                        bufferOffset += 3;
                        bool theSamePayloadTypes = false;
                        foreach (var item in Packets)
                        {
                            if (item.Ssrc == channel)
                            {
                                theSamePayloadTypes = true;
                                break;
                            }
                        }
                        if (theSamePayloadTypes)
                        {
                            // The header parser needs DefaultPacketSize buffered bytes, whatever
                            // packetLength says.
                            ReadFromBuffer(receiveBuffer, ref bufferOffset, ref received, RtspRtpHeader.DefaultPacketSize);
                            packetHeader.Parse(receiveBuffer, bufferOffset, RtspRtpHeader.DefaultPacketSize);
                            if (packetHeader.Version != 2 || packetLength < packetHeader.HeaderLength)
                            {
                                // Steps back from the packet start to the second byte of the
                                // frame's length field, so the scan resyncs inside the rejected
                                // frame.
                                if (bufferOffset > 1)
                                {
                                    bufferOffset -= 2;
                                }
                                continue;
                            }
                            else
                            {
                                bufferOffset += packetHeader.HeaderLength;
                                // Buffers the remaining payload bytes, including any extension and
                                // padding, so every later index into the packet is valid.
                                ReadFromBuffer(receiveBuffer, ref bufferOffset, ref received, packetLength - packetHeader.HeaderLength);
                                RtpSourceStatistics contentPayload;
                                // Statistics are keyed by channel and created with the SSRC of the
                                // first packet seen on that channel.
                                if (!Statistics.ContainsKey((int)channel))
                                {
                                    contentPayload = new RtpSourceStatistics(packetHeader.Ssrc);
                                    Statistics.Add((int)channel, contentPayload);
                                }
                                else
                                {
                                    contentPayload = Statistics[(int)channel];
                                }
                                int maxValue;
                                // An unknown payload type leaves maxValue at zero, which skips
                                // ProcessPacket, skips timestamp accumulation and makes the
                                // reported time zero.
                                if (SdpParser.PayloadClockRates.TryGetValue((int)packetHeader.PayloadType, out maxValue))
                                {
                                    contentPayload.ProcessPacket(packetHeader.SequenceNumber, packetHeader.Timestamp, maxValue, true);
                                }

                                foreach (RtpChannelDescription item in Packets)
                                {
                                    if (item.Ssrc == channel)
                                    {
                                        bool isFirstPacket = false;
                                        if (item.LastSequenceNumbers.ContainsKey((int)packetHeader.PayloadType))
                                        {
                                            // A true result is treated as a sequence break. The
                                            // owning entry's Context is called with a null chunk,
                                            // and OnStateChanged fires once per run.
                                            if (IsSequenceUnique(packetHeader, item))
                                            {
                                                if (item.PayloadType == packetHeader.PayloadType && item.Context != null)
                                                {
                                                    item.Context(null, false, 0d);
                                                }
                                                string desc = string.Format("Нарушение последовательности в RTP, тип нагрузки {0}, предыдущее значение {1}, текущее значение {2}", packetHeader.PayloadType, item.LastSequenceNumbers[(int)packetHeader.PayloadType],
                                                    packetHeader.SequenceNumber);
                                                if (cancelEchoRtpCount < 1)
                                                {
                                                    LogFacade.LogErrorMessage(desc);
                                                    OnStateChanged();
                                                    cancelEchoRtpCount++;
                                                }
                                                rateLimitedLogger.ThrottledDebug("RtpSequenceFailure", desc, false);
                                            }
                                            // The stored number always advances to the current
                                            // packet, so each break is reported only once.
                                            item.LastSequenceNumbers[(int)packetHeader.PayloadType] = (int)packetHeader.SequenceNumber;
                                        }
                                        else
                                        {
                                            // Marks the first packet of this payload type for this
                                            // entry, which controls the prefix decision below.
                                            isFirstPacket = true;
                                            item.LastSequenceNumbers.Add((int)packetHeader.PayloadType, (int)packetHeader.SequenceNumber);
                                        }
                                        // Only the entry whose PayloadType matches extracts and
                                        // delivers the payload; other entries with the same Ssrc
                                        // only track sequence numbers.
                                        if (item.PayloadType == packetHeader.PayloadType)
                                        {
                                            int extentionSize = 0;
                                            int extentionLegth = 0;
                                            if (packetHeader.Extension)
                                            {
                                                int availableLength = packetLength - packetHeader.HeaderLength;
                                                if (availableLength >= 4)
                                                {
                                                    // The extension's third and fourth bytes give its
                                                    // length in 32-bit words. Example: a value of 2
                                                    // gives 8 bytes, so the whole extension, with its
                                                    // 4-byte header, is 12 bytes.
                                                    extentionLegth = ((receiveBuffer[bufferOffset + 2] << 8) | receiveBuffer[bufferOffset + 3]) * 4;
                                                }
                                                else
                                                {
                                                    extentionLegth = -1;
                                                }
                                                if (extentionLegth < 0 || extentionLegth + 4 > availableLength)
                                                {
                                                    string desc = string.Format("Неверный размер расширенного заголовка в RTP {0}", extentionLegth);
                                                    if (extenstionError < 1)
                                                    {
                                                        LogFacade.LogErrorMessage(desc);
                                                        extenstionError++;
                                                    }
                                                    rateLimitedLogger.ThrottledDebug("BadExtenstionSize", desc, false);
                                                    // Continues the entry loop rather than the frame
                                                    // loop, so this entry gets no payload, but the
                                                    // packet is still consumed below.
                                                    continue;
                                                }
                                                extentionSize = extentionLegth + 4;
                                                extention.BeginOffset = bufferOffset;
                                                extention.Length = extentionSize;
                                            }
                                            // Example: packetLength 1400, HeaderLength 12 and a
                                            // 12-byte extension leave 1376 bytes.
                                            int payloadLength = packetLength - packetHeader.HeaderLength - extentionSize;
                                            if (packetHeader.Padding && payloadLength > 0)
                                            {
                                                // The packet's last byte holds the padding count;
                                                // with a count of 3, the 1376 bytes shrink to 1373.
                                                payloadLength = payloadLength - receiveBuffer[bufferOffset + extentionSize + payloadLength - 1];
                                            }
                                            if (payloadLength <= 0)
                                            {
                                                LogFacade.LogErrorMessage("Некорректный размер полезной нагрузки в RTP, камера шлет неверные данные");
                                            }
                                            else
                                            {
                                                // Entries with Marker set get their Payload prefix
                                                // only on their first packet; entries without it get
                                                // the prefix on every packet.
                                                if (item.Payload != null && (item.Marker && isFirstPacket || !item.Marker))
                                                {
                                                    // The prefix overwrites bytes just before the
                                                    // payload. Frames are parsed at or after
                                                    // receiveBufferOffset, which is at least this
                                                    // prefix's length, so the index cannot fall below
                                                    // zero.
                                                    int startBufferInser = bufferOffset + extentionSize - item.Payload.Length;
                                                    System.Buffer.BlockCopy(item.Payload, 0, receiveBuffer, startBufferInser, item.Payload.Length);
                                                    content.BeginOffset = startBufferInser;
                                                    content.Length = payloadLength + item.Payload.Length;
                                                }
                                                else
                                                {
                                                    content.BeginOffset = bufferOffset + extentionSize;
                                                    content.Length = payloadLength;
                                                }

                                                // An extension whose length field is zero is not
                                                // passed to ChunkHandler.
                                                if (extentionLegth != 0)
                                                {
                                                    if (item.ChunkHandler != null)
                                                    {
                                                        item.ChunkHandler(extention);
                                                    }
                                                }

                                                // With no Context, the entry loop stops at once, so
                                                // no timing is updated and no event is registered.
                                                if (item.Context == null)
                                                {
                                                    break;
                                                }
                                                if (packetHeader.Marker && maxValue != 0)
                                                {
                                                    if (item.LastTimestamp.HasValue)
                                                    {
                                                        // Example: at a clock rate of 90000, timestamps 0
                                                        // and then 3000 add 3000 ticks, which the next call
                                                        // reports as 3000 * 1000 / 90000 ≈ 33.3 ms.
                                                        long deltaTimeStamp = (long)packetHeader.Timestamp - (long)item.LastTimestamp.Value;
                                                        item.ReceiveTicks += deltaTimeStamp;
                                                    }
                                                    item.LastTimestamp = packetHeader.Timestamp;
                                                }
                                                item.Context(content, packetHeader.Marker, maxValue != 0 ? (double)(item.ReceiveTicks * 1000L) / maxValue : 0d);
                                                if (IsInitialized)
                                                {
                                                    logger.RegisterEvent(DateTime.UtcNow);
                                                }

                                                if (!probablyIFrame)
                                                {
                                                    break;
                                                }
                                                // After a resync request, the elapsed time of this
                                                // entry restarts from zero.
                                                item.ReceiveTicks = 0L;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Cleared whether or not any entry delivered, so a RequestResync
                                // call affects only one accepted packet.
                                probablyIFrame = false;
                                bufferOffset += packetLength - packetHeader.HeaderLength;
                            }
                        }
                        else
                        {
                            // Reassigns the flag computed before the loop on every frame that is
                            // not RTP. A frame on an unknown channel is left unconsumed, and the
                            // scan moves on to the next marker.
                            RtcpEnabled = Packets.Any(v => v.Channel == channel);
                            if (RtcpEnabled)
                            {
                                ReadFromBuffer(receiveBuffer, ref bufferOffset, ref received, packetLength);
                                try
                                {
                                    // One frame can hold several RTCP packets, so reading
                                    // continues until the slice is used up.
                                    MemoryStream rtcpPacket = new MemoryStream(receiveBuffer, bufferOffset, packetLength);
                                    while (rtcpPacket.Position < rtcpPacket.Length)
                                    {
                                        StreamSummaryBlock mediaPayload;
                                        RtcpPacket basePacket = RtcpPacket.ReadPacket(rtcpPacket);
                                        if ((mediaPayload = basePacket as StreamSummaryBlock) != null)
                                        {
                                            RtpSourceStatistics payload = Statistics.Values.FirstOrDefault(a => a.Ssrc == mediaPayload.SourceSsrc);
                                            if (payload != null)
                                            {
                                                payload.UpdateSenderReport(mediaPayload.NtpSeconds, mediaPayload.NtpFraction, mediaPayload.RtpTimestamp);
                                            }
                                        }
                                        else if (basePacket is ByeBlock)
                                        {
                                            LogFacade.LogErrorMessage("Камера завершает соединение согласно RTCP");
                                            // A ByeBlock ends RunAsync normally, without the
                                            // end-of-stream exception.
                                            return;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A parse failure only drops the rest of this frame; the
                                    // offset still advances past it.
                                    LogFacade.LogDebugException(ex, "Ошибка при парсинге RTCP");
                                }
                                bufferOffset += packetLength;
                            }
                        }
                    }
                }
                else if (receiveBuffer[bufferOffset] == 0x52 && receiveBuffer[bufferOffset + 1] == 0x54
                      && receiveBuffer[bufferOffset + 2] == 0x53 && receiveBuffer[bufferOffset + 3] == 0x50)
                {
                    int index = ByteSearch.IndexOf(receiveBuffer, delimiter, bufferOffset, received - bufferOffset);
                    // The length includes the delimiter's byte 10 but not its 0x24, so the next
                    // pass starts on the marker. With no match, all buffered data goes to
                    // ProcessRtspResponse.
                    int lenth = index != -1 ? index + 1 - bufferOffset : received - bufferOffset;
                    ProcessRtspResponse(receiveBuffer, bufferOffset, lenth);
                    bufferOffset = index != -1 ? index + 1 : received;
                }
                else
                {
                    // The current byte is not the marker here, so any match lies further on and
                    // the loop always advances.
                    int first = ByteSearch.IndexOf(receiveBuffer, dabncingClue, bufferOffset, received - bufferOffset);
                    bufferOffset = first != -1 ? first : received;
                }
            }
        }
        // Only a zero-length read leaves received at or below zero. Ending by cancellation or
        // IsActive after at least one read returns without an exception.
        if (received <= 0)
        {
            throw new EndOfStreamException("Достигнут конец потока при получении данных по RTP");
        }
    }

    /// <summary>
    /// Receives blocks that open with the four-byte marker; this implementation ignores them. The
    /// region is valid only during the call, because the next read reuses the buffer.
    /// </summary>
    protected virtual void ProcessRtspResponse(byte[] receiveBuffer, int position, int lenth)
    {

    }

    protected override byte[] BuildPayload(RtpChannelDescription toSend)
    {
        // Four bytes in the interleaved frame layout, with the length bytes zero. The cast keeps
        // only the low 8 bits of Channel.
        return new byte[] { 0x24, (byte)toSend.Channel, 0, 0 };
    }

    /// <summary>
    /// A byte 10 followed by the frame marker, used to find the end of a block passed to
    /// ProcessRtspResponse.
    /// </summary>
    private readonly byte[] delimiter = { 10, 0x24 };
    /// <summary>
    /// Used to skip unrecognised bytes up to the next frame marker.
    /// </summary>
    private readonly byte[] dabncingClue = { 0x24 };
}
