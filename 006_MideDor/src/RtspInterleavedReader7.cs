/*
 * Reads an RTSP-over-TCP interleaved stream: each packet starts with a marker byte, a channel byte
 * and a 16-bit big-endian length, followed by an RTP packet. ReceiveLoop keeps one buffer, pulls
 * more bytes whenever a header or body is incomplete, and routes RTP payloads to the
 * FrameChannelState entry whose channel and payload type match, using that entry's sequence number
 * and active flag to detect lost packets. RTSP text responses and unknown bytes are skipped until
 * the next marker. Between reads it sends keep-alives on a timer, either an RTCP packet or an
 * OPTIONS request, with values taken from the shared RtspParserBase2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Collections.Concurrent;

public class RtspInterleavedReader7
{
    #region Fields
    /// <summary>
    /// Each read asks for at most this many bytes, while the buffer holds twice as much.
    /// </summary>
    private const int DefaultBufferSize = 1024 * 100;

    private Stream ConnectionStream;
    private Stream _OutputStream;
    /// <summary>
    /// Shared with the caller: the loop reads and updates SequenceNumber and IsActive on these
    /// entries and calls their OnFrame and OnSample delegates.
    /// </summary>
    private List<FrameChannelState> _CamRtspSetting;

    private RtspParserBase2 _rtspConnectionManager;
    #endregion

    #region Constructors
    /// <summary>
    /// Конструктор корреспондирующий запуску и инициализации объекта чтения Rtcp из потока - псевдо адаптер сокет к сокету
    /// </summary>
    /// <param name="stream">Поток чтения. Сокет соединения в TCP режиме</param>
    /// <param name="RtcpStreamConection">Поток записи, отправки ответов камере по протоколу RTCP</param>
    /// <param name="pCamRtspSetting">Объекты для хранения метаинфы по потокам - каналам камеры</param>
    public RtspInterleavedReader7(System.IO.Stream stream, System.IO.Stream RtcpStreamConection, List<FrameChannelState> pCamRtspSetting, RtspParserBase2 pRtspConnectionManager)
    {
        // Packets are read from this stream, and OPTIONS keep-alives are written to it as well.
        ConnectionStream = stream;
        // RTCP keep-alive packets go to this stream, not to ConnectionStream.
        _OutputStream = RtcpStreamConection;
        _CamRtspSetting = pCamRtspSetting;
        _rtspConnectionManager = pRtspConnectionManager;
    }

    #endregion

    public void ReceiveLoop(System.Threading.CancellationToken cancellation)
    {
        // Updated from every accepted RTP packet, so the keep-alive reports the sender's most
        // recent SSRC.
        uint ssrc = 0;
        UInt32 newSsrc = 0xC259CF00u + (uint)DateTime.Now.Second;

        // Starts with the same four-byte interleaved header the loop parses: marker, channel 1 and
        // length 52; the two packets built next are appended after it.
        byte[] rtcpRRPacket = new byte[] { 0x24, 0x01, 0x00, 52 };
        byte[] rtcpSR = IndexRequestPacket.BuildIndexRequest(ssrc, newSsrc, 0, 0, 0, 0, 0, 0);
        byte[] rtcpSdes = NameRequestPacket.BuildNameRequest(ssrc, 1, 10, System.Net.Dns.GetHostName());
        rtcpRRPacket = ByteArrayJoiner.Concat2(rtcpRRPacket, rtcpSR).ToArray();
        rtcpRRPacket = ByteArrayJoiner.Concat2(rtcpRRPacket, rtcpSdes).ToArray();

        int? reportTimer = null;
        int iFullPackageLen = 0;    // Полная длина RTP пакета
        int pos = 0;
        ushort lastSeqNumber = 0;   // Последний полученный и обработанный номер RTP пакета на канале
        byte[] BufferDataFromCam = new byte[DefaultBufferSize * 2];
        int lenFromStream;
        UInt16 NewSeqCammNumber = 0;  // Номер нового RTP пакета, чтобы определить потерю пакета
        bool isActive = true;
        UInt32 lastVideoTimestamp = 0;

        // The loop ends when a read returns zero or cancellation is requested; in the cancelled
        // case lenFromStream stays positive and the method returns normally.
        while ((lenFromStream = ConnectionStream.Read(BufferDataFromCam, 0, DefaultBufferSize)) > 0 && cancellation.IsCancellationRequested == false)
        {
            // Each read resets parsing to the buffer start, so an incomplete packet must be
            // finished by the inner reads below before the next outer read.
            pos = 0;

            while (pos < lenFromStream)
            {
                // Если в буфере осталось меньше заголовка пакета, то
                // нам непонятно какая длина пакета - дочитываем данные в буфер
                while (lenFromStream - pos < 4)
                {
                    // Moves the unparsed tail to the buffer start and appends new bytes after it,
                    // so the four header bytes become contiguous.
                    int leftInBufData = lenFromStream - pos;
                    Buffer.BlockCopy(BufferDataFromCam, pos, BufferDataFromCam, 0, leftInBufData);
                    pos = 0;
                    lenFromStream = leftInBufData;
                    int readAdd = ConnectionStream.Read(BufferDataFromCam, lenFromStream, DefaultBufferSize - lenFromStream);
                    if (readAdd <= 0)
                        throw new Exception("Ошибка чтения из сокета 1");

                    lenFromStream = lenFromStream + readAdd;
                }

                // Header layout: after the marker, pos points at the channel, the next two bytes
                // are the length, and pos += 3 leaves pos at the RTP packet start; bytes 24 00 05
                // DC give channel 0 and length 1500.
                if (BufferDataFromCam[pos] == 0x24)
                {
                    pos += 1;
                    byte bIpMulticastChannelsNumber = BufferDataFromCam[pos];
                    bool isMulticast = false;
                    // Packets on channels with no configured entry are not decoded; pos still
                    // skips their body at the end of this branch.
                    foreach (FrameChannelState item in _CamRtspSetting)
                    {
                        if (item.Channel == bIpMulticastChannelsNumber)
                        {
                            isMulticast = true;
                            break;
                        }
                    }

                    iFullPackageLen = (BufferDataFromCam[pos + 1] << 8) | BufferDataFromCam[pos + 2];
                    pos += 3;

                    // Reads until the whole packet body is in the buffer; the 16-bit length is at
                    // most 65535, below the space left after compaction.
                    while (lenFromStream - pos < iFullPackageLen)
                    {
                        int leftInBufData = lenFromStream - pos;
                        Buffer.BlockCopy(BufferDataFromCam, pos, BufferDataFromCam, 0, leftInBufData);
                        pos = 0;
                        lenFromStream = leftInBufData;

                        int readAdd = ConnectionStream.Read(BufferDataFromCam, lenFromStream, DefaultBufferSize - lenFromStream);
                        if (readAdd <= 0)
                            throw new Exception("Ошибка чтения из сокета 2");

                        lenFromStream = lenFromStream + readAdd;
                    }

                    if (isMulticast)
                    {
                        RtpPacket17 cmd = new RtpPacket17(BufferDataFromCam, pos, iFullPackageLen);

                        // The SSRC of the latest packet is kept for the keep-alive report.
                        ssrc = cmd.Ssrc;

                        // With metadata enabled, the marker is forced on the first video packet
                        // carrying a new timestamp; the first timestamp seen is stored from
                        // whatever packet arrives first.
                        if (this._rtspConnectionManager.IsMetadataValid)
                        {
                            if (lastVideoTimestamp == 0)
                            {
                                lastVideoTimestamp = cmd.Timestamp;
                            }
                            else if (lastVideoTimestamp != cmd.Timestamp &&
                                this._rtspConnectionManager.VideoPayloadType == cmd.PayloadType)
                            {
                                cmd.Marker = true;
                                lastVideoTimestamp = cmd.Timestamp;
                            }
                        }

                        // A packet is handled only if some entry matches both channel and payload
                        // type; otherwise it is dropped silently.
                        bool isFound = false;
                        foreach (FrameChannelState item in _CamRtspSetting)
                        {
                            if (item.Channel == bIpMulticastChannelsNumber && item.Rtp == cmd.PayloadType)
                            {
                                isFound = true;
                                break;
                            }
                        }
                        if (isFound)
                        {
                            NewSeqCammNumber = cmd.SequenceNumber;

                            foreach (FrameChannelState item in _CamRtspSetting)
                            {
                                if (item.Channel == bIpMulticastChannelsNumber && item.Rtp == cmd.PayloadType)
                                {
                                    lastSeqNumber = item.SequenceNumber;
                                    isActive = item.IsActive;
                                    break;
                                }
                            }

                            // The cast makes the difference wrap, so last 65535 and new 0 give 1
                            // and count as in order; a packet is also accepted when the entry is
                            // active, which follows a marker packet, so the first packet of a
                            // frame passes even after a gap.
                            if ((UInt16)(NewSeqCammNumber - lastSeqNumber) == 1 || isActive) // Если порядок пакетов не нарушен - отдаем пакет дальше.
                            {
                                foreach (FrameChannelState item in _CamRtspSetting)
                                {
                                    if (item.Channel == bIpMulticastChannelsNumber && item.Rtp == cmd.PayloadType)
                                    {
                                        byte[] dataPack = null;
                                        // The entry's Payload bytes are put in front of the RTP
                                        // payload, on every packet for non-key-frame entries but
                                        // only on a frame's first packet for key-frame entries.
                                        if (item.Payload != null && ((item.IsKeyFrame && isActive) || !item.IsKeyFrame))
                                        {
                                            dataPack = new byte[cmd.PayloadLength + item.Payload.Length];
                                            Buffer.BlockCopy(item.Payload, 0, dataPack, 0, item.Payload.Length);
                                            Buffer.BlockCopy(cmd.PacketBytes, cmd.PayloadOffset, dataPack, item.Payload.Length, cmd.PayloadLength);
                                        }
                                        else
                                        {
                                            dataPack = new byte[cmd.PayloadLength];
                                            Buffer.BlockCopy(cmd.PacketBytes, cmd.PayloadOffset, dataPack, 0, cmd.PayloadLength);
                                        }

                                        // OnSample is called without a null check, so every
                                        // matching entry with extension packets needs it set.
                                        if (dataPack != null && dataPack.Length != 0 && item.OnFrame != null)
                                            item.OnFrame(dataPack, cmd.Marker);

                                        if (cmd.HasExtension)
                                            item.OnSample(cmd.ExtensionHeader);

                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Проблема: пакет пропал, сообщаем о потере данных в кадре
                                foreach (FrameChannelState item in _CamRtspSetting)
                                {
                                    if (item.Channel == bIpMulticastChannelsNumber && item.Rtp == cmd.PayloadType)
                                    {
                                        // A null data argument tells the receiver that data for
                                        // this frame was lost, while the marker still lets it
                                        // close the frame.
                                        if (item.OnFrame != null)
                                            item.OnFrame(null, cmd.Marker);

                                        if (cmd.HasExtension)
                                            item.OnSample(cmd.ExtensionHeader);

                                        break;
                                    }
                                }
                            }

                            foreach (FrameChannelState item in _CamRtspSetting)
                            {
                                if (item.Channel == bIpMulticastChannelsNumber && item.Rtp == cmd.PayloadType)
                                {
                                    // Stores the new sequence number even after a gap, so loss is
                                    // reported once and the following packet counts as in order
                                    // again.
                                    item.SequenceNumber = NewSeqCammNumber;
                                    item.IsActive = false;

                                    // An entry stays active only right after a marker packet,
                                    // which marks the next packet as a frame start.
                                    if (cmd.Marker)
                                        item.IsActive = true;

                                    break;
                                }
                            }
                        }
                    }
                    // Skips the packet body for every interleaved packet, matched or not.
                    pos += iFullPackageLen;
                }
                else if (BufferDataFromCam[pos] == 0x52 && BufferDataFromCam[pos + 1] == 0x54 && BufferDataFromCam[pos + 2] == 0x53 && BufferDataFromCam[pos + 3] == 0x50)  // "RTSP" - заголовок RTSP сообщения от сервера: RTSP/1.0 200 OK\r\n
                {
                    // An RTSP text response in the stream is skipped by jumping to the next marker
                    // byte in the buffered data.
                    int idx = ByteSearch.IndexOf2(BufferDataFromCam, new byte[] { 0x24 }, pos, lenFromStream - pos);
                    if (idx != -1)
                        pos = idx;
                    else
                    {
                        // Данного случая не должно вообще произойти - это исключает забор короткого кадра из сокета.
                        // Если произошел - значит мы потеряли кадр, и нам надо искать новый пакет дальше в потоке.

                        bool newPackageRec = false;

                        // Keeps reading until a marker appears; if the buffer reaches
                        // DefaultBufferSize bytes without one, the exception below ends the loop.
                        while (lenFromStream < DefaultBufferSize)
                        {
                            int leftInBufData = lenFromStream - pos;
                            Buffer.BlockCopy(BufferDataFromCam, pos, BufferDataFromCam, 0, leftInBufData);
                            pos = 0;
                            lenFromStream = leftInBufData;

                            int readAdd = ConnectionStream.Read(BufferDataFromCam, lenFromStream, DefaultBufferSize - lenFromStream);
                            if (readAdd <= 0)
                                throw new Exception("Ошибка чтения из сокета 4");

                            lenFromStream = lenFromStream + readAdd;

                            idx = ByteSearch.IndexOf2(BufferDataFromCam, new byte[] { 0x24 }, pos, lenFromStream - pos);
                            if (idx != -1)
                            {
                                pos = idx;
                                newPackageRec = true;
                                break;
                            }
                        }
                        if (!newPackageRec)
                        {
                            throw (new Exception("Не найден следующий RTP-пакет."));
                        }
                    }
                }
                else
                {
                    // Пытаемся найти начало пакета в буфере,
                    // пакеты TCP-Interleaved должны начинаться с 0x24 первого байта пакета

                    int iStartPosition = ByteSearch.IndexOf2(BufferDataFromCam, new byte[] { 0x24 }, pos, lenFromStream - pos);

                    if (iStartPosition != -1)
                    {
                        pos = iStartPosition;
                    }
                    else
                    {
                        // Takes up to 200 bytes, starting 100 before pos when possible, as ASCII
                        // text for the exception message.
                        int beginIndex = pos - 100 >= 0 ? pos - 100 : pos;
                        int length = beginIndex + 200 <= BufferDataFromCam.Length ? 200 : BufferDataFromCam.Length - beginIndex;
                        string count = Encoding.ASCII.GetString(BufferDataFromCam, beginIndex, length);
                        throw new Exception("Неверный заголовок TCP-Interleaved пакета.\n" + count);
                    }
                }
            }

            // Checked once per outer read, so keep-alives go out only while data is arriving; the
            // interval is SessionTimeoutSeconds converted to milliseconds.
            if (this._rtspConnectionManager.KeepAliveEnabled && IntervalTimer.HasTimedOut(ref reportTimer, (double)(this._rtspConnectionManager.SessionTimeoutSeconds * 1000), false))
            {
                if (this._rtspConnectionManager.IsEnabledByDefault)
                {
                    // Writes the latest SSRC big-endian into bytes 8 to 11 and 40 to 43 of the
                    // prepared packet before each send.
                    rtcpRRPacket[8] = (byte)(ssrc >> 24);
                    rtcpRRPacket[9] = (byte)((ssrc & 0xFF0000) >> 16);
                    rtcpRRPacket[10] = (byte)((ssrc & 0xFF00) >> 8);
                    rtcpRRPacket[11] = (byte)(ssrc & 0xFF);

                    rtcpRRPacket[40] = (byte)(ssrc >> 24);
                    rtcpRRPacket[41] = (byte)((ssrc & 0xFF0000) >> 16);
                    rtcpRRPacket[42] = (byte)((ssrc & 0xFF00) >> 8);
                    rtcpRRPacket[43] = (byte)(ssrc & 0xFF);

                    // When IsSdpValid is set the packet is sent as Base64 text; otherwise the raw
                    // bytes are written.
                    var encoded = Encoding.UTF8.GetBytes(Convert.ToBase64String(rtcpRRPacket));
                    try
                    {
                        if (ConnectionStream == null)
                            return;

                        if (this._rtspConnectionManager.IsSdpValid)
                            _OutputStream.Write(encoded, 0, encoded.Length);
                        else
                            _OutputStream.Write(rtcpRRPacket, 0, rtcpRRPacket.Length);
                    }
                    catch (Exception ex)
                    {
                        // Send errors are logged and the receive loop continues.
                        Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                }
                else
                {
                    // The CSeq value is DefaultStreamCount before its post-increment, so each
                    // OPTIONS request takes the next number in the shared counter.
                    var messageString = string.Format("OPTIONS {0} RTSP/1.0\r\n" +
                    "CSeq: {1}\r\n" +
                    "Session: {2}\r\n" +
                    "Authorization: {3}\r\n\r\n", this._rtspConnectionManager.ContentBase, this._rtspConnectionManager.DefaultStreamCount++, this._rtspConnectionManager.SessionId, this._rtspConnectionManager.LastErrorMessage);
                    var encoded = Encoding.ASCII.GetBytes(messageString);
                    try
                    {
                        if (ConnectionStream == null)
                            return;

                        ConnectionStream.Write(encoded, 0, encoded.Length);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                }
            }
        }

        // Reached after the outer read returns zero, meaning the stream ended, so an ended
        // connection surfaces as an exception while cancellation does not.
        if (lenFromStream <= 0)
            throw new Exception("Ошибка чтения из сокета 3");
    }

}
