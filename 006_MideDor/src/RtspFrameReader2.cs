/*
 * Reads RTSP-interleaved data from ConnectionStream, splits it into '$'-framed RTP packets, and
 * delivers each payload to the StreamSettings entry whose ChannelId and ExpectedPayloadType both
 * match, through that entry's FrameReceived and RawDataReceived callbacks. After each chunk is
 * parsed it may send a keep-alive: a prebuilt RTCP receiver report with SDES on _rtcpStream when
 * the session uses UDP, otherwise an RTSP GET_PARAMETER request on the connection stream.
 * Per-stream sequence state lives on the shared StreamSettings objects, and the session's
 * StreamIndex is advanced here. End of stream and failed refills end the call with an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Collections.Generic;
using System.Threading;



/// <summary>
/// Parse state lives in locals of ReceiveFrames, while per-stream sequence state is written to the
/// StreamSettings objects the caller passed in.
/// </summary>
public class RtspFrameReader2
{
    /// <summary>
    /// Caps every Read into receiveBuffer: each refill asks for at most BufferSize - bytesRead, so
    /// valid data never goes past BufferSize even though the array is twice that size.
    /// </summary>
    private const Int32 BufferSize = 102400;

    private Stream ConnectionStream;
    private Stream _rtcpStream;
    /// <summary>
    /// One entry per expected channel and payload type pair. Every lookup scans the list in order,
    /// and the first match wins.
    /// </summary>
    private List<StreamSettings> _streams;
    private RtspSessionState RtspSession4;

    /// <summary>
    /// Stores the references as given, with no null checks; the list and the session object are
    /// later changed by ReceiveFrames.
    /// </summary>
    public RtspFrameReader2(Stream connectionStream, Stream rtcpStream, List<StreamSettings> streams, RtspSessionState session)
    {
        ConnectionStream = connectionStream;
        _rtcpStream = rtcpStream;
        _streams = streams;
        RtspSession4 = session;
    }

    /// <summary>
    /// Builds the RTCP keep-alive packet once, then loops: read a chunk, parse every interleaved
    /// packet in it, then consider a keep-alive. It returns normally only when cancellation is seen
    /// after a successful read, or through the null-stream break in the keep-alive code.
    /// </summary>
    public void ReceiveFrames(CancellationToken cancellationToken)
    {
        UInt32 reportSequence = 0;
        // The local SSRC is this fixed start value plus the current second (0 to 59), added once
        // because the do block runs a single time.
        UInt32 localSsrc = 0xC2B75400;
        do {
            DateTime now = DateTime.Now;
            localSsrc = localSsrc + (UInt32)now.Second;
            // Byte 36 is the same '$' interleave marker the parser looks for. It is followed by
            // channel 1 and a big-endian length of 52 for the reports that come after it.
            Byte[] rtcpPacket = new Byte[]{36, 1, 0, 52}; //Header
            Byte[] receiverReport = ReceiverReport.BuildReceiverReport(localSsrc, reportSequence, 0x0, 0x0, (UInt32)0, (UInt32)0x0, (UInt32)0x0, (UInt32)0x0);
            Byte[] sdesPacket = SdesPacket.BuildSdesPacket(localSsrc, 1, 0x0a, System.Net.Dns.GetHostName());

            // The header, receiver report and SDES are joined in that order; the SSRC writes at
            // offsets 8-11 and 40-43 further down depend on this layout.
            rtcpPacket = ByteArrayJoiner.Concat2(rtcpPacket, receiverReport).ToArray();
            rtcpPacket = ByteArrayJoiner.Concat2(rtcpPacket, sdesPacket).ToArray();

            // Starts as null and is passed by ref to IntervalTimer.HasTimedOut, so the keep-alive
            // timing carries over from one chunk to the next.
            Int32? lastKeepAlive = null;
            Boolean  channelKnown;
            Boolean  streamMatched;
            UInt32 lastTimestamp = 0;
            Int32 packetLength = 0;
            Int32 StartIndex = 0;
            UInt16  lastSequenceNumber = 0;
            Byte[] receiveBuffer = new Byte[204800];
            UInt16  sequenceNumber = 0;
            Boolean isEnabled = true;
            UInt32 remoteSsrc = 0;

            Int32 bytesRead = 0;
            // Cancellation is checked only after Read returns data, so the token does not
            // interrupt a Read that is blocked.
            while ((bytesRead = ConnectionStream.Read(receiveBuffer, 0, BufferSize)) > 0 &&
                   !cancellationToken.IsCancellationRequested)
            {
                // The inner loop ends only when StartIndex reaches bytesRead, so nothing is left
                // over when the next Read writes at offset 0.
                StartIndex = 0;

                while (StartIndex < bytesRead)
                {
                    // Four bytes are needed to test the '$' marker and read the channel and
                    // two-byte length, or to check for RTSP text. For example, with bytesRead 1000
                    // and StartIndex 998, the two leftover bytes move to offsets 0-1 and the next
                    // Read fills the buffer from offset 2.
                    while (bytesRead - StartIndex <= 3)
                    {
                        Int32 remaining = bytesRead - StartIndex;
                        Buffer.BlockCopy(receiveBuffer, StartIndex, receiveBuffer, 0, remaining);
                        StartIndex = 0;
                        bytesRead = remaining;
                        Int32 readCount = ConnectionStream.Read(receiveBuffer, bytesRead, BufferSize - bytesRead);
                        if (readCount <= 0)
                            throw new System.Exception(string.Format("Ошибка чтения из сокета 1"));
                        bytesRead += readCount;
                    }

                    // 0x24 opens an interleaved frame: one channel byte, then a big-endian 16-bit
                    // payload length.
                    if (receiveBuffer[StartIndex] == 0x24)
                    {
                        StartIndex += 1;
                        Byte channelId = receiveBuffer[StartIndex];
                        channelKnown = false;
                        // This only records whether any stream uses the channel. Packets on
                        // unknown channels are still skipped by their length, which keeps the
                        // parser aligned.
                        foreach (StreamSettings settings in _streams)
                        {
                            if (settings.ChannelId == channelId)
                            {
                                channelKnown = true;
                                break;
                            }
                        }
                        // For example, length bytes 0x05 0xDC give 1500.
                        packetLength = (receiveBuffer[StartIndex + 1] << 8) | receiveBuffer[StartIndex + 2];
                        StartIndex += 3;
                        // Refills until the whole payload is buffered, moving the tail to offset 0
                        // first. packetLength is at most 65535, so it always fits inside the
                        // BufferSize window.
                        while (bytesRead - StartIndex < packetLength)
                        {
                            Int32 remaining = bytesRead - StartIndex;
                            Buffer.BlockCopy(receiveBuffer, StartIndex, receiveBuffer, 0, remaining);
                            StartIndex = 0;
                            bytesRead = remaining;
                            Int32 readCount = ConnectionStream.Read(receiveBuffer, bytesRead, BufferSize - bytesRead);
                            if (readCount <= 0)
                                throw new System.Exception(string.Format("Ошибка чтения из сокета 2"));
                            bytesRead += readCount;
                        }

                        if (channelKnown)
                        {
                            RtpPacket21 packet = new RtpPacket21(receiveBuffer, StartIndex, packetLength);

                            remoteSsrc = packet.Ssrc;

                            // The first packet only records its timestamp, and a packet whose
                            // timestamp is 0 leaves lastTimestamp at 0, so the next packet is
                            // treated as the first. lastTimestamp is a local variable, so it
                            // starts over on each call.
                            if (RtspSession4.IsRealTimeMode) 
                            {
                                if(lastTimestamp == 0)
                                    lastTimestamp = packet.Timestamp;
                                else
                                    if (lastTimestamp != packet.Timestamp 
                                        && RtspSession4.VideoPayloadType == packet.PayloadType)
                                {
                                    packet.Marker = true; // Начинается новый фрейм
                                    lastTimestamp = packet.Timestamp;
                                }
                            }
                            // Only packets whose channel and payload type both match an entry are
                            // delivered. Other packets on a known channel are skipped without a
                            // callback.
                            streamMatched = false;
                            foreach (StreamSettings settings in _streams)
                            {
                                if (settings.ChannelId == channelId && settings.ExpectedPayloadType == packet.PayloadType)
                                {
                                    streamMatched = true;
                                    break;
                                }
                            }

                            if (streamMatched)
                            {
                                sequenceNumber = packet.SequenceNumber;

                                foreach (StreamSettings settings in _streams)
                                {
                                    if (settings.ChannelId == channelId && settings.ExpectedPayloadType == packet.PayloadType)
                                    {
                                        // SequenceOffset holds the sequence number of the previous
                                        // packet for this stream, and IsEnabled records whether
                                        // that packet carried the marker, as written in the update
                                        // loop below.
                                        lastSequenceNumber = settings.SequenceOffset;
                                        isEnabled = settings.IsEnabled;
                                        break;
                                    }
                                }

                                // A packet is forwarded when it directly follows the previous one,
                                // or when the previous one ended a frame. The unchecked 16-bit
                                // subtraction handles wrap-around: previous 65535 and current 0
                                // give 1. Any other gap takes the else branch.
                                if (unchecked((UInt16)(sequenceNumber - lastSequenceNumber)) == 0x01 || isEnabled)
                                {
                                    foreach (StreamSettings settings in _streams)
                                    {
                                        if (settings.ChannelId == channelId && settings.ExpectedPayloadType == packet.PayloadType)
                                        {
                                            Byte[] frameData = null;
                                            if (settings.HeaderPrefix != null)
                                            {
                                                // When PrependHeaderOnFirst is set, HeaderPrefix
                                                // goes only in front of a packet that follows a
                                                // marker. Otherwise every payload gets the prefix.
                                                // For example, a 4-byte prefix and a 1400-byte
                                                // payload give a 1404-byte frame.
                                                if (settings.PrependHeaderOnFirst & isEnabled || settings.PrependHeaderOnFirst == false)
                                                {
                                                    frameData = new Byte[packet.PayloadLength + settings.HeaderPrefix.Length];
                                                    Buffer.BlockCopy(settings.HeaderPrefix, 0, frameData, 0, settings.HeaderPrefix.Length);
                                                    Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, frameData, settings.HeaderPrefix.Length, packet.PayloadLength);
                                                }
                                                else
                                                {
                                                    frameData = new Byte[packet.PayloadLength];
                                                    Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, frameData, 0, packet.PayloadLength);
                                                }
                                            }
                                            else
                                            {
                                                frameData = new Byte[packet.PayloadLength];
                                                Buffer.BlockCopy(packet.Buffer, packet.PayloadOffset, frameData, 0, packet.PayloadLength);
                                            }

                                            // Empty payloads are not delivered, and FrameReceived
                                            // is invoked only if it is set.
                                            if (frameData != null && frameData.Length > 0)
                                            {
                                                if (settings.FrameReceived != null)
                                                    settings.FrameReceived(frameData, packet.Marker);
                                            }

                                            // RawDataReceived is invoked without a null check, so
                                            // any stream whose packets carry an RTP header
                                            // extension must have it set.
                                            if (packet.HasExtension)
                                            {
                                                settings.RawDataReceived(packet.ExtensionData);
                                            }

                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // A sequence gap is reported as null data together with the
                                    // packet's marker, and extension data is still passed on.
                                    foreach (StreamSettings settings in _streams)
                                    {
                                        if (settings.ChannelId == channelId && settings.ExpectedPayloadType == packet.PayloadType)
                                        {
                                            if (settings.FrameReceived != null)
                                                settings.FrameReceived(null, packet.Marker);

                                            if (packet.HasExtension)
                                            {
                                                settings.RawDataReceived(packet.ExtensionData);
                                            }

                                            break;
                                        }
                                    }
                                }

                                // Stored after delivery, so the next packet's gap test compares
                                // against this one. IsEnabled ends up true only when this packet
                                // had the marker.
                                foreach (StreamSettings settings in _streams)
                                {
                                    if (settings.ChannelId == channelId && settings.ExpectedPayloadType == packet.PayloadType)
                                    {
                                        settings.SequenceOffset = sequenceNumber;
                                        settings.IsEnabled = false;

                                        if (packet.Marker)
                                        {
                                            settings.IsEnabled = true;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        // Moves past the payload whether or not it was delivered, which keeps
                        // StartIndex on a packet boundary.
                        StartIndex += packetLength;
                    }
                    else if (receiveBuffer[StartIndex] == 0x52 && receiveBuffer[StartIndex + 1] == 0x54 && receiveBuffer[StartIndex + 2] == 0x53 && receiveBuffer[StartIndex + 3] == 0x50) //RTSP
                    {
                        // Bytes spelling RTSP start text inside the interleaved stream. The parser
                        // skips that text by jumping to the next 0x24 byte in the buffered data.
                        Int32 nextIndex = ByteSearch.IndexOf2(receiveBuffer, new Byte[] { 36 }, StartIndex, bytesRead - StartIndex);
                        if (nextIndex != -1)
                        {
                            StartIndex = nextIndex;
                        }
                        else
                        {
                            // If no 0x24 byte is buffered, the tail is moved to the front and more
                            // data is read until one appears. If the tail fills BufferSize without
                            // one, the loop stops and an exception is thrown.
                            Boolean found = false;
                            while (bytesRead - StartIndex < BufferSize)
                            {
                                Int32 remaining = bytesRead - StartIndex;
                                Buffer.BlockCopy(receiveBuffer, StartIndex, receiveBuffer, 0, remaining);
                                StartIndex = 0;
                                bytesRead = remaining;
                                Int32 readCount = ConnectionStream.Read(receiveBuffer, bytesRead, BufferSize - bytesRead);
                                if (readCount <= 0)
                                    throw new System.Exception(string.Format("Ошибка чтения из сокета 4"));
                                bytesRead += readCount;

                                nextIndex = ByteSearch.IndexOf2(receiveBuffer, new Byte[] { 36 }, StartIndex, bytesRead - StartIndex);
                                if (nextIndex != -1)
                                {
                                    StartIndex = nextIndex;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                throw new System.Exception(string.Format("Ответ RTSP пришёл. Не найден следующий RTP-пакет."));
                            }
                        }
                    }
                    else
                    {
                        // Any other leading byte means the parser is out of alignment, so it
                        // resynchronises on the next 0x24 byte.
                        Int32 nextIndex = ByteSearch.IndexOf2(receiveBuffer, new Byte[] { 36 }, StartIndex, bytesRead - StartIndex);
                        if (nextIndex != -1)
                        {
                            StartIndex = nextIndex;
                        }
                        else
                        {
                            Boolean found = false;
                            // Unlike the RTSP branch, nothing is carried over here. Each read
                            // replaces the buffer from offset 0, and the loop ends only when a
                            // 0x24 byte is found or a read fails.
                            while (true)
                            {
                                Int32 remaining = 0;
                                Buffer.BlockCopy(receiveBuffer, StartIndex, receiveBuffer, 0, remaining);
                                StartIndex = 0;
                                bytesRead = remaining;
                                Int32 readCount = ConnectionStream.Read(receiveBuffer, bytesRead, BufferSize - bytesRead);
                                if (readCount <= 0)
                                    throw new System.Exception(string.Format("Ошибка чтения из сокета 5"));
                                bytesRead += readCount;

                                nextIndex = ByteSearch.IndexOf2(receiveBuffer, new Byte[] { 36 }, StartIndex, bytesRead - StartIndex);
                                if (nextIndex != -1)
                                {
                                    StartIndex = nextIndex;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                throw new System.Exception(string.Format("Не найден следующий RTP-пакет."));
                            }
                        }
                    }
                }
                // посылаем команду keep alive
                if (RtspSession4.UseRtcp
                    &&
                    IntervalTimer.HasTimedOut(ref lastKeepAlive, RtspSession4.ChannelIndex * 1000, false))
                {
                    // This block runs after each fully parsed chunk, when UseRtcp is set and
                    // IntervalTimer reports that the ChannelIndex * 1000 interval has passed. UDP
                    // sessions get the prebuilt RTCP packet on _rtcpStream.
                    if (RtspSession4.UseUdp)
                    {
                        // Writes the last seen remote SSRC in big-endian order into two places in
                        // the packet. Until an RTP packet has arrived, this value is 0.
                        UInt32 ssrc = (remoteSsrc != 0) ? remoteSsrc : 0;
                        rtcpPacket[8] = (Byte)(ssrc >> 24);
                        rtcpPacket[9] = (Byte)((ssrc & 0x00FF0000) >> 16);
                        rtcpPacket[10] = (Byte)((ssrc & 0x0000FF00) >> 8);
                        rtcpPacket[11] = (Byte)(ssrc & 0x000000FF);
                        rtcpPacket[40] = (Byte)(ssrc >> 24);
                        rtcpPacket[41] = (Byte)((ssrc & 0x00FF0000) >> 16);
                        rtcpPacket[42] = (Byte)((ssrc & 0x0000FF00) >> 8);
                        rtcpPacket[43] = (Byte)(ssrc & 0x000000FF);

                        // Authenticated sessions receive the packet as Base64 text encoded in
                        // UTF-8; all others receive the raw bytes.
                        Byte[] encodedPacket = Encoding.UTF8.GetBytes(System.Convert.ToBase64String(rtcpPacket));

                        try
                        {
                            if (ConnectionStream == null)
                            {
                                // This break leaves the read loop with bytesRead still positive,
                                // so ReceiveFrames returns without the end-of-stream exception.
                                break;
                            }

                            if (RtspSession4.IsAuthenticated)
                            {
                                _rtcpStream.Write(encodedPacket, 0, encodedPacket.Length);
                            }
                            else
                            {
                                _rtcpStream.Write(rtcpPacket, 0, rtcpPacket.Length);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // A failed write is only logged, and reading continues.
                            Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                        }
                    }
                    else
                    {
                        // Without UDP, the keep-alive is a GET_PARAMETER request written to the
                        // connection stream. StreamIndex is post-incremented, so each request
                        // carries the next value in its CSeq slot.
                        String request = String.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n",
                                                                                   RtspSession4.ServerVersion,
                                                                                   RtspSession4.StreamIndex++,
                                                                                   RtspSession4.CameraModel,
                                                                                   RtspSession4.SessionId);
                        Byte[] requestBytes = Encoding.ASCII.GetBytes(request);

                        try
                        {
                            if (ConnectionStream == null)
                            {
                                break;
                            }

                            ConnectionStream.Write(requestBytes, 0, requestBytes.Length);
                        }
                        catch (System.Exception ex)
                        {
                            Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                        }
                    }
                }
            };

            // Reached when Read returns 0 or less. Leaving through cancellation or the break keeps
            // bytesRead positive, so the method returns normally in those cases.
            if (bytesRead <= 0)
                throw new System.Exception(string.Format("Ошибка чтения из сокета 3"));
        } while (false);
    }
}
