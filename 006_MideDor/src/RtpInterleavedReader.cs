/*
 * Reads an already open TCP connection that carries RTP packets framed with the RTSP interleaved
 * header: byte 0x24, a channel byte and a two-byte big-endian length. It delivers each payload to
 * the subscription whose channel and payload type match. It only acts on RTSP text replies or
 * stray bytes by logging them and skipping to the next 0x24. The constructor only stores
 * references, including a lock object shared with the caller, and ReceiveLoop takes that lock
 * around every read and write. Per-subscription sequence and frame-start state lives in the
 * RtpSubscription objects and is updated as packets arrive. After each read chunk is parsed, an
 * RTCP packet may be written back as a keep-alive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Конвейер для получения пакетов из уже открытого TCP-потока.
/// </summary>
public class RtpInterleavedReader
{
    // Переменная для lock сокета.
    private object syncRoot;

    // Размер буфера для чтения из сокета.
    private const int BufferSize = 102400;

    // Вход и выход TCP-потока, по которым взаимодействуем с камерой. (Выход - только для RTCP).
    private Stream inputStream, outputStream;

    // Список подписчиков, кому раздавать пакеты.
    private List<RtpSubscription> subscribers;

    // Параметры потока.
    private StreamOptions streamOptions;

    // Конструктор конвейера.
    public RtpInterleavedReader(
        List<RtpSubscription> interestedSubscribers,
        StreamOptions myManagerCopy,
        NetworkStream inputStream, NetworkStream outpuStream, 
        object cameraManagersLock)
    {
        // TCP-Потоки, через которые коммуницируем с камерой.
        this.inputStream = inputStream;
        // outputStream is used only by the keep-alive RTCP writes at the end of ReceiveLoop; all
        // parsing reads from inputStream.
        outputStream = outpuStream;

        // Переменная для lock.
        syncRoot = cameraManagersLock;

        // Список подписчиков.
        subscribers = interestedSubscribers;

        // Ссылка на данные параметров потока.
        streamOptions = myManagerCopy;
    }

    /// <summary>
    /// Метод, бесконечно читающий TCP-поток и извлекающий из него rtp-пакеты,
    /// передавая их подписчикам.
    /// </summary>
    public void ReceiveLoop()
    {
        // Для RTCP.
        // Сдвиги LSR и DLSR, они зависят от времени.
        UInt32 shiftLSR = 0, shiftDLSR = unchecked((UInt32)(-1034301696 + DateTime.Now.Second));

        // Первые 4 байта пакета RTCP.
        Byte[] HEADER_RTCP_PACKET = new Byte[] { 0x24, 1, 0, 52 };

        // Набор байт пакета RTCP (отчёт отправителя).
        Byte[] RTCP_PACKET = RtpPacketBuilder.BuildSenderReport(shiftLSR, shiftDLSR, 0, 0, 0u, 0u, 0u, 0u);

        // Описание источника.
        Byte[] RTCP_PACKET_SDES = HostIdentifierBuilder.BuildSourceDescription(
            shiftLSR,
            0x01,
            0x0a,
            System.Net.Dns.GetHostName()
        );

        // Склеиваем байты.
        HEADER_RTCP_PACKET = ByteArrayCipher.Concat(HEADER_RTCP_PACKET, RTCP_PACKET).ToArray();
        // The finished packet is the 4-byte interleaved prefix, then the sender report, then the
        // source description; the offsets patched in the keep-alive step below count from this
        // prefix.
        HEADER_RTCP_PACKET = ByteArrayCipher.Concat(HEADER_RTCP_PACKET, RTCP_PACKET_SDES).ToArray();

        // Состояние таймера отправки RTCP.
        int? keepAliveState = null;

        // Длина текущего rtp-пакета.
        int packetLength = 0;

        // Позиция чтения в буфере.
        int readOffset = 0;

        // Есть ли подписчик на канал.
        bool hasSubscriber;

        // Номер предыдущего пакета у подписчика.
        ushort lastSequence = 0;

        // Буфер с данными с камеры.
        Byte[] buffer = new Byte[BufferSize * 2];

        // Номер текущего пакета.
        ushort sequence = 0;

        // Статус "первого" rtp-пакета кадра.
        bool frameStart = true;

        // Длина содержимого буфера.
        int dataLength;

        // Основной цикл - обработка данных из TCP-потока с камеры.
        while (true)
        {
            // Read blocks while it holds syncRoot, so other code that locks the same object waits
            // until data arrives or the stream ends.
            lock (syncRoot)
            {
                // Each chunk is read into the buffer starting at 0, at most BufferSize bytes; the
                // loops below refill only up to that limit.
                dataLength = inputStream.Read(buffer, 0, BufferSize);
            }

            // Сокет отвалился - выходим из конвейера.
            if (dataLength <= 0)
            {
                // A read of zero bytes (the stream has ended) ends the loop normally; exceptions
                // thrown by Read pass to the caller.
                return;
            }

            readOffset = 0;

            // readOffset always points at the next unparsed byte, and dataLength marks the end of
            // valid data in the buffer.
            while (readOffset < dataLength)
            {
                // Нужно хотя бы 4 байта для разбора заголовка.
                while (dataLength - readOffset < 4)
                {
                    // Moves the unparsed tail to the start of the buffer and appends new data
                    // after it. For example, 2 leftover bytes move to offsets 0–1, and the next
                    // read fills from offset 2. A failed read here throws instead of returning.
                    int restLength = dataLength - readOffset;
                    Buffer.BlockCopy(buffer, readOffset, buffer, 0, restLength);
                    readOffset = 0;
                    dataLength = restLength;

                    int bytesRead;

                    lock (syncRoot)
                    {
                        bytesRead = inputStream.Read(buffer, dataLength, BufferSize - dataLength);
                    }

                    if (bytesRead <= 0)
                        throw new Exception("Ошибка чтения из сокета 1");

                    dataLength += bytesRead;
                }

                if (buffer[readOffset] == 0x24)
                {
                    // Начался rtp-пакет.

                    readOffset++; //Пропустили 0x24.

                    // Any channel with no subscription is still parsed for its length and skipped,
                    // so the stream stays aligned on packet boundaries.
                    byte channel = buffer[readOffset];

                    hasSubscriber = false;
                    foreach (RtpSubscription subscriber in subscribers)
                    {
                        if (subscriber.Channel == channel)
                        {
                            hasSubscriber = true;
                            break;
                        }
                    }

                    // Big-endian length of the RTP packet; for example, the bytes 0x05 0xDC give
                    // 1500. The largest possible value, 65535, fits in BufferSize after the
                    // compaction below.
                    packetLength = buffer[readOffset + 1] << 8 | buffer[readOffset + 2];
                    // Skips the channel byte and both length bytes, so readOffset now points at
                    // the RTP packet itself.
                    readOffset += 3;

                    // Дочитываем пакет целиком.
                    while (dataLength - readOffset < packetLength)
                    {
                        // Same compaction as above, repeated until the whole packet is in the
                        // buffer; the packet is then parsed from offset 0 onward.
                        int restLength = dataLength - readOffset;
                        Buffer.BlockCopy(buffer, readOffset, buffer, 0, restLength);
                        readOffset = 0;
                        dataLength = restLength;

                        int bytesRead;

                        lock (syncRoot)
                        {
                            bytesRead = inputStream.Read(buffer, dataLength, BufferSize - dataLength);
                        }

                        if (bytesRead <= 0)
                            throw new Exception("Ошибка чтения из сокета 2");

                        dataLength += bytesRead;
                    }

                    if (hasSubscriber)
                    {
                        RtpPacket packet = new RtpPacket(buffer, readOffset, packetLength);
                        // The RTP timestamp of the latest packet on a subscribed channel is kept
                        // for the keep-alive RTCP packet, even if its payload type matches no
                        // subscription.
                        shiftLSR = packet.Timestamp;

                        // Only a subscription matching both channel and payload type gets the
                        // packet. Each loop here stops at the first match, so if two subscriptions
                        // share the same pair, only the first is served and updated.
                        bool isExpectedPayload = false;
                        foreach (RtpSubscription subscriber in subscribers)
                        {
                            if (subscriber.Channel == channel && subscriber.PayloadType == packet.PayloadType)
                            {
                                isExpectedPayload = true;
                                break;
                            }
                        }

                        if (isExpectedPayload)
                        {
                            sequence = packet.SequenceNumber;

                            foreach (RtpSubscription subscriber in subscribers)
                            {
                                if (subscriber.Channel == channel && subscriber.PayloadType == packet.PayloadType)
                                {
                                    // The previous sequence number and frame-start flag come from
                                    // that subscription, so each channel and payload type pair
                                    // keeps its own ordering.
                                    lastSequence = subscriber.LastSequenceNumber;
                                    frameStart = subscriber.IsFrameStart;
                                    break;
                                }
                            }

                            // Пакет идёт по порядку или начинает кадр.
                            if ((ushort)(sequence - lastSequence) == 1 | frameStart)
                            {
                                // Delivered when the sequence number is exactly one past the last,
                                // counted modulo 65536, or when the subscription expects a frame
                                // start. For example, last 65535 and current 0 give (ushort)(0 -
                                // 65535) = 1, which counts as in order.
                                foreach (RtpSubscription destinations in subscribers)
                                {
                                    if (destinations.Channel == channel && destinations.PayloadType == packet.PayloadType)
                                    {
                                        byte[] payload = null;
                                        // The prefix is added when it is not null and either
                                        // applies to every packet or applies only at frame start
                                        // and this packet starts a frame. For example, a 4-byte
                                        // prefix with a 1000-byte payload gives a 1004-byte array.
                                        if (destinations.Prefix != null &&
                                            (destinations.PrefixOnFrameStartOnly && frameStart || !destinations.PrefixOnFrameStartOnly))
                                        {
                                            // Payloads are copied into new arrays, so subscribers
                                            // can keep them after the shared buffer is overwritten
                                            // by the next read.
                                            payload = new byte[packet.PayloadLength + destinations.Prefix.Length];
                                            Buffer.BlockCopy(destinations.Prefix, 0, payload, 0,
                                                destinations.Prefix.Length);
                                            Buffer.BlockCopy(
                                                packet.Data, packet.PayloadOffset,
                                                payload, destinations.Prefix.Length,
                                                packet.PayloadLength);
                                        }
                                        else
                                        {
                                            payload = new byte[packet.PayloadLength];
                                            Buffer.BlockCopy(packet.Data, packet.PayloadOffset, payload, 0, packet.PayloadLength);
                                        }

                                        // A packet with an empty payload and no prefix is not
                                        // passed to PayloadReceived; FrameCompleted still fires
                                        // when the packet reports a completed frame.
                                        if (payload != null && payload.Length > 0 && destinations.PayloadReceived != null)
                                            destinations.PayloadReceived(payload, packet.Marker);

                                        if (packet.IsFrameCompleted)
                                            destinations.FrameCompleted(packet.FrameInfo);
                                        break;
                                    }
                                }
                            }
                            // Иначе пакет потерян - передаём null заглушку.
                            else
                            {
                                // A gap is reported as a null payload with the packet's marker, so
                                // the subscriber can tell that data was lost; the packet's own
                                // payload is not delivered.
                                foreach (RtpSubscription destinations in subscribers)
                                {
                                    if (destinations.Channel == channel && destinations.PayloadType == packet.PayloadType)
                                    {
                                        if (destinations.PayloadReceived != null)
                                            destinations.PayloadReceived(null, packet.Marker);

                                        if (packet.IsFrameCompleted)
                                            destinations.FrameCompleted(packet.FrameInfo);
                                        break;
                                    }
                                }
                            }

                            foreach (RtpSubscription destinations in subscribers)
                            {
                                if (destinations.Channel == channel && destinations.PayloadType == packet.PayloadType)
                                {
                                    // The sequence number is recorded even after a gap, so the
                                    // next consecutive packet is delivered again. For example,
                                    // last 10, then 13 (reported as null), then 14 (delivered).
                                    destinations.LastSequenceNumber = sequence;
                                    destinations.IsFrameStart = false;

                                    // Если кадр закончился, следующий пакет - первый.
                                    if (packet.Marker != false)
                                    {
                                        // A marker bit ends the frame, so the subscription's next
                                        // packet is accepted as a frame start whatever its
                                        // sequence number.
                                        destinations.IsFrameStart = true;
                                    }

                                    break;
                                }
                            }
                        }
                    }

                    // Moves past the packet body whether or not it was delivered.
                    readOffset += packetLength;
                }
                // Заголовок "RTSP/1.0 <Стандартый код ответа> OK"
                else if (
                    buffer[readOffset    ] == 0x52 &&
                    buffer[readOffset + 1] == 0x54 &&
                    buffer[readOffset + 2] == 0x53 &&
                    buffer[readOffset + 3] == 0x50)
                {
                    // Начался текстовый ответ RTSP.

                    int nextPacketIndex = ByteSearchHelper.IndexOfSequence(buffer,
                        new byte[] { 0x24 }, readOffset, dataLength - readOffset);

                    // The RTSP text runs up to the next 0x24 byte; that text is logged, and
                    // parsing resumes at the interleaved header.
                    if (nextPacketIndex != -1)
                    {
                        Logger.WriteInfo(
                            "Принят ответ на запрос OPTIONS." + Environment.NewLine +
                            "Ответ: " + System.Text.Encoding.UTF8.GetString(
                                buffer, readOffset, nextPacketIndex - readOffset));

                        readOffset = nextPacketIndex;
                    }
                    else
                    {
                        bool found = false;

                        while (true)
                        {
                            // restLength is 0, so the buffered text is dropped and each read
                            // refills the buffer from offset 0. Only the text before the 0x24
                            // found in the newest chunk is logged.
                            int restLength = 0;
                            Buffer.BlockCopy(buffer, readOffset, buffer, 0, restLength);
                            readOffset = 0;
                            dataLength = restLength;

                            int bytesRead;

                            lock (syncRoot)
                            {
                                bytesRead = inputStream.Read(
                                    buffer, dataLength,
                                    BufferSize - dataLength);
                            }

                            // The loop ends only when a 0x24 is found or a read fails, which
                            // throws.
                            if (bytesRead <= 0)
                                throw new Exception("Ошибка чтения из сокета 4");

                            dataLength += bytesRead;

                            nextPacketIndex = ByteSearchHelper.IndexOfSequence(buffer,
                                new byte[] { 0x24 }, readOffset, dataLength - readOffset);

                            if (nextPacketIndex != -1)
                            {
                                Logger.WriteInfo(
                                    "Принят ответ на запрос OPTIONS." + Environment.NewLine +
                                    "Ответ: " + System.Text.Encoding.UTF8.GetString(
                                        buffer, readOffset, nextPacketIndex - readOffset));

                                readOffset = nextPacketIndex;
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
                else
                {
                    // Stray bytes before the next 0x24 are logged and skipped. If the rest of the
                    // chunk contains no 0x24, the loop throws, and ReceiveLoop ends with the
                    // exception.
                    int nextPacketIndex =
                        ByteSearchHelper.IndexOfSequence(
                        buffer, new byte[] { 0x24 },
                        readOffset, dataLength - readOffset);

                    if (nextPacketIndex != -1)
                    {
                        Logger.WriteInfo(
                            "Перед rtp-пакетом пришли данные." + Environment.NewLine +
                            "Данные: " + System.Text.Encoding.UTF8.GetString(
                                buffer, readOffset, nextPacketIndex - readOffset)
                        );

                        readOffset = nextPacketIndex;
                    }
                    else
                    {
                        throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                    }
                }
            }

            // Если камеру нужно будить.
            if (streamOptions.KeepAliveEnabled)
            {
                // Checked once per parsed read chunk, so nothing is sent while the camera sends
                // nothing. KeepAliveInterval is multiplied by 1000 before it is passed with the
                // timer state kept in keepAliveState.
                if (TimeoutChecker.IsElapsed(ref keepAliveState,
                    streamOptions.KeepAliveInterval * 1000, false))
                {
                    // Обновление времени в пакете.
                    HEADER_RTCP_PACKET[8] = (byte)((shiftLSR >> 24)        );
                    // Writes shiftLSR most significant byte first into offsets 8–11, and the same
                    // value into 40–43. For example, 0x12345678 becomes 0x12, 0x34, 0x56, 0x78.
                    HEADER_RTCP_PACKET[9] = (byte)((shiftLSR & 0xff0000) >> 16);
                    HEADER_RTCP_PACKET[10] = (byte)((shiftLSR & 0xff00) >> 8  );
                    HEADER_RTCP_PACKET[11] = (byte)((shiftLSR & 0x000ff)      ) ;

                    HEADER_RTCP_PACKET[40] = (byte)((shiftLSR >> 24)          );
                    HEADER_RTCP_PACKET[41] = (byte)((shiftLSR & 0xff0000) >> 16);
                    HEADER_RTCP_PACKET[42] = (byte)((shiftLSR & 0xff00) >> 8  );
                    HEADER_RTCP_PACKET[43] = (byte)((shiftLSR & 0x000ff)      );

                    // Пакет в формате Base64.
                    byte[] base64Packet =
                        Encoding.UTF8.GetBytes(
                            Convert.ToBase64String(HEADER_RTCP_PACKET));
                    try
                    {
                        lock (syncRoot)
                        {
                            // A null inputStream breaks out of the outer while loop and ends
                            // ReceiveLoop; this check is made under the same lock as the writes.
                            if (inputStream == null)
                                break;
                        }

                        // Если пакет нужно слать в Base64.
                        if (streamOptions.UseBase64Rtcp)
                        {
                            lock (syncRoot)
                            {
                                // The Base64 form encodes the whole packet, including the 4-byte
                                // interleaved prefix, as ASCII text bytes.
                                outputStream.Write(base64Packet, 0, base64Packet.Length);
                            }
                        }
                        else
                        {
                            lock (syncRoot)
                            {
                                outputStream.Write(HEADER_RTCP_PACKET, 0, HEADER_RTCP_PACKET.Length);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Write failures are logged and swallowed, and reading continues with the
                        // next chunk.
                        Logger.WriteError(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                }
            }
        }
    }
}
