/*
 * Reads an RTSP connection that carries RTP interleaved in '$'-framed blocks, hands each RTP
 * payload to the matching PendingFrame callbacks, and periodically sends a keepalive.
 * RtspReceiver.Run owns a single buffer. When a block is split across reads it moves the partial
 * data to the front and refills. After an RTSP reply or unknown bytes it resynchronises on the
 * next '$' byte. Per track it keeps the previous sequence number in id and the previous marker in
 * isEnabled, so the same PendingFrame objects carry that state from packet to packet. After each
 * read chunk is consumed, the keepalive is either an RTCP report on the RTP stream or a
 * GET_PARAMETER request on the RTSP stream, chosen by the session's IsEnabled flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

/// <summary>
/// Pairs a stream with a lock object created fresh for each instance; code sharing BaseStream can
/// lock on SyncRoot.
/// </summary>
public class LockedStream
{
    public System.IO.Stream BaseStream;
    public object SyncRoot;

    public LockedStream(System.IO.Stream stream)
    {
        this.BaseStream = stream;
        this.SyncRoot = new object();
    }
}

public class RtspReceiver
{
    /// <summary>
    /// Refills request ReadChunkSize minus the bytes already held, so the buffer never holds more
    /// than this, and a block of up to 65535 bytes plus its 4-byte header always fits.
    /// </summary>
    private const int ReadChunkSize = 100 * 1024; // ~приём из сокета 100 КБ за раз
    Stream ConnectionStream;
    Stream _rtpStream;
    /// <summary>
    /// Tracks are matched by width against the interleaved channel and by timestamp against the RTP
    /// payload type; Run overwrites their id and isEnabled with per-track sequence state.
    /// </summary>
    List<PendingFrame> _downloadingTracksInfo;
    /// <summary>
    /// Session state read on every packet and at keepalive time; its PayloadVersion is incremented
    /// for each GET_PARAMETER CSeq.
    /// </summary>
    CameraStreamBase5 RtspSession4;
    
    public RtspReceiver(Stream rtspStream, Stream rtpStream, List<PendingFrame> downloadingTracksInfo, CameraStreamBase5 cameraPart)
    {
        ConnectionStream = rtspStream;
        _rtpStream = rtpStream;
        _downloadingTracksInfo = downloadingTracksInfo;            
        RtspSession4 = cameraPart;
    }

    /// <summary>
    /// Ends by throwing when the connection stream returns 0 bytes. It returns normally when
    /// cancellation is seen or when ConnectionStream is null at keepalive time.
    /// </summary>
    public void Run(CancellationToken cancelToken)
    {
        const int BufferSize = 204800;
       
        uint ssrc = 0;

        // Послать RTCP - Receiver report - Пакет приёмника
        uint rrSsrc = (uint)(-1034301696 + DateTime.Now.Second);
        // Interleaved header: '$', channel 1, and a big-endian 16-bit length of 52 for the data
        // that follows.
        byte[] rr = { 36, 1, 0, 52 };
        // The report is built with ssrc still 0; the last seen SSRC is written into the finished
        // array before each send.
        byte[] rrData = SegmentPacket.BuildControlPacket(rrSsrc, ssrc, 0, 0, 0, 0, 0, 0);
        byte[] sdesData = NameRequestPacket2.BuildNameRequest(rrSsrc, 1, 10, Dns.GetHostName());

        // Header, report and name request are joined into one array whose fixed offsets the
        // keepalive code overwrites.
        rr = ByteArrayJoiner.Concat2(rr, rrData).ToArray();
        rr = ByteArrayJoiner.Concat2(rr, sdesData).ToArray();

        // Keepalive timing state, passed by ref to every IntervalTimer.HasTimedOut check so it
        // persists across loop passes.
        int? keepAliveTick = null;
        int dataSize = 0;
        int pos = 0;

        byte[] buffer = new byte[BufferSize];
        ushort lastSequenceNumber = 0;
        ushort seqN = 0;
        bool lostPacket = true;
        // Timestamp of the last packet that began a new timestamp; 0 means none recorded yet.
        uint prevSendTS = 0;

        int readSize;
        // Read runs before the cancellation test, so a cancellation is noticed only after data or
        // end of stream arrives.
        while (((readSize = ConnectionStream.Read(buffer, 0, ReadChunkSize)) > 0) && (!cancelToken.IsCancellationRequested))
        {
            pos = 0;
            // Each branch below either consumes a whole block or moves pos to the next '$'.
            while (pos < readSize)
            {
                // Four bytes cover both the '$' header (marker, channel, 2-byte length) and the
                // "RTSP" check. Leftover bytes move to the start and the rest is refilled; a
                // closed stream throws.
                while (readSize - pos < 4)
                {
                    int fill = readSize - pos;
                    Buffer.BlockCopy(buffer, pos, buffer, 0, fill);
                    pos = 0;
                    readSize = fill;
                    int toread = ConnectionStream.Read(buffer, readSize, (ReadChunkSize - readSize));

                    if (toread <= 0)
                        throw new Exception("Ошибка чтения из сокета 1");
                    readSize += toread;
                }

                // Interleaved data block: '$', channel byte, big-endian 16-bit length, then that
                // many bytes of RTP or RTCP.
                if (buffer[pos] == 0x24) // '$'
                {
                    pos++;
                    byte chan = buffer[pos];

                    bool rv = false;
                    // Only channels listed in the tracks are parsed; other blocks are skipped
                    // whole by pos += dataSize below.
                    foreach (var trackInfo in _downloadingTracksInfo)
                    {
                        if (trackInfo.width == chan)
                        {
                            rv = true;
                            break;
                        }
                    }


                    // Example: bytes 0x01 0x2C give 256 + 44 = 300 data bytes.
                    dataSize = (buffer[pos + 1] << 8) | buffer[pos + 2];
                    pos += 3;

                    // Same compaction until the whole block is held, so RtpPacket15 always sees
                    // dataSize bytes from pos.
                    while (readSize - pos < dataSize)
                    {
                        int fill = readSize - pos;
                        Buffer.BlockCopy(buffer, pos, buffer, 0, fill);
                        pos = 0;
                        readSize = fill;
                        int toread = ConnectionStream.Read(buffer, readSize, (ReadChunkSize - readSize));

                        if (toread <= 0)
                            throw new Exception("Ошибка чтения из сокета 2");
                        readSize += toread;
                    }

                    if (rv)
                    {                           
                        RtpPacket15 rtpPacket = new RtpPacket15(buffer, pos, dataSize);
                        // Kept for the next receiver report.
                        ssrc = rtpPacket.ssrc;
                        // While logged in, the first packet only records its timestamp. After
                        // that, the first video packet with a new timestamp gets its marker forced
                        // on, so a timestamp change acts as a frame boundary even when the sender
                        // left the bit clear.
                        if (RtspSession4.IsLoggedIn)
                        {
                            if (prevSendTS == 0)
                                prevSendTS = rtpPacket.timestamp;
                            else if (prevSendTS != rtpPacket.timestamp &&
                                     RtspSession4.PayloadTypeVideo == rtpPacket.payloadType)
                            {
                                rtpPacket.marker = true;
                                prevSendTS = rtpPacket.timestamp;
                            }
                        }

                        // The packet is handled only when a track matches both its channel and its
                        // payload type; otherwise it is dropped.
                        bool found = false;
                        foreach (PendingFrame trackInfo in _downloadingTracksInfo)
                        {
                            if (trackInfo.width == chan &&
                                trackInfo.timestamp == rtpPacket.payloadType)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            // lastSequenceNumber and lostPacket take the track's id and isEnabled,
                            // which hold the previous packet's sequence number and marker, written
                            // at the end of this block.
                            seqN = rtpPacket.sequenceNumber;
                            foreach (var trackInfo in _downloadingTracksInfo)
                            {
                                if (trackInfo.width == chan &&
                                    trackInfo.timestamp == rtpPacket.payloadType)
                                {
                                    lastSequenceNumber = trackInfo.id;
                                    lostPacket = trackInfo.isEnabled;
                                    break;
                                }
                            }

                            // The payload is delivered when the sequence number is one more than
                            // the last, using ushort wrap (last 65535, now 0 gives 1). It is also
                            // delivered when the previous packet had its marker set. Last 7 and
                            // now 10 gives 3, which is a gap unless a marker preceded it.
                            if ((ushort)(seqN - lastSequenceNumber) == 1 || lostPacket)
                            {
                                foreach (var trackInfo in _downloadingTracksInfo)
                                {
                                    if (trackInfo.width == chan &&
                                        trackInfo.timestamp == rtpPacket.payloadType)
                                    {
                                        byte[] payload;
                                        // The track's data bytes go in front of every packet's
                                        // payload on non-keyframe tracks. On keyframe tracks they
                                        // go only in front of the first packet after a marker.
                                        if (trackInfo.data != null &&
                                            (trackInfo.isKeyFrame && lostPacket || !trackInfo.isKeyFrame))
                                        {
                                            payload = new byte[rtpPacket.payloadLength + trackInfo.data.Length];
                                            Buffer.BlockCopy(trackInfo.data, 0, payload, 0, trackInfo.data.Length);
                                            Buffer.BlockCopy(rtpPacket.rawData, rtpPacket.payloadOffset, payload, trackInfo.data.Length, rtpPacket.payloadLength);
                                        }
                                        else
                                        {
                                            payload = new byte[rtpPacket.payloadLength];
                                            Buffer.BlockCopy(rtpPacket.rawData, rtpPacket.payloadOffset, payload, 0, rtpPacket.payloadLength);
                                        }

                                        // Empty payloads are not passed on, and onData may be null
                                        // here.
                                        if (payload != null && payload.Length != 0 && trackInfo.onData != null)
                                        {
                                            trackInfo.onData(payload, rtpPacket.marker);
                                        }

                                        // With an RTP header extension present, the packet's
                                        // SendTS goes to onComplete, which must be set on any
                                        // track whose packets carry one.
                                        if (rtpPacket.hasExtension)
                                        {
                                            trackInfo.onComplete(rtpPacket.SendTS);
                                        }

                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (var trackInfo in _downloadingTracksInfo)
                                {
                                    if (trackInfo.width == chan &&
                                        trackInfo.timestamp == rtpPacket.payloadType)
                                    {
                                        // A gap is reported as a null payload with the packet's
                                        // marker; this packet's bytes are not delivered.
                                        trackInfo.onData(null, rtpPacket.marker);

                                        if (rtpPacket.hasExtension)
                                        {
                                            trackInfo.onComplete(rtpPacket.SendTS);
                                        }

                                        break;
                                    }
                                }
                            }

                            // This packet's sequence number and marker are stored on the track for
                            // the next comparison, whether or not it was delivered.
                            foreach (var trackInfo in _downloadingTracksInfo)
                            {
                                if (trackInfo.width == chan &&
                                    trackInfo.timestamp == rtpPacket.payloadType)
                                {
                                    trackInfo.id = seqN;
                                    trackInfo.isEnabled = rtpPacket.marker;
                                    break;
                                }
                            }
                        }
                    }

                    // The block is skipped whether parsed or not; the loop's 4-byte check then
                    // guards the next header.
                    pos += dataSize;
                    continue;
                }
                else if ((buffer[pos] == 82) && (buffer[pos + 1] == 84) && (buffer[pos + 2] == 83) &&
                         (buffer[pos + 3] == 80)) //"RTSP"
                {
                    int ofs = ByteSearch.IndexOf2(buffer, new byte[] { 36 }, pos, readSize - pos);
                    if (ofs != -1)
                    {
                        pos = ofs;
                    }
                    else
                    {
                        // With no '$' held, everything buffered is discarded (fill is 0) and fresh
                        // chunks are read until one contains a '$'; a closed stream throws.
                        bool found = false;
                        while (true)
                        {
                            int fill = 0;
                            Buffer.BlockCopy(buffer, pos, buffer, 0, fill);
                            pos = 0;
                            readSize = fill;
                            int toread = ConnectionStream.Read(buffer, readSize, (ReadChunkSize - readSize));

                            if (toread <= 0)
                                throw new Exception("Ошибка чтения из сокета 4");
                            readSize += toread;

                            ofs = ByteSearch.IndexOf2(buffer, new byte[] { 36 }, pos, readSize - pos);
                            if (ofs != -1)
                            {
                                pos = ofs;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                            throw new Exception("Ответ RTSP пришёл. Не найден следующий RTP-пакет.");
                    }
                }
                else
                {
                    // Any other byte means the stream is out of step; it resynchronises on the
                    // next '$' the same way.
                    int ofs = ByteSearch.IndexOf2(buffer, new byte[] { 36 }, pos, readSize - pos);
                    if (ofs != -1)
                    {
                        pos = ofs;
                    }
                    else
                    {
                        bool found = false;
                        while (true)
                        {
                            int fill = 0;
                            Buffer.BlockCopy(buffer, pos, buffer, 0, fill);
                            pos = 0;
                            readSize = fill;
                            int toread = ConnectionStream.Read(buffer, readSize, (ReadChunkSize - readSize));

                            if (toread <= 0)
                                throw new Exception("Ошибка чтения из сокета 5");
                            readSize += toread;

                            ofs = ByteSearch.IndexOf2(buffer, new byte[] { 36 }, pos, readSize - pos);
                            if (ofs != -1)
                            {
                                pos = ofs;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                            throw new Exception("Не найден следующий RTP-пакет.");
                    }
                }
            }

            // Checked only after a whole read chunk is consumed, so a blocked Read delays the
            // keepalive; the timer is given ReconnectDelay × 1000.
            if (RtspSession4.IsAuthenticated && IntervalTimer.HasTimedOut(ref keepAliveTick,
                    (double)(RtspSession4.ReconnectDelay * 1000), false)) // отправить активность
            {
                // IsEnabled selects an RTCP report on the RTP stream; otherwise a GET_PARAMETER
                // request goes over the RTSP connection.
                if (RtspSession4.IsEnabled)
                {
                    // The last seen SSRC is written most significant byte first at offsets 8–11
                    // and 40–43; ssrc 0x11223344 makes rr[8] 0x11 and rr[11] 0x44.
                    rr[8] = (byte)(ssrc >> 24);
                    rr[9] = (byte)((ssrc & 0x00FF0000) >> 16);
                    rr[10] = (byte)((ssrc & 0x0000FF00) >> 8);
                    rr[11] = (byte)(ssrc & 0x000000FF);
                    rr[40] = (byte)(ssrc >> 24);
                    rr[41] = (byte)((ssrc & 0x00FF0000) >> 16);
                    rr[42] = (byte)((ssrc & 0x0000FF00) >> 8);
                    rr[43] = (byte)(ssrc & 0x000000FF);

                    // When IsSecure, the packet is sent as Base64 text encoded to UTF-8 instead of
                    // raw bytes.
                    byte[] encrypted = RtspSession4.IsSecure
                        ? Encoding.UTF8.GetBytes(
                            Convert.ToBase64String(rr))
                        : rr;
                    int toSend = encrypted.Length;
                    try
                    {
                        // A null ConnectionStream ends the receive loop, and Run then returns
                        // normally.
                        if (ConnectionStream == null)
                            break;

                        _rtpStream.Write(encrypted, 0, toSend);
                    }
                    catch (Exception ex)
                    {
                        // Write failures are logged and receiving carries on.
                        Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                }
                else
                {
                    // CSeq takes PayloadVersion and then increments it, so each request gets the
                    // next number.
                    var str = $"GET_PARAMETER {RtspSession4.Location} " +
                              $"RTSP/1.0\r\nCSeq: {RtspSession4.PayloadVersion++}\r\n" +
                              $"Session: {RtspSession4.ProfileName}\r\n" +
                              $"Authorization: {RtspSession4.AudioCodec}\r\n\r\n";
                    byte[] encrypted = Encoding.ASCII.GetBytes(str);
                    int toSend = encrypted.Length;
                    // Отправка запроса

                    try
                    {
                        if (ConnectionStream == null)
                            break;

                        ConnectionStream.Write(encrypted, 0, toSend);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                }
            }
        }
        
        // readSize is 0 here only when Read returned nothing, meaning the peer closed the stream.
        // Cancelled or broken-out loops leave it positive and return normally.
        if (readSize <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
