/*
 * Splits an RTSP-interleaved TCP stream into packets and delivers their payloads. ReadLoop pulls
 * bytes into one buffer and cuts them into '$'-framed packets. Packets on known channels are
 * parsed as RTP and their payloads go to the matching PendingFrame callbacks, while stray bytes
 * are skipped up to the next '$'. The shared PendingFrame list holds state between packets: id
 * keeps the last sequence number and isEnabled keeps a start-of-frame flag. After each read chunk,
 * an authenticated session whose ReconnectDelay has elapsed gets a keep-alive, either a prebuilt
 * RTCP report or an RTSP GET_PARAMETER request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

/// <summary>
/// Opens, closes and disposes none of the streams passed in; it reads and writes them and changes
/// the PendingFrame objects in the shared list in place.
/// </summary>
public class RtpStreamReader
{
    private const int BufferSize = 1024 * 100;

    private Stream _inputStream;

    private Stream _outputStream;

    private List<PendingFrame> _channels;

    private CameraStreamBase5 _session;

    public RtpStreamReader(Stream inputStream, Stream outputStream, List<PendingFrame> channels, CameraStreamBase5 session)
    {
        _inputStream = inputStream;
        _outputStream = outputStream;
        _channels = channels;
        _session = session;
    }

    /// <summary>
    /// Blocks the calling thread. It returns normally on cancellation and throws when the stream
    /// ends while the loop is running or in the middle of a packet.
    /// </summary>
    public void ReadLoop(CancellationToken cancellationToken)
    {
        uint ssrc = 0u;
        // The sender SSRC for outgoing reports is a fixed base plus the current second, so it
        // takes one of only 60 values.
        uint senderSsrc = (uint)(-1034301696 + DateTime.Now.Second);
        // The outgoing frame starts with an interleaved header of '$', channel 1 and a 16-bit
        // length, followed by the receiver report and the source description.
        byte[] report = new byte[4] { 36, 1, 0, 52 };
        // The report is built with media SSRC 0 because no packet has arrived yet; the SSRC slots
        // are patched from received packets before each send.
        byte[] receiverReport = SegmentPacket.BuildControlPacket(senderSsrc, ssrc, 0, 0, 0u, 0u, 0u, 0u);
        byte[] sourceDescription = NameRequestPacket2.BuildNameRequest(senderSsrc, 1, 10, Dns.GetHostName());
        report = ByteArrayJoiner.Concat2(report, receiverReport).ToArray();
        report = ByteArrayJoiner.Concat2(report, sourceDescription).ToArray();
        int? lastKeepAlive = null;
        int packetLength = 0;
        int offset = 0;
        ushort lastSequence = 0;
        // Each Read asks for at most 102400 minus the bytes already held, so the held bytes never
        // exceed 102400, which is half this buffer.
        byte[] buffer = new byte[204800];
        ushort sequence = 0;
        bool isFirst = true;
        uint lastTimestamp = 0u;
        int bytesRead;
        // Read runs before the cancellation check, so a cancelled loop still waits in one more
        // Read.
        while ((bytesRead = _inputStream.Read(buffer, 0, 102400)) > 0 && !cancellationToken.IsCancellationRequested)
        {
            offset = 0;
            while (offset < bytesRead)
            {
                // Ensures four bytes are held, either a frame header ('$', channel, 16-bit length)
                // or a text signature, by moving the unread tail to the front and reading more.
                // Stream end at this point is fatal.
                while (bytesRead - offset < 4)
                {
                    int remaining = bytesRead - offset;
                    Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                    offset = 0;
                    bytesRead = remaining;
                    int count = _inputStream.Read(buffer, bytesRead, 102400 - bytesRead);
                    if (count <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 1");
                    }
                    bytesRead += count;
                }
                // 36 is the '$' byte that starts an interleaved binary frame in RTSP.
                if (buffer[offset] == 36)
                {
                    offset++;
                    byte channel = buffer[offset];
                    bool isKnownChannel = false;
                    // A channel is known when any entry's width equals the channel byte. Unknown
                    // channels are still skipped using their length.
                    foreach (PendingFrame item in _channels)
                    {
                        if (item.width == channel)
                        {
                            isKnownChannel = true;
                            break;
                        }
                    }
                    // The length is big-endian: bytes 0x05 0xDC give 1280 + 220 = 1500.
                    packetLength = (buffer[offset + 1] << 8) | buffer[offset + 2];
                    offset += 3;
                    // Tops up the buffer until the whole packet is held. The 16-bit length caps a
                    // packet at 65535 bytes, which fits inside the 102400-byte window.
                    while (bytesRead - offset < packetLength)
                    {
                        bytesRead -= offset;
                        Buffer.BlockCopy(buffer, offset, buffer, 0, bytesRead);
                        offset = 0;
                        int count = _inputStream.Read(buffer, bytesRead, 102400 - bytesRead);
                        if (count <= 0)
                        {
                            throw new Exception("Ошибка чтения из сокета 2");
                        }
                        bytesRead += count;
                    }
                    if (isKnownChannel)
                    {
                        RtpPacket15 packet = new RtpPacket15(buffer, offset, packetLength);
                        // The latest SSRC is kept for the keep-alive report.
                        ssrc = packet.ssrc;
                        if (_session.IsLoggedIn)
                        {
                            // With IsLoggedIn, a video packet whose timestamp differs from the
                            // previous one gets its marker set, so a timestamp change is reported
                            // as a frame boundary. A stored timestamp of 0 only restarts the
                            // tracking.
                            if (lastTimestamp == 0)
                            {
                                lastTimestamp = packet.timestamp;
                            }
                            else if (lastTimestamp != packet.timestamp && _session.PayloadTypeVideo == packet.payloadType)
                            {
                                packet.marker = true;
                                lastTimestamp = packet.timestamp;
                            }
                        }
                        // The payload type must equal some entry's timestamp field; otherwise the
                        // packet is dropped and no sequence state changes.
                        bool isKnownPayload = false;
                        foreach (PendingFrame item2 in _channels)
                        {
                            if (item2.timestamp == packet.payloadType)
                            {
                                isKnownPayload = true;
                                break;
                            }
                        }
                        if (isKnownPayload)
                        {
                            sequence = packet.sequenceNumber;
                            // Loads the stored sequence number and start flag from the first entry
                            // with this payload type.
                            foreach (PendingFrame item3 in _channels)
                            {
                                if (item3.timestamp == packet.payloadType)
                                {
                                    lastSequence = item3.id;
                                    isFirst = item3.isEnabled;
                                    break;
                                }
                            }
                            // The ushort cast makes the test wrap around correctly: with last
                            // 65535 and new 0, (ushort)(0 - 65535) = 1, so the packet counts as in
                            // order. A set isFirst flag admits the packet regardless of sequence.
                            if ((ushort)(sequence - lastSequence) == 1 || isFirst)
                            {
                                foreach (PendingFrame item4 in _channels)
                                {
                                    if (item4.timestamp != packet.payloadType)
                                    {
                                        continue;
                                    }
                                    byte[] payload = null;
                                    if (item4.data != null)
                                    {
                                        // Precedence groups this as (isKeyFrame & isFirst) ||
                                        // !isKeyFrame. The data prefix is prepended to every
                                        // payload when isKeyFrame is false, and only to the first
                                        // packet after a marker when it is true.
                                        if (item4.isKeyFrame & isFirst || !item4.isKeyFrame)
                                        {
                                            payload = new byte[packet.payloadLength + item4.data.Length];
                                            Buffer.BlockCopy(item4.data, 0, payload, 0, item4.data.Length);
                                            Buffer.BlockCopy(packet.rawData, packet.payloadOffset, payload, item4.data.Length, packet.payloadLength);
                                        }
                                        else
                                        {
                                            payload = new byte[packet.payloadLength];
                                            Buffer.BlockCopy(packet.rawData, packet.payloadOffset, payload, 0, packet.payloadLength);
                                        }
                                    }
                                    else
                                    {
                                        payload = new byte[packet.payloadLength];
                                        Buffer.BlockCopy(packet.rawData, packet.payloadOffset, payload, 0, packet.payloadLength);
                                    }
                                    // Empty payloads are never delivered.
                                    if (payload != null && payload.Length != 0 && item4.onData != null)
                                    {
                                        item4.onData(payload, packet.marker);
                                    }
                                    // Extension data goes to onComplete, which must be set for any
                                    // channel whose packets carry an extension.
                                    if (packet.hasExtension)
                                    {
                                        item4.onComplete(packet.extensionData);
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                // On a sequence gap the packet's payload is discarded. The entry
                                // matching both channel and payload type gets onData(null, marker)
                                // to signal the loss.
                                foreach (PendingFrame item5 in _channels)
                                {
                                    if (item5.width == channel && item5.timestamp == packet.payloadType)
                                    {
                                        item5.onData(null, packet.marker);
                                        if (packet.hasExtension)
                                        {
                                            item5.onComplete(packet.extensionData);
                                        }
                                        break;
                                    }
                                }
                            }
                            // Sequence state is updated whether or not the packet was in order, so
                            // a gap produces one null notification and delivery resumes with the
                            // next consecutive packet. isEnabled becomes true only after a marker
                            // packet, which makes the following packet a frame start.
                            foreach (PendingFrame item6 in _channels)
                            {
                                if (item6.width == channel && item6.timestamp == packet.payloadType)
                                {
                                    item6.id = sequence;
                                    item6.isEnabled = false;
                                    if (packet.marker)
                                    {
                                        item6.isEnabled = true;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    // Skips the payload bytes for both known and unknown channels.
                    offset += packetLength;
                }
                else if (buffer[offset] == 82 && buffer[offset + 1] == 84 && buffer[offset + 2] == 83 && buffer[offset + 3] == 80)
                {
                    // Text embedded in the stream is skipped by jumping to the next '$' byte
                    // already buffered.
                    int nextPacket = ByteSearch.IndexOf2(buffer, new byte[1] { 36 }, offset, bytesRead - offset);
                    if (nextPacket != -1)
                    {
                        offset = nextPacket;
                        continue;
                    }
                    bool found = false;
                    // If no '$' is buffered, the loop keeps compacting, reading and searching.
                    // Once 102400 bytes are held without a '$', the stream is abandoned with an
                    // exception.
                    while (bytesRead - offset < 102400)
                    {
                        int remaining = bytesRead - offset;
                        Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                        offset = 0;
                        bytesRead = remaining;
                        int count = _inputStream.Read(buffer, bytesRead, 102400 - bytesRead);
                        if (count <= 0)
                        {
                            throw new Exception("Ошибка чтения из сокета 4");
                        }
                        bytesRead += count;
                        nextPacket = ByteSearch.IndexOf2(buffer, new byte[1] { 36 }, offset, bytesRead - offset);
                        if (nextPacket != -1)
                        {
                            offset = nextPacket;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        throw new Exception("Ответ RTSP пришёл. Не найден следующий RTP-пакет.");
                    }
                }
                else
                {
                    // Any other leading byte is treated as noise and resynchronised the same way.
                    int nextPacket = ByteSearch.IndexOf2(buffer, new byte[1] { 36 }, offset, bytesRead - offset);
                    if (nextPacket != -1)
                    {
                        offset = nextPacket;
                        continue;
                    }
                    bool found = false;
                    while (bytesRead - offset < 102400)
                    {
                        int remaining = bytesRead - offset;
                        Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                        offset = 0;
                        bytesRead = remaining;
                        int count = _inputStream.Read(buffer, bytesRead, 102400 - bytesRead);
                        if (count <= 0)
                        {
                            throw new Exception("Ошибка чтения из сокета 5");
                        }
                        bytesRead += count;
                        nextPacket = ByteSearch.IndexOf2(buffer, new byte[1] { 36 }, offset, bytesRead - offset);
                        if (nextPacket != -1)
                        {
                            offset = nextPacket;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        throw new Exception("Не найден следующий RTP-пакет.");
                    }
                }
            }
            // A keep-alive is considered only after a whole read chunk has been processed, only
            // for authenticated sessions, and at most once per ReconnectDelay seconds as tracked
            // by lastKeepAlive.
            if (!_session.IsAuthenticated)
            {
                continue;
            }
            if (!IntervalTimer.HasTimedOut(ref lastKeepAlive, (double)(_session.ReconnectDelay * 1000), false))
            {
                continue;
            }
            if (_session.IsEnabled)
            {
                // Writes the last received SSRC big-endian into two four-byte slots of the
                // prebuilt report; these slots stay 0 until a known packet arrives.
                report[8] = (byte)(ssrc >> 24);
                report[9] = (byte)((ssrc & 0xFF0000) >> 16);
                report[10] = (byte)((ssrc & 0xFF00) >> 8);
                report[11] = (byte)(ssrc & 0xFFu);
                report[40] = (byte)(ssrc >> 24);
                report[41] = (byte)((ssrc & 0xFF0000) >> 16);
                report[42] = (byte)((ssrc & 0xFF00) >> 8);
                report[43] = (byte)(ssrc & 0xFFu);
                // Secure sessions send the report as Base64 text encoded in UTF-8 instead of raw
                // bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(Convert.ToBase64String(report));
                try
                {
                    if (_inputStream == null)
                    {
                        return;
                    }
                    if (_session.IsSecure)
                    {
                        _outputStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        _outputStream.Write(report, 0, report.Length);
                    }
                }
                catch (Exception ex)
                {
                    // Send failures are logged and the read loop carries on.
                    Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                }
                continue;
            }
            // Without IsEnabled, an RTSP GET_PARAMETER request is sent instead. The post-increment
            // of PayloadVersion gives each request a new CSeq.
            string request = string.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n", _session.Location, _session.PayloadVersion++, _session.ProfileName, _session.AudioCodec);
            byte[] requestBytes = Encoding.ASCII.GetBytes(request);
            try
            {
                if (_inputStream == null)
                {
                    return;
                }
                // The request goes to _inputStream; RtspSource4 passes the same network stream for
                // both input and output.
                _inputStream.Write(requestBytes, 0, requestBytes.Length);
            }
            catch (Exception ex2)
            {
                Logger.LogError2(ex2, "Ошибка при посылки данных камере по протоколу RTCP: \n");
            }
        }
        // The loop exits either because Read returned 0 or because cancellation was seen. Only the
        // stream-end case throws.
        if (bytesRead <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
