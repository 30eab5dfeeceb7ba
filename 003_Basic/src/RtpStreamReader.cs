/*
 * Receives RTP media over the streams of an RTSP/RTP session and hands each payload to the channel
 * callbacks it belongs to. InitializeParameters must run first, because ReceiveLoop reads Options
 * and the stream references it copies. Each pass of the loop picks one stream pair and sends
 * reports if auto-reconnect is on. It then drains RTCP and side data, reads one RTP packet,
 * updates statistics, strips the header, extension and padding, and delivers the payload with a
 * time in milliseconds. The loop ends when IsStopping is set, when an RTCP BYE arrives, or with an
 * exception at end of stream.
 */
using System;
using System.IO;
using System.Linq;
using Basic.Data;
using Basic.Protocols.RtspRtp.Rtp;

public class RtpStreamReader : MediaTransport {
    /// <summary>
    /// Only an RtspRtpSession is accepted; any other argument leaves every property as it was, and
    /// the stream pairs are copied from the session as references.
    /// </summary>
    public override void InitializeParameters(MediaSession parameters) {
        RtspRtpSession session = parameters as RtspRtpSession;
        if (session != null) {
            Options = session.Options;
            UseIpv6 = Options.IsIpv6Enabled;
            VideoRtpStream = session.RtpStream;
            VideoRtcpStream = session.RtspControlStream;
            Channels = session.Channels;
            Authentication = session.Authentication;
            RtpDataStream = session.RtpDataStream;
            AudioRtpStream = session.ReceiveStream;
            AudioRtcpStream = session.SendStream;
            MetadataRtpStream = session.CacheStream;
            MetadataRtcpStream = session.LogStream;
            IsEnabled = session.IsEnabled;
        }
    }

    public override void ReceiveLoop() {
        int sequenceErrorCount = 0;
        int extensionErrorCount = 0;
        // A zero bitrate falls back to 500 kbps, and ExpectedChunkSize becomes a twentieth of a
        // second of data in bytes, e.g. 0.05 × 500 × 1024 / 8 = 3200.
        int bitrate = Options.BitrateKbps == 0 ? 500 : Options.BitrateKbps;
        ExpectedChunkSize = 0.05 * bitrate * 1024d / 8d;
        CheckIntervalMs = 2500;
        // The integer division runs first, so 5 seconds gives 2 × 1000 = 2000 ms and 1 second
        // gives 0.
        ReceiveTimeoutMs = Options.TimeoutSeconds / 2 * 1000;
        SkipSnapshot = !Options.EnableSnapshot;
        TransportStream rtcpStream = VideoRtcpStream;
        TransportStream rtpStream = VideoRtpStream;
        // One buffer takes every RTCP, side-data and RTP read in turn, and both chunks are views
        // into it, so a chunk holds valid data only until the next read.
        byte[] buffer = new byte[BufferSize];
        RtpPacketHeader header = new RtpPacketHeader();
        ByteDataChunk payloadChunk = new ByteDataChunk(buffer, 0, 0);
        ByteDataChunk extensionChunk = new ByteDataChunk(buffer, 0, 0);
        while (!IsStopping) {
            bool audioAvailable = AudioRtpStream?.HasData ?? false;
            bool metadataAvailable = MetadataRtpStream?.HasData ?? false;
            bool otherAvailable = audioAvailable || metadataAvailable;
            // Video is read whenever it has data or no other stream does; otherwise metadata goes
            // before audio, each only if a channel of that type exists, and if no branch matches,
            // the previous pair is kept.
            if (VideoRtpStream.HasData || !otherAvailable) {
                rtcpStream = VideoRtcpStream;
                rtpStream = VideoRtpStream;
            } else if (metadataAvailable && Channels.Any(ch => ch.ChannelType == RtpChannelType.Metadata)) {
                rtcpStream = MetadataRtcpStream;
                rtpStream = MetadataRtpStream;
            } else if (audioAvailable && Channels.Any(ch => ch.ChannelType == RtpChannelType.Audio)) {
                rtcpStream = AudioRtcpStream;
                rtpStream = AudioRtpStream;
            }
            if (Options.AutoReconnect) {
                SendReceiverReports(rtcpStream);
                SendKeepAlive();
            }
            // All pending RTCP is drained before each RTP read, and one read may hold several
            // packets, which are parsed back to back.
            while (rtcpStream.HasData) {
                int rtcpLength = rtcpStream.Read(buffer, 0, buffer.Length);
                try {
                    MemoryStream rtcpData = new MemoryStream(buffer, 0, rtcpLength);
                    while (rtcpData.Position < rtcpData.Length) {
                        RtcpPacket packet = RtcpPacket.Read(rtcpData);
                        RtcpSenderReport senderReport = packet as RtcpSenderReport;
                        if (senderReport != null) {
                            // The sender's SSRC is compared with BaseSequence; with no matching
                            // entry the report is ignored.
                            RtpStatistics reportStatistics = Statistics.Values.FirstOrDefault(item => item.BaseSequence == senderReport.SenderSsrc);
                            if (reportStatistics != null) {
                                reportStatistics.UpdateSenderReport(senderReport.NtpTimestampMsw, senderReport.NtpTimestampLsw, senderReport.RtpTimestamp);
                            }
                        } else if (packet is RtcpByePacket) {
                            RtcpByePacket byePacket = (RtcpByePacket)packet;
                            Logger.Warning("Камера завершает соединение согласно RTCP. Причина: \n" + byePacket.Reason);
                            // A BYE ends ReceiveLoop at once, without reading further RTP.
                            return;
                        }
                    }
                } catch (Exception ex) {
                    // A parse failure drops the rest of that read, but draining goes on.
                    Logger.WriteExceptionInfo(ex, "Ошибка при парсинге RTCP");
                }
            }
            while (RtpDataStream.DataAvailable) {
                RtpDataStream.Read(buffer, 0, buffer.Length);
                // The hook gets the full buffer, not the count of bytes read.
                OnUnusedDataReceived(buffer);
            }
            // Each read is handled as exactly one RTP packet.
            int length = rtpStream.Read(buffer, 0, buffer.Length);
            if (length <= 0) {
                throw new EndOfStreamException("Достигнут конец потока при получении данных по RTP");
            }
            int offset = 0;
            header.Parse(buffer, offset, RtpPacketHeader.DefaultParseOptions);
            // A packet that is not version 2, or is shorter than its parsed header, is dropped
            // without a log.
            if (header.Version == 2 && length >= header.HeaderLength) {
                offset += header.HeaderLength;
                int channelId = rtpStream.ChannelId;
                RtpStatistics channelStatistics;
                if (!Statistics.TryGetValue(channelId, out channelStatistics)) {
                    // Statistics are kept per channel id and take the SSRC of the first packet
                    // seen there.
                    channelStatistics = new RtpStatistics(header.Ssrc);
                    Statistics.Add(channelId, channelStatistics);
                }
                int clockRate;
                // With no configured clock rate for the payload type, statistics are skipped and
                // clockRate stays 0, which also stops timestamp accumulation below.
                if (Options.ClockRates.TryGetValue((int)header.PayloadType, out clockRate)) {
                    channelStatistics.ProcessPacket(header.SequenceNumber, header.Timestamp, clockRate, true);
                }
                // Several channels may share one channel id with different payload types; the
                // first channel that delivers the payload breaks the loop.
                foreach (RtpChannel channel in Channels) {
                    if (channel.Channel == channelId) {
                        bool isFirstPacket = false;
                        // The last sequence number is kept per payload type in each channel, and
                        // the first packet of a type only records its number.
                        if (channel.LastSequenceNumbers.ContainsKey((int)header.PayloadType)) {
                            if (IsSequenceBroken(header, channel)) {
                                if (channel.PayloadType == header.PayloadType) {
                                    // A null chunk with no marker tells this payload type's
                                    // consumer that packets were lost.
                                    channel.DataReceived?.Invoke(null, false, 0d);
                                }
                                // Only the first ten breaks in one ReceiveLoop call are logged and
                                // raise OnSequenceError, but later breaks still send the loss
                                // signal.
                                if (sequenceErrorCount < 10) {
                                    Logger.Warning(string.Format(
                                        "Нарушение последовательности в RTP, тип нагрузки {0}, предыдущее значение {1}, текущее значение {2}",
                                        header.PayloadType, channel.LastSequenceNumbers[(int)header.PayloadType], header.SequenceNumber));
                                    OnSequenceError();
                                    sequenceErrorCount++;
                                }
                            }
                            channel.LastSequenceNumbers[(int)header.PayloadType] = (int)header.SequenceNumber;
                        } else {
                            isFirstPacket = true;
                            channel.LastSequenceNumbers.Add((int)header.PayloadType, (int)header.SequenceNumber);
                        }
                        if (channel.PayloadType == header.PayloadType) {
                            int extensionSize = 0;
                            int extensionLength = 0;
                            if (header.HasExtension) {
                                if (length - offset < sizeof(int)) {
                                    // Each extension check drops the packet for this channel
                                    // through continue; the three checks share one ten-warning
                                    // cap.
                                    if (extensionErrorCount >= 10) {
                                        continue;
                                    }
                                    Logger.Warning(
                                        "Расширенный заголовок в RTP не помещается в пакет");
                                    extensionErrorCount++;
                                    continue;
                                }
                                // The length is the big-endian 16-bit word count in bytes 2 and 3
                                // of the extension header, e.g. 00 03 gives 12 bytes, and
                                // extensionSize is 16 with the four-byte header.
                                extensionLength = buffer[offset + 2] << 8 | buffer[offset + 3] << 0;
                                extensionLength = extensionLength * 32 / 8;
                                if (extensionLength < 0) {
                                    if (extensionErrorCount >= 10) {
                                        continue;
                                    }
                                    Logger.Warning(string.Format(
                                        "Отрицательный размер расширенного заголовка в RTP {0}", extensionLength));
                                    extensionErrorCount++;
                                    continue;
                                }
                                if (extensionLength > length - offset - sizeof(int)) {
                                    if (extensionErrorCount >= 10) {
                                        continue;
                                    }
                                    Logger.Warning(string.Format(
                                        "Размер расширенного заголовка в RTP {0} превышает размер пакета", extensionLength));
                                    extensionErrorCount++;
                                    continue;
                                }
                                extensionSize = extensionLength + sizeof(int);
                                extensionChunk.BeginOffset = offset;
                                extensionChunk.Length = extensionSize;
                            }
                            // The offset equals HeaderLength here, so the payload begins at offset
                            // + extensionSize.
                            int payloadLength = length - header.HeaderLength - extensionSize;
                            if (header.HasPadding) {
                                // This index is length − 1, the packet's last byte; e.g. length
                                // 100, a 12-byte header, no extension and a last byte of 4 leave
                                // 84 bytes.
                                payloadLength -= buffer[
                                    offset + extensionSize + payloadLength - sizeof(byte)];
                            }
                            if (payloadLength <= 0) {
                                // This warning has no cap, and the packet is dropped.
                                Logger.Warning(
                                    "Некорректный размер полезной нагрузки в RTP, камера шлет неверные данные");
                            } else {
                                // With PrependPrefix set, the prefix goes before only the first
                                // packet of the payload type; otherwise it goes before every
                                // packet.
                                if (channel.Prefix != null
                                    && ((channel.PrependPrefix && isFirstPacket) || !channel.PrependPrefix)) {
                                    // The prefix overwrites already parsed bytes just before the
                                    // payload, so it must be no longer than offset +
                                    // extensionSize.
                                    int prefixOffset = offset + extensionSize - channel.Prefix.Length;
                                    Buffer.BlockCopy(channel.Prefix, 0, buffer, prefixOffset,
                                        channel.Prefix.Length);
                                    payloadChunk.BeginOffset = prefixOffset;
                                    payloadChunk.Length = payloadLength + channel.Prefix.Length;
                                } else {
                                    payloadChunk.BeginOffset = offset + extensionSize;
                                    payloadChunk.Length = payloadLength;
                                }
                                if (extensionLength != 0 && channel.ExtensionReceived != null) {
                                    // The extension is handed over before the payload, even when
                                    // no DataReceived handler is set.
                                    channel.ExtensionReceived.Invoke(extensionChunk);
                                }
                                if (channel.DataReceived == null) {
                                    break;
                                }
                                // Elapsed time grows only on marker packets, and uint subtraction
                                // wraps in the default unchecked context, so a last value of
                                // 4294967000 and a current value of 200 add 496.
                                if (header.Marker && clockRate != 0) {
                                    if (channel.LastTimestamp.HasValue) {
                                        channel.ElapsedTimestamp +=
                                            header.Timestamp - channel.LastTimestamp.Value;
                                    }
                                    channel.LastTimestamp = new uint?(header.Timestamp);
                                }
                                // Elapsed ticks become milliseconds: 180000 ticks at 90000 Hz give
                                // 2000 ms, and packets between markers carry the last marker's
                                // time.
                                channel.DataReceived.Invoke(payloadChunk, header.Marker,
                                    (double)(channel.ElapsedTimestamp * 1000L) / clockRate);
                                // A disabled reader still delivers the payload, but the watchdog
                                // is not told of activity.
                                if (!IsEnabled) {
                                    break;
                                }
                                SessionWatchdog.ReportActivity(DateTime.UtcNow);
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    protected virtual void OnUnusedDataReceived(byte[] data) {
    }

    /// <summary>
    /// This transport gives no per-channel track header.
    /// </summary>
    protected override byte[] GetTrackHeader(RtpChannel channel) {
        return null;
    }
}
