/*
 * Splits an RTSP connection that carries TCP-interleaved data. Each frame is a 0x24 byte, a
 * channel byte and a two-byte big-endian length, followed by that many bytes. ReceiveLoop passes
 * RTP payloads to the ChannelHandler whose channel and payload type match, and checks sequence
 * continuity for each handler. It also logs and skips RTSP text found between frames, and after
 * each read may send an RTCP report built once at the start. Every read and write locks the object
 * passed in by the caller, so another user of the same stream can fit its own traffic in between.
 */
using Gardalor.Frames.Sound;
using Basic.Utils.Network;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class rtpListenerTCP
{
    /// <summary>
    /// Shared with the creator; it is held only around single Read or Write calls, never during
    /// parsing.
    /// </summary>
    private object NetworkSync;

    /// <summary>
    /// Upper bound on the bytes any read leaves in the buffer; an interleaved length is at most
    /// 65535, so a whole frame plus its header always fits.
    /// </summary>
    private const int BUFFER_SIZE = 102400;

    //
    // Сводка:
    //     Поток для чтения.
    private Stream messageReader;

    //
    // Сводка:
    //     Поток для письма.
    private Stream messageWriter;

    /// <summary>
    /// Matched by Chanel and rtpPacketTypeId; each handler also keeps its last sequence number and
    /// first-packet flag from one packet to the next.
    /// </summary>
    private List<ChannelHandler> lstWaitsCmd;

    /// <summary>
    /// Supplies the RTCP switch, the RTCP interval in seconds and whether reports are sent as
    /// Base64 text.
    /// </summary>
    private RtpSettings rpRTPData;

    //
    // Сводка:
    //     Конструктор listener TCP.
    public rtpListenerTCP(List<ChannelHandler> lstWaitsCmd, RtpSettings rpRTPData, NetworkStream reader, NetworkStream writer, object syncLock)
    {
        this.NetworkSync = syncLock;
        this.messageReader = reader;
        this.messageWriter = writer;
        this.lstWaitsCmd = lstWaitsCmd;
        this.rpRTPData = rpRTPData;
    }

    //
    // Сводка:
    //     Запускает прослушивание команд.
    public void ReceiveLoop(CancellationToken token)
    {
        // Holds the SSRC of the latest RTP packet on a known channel; it is 0 when the report is
        // built, and later sends patch the current value into the report.
        uint ssrc = 0u;
        // Varies with the current second of the minute, 0 to 59.
        uint senderId = (uint)(-1034301696 + DateTime.Now.Second);
        // Create new rtcp header for checking the connection on the camera side.
        byte[] hdrRtcp = new byte[] { 36, 1, 0, 52 };

        // The report starts with an interleaved header for channel 1 declaring 52 bytes; the
        // blocks built here are appended, and the array is reused and patched in place for every
        // send.
        byte[] sender = rtcpRrHeader.Create(ssrc, senderId, 0, 0, 0u, 0u, 0u, 0u);
        byte[] sdes = SdesBuilder.Create(ssrc, 1, 10, Dns.GetHostName());

        hdrRtcp = ByteArrayJoiner.Join(hdrRtcp, sender).ToArray();
        hdrRtcp = ByteArrayJoiner.Join(hdrRtcp, sdes).ToArray();

        // Null until the timer helper first records a time.
        int? lastRtcpTime = null;
        int packetLength = 0;
        int offset = 0;
        bool channelKnown;
        ushort lastSequence = 0;

        // Twice BUFFER_SIZE is allocated, but every read is sized so that at most BUFFER_SIZE
        // bytes are ever held.
        byte[] buffer = new byte[204800]; // 200 KB

        ushort sequence = 0;
        bool firstPacket = true;
        int dataLength = 0;
        // Read the stream until cancelled
        while (!token.IsCancellationRequested)
        {
            lock (NetworkSync)
            {
                dataLength = messageReader.Read(buffer, 0, BUFFER_SIZE);
            }
            // A return of 0 or less means the stream ended; the break leads to the exception after
            // the loop.
            if (dataLength <= 0)
            {
                break;
            }

            offset = 0;
            while (offset < dataLength)
            {
                // Fewer than 4 bytes cannot hold a frame header or the RTSP check, so the tail is
                // moved to the start and more is read before parsing resumes; e.g. 2 leftover
                // bytes move to indexes 0 and 1, and the next read fills from index 2.
                if (dataLength - offset < 4)
                {
                    int remaining = dataLength - offset;
                    Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                    offset = 0;
                    dataLength = remaining;
                    int read;
                    lock (NetworkSync)
                    {
                        read = messageReader.Read(buffer, dataLength, BUFFER_SIZE - dataLength);
                    }
                    if (read <= 0)
                    {
                        throw new Exception("Error reading from socket 1");
                    }
                    dataLength += read;
                    continue;
                }

                if (buffer[offset] == 36) //(0x24)
                {
                    // We got a TCP-interleaved package
                    offset++;
                    byte channel = buffer[offset];
                    channelKnown = false;
                    foreach (ChannelHandler item in lstWaitsCmd)
                    {
                        if (item.Chanel == channel)
                        {
                            channelKnown = true;
                            break;
                        }
                    }
                    // Big-endian length: the bytes 0x05 and 0xDC give 1500.
                    packetLength = buffer[offset + 1] << 8 | buffer[offset + 2];
                    // Skips the channel byte and both length bytes, so offset now points at the
                    // payload.
                    offset += 3;
                    // Refills until the whole payload is present, each time moving the unread tail
                    // to index 0; e.g. with 4 payload bytes left in a 1000-byte read and a length
                    // of 1500, those 4 bytes move to index 0 and reads continue from index 4.
                    while (dataLength - offset < packetLength)
                    {
                        int remaining = dataLength - offset;
                        Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                        offset = 0;
                        dataLength = remaining;
                        int read;
                        lock (NetworkSync)
                        {
                            // Receive the remaining data to the full size of the package
                            read = messageReader.Read(buffer, dataLength, BUFFER_SIZE - dataLength);
                        }
                        if (read <= 0)
                        {
                            throw new Exception("Error reading from socket 2");
                        }

                        dataLength += read;
                    }

                    // Frames on unknown channels are still consumed by the offset advance below.
                    if (channelKnown)
                    {
                        RtpPacket rtpPacket = new RtpPacket(buffer, offset, packetLength);
                        // Taken before the payload-type check, so the report reflects any packet
                        // on a known channel.
                        ssrc = rtpPacket.ssrc;

                        bool typeKnown = false;
                        foreach (ChannelHandler item in lstWaitsCmd)
                        {
                            if (item.Chanel == channel && item.rtpPacketTypeId == rtpPacket.payloadType)
                            {
                                typeKnown = true;
                                break;
                            }
                        }
                        if (typeKnown)
                        {
                            sequence = rtpPacket.sequenceNumber;
                            foreach (ChannelHandler item2 in lstWaitsCmd)
                            {
                                if (item2.Chanel == channel && item2.rtpPacketTypeId == rtpPacket.payloadType)
                                {
                                    lastSequence = item2.rtpPacketSeqId;
                                    firstPacket = item2.flagFirstPacket;
                                    break;
                                }
                            }

                            // The unsigned 16-bit subtraction handles wraparound: after 65535,
                            // sequence 0 gives (ushort)(0 - 65535) = 1 and counts as consecutive.
                            // A packet that follows a marker is accepted whatever its number,
                            // because the marker sets flagFirstPacket below.
                            if ((ushort)(sequence - lastSequence) == 1 || firstPacket)
                            {
                                foreach (ChannelHandler container in lstWaitsCmd)
                                {
                                    if (container.Chanel == channel && container.rtpPacketTypeId == rtpPacket.payloadType)
                                    {
                                        byte[] array = null;
                                        // With haveExtraHeader, the handler's rtpPacketSpsPps
                                        // bytes are put in front of a packet only when it starts a
                                        // frame; without it they go in front of every payload.
                                        if (container.rtpPacketSpsPps != null && ((container.haveExtraHeader && firstPacket) || !container.haveExtraHeader))
                                        {
                                            array = new byte[rtpPacket.payloadSize + container.rtpPacketSpsPps.Length];
                                            Buffer.BlockCopy(container.rtpPacketSpsPps, 0, array, 0, container.rtpPacketSpsPps.Length);
                                            Buffer.BlockCopy(rtpPacket.payload, rtpPacket.payloadOffset, array, container.rtpPacketSpsPps.Length, rtpPacket.payloadSize);
                                        }
                                        else
                                        {
                                            array = new byte[rtpPacket.payloadSize];
                                            Buffer.BlockCopy(rtpPacket.payload, rtpPacket.payloadOffset, array, 0, rtpPacket.payloadSize);
                                        }

                                        // Empty payloads, and handlers without a callback, are
                                        // skipped.
                                        if (array != null && array.Length != 0 && container.OnDataCallback != null)
                                        {
                                            container.OnDataCallback(array, rtpPacket.marker);
                                        }

                                        // The handler hears that the stream ended only when the
                                        // packet says so.
                                        if (!rtpPacket.endOfStream)
                                        {
                                            break;
                                        }
                                        container.OnStreamFinished(rtpPacket.streamIndex);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Out of sequence: the payload is dropped and the callback gets
                                // null with the marker bit, so the consumer sees a gap instead of
                                // data.
                                foreach (ChannelHandler item5 in lstWaitsCmd)
                                {
                                    if (item5.Chanel == channel && item5.rtpPacketTypeId == rtpPacket.payloadType)
                                    {
                                        item5.OnDataCallback(null, rtpPacket.marker);
                                        if (!rtpPacket.endOfStream)
                                        {
                                            break;
                                        }
                                        item5.OnStreamFinished(rtpPacket.streamIndex);
                                        break;
                                    }
                                }
                            }

                            // Runs for both accepted and dropped packets, so the next packet is
                            // compared with this one; the marker sets flagFirstPacket, which makes
                            // the packet after a frame end start a new frame.
                            foreach (ChannelHandler item6 in lstWaitsCmd)
                            {
                                if (item6.Chanel == channel && item6.rtpPacketTypeId == rtpPacket.payloadType)
                                {
                                    item6.rtpPacketSeqId = sequence;
                                    item6.flagFirstPacket = false;
                                    if (!rtpPacket.marker)
                                    {
                                        break;
                                    }
                                    item6.flagFirstPacket = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Moves past the payload whether or not it was delivered.
                    offset += packetLength;
                }
                // Answer for OPTIONS
                else if (buffer[offset] == 82 /*0x52*/ && buffer[offset + 1] == 84 /*0x54*/ && buffer[offset + 2] == 83 /*0x53*/ && buffer[offset + 3] == 80 /*0x50*/)
                {
                    //  Calculate where the answer begins and ends.
                    int end = RtspResponseParser.Find(buffer, new byte[1] { 36 }, offset, dataLength - offset);
                    // The four bytes spell RTSP and start a text response; the text ends at the
                    // next 0x24 byte, which begins the following interleaved frame, and if one is
                    // found the text is logged and skipped.
                    if (end != -1)
                    {
                        Logger.Record("Accepted an answer to the Options request." + Environment.NewLine + "Answer: " + Encoding.UTF8.GetString(buffer, offset, end - offset));
                        offset = end;
                    }
                    else // If the answer is bigger, we dump and read the answer further.
                    {
                        // Without a 0x24, the text is moved to the buffer start and more is read
                        // until one appears; once BUFFER_SIZE bytes are held without one, the loop
                        // ends and the exception below is thrown.
                        bool found = false;
                        // Read in the buffer until we find the end of the packet.
                        while (dataLength - offset < BUFFER_SIZE)
                        {
                            int remaining = dataLength - offset;
                            Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                            offset = 0;
                            dataLength = remaining;
                            int read;
                            lock (NetworkSync)
                            {
                                read = messageReader.Read(buffer, dataLength, BUFFER_SIZE - dataLength);
                            }

                            if (read <= 0)
                            {
                                throw new Exception("Foot reading error 4");
                            }

                            // The search below starts again at index 0 over everything held,
                            // because the move reset offset.
                            dataLength += read;
                            // Any package begins with the symbol $ (0x24)
                            end = RtspResponseParser.Find(buffer, new byte[1] { 36 /*0x24*/ }, offset, dataLength - offset);
                            if (end != -1)
                            {
                                Logger.Record("Accepted an answer to the Options request." + Environment.NewLine + "Answer: " + Encoding.UTF8.GetString(buffer, offset, end - offset));
                                offset = end;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            throw new Exception("The next RTP package is not found.");
                        }
                    }
                }
                else
                {
                    // Bytes that are neither a frame header nor RTSP text are logged as text up to
                    // the next 0x24 and skipped; if the buffer holds no 0x24, the method throws.
                    int end = RtspResponseParser.Find(buffer, new byte[1] { 36 }/*0x24*/, offset, dataLength - offset);
                    if (end != -1)
                    {
                        Logger.Record("Data came to the RTP package." + Environment.NewLine + "Data: " + Encoding.UTF8.GetString(buffer, offset, end - offset));
                        offset = end;
                    }
                    else
                    {
                        throw new Exception("Invalid heading TCP-interleaved package.");
                    }
                }
            }

            // Check the connection on the camera side
            if (rpRTPData.flagSendRTCP && RtcpTimer.IsTimeout(ref lastRtcpTime, (double)(rpRTPData.rtcpTimeoutAfterLastReceivSec * 1000), false))
            {
                // Checked only after a read has been parsed, so no report goes out while a read is
                // blocked; the interval from the settings is in seconds and is passed in
                // milliseconds. The latest SSRC is written big-endian into bytes 8–11 and 40–43,
                // so 0x12345678 becomes 0x12, 0x34, 0x56, 0x78.
                hdrRtcp[8] = (byte)(ssrc >> 24);
                hdrRtcp[9] = (byte)((ssrc & 0xFF0000u) >> 16);
                hdrRtcp[10] = (byte)((ssrc & 0xFF00u) >> 8);
                hdrRtcp[11] = (byte)(ssrc & 0xFFu);

                hdrRtcp[40] = (byte)(ssrc >> 24);
                hdrRtcp[41] = (byte)((ssrc & 0xFF0000u) >> 16);
                hdrRtcp[42] = (byte)((ssrc & 0xFF00u) >> 8);
                hdrRtcp[43] = (byte)(ssrc & 0xFFu);

                // The Base64 form of the patched report, sent only when friendly streaming is on.
                byte[] sendingData = Encoding.UTF8.GetBytes(Convert.ToBase64String(hdrRtcp));
                try
                {
                    lock (NetworkSync)
                    {
                        // A null reader ends the method without sending.
                        if (messageReader == null)
                        {
                            return;
                        }
                    }

                    if (rpRTPData.useFrndlyStreamingData)
                    {
                        lock (NetworkSync)
                        {
                            messageWriter.Write(sendingData, 0, sendingData.Length);
                        }
                    }
                    else
                    {
                        lock (NetworkSync)
                        {
                            messageWriter.Write(hdrRtcp, 0, hdrRtcp.Length);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Send failures are logged, and receiving goes on.
                    Logger.Record(ex, "Error when sending data Camera via RTCP: \n");
                }
            }
        }

        // Throws whenever the last read returned nothing, including cancellation before any read,
        // since dataLength starts at 0; cancellation after data has been read returns normally.
        if (dataLength <= 0)
        {
            throw new Exception("Error reading from socket 3");
        }
    }
}
