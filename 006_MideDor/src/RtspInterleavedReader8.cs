/*
 * Reads a TCP-interleaved byte stream from the camera and hands each framed packet to the
 * registered sub-stream requests. `Run` loops on `ConnectionStream`. It parses '$' headers,
 * reassembles packets that span reads by moving leftover bytes to the buffer start, and skips RTSP
 * text or stray bytes by seeking the next '$'. For each packet it finds the first request with the
 * same `Channel` and a `Timestamp` equal to the packet's `PayloadType`. It then delivers the
 * payload, or null when a gap shows lost data, and updates that request's `Sequence` and
 * `IsActive`. Between reads it may send a keepalive on `outputStream` using the shared
 * `RtspSessionState`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;

using System.IO;

/// <summary>
/// Класс, осуществляющий чтение RTP/RTCP пакетов по RTSP TCP-Interleaved каналам и досатвка их обработчикам. Модуль обеспечивает обработку только одного RTSP/TCP-Interleaved подпотоком для одной камеры.
/// </summary>
public class RtspInterleavedReader8
{
    /// <summary>
    /// Размер буфера чтения
    /// </summary>
    private const int ReadBufferSize = 102400;

    /// <summary>
    /// Поток ввода для получения данных от камеры по TCP-Interleaved каналу
    /// </summary>
    private Stream ConnectionStream;

    /// <summary>
    /// Поток вывода для периодической посылки keepalive-запросов камере
    /// </summary>
    private Stream outputStream;

    /// <summary>
    /// Список зарегистрированных подпотоков для rtsp/tcp потока
    /// </summary>
    private List<RtpSendRequest> subStreams;
    /// <summary>
    /// Session state shared with the caller: `Run` reads `IsPlaying`, `VideoPayloadNumber`,
    /// `UseAuthentication`, `SessionTimeout` and the keepalive fields, and increments
    /// `AudioChannelCount` on each `GET_PARAMETER` keepalive.
    /// </summary>
    private RtspSessionState RtspSession4;

    /// <summary>
    /// Конструктор класса чтения RTP/RTCP пакета по RTSP TCP-Interleaved каналу
    /// </summary>
    /// <param name="input">Поток получения данных от камеры</param>
    /// <param name="output">Поток передачи данных камере</param>        
    /// <param name="requests">Список зарегистрированных подпотоков, ожидающих получения данных от камеры</param>
    /// <param name="session">Параметры главного потока интегратора для работы с RTSP/RTCP потоком</param>
    public RtspInterleavedReader8(Stream input, Stream output, List<RtpSendRequest> requests, RtspSessionState session)
    {
        // Only references are stored; `Run` later changes the `Sequence` and `IsActive` of
        // elements in the request list it was given.
        ConnectionStream = input;
        outputStream = output;
        subStreams = requests;
        RtspSession4 = session;
    }

    /// <summary>
    /// Метод, осуществляющий чтение RTP/RTCP пакета по RTSP TCP-Interleaved каналу (метод работает в отдельном потоке до тех пор, пока не завершит работать интегратор)
    /// </summary>
    public void Run(CancellationToken token)
    {

        // Updated from every delivered packet so the keepalive carries the SSRC of the most recent
        // data; it stays 0 until the first packet on a registered channel arrives.
        uint ssrc = 0;
        int timeBase = -1034301696;

        byte[] pInfoFirst = new byte[] { 0x24, 0x01, 0x00, 0x34 };


        // The current second (0..59) is added to the base and the sum is reinterpreted as
        // unsigned; for example, second 0 gives 4294967296 - 1034301696 = 3260665600.
        uint timeHigh = (uint)(timeBase + DateTime.Now.Second);

        byte[] KeepAliveA = RtpTablePacket.BuildIndexPacket(ssrc, timeHigh, 0, 0, 0, 0, 0, 0);

        byte[] KeepAliveB = RtcpSdesPacket.BuildNamePacket(ssrc, 1, 10, System.Net.Dns.GetHostName());

        // The fixed 4-byte prefix and both built packets are joined into one array; later code
        // overwrites bytes 8..11 and 40..43 of it with the current SSRC.
        pInfoFirst = ByteArrayJoiner.Concat2(pInfoFirst, KeepAliveA).ToArray();
        pInfoFirst = ByteArrayJoiner.Concat2(pInfoFirst, KeepAliveB).ToArray();

        // Null until the first keepalive check; `IntervalTimer.HasTimedOut` keeps the reference
        // time in it.
        int? lastKeepAlive = null;

        int ib;

        int len = 0;

        int i = 0;


        // Every `Read` call passes `ReadBufferSize` or less as the count, so only that part of the
        // buffer is filled.
        byte[] buf = new byte[100 * 2048];

        ushort curentSequensNumber = 0;


        // Timestamp of the last packet seen while playing; it is used to mark the first packet of
        // each new video timestamp as a frame boundary.
        uint rTPSessState = 0;

        int j = 0;

        // `Read` runs before the cancellation check, so cancellation is noticed only after the
        // next read returns; a read of 0 bytes ends the loop and leads to the exception after it.
        while ((ib = ConnectionStream.Read(buf, 0, ReadBufferSize)) > 0 && !token.IsCancellationRequested)
        {
            i = 0;
            while (i < ib)
            {
                // дочитываем данные, пока в буфере не хватает байт на заголовок пакета
                while (ib - i < 4)
                {
                    int rest = ib - i;

                    for (j = 0; j < rest; j++)
                    {
                        buf[j] = buf[i + j];
                    }

                    i = 0;

                    ib = rest;

                    rest = ConnectionStream.Read(buf, ib, ReadBufferSize - ib);

                    if (rest <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 1");
                    }

                    ib = ib + rest;
                }

                // A '$' byte starts an interleaved packet: one channel byte and a 16-bit
                // big-endian length follow.
                if ((char)buf[i] == '$')
                {
                    i++;

                    byte ch = buf[i];

                    bool chFound = false;

                    // Only whether some request listens on this channel is checked here; packets
                    // on other channels are still read in full and then skipped.
                    foreach (RtpSendRequest subStream in subStreams)
                    {
                        if (subStream.Channel == ch)
                        {
                            chFound = true;
                            break;
                        }
                    }

                    // Example: length bytes 0x01 0x2C give (1 << 8) | 44 = 300 payload bytes;
                    // after `i += 3`, `i` points at the first of them.
                    len = (buf[i + 1] << 8) | buf[i + 2];

                    i = i + 3;

                    // считываем, пока длины пакета не хватает на целый пакет
                    while (ib - i < len)
                    {
                        int ibb = ib - i;

                        for (j = 0; j < ibb; j++)
                        {
                            buf[j] = buf[i + j];
                        }

                        i = 0;

                        ib = ibb;

                        ibb = ConnectionStream.Read(buf, ib, ReadBufferSize - ib);

                        if (ibb <= 0)
                        {
                            throw new Exception("Ошибка чтения из сокета 2");
                        }

                        ib = ib + ibb;
                    }

                    // Если только это было нужно

                    if (chFound)
                    {
                        RtpPacket4 rtpData = new RtpPacket4(buf, i, len);

                        ssrc = rtpData.Ssrc;

                        // While playing, a change of timestamp on the video payload type forces
                        // `Marker` on the packet that starts the new timestamp; the first packet
                        // only records its timestamp.
                        if (RtspSession4.IsPlaying)
                        {
                            if (rTPSessState == 0)
                            { rTPSessState = rtpData.Timestamp; }
                            else if (rTPSessState != rtpData.Timestamp && RtspSession4.VideoPayloadNumber == rtpData.PayloadType)
                            {
                                rtpData.Marker = true;
                                rTPSessState = rtpData.Timestamp;
                            }

                        }

                        bool sSucsess = false;

                        // Only the first request whose `Channel` and `Timestamp` match the
                        // packet's channel and payload type is used here and in the loops below;
                        // any later duplicates never receive data.
                        foreach (RtpSendRequest subStream in subStreams)
                        {
                            if (subStream.Channel == ch && subStream.Timestamp == rtpData.PayloadType)
                            {
                                sSucsess = true;
                                break;
                            }
                        }

                        if (sSucsess)
                        {
                            curentSequensNumber = rtpData.SequenceNumber;

                            ushort subStreamsSequensNumber = 0;

                            bool isOk = true;

                            foreach (RtpSendRequest subStream in subStreams)
                            {
                                if (subStream.Channel == ch && subStream.Timestamp == rtpData.PayloadType)
                                {
                                    subStreamsSequensNumber = subStream.Sequence;
                                    isOk = subStream.IsActive;
                                    break;
                                }
                            }

                            // Accepted if the sequence number is exactly one past the stored one
                            // (ushort arithmetic, so 65535 followed by 0 also gives 1), or if the
                            // previous packet ended a frame (`IsActive`). Otherwise the packet
                            // counts as loss.
                            if ((ushort)(curentSequensNumber - subStreamsSequensNumber) == 1 | isOk)
                            {
                                foreach (RtpSendRequest subStream in subStreams)
                                {
                                    if (subStream.Channel == ch && subStream.Timestamp == rtpData.PayloadType)
                                    {
                                        byte[] dataForPlaeer = null;

                                        // Если у подпотока есть данные, которые нужно добавить перед полезной нагрузкой

                                        if (subStream.Payload != null)
                                        {
                                            // The request's `Payload` prefix is prepended when the
                                            // request is not a key-frame request, or when it is
                                            // one and the previous packet closed a frame;
                                            // otherwise only the RTP payload is passed on.
                                            if ((subStream.IsKeyFrame && isOk) || (!subStream.IsKeyFrame))
                                            {
                                                // то объединяем массивы и записываем их в один
                                                dataForPlaeer = new byte[rtpData.PayloadLength + subStream.Payload.Length];
                                                Buffer.BlockCopy(subStream.Payload, 0, dataForPlaeer, 0, subStream.Payload.Length);
                                                Buffer.BlockCopy(rtpData.Buffer, rtpData.PayloadOffset, dataForPlaeer, subStream.Payload.Length, rtpData.PayloadLength);
                                            }
                                            else
                                            {
                                                dataForPlaeer = new byte[rtpData.PayloadLength];
                                                Buffer.BlockCopy(rtpData.Buffer, rtpData.PayloadOffset, dataForPlaeer, 0, rtpData.PayloadLength);
                                            }
                                        }
                                        else
                                        {
                                            // либо берем только полезную нагрузку очередного RTP-пакета и передаем ее в subStream.OnFrame
                                            dataForPlaeer = new byte[rtpData.PayloadLength];
                                            Buffer.BlockCopy(rtpData.Buffer, rtpData.PayloadOffset, dataForPlaeer, 0, rtpData.PayloadLength);
                                        }

                                        // Empty payloads are not delivered to `OnFrame`, but
                                        // extensions are still forwarded.
                                        if (dataForPlaeer != null && dataForPlaeer.Length > 0)
                                        {
                                            if (subStream.OnFrame != null)
                                            {
                                                subStream.OnFrame(dataForPlaeer, rtpData.Marker);
                                            }
                                        }

                                        if (rtpData.HasExtension)
                                        {
                                            subStream.OnControl(rtpData.Extension);
                                        }

                                        break;
                                    }
                                }
                            }
                            // у нас потерян кадр 
                            else
                            {
                                foreach (RtpSendRequest subStream in subStreams)
                                {
                                    if (subStream.Channel == ch && subStream.Timestamp == rtpData.PayloadType)
                                    {
                                        // A null buffer tells the consumer that packets were lost;
                                        // the marker is still passed so it can resynchronise at
                                        // the frame end.
                                        if (subStream.OnFrame != null)
                                            subStream.OnFrame(null, rtpData.Marker);

                                        if (rtpData.HasExtension)
                                        {
                                            subStream.OnControl(rtpData.Extension);
                                        }

                                        break;
                                    }
                                }
                            }

                            // Запоминаем номер последовательности и признак того, можно ли использовать следующий пакет

                            foreach (RtpSendRequest subStream in subStreams)
                            {
                                if (subStream.Channel == ch && subStream.Timestamp == rtpData.PayloadType)
                                {
                                    // The stored sequence number always advances, even after loss.
                                    // `IsActive` becomes true only on a marker packet, so the next
                                    // packet may start a new frame regardless of gaps.
                                    subStream.Sequence = curentSequensNumber;
                                    subStream.IsActive = false;

                                    if (rtpData.Marker)
                                    {
                                        // позволяем использовать текущий кадр
                                        subStream.IsActive = true;
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // This also skips packets on channels that have no request.
                    i = i + len;
                }
                else if ((char)buf[i] == 'R' && (char)buf[i + 1] == 'T' && (char)buf[i + 2] == 'S' && (char)buf[i + 3] == 'P')
                {
                    int index = ByteSearch.IndexOf2(buf, new byte[] { (byte)'$' }, i, ib - i);

                    if (index != -1)
                    {
                        i = index;
                    }
                    else
                    {
                        bool isSucsess = false;

                        while (ib < ReadBufferSize)
                        {
                            int abc = ib - i;

                            for (j = 0; j < abc; j++)
                            {
                                buf[j] = buf[i + j];
                            }
                            i = 0;
                            ib = abc;
                            abc = ConnectionStream.Read(buf, ib, ReadBufferSize - ib);

                            if (abc <= 0)
                            {
                                throw new Exception("Ошибка чтения из сокета 4");
                            }

                            ib = ib + abc;

                            index = ByteSearch.IndexOf2(buf, new byte[] { (byte)'$' }, i, ib - i);

                            if (index != -1)
                            {
                                i = index;
                                isSucsess = true;

                                break;
                            }
                        }

                        // The buffer filled to `ReadBufferSize` without any '$', so no packet
                        // boundary can be found.
                        if (!isSucsess)
                        {
                            throw new Exception("Не найден следующий RTP-пакет.");
                        }
                    }

                }
                else
                {
                    // Any other byte means the stream is out of step; it resynchronises at the
                    // next '$' in the buffer, or fails if there is none.
                    int index = ByteSearch.IndexOf2(buf, new byte[] { (byte)'$' }, i, ib - i);

                    if (index != -1)
                    {
                        i = index;
                    }
                    else
                    {
                        int startIndex = (i - 100) >= 0 ? (i - 100) : i;

                        int maxLength = (startIndex + 200) <= buf.Length ? (startIndex + 200) : 100;

                        string reason = Encoding.ASCII.GetString(buf, startIndex, maxLength);

                        throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                    }
                }
            }

            // The keepalive is checked once per outer read, after the whole buffer is processed,
            // so it cannot fire while a `Read` is blocked. The interval is the session timeout
            // times 1000.
            if (RtspSession4.UseAuthentication)
            {
                if (IntervalTimer.HasTimedOut(ref lastKeepAlive, RtspSession4.SessionTimeout * 1000, false))
                {
                    if (RtspSession4.AllowTcpInterleaving)
                    {
                        // The SSRC is written big-endian into both packets inside the prebuilt
                        // keepalive, so the camera sees the SSRC of the stream being received.
                        pInfoFirst[8] = (byte)(ssrc >> 24);
                        pInfoFirst[9] = (byte)((ssrc & 0xFF0000) >> 16);
                        pInfoFirst[10] = (byte)((ssrc & 0xFF00) >> 8);
                        pInfoFirst[11] = (byte)((ssrc & 0xFF));

                        pInfoFirst[40] = (byte)(ssrc >> 24);
                        pInfoFirst[41] = (byte)((ssrc & 0xFF0000) >> 16);
                        pInfoFirst[42] = (byte)((ssrc & 0xFF00) >> 8);
                        pInfoFirst[43] = (byte)((ssrc & 0xFF));

                        byte[] koa = Encoding.UTF8.GetBytes(Convert.ToBase64String(pInfoFirst));

                        try
                        {
                            if (ConnectionStream == null)
                            {
                                return;
                            }
                            // When `IsConnected` is set, the keepalive is sent as the UTF-8 bytes
                            // of its Base64 text instead of the raw bytes; the same rule applies
                            // in the `GET_PARAMETER` branch.
                            if (RtspSession4.IsConnected)
                            {
                                outputStream.Write(koa, 0, koa.Length);
                            }
                            else
                            {
                                outputStream.Write(pInfoFirst, 0, pInfoFirst.Length);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                        }
                    }
                    else
                    {
                        // The CSeq value comes from `AudioChannelCount`, which is incremented
                        // after each use, so each keepalive request gets the next number.
                        string req = string.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n",
                            RtspSession4.ContentBase, RtspSession4.AudioChannelCount++, RtspSession4.SessionId, RtspSession4.Language);

                        byte[] reqBytes = System.Text.Encoding.ASCII.GetBytes(req);
                        try
                        {
                            if (ConnectionStream == null)
                            {
                                return;
                            }

                            if (RtspSession4.IsConnected)
                            {
                                byte[] encodedReq = Encoding.UTF8.GetBytes(Convert.ToBase64String(reqBytes));
                                outputStream.Write(encodedReq, 0, encodedReq.Length);
                            }
                            else
                            {
                                outputStream.Write(reqBytes, 0, reqBytes.Length);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                        }
                    }
                }
            }
        }

        // Reached when the loop ends: a zero-byte read from the camera raises an error, while
        // cancellation with data pending returns normally.
        if (ib <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
