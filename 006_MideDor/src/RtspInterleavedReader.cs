/*
 * Reads an RTSP TCP-interleaved stream: each packet is a '$' byte, a channel byte, a big-endian
 * 16-bit length and that many bytes. Packets are matched to entries of a shared OutgoingPacket
 * list by channel and by RTP payload type. Their payloads go to the entry's callbacks, or a null
 * payload goes out after a sequence gap. Per-entry SequenceNumber and IsEnabled carry the gap and
 * marker state between packets. RTSP text replies and stray bytes are skipped up to the next '$'.
 * After each socket read, an RTCP report or a GET_PARAMETER request may be sent to keep the
 * session alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Net;
using MideDor.DevCon.IPc.Basic.RTP.Core;

public class RtspInterleavedReader {
    /// <summary>
    /// Reads are capped at BufferSize although the buffer is twice that size. A 16-bit packet
    /// length is at most 65535, below this cap, so compaction always leaves room to read.
    /// </summary>
    private const int BufferSize = 102400;
    private Stream connectionStream;   
    private Stream rtcpStream;   
    private List<OutgoingPacket> outgoingPackets; 
    private MideDor.DevCon.IPc.Basic.RTP.RtspParserBase4 session; 

    public RtspInterleavedReader(Stream stream, Stream outputStream, List<OutgoingPacket> packets, MideDor.DevCon.IPc.Basic.RTP.RtspParserBase4 sessionInfo) {
        connectionStream = stream;
        rtcpStream = outputStream;
        outgoingPackets = packets;
        session = sessionInfo;
    }    
    
    public void RunReceiveLoop(CancellationToken cancellationToken) {
        var ssrc = UInt32.MinValue;
        var senderSsrcSeed = -1034301696;
        // The sender SSRC is the fixed seed plus the current second (0 to 59), cast to uint.
        var senderSsrc = (uint)(senderSsrcSeed + DateTime.Now.Second);
        // Interleaved header: '$', channel 1 and a length of 0x0034 = 52 bytes following. The
        // receiver report and source description are appended after it.
        var rtcpPacket = new byte[] { 0x24, 0x01, 0x00, 0x34 };
        // The report is built while ssrc is still zero; the SSRC bytes are patched later, before
        // each send.
        var receiverReport = ReceiverReport2.BuildReceiverReport(ssrc, senderSsrc, 0, 0, 0, 0, 0, 0);
        var sourceDescription = SourceDescription.BuildSourceDescription(ssrc, 1, 10, Dns.GetHostName());
        rtcpPacket = rtcpPacket.Concat(receiverReport).ToArray();
        rtcpPacket = rtcpPacket.Concat(sourceDescription).ToArray();
        // A null lastReportTime is handed to IntervalTimer, which decides from it when the first
        // report is due.
        int? lastReportTime = null;
        int packetLength = 0;
        int offset = 0;
        ushort lastSequenceNumber = 0;
        var buffer = new byte[BufferSize * 2];
        ushort sequenceNumber = 0;
        bool isEnabled = true;
        uint lastTimestamp = 0;
        int bytesRead;
        // The loop ends when a read returns nothing or cancellation is seen. Cancellation is
        // checked only after a read returns.
        while ((bytesRead = connectionStream.Read(buffer, 0, BufferSize)) > 0 && cancellationToken.IsCancellationRequested == false) {
            offset = 0;
            while (offset < bytesRead) {
                // Fewer than four bytes cannot hold an interleaved header or the "RTSP" check.
                // They are moved to the front of the buffer and more data is read, and a failed
                // read throws.
                if (bytesRead - offset < 4) {
                    var remaining = bytesRead - offset;
                    Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                    offset = 0;
                    bytesRead = remaining;
                    var read = connectionStream.Read(buffer, bytesRead, BufferSize - bytesRead);
                    if (read <= 0) {
                        throw new Exception("Ошибка чтения из сокета 1");
                    } else {
                        bytesRead += read;
                    }
                    continue;
                }
                
                // 36 is '$', the start of an interleaved packet.
                if (buffer[offset + 0] == 36) { 
                    offset++;
                    byte channel = buffer[offset];
                    bool isKnownChannel = false;
                    // The entry's PayloadType field is compared with the channel byte, not with
                    // the RTP payload type.
                    foreach (var item in outgoingPackets) {
                        if (item.PayloadType == channel) {
                            isKnownChannel = true;
                            break;
                        }
                    }
                    // The length is big-endian: bytes 0x01 0x2C give 300. The offset then skips
                    // the channel and both length bytes.
                    packetLength = buffer[offset + 1] << 8 | buffer[offset + 2]; 
                    offset += 3; 

                    // The unread tail is moved to the front and the buffer refilled until the
                    // whole packet is present. The packet then always starts at offset 0 or later
                    // in the same buffer.
                    while (bytesRead - offset < packetLength) {
                        int remaining = bytesRead - offset;
                        Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                        offset = 0;
                        bytesRead = remaining;
                        int read = connectionStream.Read(buffer, bytesRead, BufferSize - bytesRead);
                        if (read <= 0) {
                            throw new Exception("Ошибка чтения из сокета 2");
                        } else {
                            bytesRead += read;
                        }
                    }
                    // Packets on unknown channels are not parsed but are still consumed by the
                    // offset step at the end of this branch.
                    if (isKnownChannel) {
                        var rtpPacket = new RtpPacket13(buffer, offset, packetLength);
                        // The last seen SSRC is kept for the keep-alive report patched below.
                        ssrc = rtpPacket.SynchronizationSource;
                        // With this session flag set, a change of RTP timestamp on the video
                        // payload type marks that packet. The first packet only records its
                        // timestamp, and a stored timestamp of zero is treated as unset again.
                        if (session.ReservedEnabledB) {  
                            if (lastTimestamp == 0) {
                                lastTimestamp = rtpPacket.Timestamp;
                            } else if (lastTimestamp != rtpPacket.Timestamp && session.VideoPayloadType == rtpPacket.PayloadType) {
                                rtpPacket.Marker = true;
                                lastTimestamp = rtpPacket.Timestamp;
                            }
                        }
                        // An entry handles the packet only if its channel matches and its
                        // Timestamp field equals the packet's RTP payload type.
                        bool hasHandler = false;
                        foreach (var item in outgoingPackets) {
                            if (item.PayloadType == channel && item.Timestamp == rtpPacket.PayloadType) {
                                hasHandler = true;
                                break;
                            }
                        }
                        if (hasHandler) {
                            sequenceNumber = rtpPacket.SequenceNumber;
                            foreach (var item in outgoingPackets) { 
                                if (item.PayloadType == channel && item.Timestamp == rtpPacket.PayloadType) {
                                    lastSequenceNumber = item.SequenceNumber;
                                    isEnabled = item.IsEnabled;
                                    break;
                                }
                            }
                            // A packet is delivered if it directly follows the stored sequence
                            // number or the previous one had a marker. The ushort cast handles
                            // wrap-around: 0 after 65535 gives 1.
                            if ((ushort)(sequenceNumber - lastSequenceNumber) == 1 | isEnabled == true) {
                                foreach (var item in outgoingPackets) {
                                    if (item.PayloadType == channel && item.Timestamp == rtpPacket.PayloadType) {
                                        byte[] payload = null;
                                        // The entry's stored Payload is put in front of the RTP
                                        // payload unless the entry's Marker is set while the
                                        // previous packet had none.
                                        if (item.Payload != null && (item.Marker & isEnabled || item.Marker == false)) {
                                            payload = new byte[rtpPacket.PayloadLength + item.Payload.Length];
                                            Buffer.BlockCopy(item.Payload, 0, payload, 0, item.Payload.Length);
                                            Buffer.BlockCopy(rtpPacket.Data, rtpPacket.PayloadOffset, payload, item.Payload.Length, rtpPacket.PayloadLength);
                                        } else {
                                            payload = new byte[rtpPacket.PayloadLength];
                                            Buffer.BlockCopy(rtpPacket.Data, rtpPacket.PayloadOffset, payload, 0, rtpPacket.PayloadLength);
                                        }
                                        // Empty RTP payloads are not passed to OnPayloadSent.
                                        if (payload != null && payload.Length > 0) { 
                                            if (item.OnPayloadSent != null) {
                                                item.OnPayloadSent(payload, rtpPacket.Marker);
                                            }
                                        }
                                        // Header extension data is passed to OnComplete
                                        // independently of the payload callback.
                                        if (rtpPacket.HasExtension) {
                                            item.OnComplete(rtpPacket.ExtensionData);
                                        }
                                        break;
                                    }
                                }
                            } else {                                 
                                // After a sequence gap the callback gets null with the marker, so
                                // the receiver can drop the partial frame it holds.
                                foreach (var item in outgoingPackets) {
                                    if (item.PayloadType == channel && item.Timestamp == rtpPacket.PayloadType) {
                                        if (item.OnPayloadSent != null) {
                                            item.OnPayloadSent((byte[])null, rtpPacket.Marker);
                                        }
                                        if (rtpPacket.HasExtension) {
                                            item.OnComplete(rtpPacket.ExtensionData);
                                        }
                                        break;
                                    }
                                }
                            }
                            // The sequence number is stored, and IsEnabled is set only by a
                            // marker. After a frame's last packet, the next packet is accepted
                            // even across a gap.
                            foreach (var item in outgoingPackets) {
                                if (item.PayloadType == channel && item.Timestamp == rtpPacket.PayloadType) {
                                    item.SequenceNumber = sequenceNumber;
                                    item.IsEnabled = false;
                                    if (rtpPacket.Marker) {
                                        item.IsEnabled = true;
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // This runs for known and unknown channels alike, so the next header is read
                    // just past this packet.
                    offset += packetLength;
                } else if (
                        buffer[offset + 0] == 0x52 && // 'R'
                        buffer[offset + 1] == 0x54 && // 'T'
                        buffer[offset + 2] == 0x53 && // 'S'
                        buffer[offset + 3] == 0x50 // 'P'
                        ) {
                    // A text RTSP reply inside the stream is skipped by jumping to the next '$'
                    // byte.
                    var nextPacketIndex = ByteSearch.IndexOf2(buffer, new byte[] { 0x24 }, offset, bytesRead - offset); 
                    if (nextPacketIndex != -1) {
                        offset = nextPacketIndex;
                    } else {
                        bool found = false;
                        // With no '$' in the current data, the tail is compacted and more is read
                        // until a '$' appears or the pending data reaches BufferSize.
                        while (bytesRead - offset < BufferSize) { 
                            int remaining = bytesRead - offset;
                            Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                            offset = 0;
                            bytesRead = remaining;
                            var read = connectionStream.Read(buffer, bytesRead, BufferSize - bytesRead);
                            if (read <= 0) {
                                throw new Exception("Ошибка чтения из сокета 4");
                            } else {
                                bytesRead += read;
                            }
                            nextPacketIndex = ByteSearch.IndexOf2(buffer, new byte[] { 0x24 }, offset, bytesRead - offset);
                            if (nextPacketIndex != -1) {
                                offset = nextPacketIndex;
                                found = true;
                                break;
                            }
                        }
                        // If the pending data reaches BufferSize without a '$', the stream is
                        // treated as broken and an exception is thrown.
                        if (found == false) {
                            throw new Exception("Не найден следующий RTP-пакет.");
                        }
                    }
                } else {
                    // Any other leading byte is skipped up to the next '$' in data already read.
                    // If there is none, it throws without reading more.
                    var nextPacketIndex = ByteSearch.IndexOf2(buffer, new byte[] { 0x24 }, offset, bytesRead - offset);
                    if (nextPacketIndex != -1) {
                        offset = nextPacketIndex;
                    } else {
                        throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                    }
                }
            } 
            // Keep-alive runs once per outer read, after the whole buffer has been parsed, and
            // only when this session flag is set; the interval is TimeoutSeconds in milliseconds.
            if (session.ReservedFlag) {                                
                if (IntervalTimer.HasTimedOut(ref lastReportTime, session.TimeoutSeconds * 1000, false)) {
                    if (session.KeepAliveEnabled) {
                        // The latest SSRC is written into bytes 8–11 and 40–43 of the prepared
                        // packet, most significant byte first.
                        rtcpPacket[8] = (byte)((ssrc >> 24) & 0xFF);
                        rtcpPacket[9] = (byte)((ssrc & 0xFF0000) >> 16);
                        rtcpPacket[10] = (byte)((ssrc & 0xFF00) >> 8);
                        rtcpPacket[11] = (byte)((ssrc & 0xFF) >> 0);
                        rtcpPacket[40] = (byte)((ssrc >> 24) & 0xFF);
                        rtcpPacket[41] = (byte)((ssrc & 0xFF0000) >> 16);
                        rtcpPacket[42] = (byte)((ssrc & 0xFF00) >> 8);
                        rtcpPacket[43] = (byte)((ssrc & 0xFF) >> 0);
                        // When ReservedEnabledA is set, the base64 text of the packet is sent
                        // instead of its raw bytes.
                        var encodedPacket = Encoding.UTF8.GetBytes(Convert.ToBase64String(rtcpPacket));
                        try {
                            // A null connection stream ends the receive loop without throwing.
                            if(connectionStream == null) {
                                return;
                            }
                            if (session.ReservedEnabledA) {
                                rtcpStream.Write(encodedPacket, 0, encodedPacket.Length);
                            } else {
                                rtcpStream.Write(rtcpPacket, 0, rtcpPacket.Length);
                            }
                        } catch (Exception ex) {
                            Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                        }
                    } else {
                        // Without RTCP keep-alive, a GET_PARAMETER request is written to the
                        // connection instead; DefaultStreamCount supplies the CSeq and is
                        // incremented on each request.
                        string request = String.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n", session.ContentBase, session.DefaultStreamCount++, session.SessionId, session.ReservedLabel);
                        var requestBytes = Encoding.ASCII.GetBytes(request);
                        try {
                            if(connectionStream == null) {
                                return;
                            }
                            connectionStream.Write(requestBytes, 0, requestBytes.Length);
                        } catch (Exception ex) {
                            Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                        }
                    }
                }
            }
        }
        // A read that returned no data ends with an exception. Leaving the loop through
        // cancellation after a successful read returns normally.
        if (bytesRead <= 0) {
            throw new Exception("Ошибка чтения из сокета 3");
        } 
    }
}
