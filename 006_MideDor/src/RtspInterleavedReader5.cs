/*
 * Reads an RTSP-over-TCP interleaved stream, splits it into '$'-framed RTP packets, and hands each
 * packet's payload to the matching ReceiveChannel callbacks. Each channel keeps its own state
 * between packets: the last sequence number seen and whether the last packet carried a marker. The
 * reader uses these to pass contiguous data through, or to report a gap with a null payload.
 * Interleaved RTSP text responses and unknown bytes are skipped by searching for the next '$'.
 * While the session is paused, a keep-alive goes out on RtcpStream at intervals: either a prebuilt
 * RTCP-style packet or a GET_PARAMETER request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class RtspInterleavedReader5
{
    /// <summary>
    /// Upper bound on every Read into the buffer; all compaction and refill arithmetic assumes data
    /// ends before this index.
    /// </summary>
    private const int BufferSize = 1024 * 100;
    private Stream ConnectionStream;
    private Stream RtcpStream;
    private List<ReceiveChannel> Channels;
    private RtspSessionBase2 RtspSession4;

    public RtspInterleavedReader5(Stream connectionStream, Stream rtcpStream, List<ReceiveChannel> channels, RtspSessionBase2 session)
    {
        ConnectionStream = connectionStream;
        RtcpStream = rtcpStream;
        Channels = channels;
        RtspSession4 = session;
    }

    /// <summary>
    /// Runs until the stream ends or the token is cancelled. Cancellation is only checked after a
    /// Read returns, so a blocked Read delays it. Read failures inside packet parsing throw instead
    /// of returning.
    /// </summary>
    public void ReceivePackets(CancellationToken token)
    {
        // Holds the SSRC of the most recent known-channel packet; the keep-alive packet is patched
        // with it before each send.
        var ssrc = 0u;
        var ssrcBase = -1034301696;
        var localSsrc = (uint)(ssrcBase + DateTime.Now.Second);
        // The keep-alive is built once: this four-byte prefix, followed by the sample-index packet
        // and then the metadata packet carrying the local host name.
        var rtcpPacket = new byte[]
        {
            36,
            1, 0, 52
        };
        var indexPacket = SampleIndexPacket.BuildSampleIndexPacket(ssrc, localSsrc, 0, 0, 0, 0, 0, 0);
        var namePacket = MetadataPacket.BuildMetadataPacket(ssrc, 1, 10, Dns.GetHostName());

        rtcpPacket = ByteArrayJoiner.Concat2(rtcpPacket, indexPacket).ToArray();
        rtcpPacket = ByteArrayJoiner.Concat2(rtcpPacket, namePacket).ToArray();

        // Stays null until the first keep-alive check; TimeoutHelper.TryExpire updates it through
        // the ref to time later sends.
        int? lastKeepAlive = null;
        var packetLength = 0;
        var offset = 0;
        ushort lastSequence = 0;
        var buffer = new byte[102400 * 2];
        ushort sequence = 0;
        var isEnabled = true;
        var lastTimestamp = 0u;

        int received;
        while ((received = ConnectionStream.Read(buffer, 0, BufferSize)) > 0 && !token.IsCancellationRequested)
        {
            offset = 0;

            while (offset < received)
            {
                // Guarantees four bytes ahead of offset, enough for the '$' marker, channel byte
                // and two-byte length, or for the 'RTSP' check. Unread bytes are moved to the
                // buffer start and the buffer is refilled after them.
                while (received - offset < 4)
                {
                    var remaining = received - offset;
                    Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                    offset = 0;
                    received = remaining;

                    var read = ConnectionStream.Read(buffer, received, BufferSize - received);
                    if (read <= 0)
                        throw new Exception("Ошибка чтения из сокета 1");
                    received += read;
                }

                if (buffer[offset] == 36) // '$'
                {
                    offset++;
                    var channelId = buffer[offset];
                    var channelKnown = false;
                    foreach (var channel in Channels)
                        if (channel.MediaType == channelId)
                        {
                            channelKnown = true;
                            break;
                        }

                    // The length is big-endian. For example, bytes 0x01 0x2C give 300, so 300
                    // payload bytes follow the four-byte header.
                    packetLength = (buffer[offset + 1] << 8) | buffer[offset + 2];

                    offset += 3;
                    // Keeps reading until the whole packet is in the buffer, compacting first so
                    // that offset points at its first byte.
                    while (received - offset < packetLength)
                    {
                        var remaining = received - offset;
                        Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                        offset = 0;
                        received = remaining;

                        var read = ConnectionStream.Read(buffer, received, BufferSize - received);
                        if (read <= 0)
                            throw new Exception("Ошибка чтения из сокета 2");
                        received += read;
                    }

                    // Packets for unknown channels are still skipped by their length at the end of
                    // the branch, so framing stays aligned.
                    if (channelKnown)
                    {
                        var packet = new RtpPacket17(buffer, offset, packetLength);

                        ssrc = packet.Ssrc;

                        // On authenticated sessions the marker is synthesized: the first video
                        // packet whose timestamp differs from the last one is flagged. For
                        // example, timestamps 1000, 1000, 4000 set Marker on the third packet
                        // only.
                        if (RtspSession4.IsAuthenticated)
                            if (lastTimestamp == 0)
                                lastTimestamp = packet.Timestamp;
                            else if ((lastTimestamp != packet.Timestamp) && (RtspSession4.VideoPayloadType == packet.PayloadType))
                            {
                                packet.Marker = true;
                                lastTimestamp = packet.Timestamp;
                            }

                        var channelMatched = false;
                        foreach (var channel in Channels)
                            if ((channel.MediaType == channelId) && (channel.Timestamp == packet.PayloadType))
                            {
                                channelMatched = true;
                                break;
                            }

                        if (channelMatched)
                        {
                            // The channel lookup below reads the channel's previous sequence
                            // (stored in ChannelId) and whether its previous packet carried a
                            // marker (IsEnabled).
                            sequence = packet.SequenceNumber;

                            foreach (var channel in Channels)
                                if ((channel.MediaType == channelId) && (channel.Timestamp == packet.PayloadType))
                                {
                                    lastSequence = channel.ChannelId;
                                    isEnabled = channel.IsEnabled;
                                    break;
                                }

                            // The cast makes the gap check wrap: after 65535 comes 0, and
                            // (ushort)(0 - 65535) is 1. Data passes when the packet is contiguous
                            // or the previous packet closed a frame. Otherwise the channel
                            // receives a null payload.
                            if (((ushort)(sequence - lastSequence) == 1) || isEnabled)
                            {
                                foreach (var channel in Channels)
                                    if ((channel.MediaType == channelId) && (channel.Timestamp == packet.PayloadType))
                                    {
                                        byte[] payload = null;

                                        // The channel's Payload bytes are prepended unless the
                                        // channel is a key-frame channel and this packet does not
                                        // follow a marker.
                                        if ((channel.Payload != null) && ((channel.IsKeyFrame & isEnabled) || (!channel.IsKeyFrame)))
                                        {
                                            payload = new byte[packet.PayloadLength + channel.Payload.Length];
                                            Buffer.BlockCopy(channel.Payload, 0, payload, 0, channel.Payload.Length);
                                            Buffer.BlockCopy(packet.PacketBytes, packet.PayloadOffset, payload, channel.Payload.Length, packet.PayloadLength);
                                        }
                                        else
                                        {
                                            payload = new byte[packet.PayloadLength];
                                            Buffer.BlockCopy(packet.PacketBytes, packet.PayloadOffset, payload, 0, packet.PayloadLength);
                                        }

                                        if ((payload != null) && (payload.Length > 0) && (channel.OnFrame != null))
                                            channel.OnFrame(payload, packet.Marker);

                                        // Extension data, when present, goes to OnRawData after
                                        // the payload has been delivered.
                                        if (!packet.HasExtension)
                                            break;

                                        channel.OnRawData(packet.ExtensionData);
                                        break;
                                    }
                            }
                            else
                            {
                                foreach (var channel in Channels)
                                    if ((channel.MediaType == channelId) && (channel.Timestamp == packet.PayloadType))
                                    {
                                        if (channel.OnFrame != null)
                                            channel.OnFrame(null, packet.Marker);

                                        if (!packet.HasExtension)
                                            break;

                                        channel.OnRawData(packet.ExtensionData);
                                        break;
                                    }
                            }

                            // Records this packet's sequence and marker state on the channel; the
                            // next packet's contiguity and prefix decisions depend on them.
                            foreach (var channel in Channels)
                                if ((channel.MediaType == channelId) && (channel.Timestamp == packet.PayloadType))
                                {
                                    channel.ChannelId = sequence;
                                    channel.IsEnabled = false;
                                    if (!packet.Marker)
                                        break;
                                    channel.IsEnabled = true;


                                    break;
                                }
                        }
                    }

                    offset += packetLength;
                }
                else if ((((buffer[offset] == 82) && (buffer[offset + 1] == 84)) && (buffer[offset + 2] == 83)) && (buffer[offset + 3] == 80)) // 'R','T','S','P'
                {
                    var nextIndex = ByteSearch.IndexOf2(buffer, new byte[]
                    {
                        36
                    }, offset, received - offset); // '$'
                    if (nextIndex != -1)
                    {
                        offset = nextIndex;
                        continue;
                    }

                    var found = false;
                    while (true)
                    {
                        var remaining = 0;
                        Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                        offset = 0;
                        received = remaining;

                        var read = ConnectionStream.Read(buffer, received, BufferSize - received);

                        if (read <= 0)
                            throw new Exception("Ошибка чтения из сокета 4");
                        received += read;

                        nextIndex = ByteSearch.IndexOf2(buffer, new byte[]
                        {
                            36
                        }, offset, received - offset); // '$'
                        if (nextIndex != -1)
                        {
                            offset = nextIndex;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                        throw new Exception("Не найден следующий RTP-пакет.");
                }
                else
                {
                    // Any other leading byte is treated as lost framing: skip to the next '$' if
                    // one is buffered, otherwise fail the read.
                    var nextIndex = ByteSearch.IndexOf2(buffer, new byte[]
                    {
                        36
                    }, offset, received - offset); // '$'

                    if (nextIndex != -1)
                    {
                        offset = nextIndex;
                        continue;
                    }

                    throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                }
            }

            // Keep-alives are sent only while the session is paused, once TryExpire reports that
            // the SessionTimeout * 1000 interval has passed. The check runs after each fully
            // parsed chunk.
            if (RtspSession4.IsPaused && TimeoutHelper.TryExpire(ref lastKeepAlive, RtspSession4.SessionTimeout * 1000, false))
            {
                if (RtspSession4.IsVideoEnabled)
                {
                    // Writes the last seen SSRC big-endian into bytes 8–11 and 40–43 of the joined
                    // keep-alive packet.
                    rtcpPacket[8] = (byte)(ssrc >> 24);
                    rtcpPacket[9] = (byte)((ssrc & 0xff0000) >> 16);
                    rtcpPacket[10] = (byte)((ssrc & 0x00ff00) >> 8);
                    rtcpPacket[11] = (byte)(ssrc & 0x0000ff);

                    rtcpPacket[40] = (byte)(ssrc >> 24);
                    rtcpPacket[41] = (byte)((ssrc & 0xff0000) >> 16);
                    rtcpPacket[42] = (byte)((ssrc & 0x00ff00) >> 8);
                    rtcpPacket[43] = (byte)(ssrc & 0x0000ff);

                    // On encrypted sessions the bytes are sent as Base64 text. Send errors are
                    // logged and reading continues.
                    var encodedPacket = Encoding.UTF8.GetBytes(Convert.ToBase64String(rtcpPacket));
                    try
                    {
                        if (ConnectionStream == null)
                            return;

                        if (RtspSession4.IsEncrypted)
                            RtcpStream.Write(encodedPacket, 0, encodedPacket.Length);
                        else
                            RtcpStream.Write(rtcpPacket, 0, rtcpPacket.Length);

                    }
                    catch (Exception ex)
                    {
                        Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                }
                else
                {
                    // The post-increment gives each request its own CSeq value and advances the
                    // session counter for later requests.
                    var request = string.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n", RtspSession4.ContentBase, RtspSession4.StreamCount++, RtspSession4.SessionId, RtspSession4.Location);
                    var requestBytes = Encoding.ASCII.GetBytes(request);
                    try
                    {
                        if (ConnectionStream == null)
                            return;

                        if (RtspSession4.IsEncrypted)
                        {
                            var encodedRequest = Encoding.UTF8.GetBytes(Convert.ToBase64String(requestBytes));
                            RtcpStream.Write(encodedRequest, 0, encodedRequest.Length);
                        }
                        else
                            RtcpStream.Write(requestBytes, 0, requestBytes.Length);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                }
            }
        }

        // Distinguishes the two ways out of the loop: a Read that returns zero or less throws,
        // while cancellation with data pending returns normally.
        if (received <= 0)
            throw new Exception("Ошибка чтения из сокета 3");
    }
}
