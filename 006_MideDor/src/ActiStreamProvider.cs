/*
 * Receives video and sound from the camera over one TCP connection. OpenStream chooses the codecs,
 * the channel number and the port, connects, and sends a 128-byte login block. It throws
 * UnauthorizedException when the 128-byte reply does not fully arrive. PlaybackLoop uses
 * ActiMediaHeader to split the stream into packets. Video-type packets go through
 * VideoStreamDecoder to PushFrame, and every other packet goes through AudioFrameDispatcher to
 * PushSecondaryFrame. CreateRtpParser wraps the stream opened by Connect, so it depends on
 * OpenStream having run.
 */
using System.Net.Sockets;

using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

using Basic.Parsing.TransportLevel.Custom;
using Basic.Parsing.TransportLevel.Tcp;
using Basic.Queues;

using MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.Video;
using System.Threading;
using Basic.Data;
using Gardalor.IpDevices.Exceptions;
using System;
using System.IO;
using System.Globalization;

/// <summary>
/// Провайдер кадров видеопотока, сделанного на платформе ACTi Cxx-Kxx-TMx-xx
/// </summary>
public class ActiStreamProvider : CameraStreamBase
{
    //Параметры настройки камеры
    private TcpClient _tcpClient;
    /// <summary>
    /// Set in Connect and then shared by Authenticate and the parser from CreateRtpParser.
    /// </summary>
    private Stream _stream;

    //Декодеры кадров
    private VideoCodec2 _videoCodec;

    private VideoStreamDecoder _videoFrameSource;

    private CodecBase _audioCodec;

    private AudioFrameDispatcher _soundFrameSource;

    /// <summary>
    /// Sent in byte 60 of the login block: ChannelNum on multi-channel servers, 1 for the sub
    /// stream, otherwise 0.
    /// </summary>
    private int _channelNumber;

    private readonly CameraConfigReader _configReader;

    public ActiStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        _configReader = new CameraConfigReader(conParams);
    }

    #region Реализация абстрактных методов(Общий алгоритм)

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        //Рассчитаем время на соединение
        SetServerAndPort(80);
        _audioCodec = _configReader.GetAudioCodec();
        bool useNalUnitValidation = GetAdditionalParam("usenalunitvalidation", false);
        _videoCodec = VideoCodec2.CreateVideoCodec(subParams.StreamFormat, useNalUnitValidation, false);
        _channelNumber = 0;
        if (conParams.IsMultiChannelServer)
        {
            // The byte cast keeps only the low 8 bits, so ChannelNum 257 becomes 1.
            _channelNumber = (byte)conParams.ChannelNum;
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Sub)
        {
            _channelNumber = 1;
        }

        // An externally defined mapping stored under key 6002 overrides the video port read from
        // the camera configuration.
        port = ConParams.ExternalNetworkPortStorage[6002].IsExternallyDefined
            ? ConParams.ExternalNetworkPortStorage[6002].PortValue
            : _configReader.GetVideoPort();

        //Прежде чем перейти к проверке подлинности подключения, попытаемся соединиться с камерой
        if (!Connect())
            return false;

        //Отправка запрос аутентификации
        if (!Authenticate())
            throw new UnauthorizedException();

        return true;
    }

    protected override void ClearSources()
    {
        // Clearing the field makes the next OpenStream create a new client through Connect.
        SocketCloser.ReleaseClient(_tcpClient);
        _tcpClient = null;
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        // New decoders are created on every PlaybackLoop call and wired to the base class's
        // primary and secondary frame outputs.
        _videoFrameSource = new VideoStreamDecoder(memoryManager);
        _videoFrameSource.FrameReceived += base.PushFrame;

        _soundFrameSource = new AudioFrameDispatcher(memoryManager);
        _soundFrameSource.FrameReceived += base.PushSecondaryFrame;

        SingleParser blockReader = new SingleParser();
        ((IParser)blockReader).InitializeParameters(frameSource);
        blockReader
            .PacketHandler += (headerBase, receivedBytes) =>
                            {
                                var header = (ActiMediaHeader)headerBase;
                                // These are the same three types that ActiMediaHeader treats as
                                // video with a 44-byte header; any other type is handled as sound.
                                if (header.VideoType == B2type.H264
                                    || header.VideoType == B2type.MJPEG
                                    || header.VideoType == B2type.MPEG4_Part2)
                                {
                                    ProcessVideoChunk(receivedBytes);
                                    return;
                                }

                                ProcessSoundChunk(receivedBytes);
                            };
        // Runs the packet read loop for this connection with the given cancellation token.
        blockReader
            .ProcessPackets<ActiMediaHeader>(cancellationToken);
    }

    #endregion

    #region Реализация абстрактных методов(Подготовка провайдера)

    protected override ParserParameters CreateRtpParser()
    {
        // Reads from the stream opened in Connect.
        return new CustomStreamParser(_stream, (ParseStateFlag)null);
    }

    #endregion

    #region Обработка видеокадров
    /// <summary>
    /// Обработка кадра
    /// </summary>
    void ProcessVideoChunk(ByteDataChunk packet)
    {
        //Обработаем кадр
        _videoFrameSource.Submit(packet, true, _videoCodec);
    }

    void ProcessSoundChunk(ByteDataChunk packet)
    {
        //Обработаем кадр
        _soundFrameSource.PushPayload(packet, _audioCodec);
    }
    #endregion

    #region Соединение с камерой, проверка подлинности

    private bool Connect()
    {
        // Always returns true; a failed connection shows up as an exception from
        // TcpClient.Connect, not as false.
        _tcpClient = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        _tcpClient.Connect(ipAddress, port);
        _stream = _tcpClient.GetStream();
        return true;
    }

    private bool Authenticate()
    {
        // Name and password each take a 64-byte zero-filled field; Array.Copy throws when either
        // is longer than 64 bytes.
        byte[] userNameBytes = new byte[64];
        byte[] userPasswordBytes = new byte[64];
        var userNameArray = System.Text.Encoding.ASCII.GetBytes(base.ConParams.Login);
        var passwordArray = System.Text.Encoding.ASCII.GetBytes(base.ConParams.Password);
        Array.Copy(userNameArray, 0, userNameBytes, 0, userNameArray.Length);
        Array.Copy(passwordArray, 0, userPasswordBytes, 0, passwordArray.Length);

        var sendBytes = ByteArrayJoiner.Concat2(userNameBytes, userPasswordBytes);
        // The channel number goes into byte 60, which lies inside the user name field.
        sendBytes[60] = (byte)_channelNumber;

        _stream.Write(sendBytes, 0, sendBytes.Length);

        // The 128-byte request buffer is reused for the reply. If the stream ends before all
        // 128 bytes arrive, that case counts as a failed login.
        int recvBytes = 0;
        int readCount;
        // The request buffer receives the reply; 128 bytes split over several reads still counts
        // as success.
        while (recvBytes < 128 && (readCount = _stream.Read(sendBytes, recvBytes, 128 - recvBytes)) > 0)
            recvBytes += readCount;
        if (recvBytes == 128) return true;

        // Logs how many bytes arrived, such as 40 instead of 128, before the caller throws
        // UnauthorizedException.
        ErrorLogger.LogError("Ответ камеры " + recvBytes.ToString(CultureInfo.InvariantCulture) + " байт " +
            "вместо " + 128.ToString(CultureInfo.InvariantCulture) + ". Аутентификация не пройдена.");
        return false;
    }
    #endregion
}
