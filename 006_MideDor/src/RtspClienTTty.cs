/*
 * Parses an RTSP TCP-interleaved byte stream and also turns received audio and video payloads into
 * frames. The reader cuts the stream into packets, each a 0x24 marker, a channel byte and a 16-bit
 * length, and skips any text found between them. It hands each packet's payload to the callbacks
 * of the InterleavedChannel entry that matches its channel and payload type, and it updates that
 * entry's sequence state in place. Between reads it can send a keep-alive, either an RTCP report
 * or a GET_PARAMETER request. The provider opens a connection over HTTP, falls back to TCP if that
 * fails, and then subscribes its video and audio handlers, so Connect must run before
 * SubscribeFrames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using MideDor.DevCon.J2000.Basic.RTP.Core;

#region рабочая костылина

/// <summary>
/// Runs a single blocking receive loop over one stream. It shares the channel list and session
/// parameters with its creator, and it writes PreviousNumber and IsFirstPackage back into those
/// channel entries.
/// </summary>
public class RtspInterleavedReader
{
    /// <summary>
    /// Each read asks for at most this many bytes, even though the working buffer is twice this
    /// size.
    /// </summary>
    private const int _TcpReceiveBufferLength = 100 * 1024;
    private Stream _stream;
    /// <summary>
    /// Receiver reports go to this stream, while GET_PARAMETER requests go to the main stream.
    /// </summary>
    private Stream _rtcpStream;
    /// <summary>
    /// Channel entries matched by ClientHandledTcpChannelNumber and CodecId. A channel number may
    /// appear in more than one entry, one per codec.
    /// </summary>
    private List<InterleavedChannel> _rtcpCommands;
    private RtspSessionParameters _variables;

    static RtspInterleavedReader()
    {
    }

    public RtspInterleavedReader(Stream stream, Stream rtcpStream, List<InterleavedChannel> commands,
        RtspSessionParameters variables)
    {
        _stream = stream;
        _rtcpStream = rtcpStream;
        _rtcpCommands = commands;
        _variables = variables;
    }

    /// <summary>
    /// Blocks until the stream reports end of data. Because the outer loop only ends when Read
    /// returns zero or less, reaching the end of the method throws, unless a keep-alive attempt
    /// returns early.
    /// </summary>
    public void ReceiveLoop()
    {
        uint offsetRTP = 0;

        // Kept as a plain int so the sum can go below zero; the cast below then reinterprets those
        // bits as an unsigned value.
        int chanSec = -1034301696 + DateTime.Now.Second;

        uint nullTimeStampAccord = (uint) chanSec;
        // Header in interleaved framing: the marker, channel 1, and a big-endian length whose
        // bytes are 0 and 52.
        byte[] rtcpGreeting = new byte[] {0x24, 0x01, 0, 52};
        byte[] sender_bytes = RtspRequestSigner.CreateSenderReport(offsetRTP, nullTimeStampAccord, 0, 0, 0, 0, 0, 0);
        byte[] sdes1 = SessionKeyGenerator.CreateSourceDescription(offsetRTP, 1, 10, Dns.GetHostName());

        // The report and the source description are appended after the header, so offsets into the
        // finished array count from the header's first byte.
        rtcpGreeting = ByteArrayCipher.Concat(rtcpGreeting, sender_bytes).ToArray();
        rtcpGreeting = ByteArrayCipher.Concat(rtcpGreeting, sdes1).ToArray();

        int buffStreamLength = 0;
        int startBuffStreamIndex = 0;
        int? intervalOfReceiverReport = null;
        // Payload length of the packet being parsed, read from the two bytes that follow the
        // channel byte.
        int sstt = 0;
        ushort prevNumber = 0;
        // The buffer is allocated at twice the read size, but every Read is capped at
        // _TcpReceiveBufferLength.
        byte[] buff = new byte[RtspInterleavedReader._TcpReceiveBufferLength * 2];
        ushort counter = 0;
        bool isFirstFrameViaRtp = true;
        // Zero means no frame timestamp has been seen yet. While this is zero, the first packet's
        // timestamp is stored instead of being compared.
        uint mainSequence = 0;

        while ((buffStreamLength = _stream.Read(buff, 0, RtspInterleavedReader._TcpReceiveBufferLength)) > 0)
        {
            startBuffStreamIndex = 0;
            while (startBuffStreamIndex < buffStreamLength)
            {
                // A packet header needs four bytes: the marker, the channel and two length bytes.
                // With fewer left, the tail is moved to the start of the buffer and more bytes are
                // read, then the loop parses again from index zero.
                if (buffStreamLength - startBuffStreamIndex < 4)
                {
                    int newBufferLength = buffStreamLength - startBuffStreamIndex;
                    Buffer.BlockCopy(buff, startBuffStreamIndex, buff, 0, newBufferLength);
                    startBuffStreamIndex = 0;
                    buffStreamLength = newBufferLength;
                    int countBytesReadResult = _stream.Read(buff, buffStreamLength,
                        RtspInterleavedReader._TcpReceiveBufferLength - buffStreamLength);
                    if (countBytesReadResult <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 1");
                    }

                    buffStreamLength += countBytesReadResult;
                    continue;
                }

                // 0x24 is the interleaved frame marker defined by RTSP over TCP.
                if (buff[startBuffStreamIndex] == 0x24)
                {
                    startBuffStreamIndex++;
                    byte channelNumber = buff[startBuffStreamIndex];
                    // Records only whether some entry uses this channel. The codec match is
                    // checked after the packet has been parsed.
                    bool isChanelNumberExist = false;
                    for (int i = 0; i < _rtcpCommands.Count; i++)
                    {
                        if (_rtcpCommands[i].ClientHandledTcpChannelNumber == channelNumber)
                        {
                            isChanelNumberExist = true;
                            break;
                        }
                    }

                    // The length is big-endian. For example, bytes 0x01 and 0x2C give 256 + 44 =
                    // 300 payload bytes.
                    sstt = (buff[startBuffStreamIndex + 1] << 8) + buff[startBuffStreamIndex + 2];
                    startBuffStreamIndex += 3;
                    // Repeats until the whole payload is in the buffer. Each pass moves the
                    // partial packet to index zero, so the payload always starts at
                    // startBuffStreamIndex when the loop ends.
                    while (buffStreamLength - startBuffStreamIndex < sstt)
                    {
                        int newBufferLength = buffStreamLength - startBuffStreamIndex;
                        Buffer.BlockCopy(buff, startBuffStreamIndex, buff, 0, newBufferLength);
                        startBuffStreamIndex = 0;
                        buffStreamLength = newBufferLength;
                        int countBytesReadResult = _stream.Read(buff, buffStreamLength,
                            RtspInterleavedReader._TcpReceiveBufferLength - buffStreamLength);
                        if (countBytesReadResult <= 0)
                        {
                            throw new Exception("Ошибка чтения из сокета 2");
                        }

                        buffStreamLength += countBytesReadResult;
                    }

                    // A packet on an unknown channel is still skipped by its length further down,
                    // so parsing stays aligned.
                    if (isChanelNumberExist)
                    {
                        RtpPacket2 rtpPacket = new RtpPacket2(buff, startBuffStreamIndex, sstt);
                        // The last packet's synchronization source is kept. It is later written
                        // into the outgoing report.
                        offsetRTP = rtpPacket.SyncSource;
                        if (_variables.RecordPathIsSet == true)
                        {
                            // When a recording path is set, a change of frame timestamp on the
                            // payload type held in StartRecord marks the packet as LostPackets.
                            // Further down, this makes the next packet on that entry be treated as
                            // a first packet.
                            if (mainSequence == 0)
                            {
                                mainSequence = rtpPacket.FrameTimestamp;
                            }
                            else if (mainSequence != rtpPacket.FrameTimestamp && _variables.StartRecord == rtpPacket.PayloadType)
                            {
                                rtpPacket.LostPackets = true;
                                mainSequence = rtpPacket.FrameTimestamp;
                            }
                        }
                        bool isPacketExist = false;

                        for (int i = 0; i < _rtcpCommands.Count; i++)
                        {
                            if (_rtcpCommands[i].ClientHandledTcpChannelNumber == channelNumber &&
                                _rtcpCommands[i].CodecId == rtpPacket.PayloadType)
                            {
                                isPacketExist = true;
                                break;
                            }
                        }

                        // Packets whose payload type matches no entry on this channel are dropped
                        // without any callback.
                        if (isPacketExist)
                        {
                            counter = rtpPacket.SequenceNumber;
                            for (int i = 0; i < _rtcpCommands.Count; i++)
                            {
                                if (_rtcpCommands[i].ClientHandledTcpChannelNumber == channelNumber &&
                                    _rtcpCommands[i].CodecId == rtpPacket.PayloadType)
                                {
                                    prevNumber = _rtcpCommands[i].PreviousNumber;
                                    isFirstFrameViaRtp = _rtcpCommands[i].IsFirstPackage;
                                    break;
                                }
                            }

                            // The difference is cast to ushort so that wrap-around counts as
                            // consecutive. For example, previous 65535 and current 0 give
                            // (ushort)(0 - 65535) = 1.
                            if ((ushort) (counter - prevNumber) == 1 || isFirstFrameViaRtp)
                            {
                                for (int i = 0; i < _rtcpCommands.Count; i++)
                                {
                                    if (_rtcpCommands[i].ClientHandledTcpChannelNumber == channelNumber &&
                                        _rtcpCommands[i].CodecId == rtpPacket.PayloadType)
                                    {
                                        byte[] codecSpropRaw = null;
                                        // SpropRawBytes is put in front of the payload when it
                                        // exists and either OneTimeWasInvoked is false, which
                                        // means every packet, or it is true and this is a first
                                        // packet.
                                        if (_rtcpCommands[i].SpropRawBytes != null &&
                                            (_rtcpCommands[i].OneTimeWasInvoked && isFirstFrameViaRtp ||
                                             !_rtcpCommands[i].OneTimeWasInvoked))
                                        {
                                            // The new array is the prefix followed by the payload
                                            // slice copied from RtpBuffer at Offset. The callback
                                            // therefore gets its own array, not a view into the
                                            // receive buffer.
                                            codecSpropRaw = new byte[rtpPacket.RtpBufferLength +
                                                                     _rtcpCommands[i].SpropRawBytes.Length];
                                            Buffer.BlockCopy(_rtcpCommands[i].SpropRawBytes, 0, codecSpropRaw,
                                                0, _rtcpCommands[i].SpropRawBytes.Length);
                                            Buffer.BlockCopy(rtpPacket.RtpBuffer, rtpPacket.Offset,
                                                codecSpropRaw, _rtcpCommands[i].SpropRawBytes.Length,
                                                rtpPacket.RtpBufferLength);
                                        }
                                        else
                                        {
                                            codecSpropRaw = new byte[rtpPacket.RtpBufferLength];
                                            Buffer.BlockCopy(rtpPacket.RtpBuffer, rtpPacket.Offset,
                                                codecSpropRaw, 0, rtpPacket.RtpBufferLength);
                                        }

                                        if (codecSpropRaw != null && codecSpropRaw.Length > 0 &&
                                            _rtcpCommands[i].dataReceivedDeleg != null)
                                        {
                                            _rtcpCommands[i].dataReceivedDeleg.Invoke(codecSpropRaw,
                                                rtpPacket.LostPackets);
                                        }

                                        // The timestamp callback fires only for packets flagged
                                        // OneFrame. Other packets just deliver data.
                                        if (!rtpPacket.OneFrame)
                                        {
                                            break;
                                        }

                                        _rtcpCommands[i].IncreaseTimeStampDeleg.Invoke(rtpPacket.Timestamp);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // On a sequence gap the data callback gets null, and this branch
                                // does not check whether the delegate is set. The caller's
                                // LostPackets flag goes along with it, and the packet's payload is
                                // not passed on.
                                for (int i = 0; i < _rtcpCommands.Count; i++)
                                {
                                    if (_rtcpCommands[i].ClientHandledTcpChannelNumber == channelNumber &&
                                        _rtcpCommands[i].CodecId == rtpPacket.PayloadType)
                                    {
                                        _rtcpCommands[i].dataReceivedDeleg.Invoke(null,
                                            rtpPacket.LostPackets);
                                        if (!rtpPacket.OneFrame)
                                        {
                                            break;
                                        }

                                        _rtcpCommands[i].IncreaseTimeStampDeleg.Invoke(rtpPacket.Timestamp);
                                        break;
                                    }
                                }
                            }

                            // The sequence state is stored after delivery in every case.
                            // IsFirstPackage ends up equal to LostPackets, so a packet marked lost
                            // makes the next one count as first again.
                            for (int i = 0; i < _rtcpCommands.Count; i++)
                            {
                                if (_rtcpCommands[i].ClientHandledTcpChannelNumber == channelNumber &&
                                    _rtcpCommands[i].CodecId == rtpPacket.PayloadType)
                                {
                                    _rtcpCommands[i].PreviousNumber = counter;
                                    _rtcpCommands[i].IsFirstPackage = false;
                                    if (!rtpPacket.LostPackets)
                                    {
                                        break;
                                    }

                                    _rtcpCommands[i].IsFirstPackage = true;
                                    break;
                                }
                            }
                        }
                    }


                    // Moves past the payload. The header bytes were already consumed above, so
                    // this places the index on the next packet or on text.
                    startBuffStreamIndex += sstt;
                }
                else if (buff[startBuffStreamIndex] == 82 && buff[startBuffStreamIndex + 1] == 84 &&
                         buff[startBuffStreamIndex + 2] == 83 && buff[startBuffStreamIndex + 3] == 80)
                {
                    // This branch is entered by a four-byte signature compared byte by byte, and
                    // its logs treat the data as a reply to OPTIONS. The reply is taken to run up
                    // to the next 0x24 marker.
                    int findLastOption =
                        RtspCommandResponse.IndexOfSequence(buff, new byte[1] { 0x24 },
                            startBuffStreamIndex, buffStreamLength - startBuffStreamIndex);
                    if (findLastOption != -1)
                    {
                        Logger.Info(
                            "Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " +
                            Encoding.UTF8.GetString(buff, startBuffStreamIndex,
                                findLastOption - startBuffStreamIndex));
                        // Resumes parsing at the marker. All the text before it has been logged
                        // and is dropped.
                        startBuffStreamIndex = findLastOption;
                    }
                    else
                    {
                        bool isLast = false;
                        // No marker was found yet, so the pending text is moved to the front and
                        // more is read. This repeats only while the data is shorter than the read
                        // size, and the method throws if no marker turns up within that limit.
                        while (buffStreamLength < RtspInterleavedReader._TcpReceiveBufferLength)
                        {
                            int newBufferLength = buffStreamLength - startBuffStreamIndex;
                            Buffer.BlockCopy(buff, startBuffStreamIndex, buff, 0, newBufferLength);
                            startBuffStreamIndex = 0;
                            buffStreamLength = newBufferLength;
                            int countBytesReadResult = _stream.Read(buff, buffStreamLength,
                                RtspInterleavedReader._TcpReceiveBufferLength - buffStreamLength);
                            if (countBytesReadResult <= 0)
                            {
                                throw new Exception("Ошибка чтения из сокета 4");
                            }

                            buffStreamLength += countBytesReadResult;
                            findLastOption = RtspCommandResponse.IndexOfSequence(buff,
                                new byte[1] { 0x24 }, startBuffStreamIndex,
                                buffStreamLength - startBuffStreamIndex);
                            if (findLastOption == -1)
                            {
                                continue;
                            }

                            Logger.Info(
                                "Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " +
                                Encoding.UTF8.GetString(buff, startBuffStreamIndex,
                                    findLastOption - startBuffStreamIndex));
                            startBuffStreamIndex = findLastOption;
                            isLast = true;
                            break;
                        }


                        if (!isLast)
                        {
                            throw new Exception("Не найден следующий RTP-пакет.");
                        }
                    }
                }
                else
                {
                    // Any other leading byte is treated as stray data: it is logged and skipped up
                    // to the next marker, and the method throws if there is none in the buffer.
                    int findLastOption =
                        RtspCommandResponse.IndexOfSequence(buff, new byte[1] { 0x24 },
                            startBuffStreamIndex, buffStreamLength - startBuffStreamIndex);
                    if (findLastOption != -1)
                    {
                        Logger.Info(
                            "Перед rtp-пакетом пришли данные." + Environment.NewLine + "Данные: " +
                            Encoding.ASCII.GetString(buff, startBuffStreamIndex,
                                findLastOption - startBuffStreamIndex));
                        startBuffStreamIndex = findLastOption;
                    }
                    else
                    {
                        throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                    }
                }
            }

            // Keep-alive runs only when Disconnect is set, and it is checked once per outer read,
            // after all of that chunk's packets have been handled.
            if (_variables.Disconnect)
            {
                // The timeout is given in seconds and passed in milliseconds. For example, 30
                // becomes 30000. The interval state is held in a local across iterations and
                // passed by reference.
                if (TimeoutChecker.IsElapsed(ref intervalOfReceiverReport,
                    (_variables.TimeoutReceiverReport * 1000), false))
                {
                    if (_variables.ReceiverReportTCP)
                    {
                        // The latest synchronization source is written big-endian at two fixed
                        // offsets in the prepared packet. For example, 0x11223344 puts 0x11, 0x22,
                        // 0x33 and 0x44 at offsets 8 to 11.
                        rtcpGreeting[8] = (byte) (offsetRTP >> 24);
                        rtcpGreeting[9] = (byte) ((offsetRTP & 0x00FF0000) >> 16);
                        rtcpGreeting[10] = (byte) ((offsetRTP & 0x0000FF00) >> 8);
                        rtcpGreeting[11] = (byte) (offsetRTP & 0x000000FF);

                        rtcpGreeting[40] = (byte) (offsetRTP >> 24);
                        rtcpGreeting[41] = (byte) ((offsetRTP & 0x00FF0000) >> 16);
                        rtcpGreeting[42] = (byte) ((offsetRTP & 0x0000FF00) >> 8);
                        rtcpGreeting[43] = (byte) (offsetRTP & 0x000000FF);


                        // The Base64 text form is built every time, but it is sent only when the
                        // session uses the HTTP tunnel.
                        byte[] reply = System.Text.Encoding.UTF8.GetBytes(Convert.ToBase64String(rtcpGreeting));
                        try
                        {
                            if (_stream == null)
                            {
                                return;
                            }

                            if (!_variables.UseHttpTunnel)
                            {
                                // Without the tunnel the raw binary packet is written.
                                _rtcpStream.Write(rtcpGreeting, 0, rtcpGreeting.Length);
                            }
                            else
                            {
                                _rtcpStream.Write(reply, 0, reply.Length);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex,
                                "Ошибка при посылки данных камере по протоколу RTCP: \n");
                        }
                    }
                    else
                    {
                        // The post-increment sends the current CSeqInteger and moves the shared
                        // session counter on for the next request. Nonce is placed in the
                        // Authorization header as it is.
                        string str = string.Format(
                            // ReSharper disable once StringLiteralTypo
                            "GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n",
                            _variables.GetParametrItem,
                            _variables.CSeqInteger++,
                            _variables.Session,
                            _variables.Nonce
                        );
                        byte[] request = Encoding.ASCII.GetBytes(str);
                        try
                        {
                            if (_stream == null)
                            {
                                return;
                            }

                            Logger.Info(
                                "Начинается отправление GET_PARAMETER." + Environment.NewLine + "Запрос: " +
                                str);
                            // This request goes on the main stream, unlike the RTCP report above.
                            _stream.Write(request, 0, request.Length);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex,
                                "Ошибка при посылки данных камере по протоколу RTCP: \n");
                        }
                    }
                }
            }
        }

        if (buffStreamLength <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}

/// <summary>
/// Frame provider that keeps one RtspConnection. It feeds video payload parts to FrameAssembler and
/// audio payloads to PushFrame as typed sound frames.
/// </summary>
public abstract class RtspStreamProvider : FrameProviderBase3
{
    protected bool useHttpTunnel;
    protected RtspConnection connection;
    /// <summary>
    /// These flags are passed unchanged to whichever connection type Connect creates.
    /// </summary>
    protected bool sendRtcpReports = true;
    protected bool keepAliveEnabled = true;
    protected bool isReceiveEnabled = true;

    /// <summary>
    /// Collects PCMU bytes until a full chunk of the size given by RawG711UFrame.Granularity() is
    /// available.
    /// </summary>
    protected AudioChunkAccumulator
        soundAccumulator = new AudioChunkAccumulator(RawG711UFrame.Granularity());

    public RtspStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(
        conParams, subParams)
    {
    }

    /// <summary>
    /// Returns true only if one of the two connection attempts opens. Audio is requested only when
    /// IsSoundOn is set.
    /// </summary>
    protected override bool Connect()
    {
        RtspStreamType type = RtspStreamType.None;
        if (conParams.IsSoundOn)
        {
            type = RtspStreamType.VideoAndAudio;
        }
        else
        {
            type = RtspStreamType.VideoOnly;
        }

        // The base class connects first. The host, HTTP port and query string passed to both
        // connections are fields of the base class.
        base.Connect();
        bool flag = false;
        connection =
            new RtpOverHttpConnection(conParams.Login, conParams.Password, type, cameraHost,
                cameraHttpPort, queryString, conParams.IsNarrow,
                keepAliveEnabled, useHttpTunnel, sendRtcpReports, isReceiveEnabled,
                conParams.IsIpv6Enabled);

        flag = connection.Open();
        if (!flag)
        {
            Logger.Info(
                "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP.");
            // The TCP fallback gets the same arguments as the HTTP attempt. The first connection
            // object is replaced, and Close is not called on it.
            connection =
                new RtpOverTcpConnection(conParams.Login, conParams.Password, type, cameraHost,
                    cameraHttpPort, queryString, conParams.IsNarrow,
                    keepAliveEnabled, useHttpTunnel, sendRtcpReports, isReceiveEnabled,
                    conParams.IsIpv6Enabled);
            flag = connection.Open();
        }

        return flag;
    }

    /// <summary>
    /// Sets the field to null whether Close succeeds or throws, so a later Connect always starts
    /// fresh. The exception is still rethrown.
    /// </summary>
    protected override void Disconnect()
    {
        try
        {
            if (this.connection != null)
            {
                this.connection.Close();
                this.connection = null;
            }
        }
        catch (Exception)
        {
            this.connection = null;
            throw;
        }
    }

    /// <summary>
    /// Needs the connection opened by Connect; before that the field is null.
    /// </summary>
    protected override void SubscribeFrames()
    {
        connection.StartReceiving(OnVideoData,
            OnAudioData, OnStreamEnded);
    }

    /// <summary>
    /// Empty or null data, which includes the null the reader sends on a sequence gap, adds
    /// nothing.
    /// </summary>
    protected virtual void OnVideoData(byte[] data, bool isFirstFrame)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // The payload is cut at each MJPEG frame start, so one packet can end one frame and begin
        // another.
        List<byte[]> frameParts =
            RtpPacketSplitter.Split(data,
                FrameFormatHelper.GetFrameStartBytes(VideoStreamFormats.MJPEG));

        if (frameParts.Count > 0)
        {
            // Every part except the last is appended with the first-frame flag false. Only the
            // final part carries the caller's isFirstFrame.
            for (int i = 0; i < frameParts.Count - 1; i++)
            {
                FrameAssembler.AppendPart(frameParts[i], 0, frameParts[i].Length, false, frameTimer,
                    ref lastFrameTimestamp);
            }

            FrameAssembler.AppendPart(frameParts[frameParts.Count - 1], 0,
                frameParts[frameParts.Count - 1].Length, isFirstFrame, frameTimer, ref lastFrameTimestamp);
        }
    }

    protected virtual void OnAudioData(byte[] data, bool isFirstFrame)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        // FormatData begins with a four-byte length in BitConverter's machine byte order, then
        // that many UTF-8 bytes of format name. The rest holds format parameters.
        int formatNameLength = BitConverter.ToInt32(connection.AudioDescription.FormatData, 0);
        string formatName = Encoding.UTF8.GetString(
            connection.AudioDescription.FormatData, 4, formatNameLength)
            .Trim();

        Gardalor.Frames.Sound.RawSoundFrame soundFrame = null;
        // Format names are compared case-insensitively with each encoding's enum name.
        if (string.Compare(formatName, EncodingFormats.MP4A.ToString(), true) == 0)
        {
            string formatParameters = Encoding.ASCII.GetString(connection.AudioDescription.FormatData,
                4 + formatNameLength,
                connection.AudioDescription.FormatData.Length - 4 - formatNameLength);
            // The parameters are read as name=value pairs separated by semicolons. config is
            // parsed as hexadecimal, and the three length fields must parse or an exception is
            // thrown.
            int config = int.Parse(
                HeaderValueReader.GetValue(formatParameters, "config", new char[] { '=' }, new char[] { ';' }),
                System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(
                HeaderValueReader.GetValue(formatParameters, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength =
                int.Parse(HeaderValueReader.GetValue(formatParameters, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(
                HeaderValueReader.GetValue(formatParameters, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            // bitrate is optional: if it is missing or not a number, it stays 0.
            int.TryParse(
                HeaderValueReader.GetValue(formatParameters, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            soundFrame = new RawRTPAACFrame(
                ReferencedBytes.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (string.Compare(formatName, EncodingFormats.PCMU.ToString(), true) == 0)
        {
            // A null result means not enough bytes have built up for a chunk yet, so no frame is
            // pushed for this packet.
            byte[] muLawData = soundAccumulator.Accumulate(data);
            if (muLawData == null)
            {
                return;
            }

            soundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(muLawData));
        }
        else if (string.Compare(formatName, EncodingFormats.G726.ToString(), true) == 0)
        {
            // For G726 the parameter text is taken as a whole number of kilobits. For example,
            // "32" gives 32000 bits per second.
            string bitrateText = Encoding.ASCII.GetString(connection.AudioDescription.FormatData,
                4 + formatNameLength,
                connection.AudioDescription.FormatData.Length - 4 - formatNameLength);
            soundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data), int.Parse(bitrateText) * 1000, GBitOrder.LSB);
        }
        else if (string.Compare(formatName, EncodingFormats.GSMAMR.ToString(), true) == 0)
        {
            soundFrame =
                new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
        }

        // A format name that matches none of the branches leaves soundFrame null, and it is passed
        // on as is.
        LegacyFrameProvider.StampFrame(soundFrame);
        base.PushFrame(soundFrame);
    }

    /// <summary>
    /// Third callback given to StartReceiving in SubscribeFrames.
    /// </summary>
    protected virtual void OnStreamEnded(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }
    }
}

#endregion
