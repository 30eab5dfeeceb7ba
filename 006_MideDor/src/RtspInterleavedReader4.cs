/*
 * Reads RTSP-over-TCP traffic in which each RTP packet is framed as '$', a channel byte and a
 * 16-bit big-endian length, and dispatches the payloads to callbacks. Packets go to the
 * SendRequest2 entry whose Kind matches the channel and whose Priority matches the RTP payload
 * type. The entry's Sequence and IsEnabled fields carry per-stream state between packets and are
 * written back here, so the list is shared state with its owner. Stray RTSP text replies are
 * logged and skipped. After each socket read, the loop may send a keep-alive, either an RTCP
 * report or a GET_PARAMETER request, on the separate write stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Net;
using System.ServiceModel;


public class RtspInterleavedReader4
{
    /// <summary>
    /// Each read takes at most this many bytes, so the filled part of the buffer never exceeds it;
    /// a 16-bit interleaved length (at most 65535) therefore always fits after compaction.
    /// </summary>
    private const int RtpOverTcpBufferSize = 100 * 1024;
    /// <summary>
    /// Packets shorter than the fixed RTP header are skipped unparsed.
    /// </summary>
    private const int RtpFixedHeaderSize = 12;
    private Stream _oStreamSocket;
    private Stream _oWriteStream;
    private List<SendRequest2> _m_arrChannels;
    private RtspSessionState5 _oRtpParams;

    public RtspInterleavedReader4(Stream socket, Stream writeStream, List<SendRequest2> channelList, RtspSessionState5 rtpParams)
    {
        _oStreamSocket = socket;
        _oWriteStream = writeStream;
        _m_arrChannels = channelList;
        _oRtpParams = rtpParams;
    }

    //получить данные и распарсить их с префиксом 0x24-...
    public void ReceiveLoop(CancellationToken cancelationToken)
    {
        // Updated from every accepted RTP packet, so keep-alive reports carry the SSRC of the most
        // recent one.
        uint SSRC = 0;
        DateTime dt = DateTime.Now;
        UInt32 ts = (UInt32)(0xC259CF00 + dt.Second);
        // Interleaved prefix '$', channel 1, length 0x0034 = 52, followed by the report and SDES
        // blocks. The SSRC patch offsets used later (8–11 and 40–43) count from this prefix, so
        // they rely on it staying 4 bytes.
        var rtcpbuffer = new byte[] { 0x24, 1, 0, 52 };
        var arrReceiverSR = DescriptorBlock.BuildDescriptor(SSRC, ts, 0, 0, 0, 0, 0, 0);
        var sdesBytes = StringBlock.BuildStringRecord(SSRC, 1, 10, Dns.GetHostName());
        rtcpbuffer = ByteArrayJoiner.Concat2(rtcpbuffer, arrReceiverSR).ToArray();
        rtcpbuffer = ByteArrayJoiner.Concat2(rtcpbuffer, sdesBytes).ToArray();

        int currentBufferPosition = 0;
        int nNumberOfBytesRead = 0;
        int nNumberOfEmpty;
        int nBufferSpaceLeft;
        // Kept across reads and passed by reference, so IntervalTimer can track when the last
        // keep-alive went out.
        int? rtcpTimer = null;

        byte[] arrReceiveBuffer = new byte[2 * RtpOverTcpBufferSize];

        // Last RTP timestamp seen while IsSecondFlag is set; 0 means not yet captured.
        uint asd = 0;

        ushort previousSeqN= 0;
        ushort seq = 0;

        // Replaced for each packet by the matching channel's IsEnabled before it is used.
        bool firstPacket = true;
        // Read runs before the cancellation check, so a blocking read delays cancellation; the
        // loop also ends when Read returns 0.
        while ((nNumberOfBytesRead = _oStreamSocket.Read(arrReceiveBuffer, 0, RtpOverTcpBufferSize)) > 0 && !cancelationToken.IsCancellationRequested)
        {
            // Each new read overwrites the buffer from offset 0, which works because the inner
            // loop consumes everything up to nNumberOfBytesRead before returning here.
            currentBufferPosition = 0;
            while (currentBufferPosition < nNumberOfBytesRead)
            {
                // Проверка нужно ли сдвинуть буфер
                while (nNumberOfBytesRead - currentBufferPosition < 4)
                {
                    // осталось меньше 4 байт, сдвигаем буфер
                    nNumberOfEmpty = nNumberOfBytesRead - currentBufferPosition;
                    // Compaction: the unread tail moves to the front and the rest is refilled. For
                    // example, with 100 bytes read and position 98, 2 bytes move to offset 0 and
                    // up to capacity minus 2 more are read.
                    Buffer.BlockCopy(arrReceiveBuffer, currentBufferPosition, arrReceiveBuffer, 0, nNumberOfEmpty);
                    currentBufferPosition = 0;
                    nNumberOfBytesRead = nNumberOfEmpty;
                    // Продолжаем прочитку в свободную часть буфера
                    int nBytesRead = _oStreamSocket.Read(arrReceiveBuffer, nNumberOfBytesRead, RtpOverTcpBufferSize - nNumberOfBytesRead);
                    // A closed stream in the middle of a 4-byte header ends the loop with an
                    // exception.
                    if (nBytesRead <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 1");
                    }
                    nNumberOfBytesRead += nBytesRead;
                }
                //распарсили пакет
                if (arrReceiveBuffer[currentBufferPosition] == 0x24)
                {
                    //получили от заданного канала
                    currentBufferPosition++;
                    byte currentChanNumber = arrReceiveBuffer[currentBufferPosition];
                    // Only tells whether any entry uses this channel; the payload type is checked
                    // separately once the packet is parsed.
                    bool found = _m_arrChannels.Select(ch => ch.Kind).Contains(currentChanNumber);
                    //узнали длину самого пакета
                    int iPacketLength = (arrReceiveBuffer[currentBufferPosition + 1] << 8) + arrReceiveBuffer[currentBufferPosition + 2];
                    // Skips the channel byte and both length bytes, leaving the position at the
                    // packet body.
                    currentBufferPosition += 3;

                    // Repeats compaction and refill until the whole body is in the buffer; a
                    // zero-byte read throws.
                    while (nNumberOfBytesRead - currentBufferPosition < iPacketLength)
                    {
                        //кусок в конце
                        nBufferSpaceLeft = nNumberOfBytesRead - currentBufferPosition;
                        Buffer.BlockCopy(arrReceiveBuffer, currentBufferPosition, arrReceiveBuffer, 0, nBufferSpaceLeft);
                        currentBufferPosition = 0;
                        nNumberOfBytesRead = nBufferSpaceLeft;
                        nBufferSpaceLeft = _oStreamSocket.Read(arrReceiveBuffer, nNumberOfBytesRead, RtpOverTcpBufferSize - nNumberOfBytesRead);
                        if (nBufferSpaceLeft <= 0)
                            throw new Exception("Ошибка чтения из сокета 2");
                        nNumberOfBytesRead += nBufferSpaceLeft;
                    }

                    // Packets failing this test are still skipped through the position advance
                    // below.
                    if (found && iPacketLength >= RtpFixedHeaderSize)
                    {
                        //конструируем буфер для отправки
                        RtpPacket8 oMarshaller = new RtpPacket8(arrReceiveBuffer, currentBufferPosition, iPacketLength);
                        SSRC = oMarshaller.Ssrc;
                        // In this mode a marker is set on the first video packet whose timestamp
                        // differs from the stored one. With timestamps 1000, 1000, 2000, the third
                        // packet is marked. Packets of other payload types neither set markers nor
                        // update the stored value.
                        if (_oRtpParams.IsSecondFlag)
                        {
                            if (asd == 0)
                            {
                                asd = oMarshaller.Timestamp;
                            }
                            else if (asd != oMarshaller.Timestamp)
                            {
                                if (_oRtpParams.VideoPayloadNumber == oMarshaller.PayloadType)
                                {
                                    oMarshaller.Marker = true;
                                    asd = oMarshaller.Timestamp;
                                }
                            }
                        }

                        bool foundPayloadType = false;
                        foreach (var channel in _m_arrChannels)
                        {
                            // Kind is matched against the interleaved channel number and Priority
                            // against the RTP payload type; the same test picks the entry in each
                            // loop below.
                            if (channel.Kind == currentChanNumber && channel.Priority == oMarshaller.PayloadType)
                            {
                                foundPayloadType = true;
                                break;
                            }
                        }
                        if (foundPayloadType)
                        {
                            seq = oMarshaller.SequenceNumber;
                            foreach (var channel in _m_arrChannels)
                            {
                                if (channel.Kind == currentChanNumber && channel.Priority == oMarshaller.PayloadType)
                                {
                                    // IsEnabled holds whether the previous packet on this stream
                                    // had the marker bit, so firstPacket means this packet starts
                                    // a new frame.
                                    previousSeqN = channel.Sequence;
                                    firstPacket = channel.IsEnabled;
                                    break;
                                }
                            }
                            // The ushort cast makes wrap-around count as consecutive: previous
                            // 65535 and current 0 give 1. A gap is still accepted right after a
                            // marker packet.
                            if (((ushort)(seq - previousSeqN) == 1) || firstPacket)
                            {
                                foreach (var x in _m_arrChannels)
                                {
                                    if (x.Kind == currentChanNumber && x.Priority == oMarshaller.PayloadType)
                                    {
                                        byte[] cntLine = null;
                                        if (x.Payload != null)
                                        {
                                            // An Urgent prefix is prepended only to the first
                                            // packet of a frame; a non-Urgent prefix goes before
                                            // every packet.
                                            if (x.Urgent && firstPacket || !x.Urgent)
                                            {
                                                cntLine = new byte[oMarshaller.PayloadLength + x.Payload.Length];
                                                Buffer.BlockCopy(x.Payload, 0, cntLine, 0, x.Payload.Length);
                                                Buffer.BlockCopy(oMarshaller.RawData, oMarshaller.PayloadOffset, cntLine, x.Payload.Length, oMarshaller.PayloadLength);
                                            }
                                        }
                                        if (cntLine == null)
                                        {
                                            cntLine = new byte[oMarshaller.PayloadLength];
                                            Buffer.BlockCopy(oMarshaller.RawData, oMarshaller.PayloadOffset, cntLine, 0, oMarshaller.PayloadLength);
                                        }
                                        // Empty payloads are not delivered, but an extension
                                        // header is still passed on.
                                        if (cntLine != null && cntLine.Length != 0)
                                        {
                                            if (x.OnCompleted != null)
                                            {
                                                x.OnCompleted(cntLine, oMarshaller.Marker);
                                            }
                                        }
                                        if (oMarshaller.HasExtension)
                                        {
                                            x.OnReceived(oMarshaller.ExtensionHeader);
                                        }
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (var x in _m_arrChannels)
                                {
                                    if (x.Kind == currentChanNumber && x.Priority == oMarshaller.PayloadType)
                                    {
                                        // On a sequence gap the payload is dropped, and
                                        // OnCompleted receives null with the marker so the
                                        // consumer sees the loss.
                                        if (x.OnCompleted != null)
                                            x.OnCompleted(null, oMarshaller.Marker);
                                        if (oMarshaller.HasExtension)
                                        {
                                            x.OnReceived(oMarshaller.ExtensionHeader);
                                        }
                                        break;
                                    }

                                }
                            }
                            foreach (var x in _m_arrChannels)
                            {
                                if (x.Kind == currentChanNumber && x.Priority == oMarshaller.PayloadType)
                                {
                                    // The stored sequence always advances to this packet, and
                                    // IsEnabled is true only when the packet had the marker, which
                                    // lets the next packet through after a gap.
                                    x.Sequence = seq;
                                    x.IsEnabled = false;
                                    if (oMarshaller.Marker)
                                    {
                                        x.IsEnabled = true;
                                    }
                                    break;
                                }

                            }
                        }
                    }

                    // Advances past the body whether or not the packet was delivered.
                    currentBufferPosition += iPacketLength;
                }
                else
                {
                    // The 4-byte minimum checked above guarantees these four bytes are within the
                    // read data.
                    if (arrReceiveBuffer[currentBufferPosition] == 'R' &&
                        arrReceiveBuffer[currentBufferPosition + 1] == 'T' &&
                        arrReceiveBuffer[currentBufferPosition + 2] == 'S' &&
                        arrReceiveBuffer[currentBufferPosition + 3] == 'P')
                    {
                        // The reply is taken to end at the next '$', which is where parsing
                        // resumes after the text is logged.
                        int answerEnd = ByteSearch.IndexOf2(arrReceiveBuffer, new byte[] { (byte)'$' }, currentBufferPosition, nNumberOfBytesRead - currentBufferPosition);
                        if (answerEnd != -1)
                        {
                            // нашли в текущем массиве конец ответа
                            Logger.Log("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + Encoding.UTF8.GetString(arrReceiveBuffer, currentBufferPosition, answerEnd - currentBufferPosition));
                            currentBufferPosition = answerEnd;
                        }
                        else
                        {
                            bool isEndFound = false;
                            // Keeps compacting and reading until a '$' appears; if the buffer
                            // fills first, the loop exits and the exception below is thrown.
                            while (nNumberOfBytesRead < RtpOverTcpBufferSize)
                            {
                                // ищем далее
                                nNumberOfEmpty = nNumberOfBytesRead - currentBufferPosition;
                                Buffer.BlockCopy(arrReceiveBuffer, currentBufferPosition, arrReceiveBuffer, 0, nNumberOfEmpty);
                                currentBufferPosition = 0;
                                nNumberOfBytesRead = nNumberOfEmpty;
                                int nBufferSpaceLeft1 = _oStreamSocket.Read(arrReceiveBuffer, nNumberOfBytesRead, RtpOverTcpBufferSize - nNumberOfBytesRead);
                                if (nBufferSpaceLeft1 <= 0)
                                {
                                    throw new Exception("Ошибка чтения из сокета 4");
                                }
                                nNumberOfBytesRead += nBufferSpaceLeft1;
                                answerEnd = ByteSearch.IndexOf2(arrReceiveBuffer, new byte[] { (byte)'$' }, currentBufferPosition, nNumberOfBytesRead - currentBufferPosition);
                                if (answerEnd != -1)
                                {
                                    // нашли в текущем массиве конец ответа
                                    Logger.Log("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + Encoding.UTF8.GetString(arrReceiveBuffer, currentBufferPosition, answerEnd - currentBufferPosition));
                                    currentBufferPosition = answerEnd;
                                    isEndFound = true;
                                    break;
                                }
                            }
                            if (!isEndFound)
                            {
                                throw new Exception("Не найден следующий RTP-пакет.");
                            }
                        }
                    }
                    else
                    {
                        // Other unexpected bytes are logged and skipped up to the next '$'; if
                        // none is in the buffer, the stream is treated as broken.
                        int repeatRtp = ByteSearch.IndexOf2(arrReceiveBuffer, new byte[] { (byte)'$' }, currentBufferPosition, nNumberOfBytesRead - currentBufferPosition);
                        if (repeatRtp != -1)
                        {
                            //перед rtp пакетом пришли данные
                            Logger.Log("Перед rtp-пакетом пришли данные." + Environment.NewLine + "Данные: " + Encoding.ASCII.GetString(arrReceiveBuffer, currentBufferPosition, repeatRtp - currentBufferPosition));
                            currentBufferPosition = repeatRtp;
                        }
                        else
                        {
                            int beg = currentBufferPosition - 100 >= 0 ? currentBufferPosition - 100 : currentBufferPosition;
                            int end = (beg + 200 <= arrReceiveBuffer.Length) ? 200 : arrReceiveBuffer.Length - beg;
                            var danniye = Encoding.ASCII.GetString(arrReceiveBuffer, beg, end);
                            throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                        }
                    }
                }
            }

            // Checked only after a batch of packets has been processed, so keep-alives depend on
            // incoming traffic. SessionTimeout2 is multiplied by 1000 before being passed as the
            // interval.
            if (_oRtpParams.IsSetupComplete && IntervalTimer.HasTimedOut(ref rtcpTimer, _oRtpParams.SessionTimeout2 * 1000, false))
            {
                if (_oRtpParams.IsEnabled)
                {
                    // The latest SSRC is written big-endian into both blocks of the prepared
                    // report before each send.
                    rtcpbuffer[8] = (byte)(SSRC >> 24);
                    rtcpbuffer[9] = (byte)((SSRC & 0x00FF0000) >> 16);
                    rtcpbuffer[0xA] = (byte)((SSRC & 0x00FF00) >> 8);
                    rtcpbuffer[0xB] = (byte)(SSRC & 0xFF);
                    rtcpbuffer[0x28] = (byte)(SSRC >> 24);
                    rtcpbuffer[0x29] = (byte)((SSRC & 0x00FF0000) >> 16);
                    rtcpbuffer[0x2A] = (byte)((SSRC & 0x00FF00) >> 8);
                    rtcpbuffer[0x2B] = (byte)(SSRC & 0xFF);
                    // With IsFirstFlag set, the Base64 text of the packet is sent instead of the
                    // raw bytes.
                    var data = Encoding.UTF8.GetBytes(Convert.ToBase64String(rtcpbuffer));
                    try
                    {
                        if (_oStreamSocket == null)
                        {
                            // Returning here ends ReceiveLoop without the end-of-stream exception.
                            return;
                        }
                        if (_oRtpParams.IsFirstFlag)
                        {
                            _oWriteStream.Write(data, 0, data.Length);
                        }
                        else
                        {
                            _oWriteStream.Write(rtcpbuffer, 0, rtcpbuffer.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Write failures are only logged, so receiving continues.
                        Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                }
                else
                {
                    // The post-increment uses the current CSeq and advances the shared counter for
                    // the next request.
                    string request = string.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n", _oRtpParams.ContentBase2, _oRtpParams.InitialSequence++, _oRtpParams.SessionId3, _oRtpParams.SpareNote);
                    byte[] byRequest = Encoding.ASCII.GetBytes(request);
                    try
                    {
                        if (_oStreamSocket == null)
                        {
                            return;
                        }
                        // The logged text is cut before "Authorization: ", so that header and
                        // everything after it stay out of the log.
                        Logger.Log("Начинается отправление GET_PARAMETER." + Environment.NewLine + "Запрос: " + request.Substring(0, request.IndexOf("Authorization: ", StringComparison.Ordinal)));
                        if (_oRtpParams.IsFirstFlag)
                        {
                            var encodedRequest = Encoding.UTF8.GetBytes(Convert.ToBase64String(byRequest));
                            _oWriteStream.Write(encodedRequest, 0, encodedRequest.Length);
                        }
                        else
                        {
                            _oWriteStream.Write(byRequest, 0, byRequest.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                }

            }

        }
        // Reached with a non-positive count only when Read ended the loop; a cancelled loop
        // returns normally.
        if (nNumberOfBytesRead <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
