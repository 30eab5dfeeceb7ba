/*
 * Reads RTSP interleaved binary data from an input stream and splits it into packets, each framed
 * by a 0x24 marker byte, a channel byte and a two-byte big-endian length. Payloads go to matching
 * subscriptions. A single receive buffer is refilled in place: whenever a header or payload runs
 * past the bytes read, the unprocessed bytes are moved to the buffer's start and more data is read
 * after them. For each packet on a subscribed channel, an InterleavedFrame is built over the
 * buffer. The subscription with the same channel and frame value then receives either the payload
 * or a null, and its stored sequence number and end flag are updated. After each read chunk, a
 * prebuilt RTCP report carrying the latest SSRC is written to the output stream, at a rate limited
 * by the session settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

public class InterleavedStreamReceiver
{
    /// <summary>
    /// Each Read asks for at most this many bytes, so every refill lands within the first 102400
    /// bytes of the receive buffer.
    /// </summary>
    private const int ReadChunkSize = 2 * 512 * 100; // 102400;

    private Stream _inputStream;
    private Stream _outputStream;

    /// <summary>
    /// Searched in list order for every packet; only the first entry that matches both the channel
    /// byte and the frame value is used, so later duplicates never receive data.
    /// </summary>
    private List<InterleavedChannelSubscription> _subscriptions;
    /// <summary>
    /// Chooses whether RTCP reports are written as ASCII Base64 text or as raw bytes.
    /// </summary>
    private bool _encodeReportsInBase64;

    /// <summary>
    /// Supplies _Y4vy8tX1q2f58N97uiWRaxZGwPP, which the report throttle multiplies by 1000 and
    /// compares against millisecond tick counts, so it is read as seconds.
    /// </summary>
    private RtspSessionSettings _sessionSettings;

    /// <summary>
    /// Only stores the references; nothing is read or checked until RunReceiveLoop, so a null
    /// stream or list fails only there.
    /// </summary>
    public InterleavedStreamReceiver(Stream inputStream, Stream outputStream, List<InterleavedChannelSubscription> subscriptions,
                                    RtspSessionSettings sessionSettings, bool encodeReportsInBase64)
    {
        _inputStream = inputStream;
        _outputStream = outputStream;
        _subscriptions = subscriptions;
        _sessionSettings = sessionSettings;
        _encodeReportsInBase64 = encodeReportsInBase64;
    }

    /// <summary>
    /// Blocks the calling thread in Read; apart from the early return inside the report block,
    /// every exit from this method is an exception.
    /// </summary>
    public void RunReceiveLoop()
    {
        // Starts at zero, so a report sent before the first known-channel packet carries SSRC 0;
        // afterwards it holds the SSRC of the most recent such frame.
        uint ssrc = 0;

        // Computed once, so every report sent by this loop reuses the same value.
        uint ntptime =
            (uint)(-1034301696 + DateTime.Now.Second);
        // Fixed four-byte prefix; the sender report and the source description are appended after
        // it, and the combined array is what is written as the report.
        byte[] header = new Byte[] { 0x24, 0x01, 0x00, 0x34 };
        // Built once while ssrc is still zero; before each send, the SSRC is patched into the
        // combined array instead of the report being rebuilt.
        byte[] senderReport =
            RtcpSenderReportBuilder.
                _OYeAheqeRFobI9c1CQLMtvK5zwMA(ssrc, ntptime, 0, 0, 0, 0, 0, 0);

        byte[] sdes = RtcpSourceDescriptionBuilder.
                            _fkaQTw3mED9vlkDy1iEI7H7WMZh(ssrc, 1, 10,
                                                      Dns.GetHostName());

        // Concatenation yields prefix, then sender report, then source description; the offsets
        // 8..11 and 40..43 patched later index into this combined array.
        header = ByteArrayConcatenator.
                    _cVoZ6uNy2fBZg3ENageVsjYKikf(header, senderReport).ToArray();
        header = ByteArrayConcatenator.
                    _cVoZ6uNy2fBZg3ENageVsjYKikf(header, sdes).ToArray();

        // Null until the first report, so the first processed chunk always triggers a report.
        int? lastReportTime = null;
        // Holds the count of valid bytes in buffer1_0, not a connection state; it is reset
        // whenever the unread bytes are compacted to the front.
        int ssClosedConnection = 0;

        int buffer1_0Size = 204800;
        var buffer1_0 = new byte[buffer1_0Size];

        // Each pass reads a fresh chunk at offset 0; this is safe because the inner loop consumes
        // every valid byte before control returns here, and a return of zero or less ends the
        // loop.
        while ((ssClosedConnection = _inputStream.Read(buffer1_0, 0, ReadChunkSize)) > 0)
        {
            // debugValue is the parse offset into buffer1_0; each iteration consumes exactly one
            // interleaved packet and leaves the offset on the next marker byte.
            for (int debugValue = 0; debugValue < ssClosedConnection;)
            {
                // A header needs four bytes (marker, channel and two length bytes); while fewer
                // remain, the tail is moved to offset 0 and more data is read after it. Example:
                // with 102400 valid bytes and the offset at 102398, two bytes move to 0 and up to
                // 102398 more are requested.
                while (ssClosedConnection - debugValue < 4)
                {
                    int quantityDataOfByteInBuffer = (ssClosedConnection - debugValue);
                    // 1. Перекопировать в начало буфера все оставшиеся не обработанные данные.
                    if (debugValue > 0)
                        Buffer.BlockCopy(buffer1_0, debugValue, buffer1_0, 0, quantityDataOfByteInBuffer);
                    debugValue = 0;
                    ssClosedConnection = quantityDataOfByteInBuffer;
                    // 2. Добить буффер остатком данных.
                    int originQuantityDataOfByte =
                        _inputStream.Read(buffer1_0,
                                                      ssClosedConnection,
                                                      ReadChunkSize -
                                                      ssClosedConnection);
                    // A stream that ends or fails in the middle of a header cannot be parsed
                    // further, so it throws rather than reading a partial header.
                    if (originQuantityDataOfByte <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 1");
                    }
                    else
                    {
                        ssClosedConnection += originQuantityDataOfByte;
                    }
                }
                // Вообще отлов ошибки протокола Interleaved.
                if (buffer1_0[debugValue] != 0x24)
                {
                    throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                }


                ++debugValue;
                // Compared with _GKzoj4Jxu94K4UlSDMQEoftTMqf on each subscription to decide
                // whether the packet is parsed at all.
                byte packetType = buffer1_0[debugValue];
                bool packetFound = false;
                // Проверка, что на вход подал известный нам пакет.
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (InterleavedChannelSubscription subscription in
                    _subscriptions)
                {
                    if (subscription._GKzoj4Jxu94K4UlSDMQEoftTMqf == packetType)
                    {
                        packetFound = true;
                        break;
                    }
                }

                // Анализ длины вложенного пакета.
                int packageSizeTcpInterleaved = buffer1_0[debugValue + 1] << 8 | buffer1_0[debugValue + 2];
                debugValue += 3;
                // Сокет не дочитал до заявленного размера пакета.
                while (ssClosedConnection - debugValue < packageSizeTcpInterleaved)
                {
                    int quantityDataOfByteInBuffer = ssClosedConnection - debugValue;
                    // 1. Перекопировать в начало буфера все оставшиеся не обработанные данные.
                    Buffer.BlockCopy(buffer1_0, debugValue, buffer1_0, 0, quantityDataOfByteInBuffer);
                    debugValue = 0;
                    ssClosedConnection = quantityDataOfByteInBuffer;
                    // 2. Добить буффер остатком данных.
                    int originQuantityDataOfByte =
                        _inputStream.Read(buffer1_0,
                                                      ssClosedConnection,
                                                      ReadChunkSize - ssClosedConnection);
                    // A stream that ends or fails in the middle of a payload throws, so a
                    // truncated packet is never parsed.
                    if (originQuantityDataOfByte <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 2");
                    }
                    ssClosedConnection += originQuantityDataOfByte;
                }

                // Packets on unknown channels are not parsed, but they are still skipped by the
                // length advance at the end of the iteration.
                if (packetFound)
                {
                    InterleavedFrame frame =
                        new
                        InterleavedFrame(buffer1_0, debugValue,
                                                packageSizeTcpInterleaved);

                    // Every parsed frame overwrites ssrc, so a report carries the SSRC of the last
                    // frame seen before it is sent.
                    ssrc = frame._nwsW4B4K75XDr5uZQQTiQg32hcc;

                    // Delivery also requires subscription._3mHhDhDbfKHvLLqTFOnRbzkRqrJ to equal
                    // frame._rHNsgcPSSvzVqDtJ1bPZV7vYU0G; a channel match alone is not enough.
                    bool packetTypeHasSameOriginPort = false;
                    // ReSharper disable once LoopCanBeConvertedToQuery

                    foreach (InterleavedChannelSubscription subscription in
                        _subscriptions)
                    {
                        if (subscription._GKzoj4Jxu94K4UlSDMQEoftTMqf ==
                            packetType &&
                            subscription._3mHhDhDbfKHvLLqTFOnRbzkRqrJ ==
                            frame.
                                _rHNsgcPSSvzVqDtJ1bPZV7vYU0G)
                        {
                            packetTypeHasSameOriginPort = true;
                            break;
                        }
                    }

                    if (packetTypeHasSameOriginPort)
                    {
                        ushort aktualSequenceNumber = frame._JHqmsyWnllZTSclzFYIeZXSsnag;
                        ushort lastSequenceNumber = default(ushort);
                        // These defaults are only placeholders: inside this branch, the lookup
                        // below always finds the subscription matched above.
                        bool lastPacketEndedFrame = true;

                        // ReSharper disable once LoopCanBeConvertedToQuery
                        foreach (InterleavedChannelSubscription subscription in
                            _subscriptions)
                        {
                            if (subscription._GKzoj4Jxu94K4UlSDMQEoftTMqf == packetType &&
                                subscription._3mHhDhDbfKHvLLqTFOnRbzkRqrJ ==
                                frame.
                                    _rHNsgcPSSvzVqDtJ1bPZV7vYU0G)
                            {
                                lastSequenceNumber = subscription._mDTAfT3Um56erhBm1z7WiZYw5Mf;
                                lastPacketEndedFrame = subscription._Pxuruah5iTejaiLf1VJmuhBZwUo;
                                break;
                            }
                        }

                        // The payload is delivered when the sequence number follows the stored one
                        // by exactly one, with ushort wrap-around (stored 65535 and current 0 give
                        // 1), or when the previous packet on this subscription ended a frame;
                        // otherwise the else branch runs.
                        if ((ushort)(aktualSequenceNumber - lastSequenceNumber) == 1 || lastPacketEndedFrame)
                        {
                            // ReSharper disable once LoopCanBeConvertedToQuery
                            foreach (InterleavedChannelSubscription subscription in
                                _subscriptions)
                            {
                                if (subscription._GKzoj4Jxu94K4UlSDMQEoftTMqf ==
                                    packetType &&
                                    subscription._3mHhDhDbfKHvLLqTFOnRbzkRqrJ ==
                                    frame.
                                        _rHNsgcPSSvzVqDtJ1bPZV7vYU0G)
                                {
                                    // Holds the bytes passed to the callback: either
                                    // _QfP0sNT7Fvkp517duM2am19HsQP followed by the payload, or the
                                    // payload alone.
                                    byte[] suffix = null;
                                    if (subscription._QfP0sNT7Fvkp517duM2am19HsQP != null)
                                    {
                                        // The condition reduces to !_yi6AKrX5rFN77oiyf8DHjDFKY77
                                        // || lastPacketEndedFrame: when
                                        // _yi6AKrX5rFN77oiyf8DHjDFKY77 is set, the prefix is added
                                        // only to a packet that follows a frame end.
                                        if ((subscription._yi6AKrX5rFN77oiyf8DHjDFKY77 &&
                                             lastPacketEndedFrame) ||
                                            !subscription._yi6AKrX5rFN77oiyf8DHjDFKY77)
                                        {
                                            // Example: a 4-byte prefix and a 300-byte payload give
                                            // a 304-byte array with the payload starting at index
                                            // 4.
                                            suffix = new byte[frame._A0QdIBDm1CE3E9GAiqaTJIHbWDd +
                                                              subscription._QfP0sNT7Fvkp517duM2am19HsQP.Length];
                                            Buffer.BlockCopy(subscription._QfP0sNT7Fvkp517duM2am19HsQP, 0,
                                                             suffix, 0, subscription._QfP0sNT7Fvkp517duM2am19HsQP.Length);
                                            Buffer.BlockCopy(frame._uOdsVqjaB0SrhZcBl2yXKD7LtyZ,
                                                             frame._oH2DtNPhWNb4dpWwrVwws9fIv4b,
                                                             suffix, subscription._QfP0sNT7Fvkp517duM2am19HsQP.Length,
                                                             frame._A0QdIBDm1CE3E9GAiqaTJIHbWDd);
                                        }
                                        else
                                        {
                                            suffix = new byte[frame._A0QdIBDm1CE3E9GAiqaTJIHbWDd];
                                            Buffer.BlockCopy(frame._uOdsVqjaB0SrhZcBl2yXKD7LtyZ,
                                                             frame._oH2DtNPhWNb4dpWwrVwws9fIv4b,
                                                             suffix, 0,
                                                             frame._A0QdIBDm1CE3E9GAiqaTJIHbWDd);
                                        }
                                    }
                                    else
                                    {
                                        suffix = new byte[frame._A0QdIBDm1CE3E9GAiqaTJIHbWDd];
                                        Buffer.BlockCopy(frame._uOdsVqjaB0SrhZcBl2yXKD7LtyZ,
                                                         frame._oH2DtNPhWNb4dpWwrVwws9fIv4b,
                                                         suffix, 0,
                                                         frame._A0QdIBDm1CE3E9GAiqaTJIHbWDd);
                                    }

                                    // An empty payload or a missing callback skips delivery, but
                                    // this break only leaves the search loop, so the sequence
                                    // state below is still updated.
                                    if (suffix == null || suffix.Length == 0 || subscription._KHrxGyK8cVzGu0oIWC0WwT6bN0G == null)
                                    {
                                        break;
                                    }

                                    // The second argument, frame._Ohs9Fs602Jl64q1RTbdpBJouq8c, is
                                    // the same flag that is stored below as this subscription's
                                    // end-of-frame state.
                                    subscription._KHrxGyK8cVzGu0oIWC0WwT6bN0G
                                        (suffix,
                                         frame.
                                             _Ohs9Fs602Jl64q1RTbdpBJouq8c);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // ReSharper disable once LoopCanBeConvertedToQuery
                            foreach (InterleavedChannelSubscription subscription in
                                _subscriptions)
                            {
                                if (subscription._GKzoj4Jxu94K4UlSDMQEoftTMqf ==
                                    packetType &&
                                    subscription._3mHhDhDbfKHvLLqTFOnRbzkRqrJ ==
                                    frame.
                                        _rHNsgcPSSvzVqDtJ1bPZV7vYU0G)
                                {
                                    // On a sequence break the callback receives a null array
                                    // instead of this packet's payload; unlike the delivery path,
                                    // there is no null check on the callback here.
                                    subscription._KHrxGyK8cVzGu0oIWC0WwT6bN0G
                                        (null,
                                         frame.
                                             _Ohs9Fs602Jl64q1RTbdpBJouq8c);
                                    break;
                                }
                            }
                        }

                        // ReSharper disable once LoopCanBeConvertedToQuery
                        foreach (InterleavedChannelSubscription subscription in
                            _subscriptions)
                        {
                            if (subscription._GKzoj4Jxu94K4UlSDMQEoftTMqf ==
                                packetType &&
                                subscription._3mHhDhDbfKHvLLqTFOnRbzkRqrJ ==
                                frame.
                                    _rHNsgcPSSvzVqDtJ1bPZV7vYU0G)
                            {
                                subscription._mDTAfT3Um56erhBm1z7WiZYw5Mf = aktualSequenceNumber;
                                subscription._Pxuruah5iTejaiLf1VJmuhBZwUo = false;
                                if (!frame._Ohs9Fs602Jl64q1RTbdpBJouq8c)
                                {
                                    break;
                                }

                                subscription._Pxuruah5iTejaiLf1VJmuhBZwUo = true;
                                break;
                            }
                        }
                    }
                }

                // Advances past the payload for every packet, matched or not, leaving the offset
                // on the next marker byte.
                debugValue += packageSizeTcpInterleaved;
            }

            // Checked once per read chunk, not per packet, so how often reports are sent also
            // depends on how often Read returns.
            int tickCount = Environment.TickCount;
            // Ограничение частоты посылки RTCP-отчётов.
            if (lastReportTime == null ||
                (tickCount - lastReportTime) >
                (_sessionSettings._Y4vy8tX1q2f58N97uiWRaxZGwPP * 1000))
            {
                lastReportTime = Environment.TickCount;

                // Подстановка SSRC в сетевом порядке байт.
                header[8] = (byte)(ssrc >> 24);
                header[9] = (byte)((ssrc & 0xFF0000) >> 16);
                header[10] = (byte)((ssrc & 0x00FF00) >> 8);
                header[11] = (byte)(ssrc & 0x0000FF);

                // A second copy of the same SSRC goes to offsets 40 to 43 of the combined array.
                header[40] = (byte)(ssrc >> 24);
                header[41] = (byte)((ssrc & 0xFF0000) >> 16);
                header[42] = (byte)((ssrc & 0x00FF00) >> 8);
                header[43] = (byte)(ssrc & 0x0000FF);

                // The Base64 form is computed on every report, even when the raw bytes are written
                // instead.
                byte[] byteToBase64 =
                    Encoding.ASCII.
                             GetBytes(Convert.ToBase64String(header));
                // Переопача RTCP-синхронизации не должна вызывать ошибки продукра.Получателя данных.
                try
                {
                    // Returns from the whole method, ending reception without an exception.
                    if (_inputStream == null) return;
                    if (_encodeReportsInBase64)
                        _outputStream.
                            Write(byteToBase64, 0, byteToBase64.Length);
                    else
                        _outputStream.
                        Write(header, 0, header.Length);
                }
                catch (Exception e)
                {
                    // A failed report write is only logged; the outer loop keeps reading, so
                    // report errors never stop data delivery.
                    ErrorLogger.
                        _VUiQu1izIaH5kfouG3MoOiO7LBH(e,
                                                  "Ошибка при посылки данных камере по протоколу RTCP: \n");
                }
            }
        }

        // The while loop exits only when Read returns zero or less, so reaching this point always
        // throws; an ended stream is reported as an error rather than a normal return.
        if (ssClosedConnection <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
