using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Alarm.Detection;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;


/// <summary>
/// Базовый класс для провайдеров RTSP-потоков данных
/// </summary>
public abstract class RtspFrameProviderBase5
    : CameraStreamBase
{
    #region Properties

    /// <summary>
    /// Параметры RTSP-сессии
    /// </summary>
    protected ArchiveStreamSettings ClientSession;

    /// <summary>
    /// Коннектор
    /// </summary>
    protected RtspRequest StreamReader;

    /// <summary>
    /// Список rtp каналов для приема данных
    /// </summary>
    protected List<RtpChannel> RtpChannels;

    /// <summary>
    /// Параметры Rtp-парсера
    /// </summary>
    protected RtpParserParameters frameSource;

    /// <summary>
    /// Декодер видео
    /// </summary>
    protected VideoStreamDecoder VideoDecoder;

    /// <summary>
    /// Декодер аудио
    /// </summary>
    protected AudioFrameDispatcher AudioDecoder;

    /// <summary>
    /// Хелпер детектора движения сконфигурированного через ONVIF
    /// </summary>
    protected OnvifDetectionHelper DetectionHelper;

    /// <summary>
    /// Приёмник данных по RTP
    /// </summary>
    protected IFrameSource FrameSource;

    /// <summary>
    /// IP-адрес сервера
    /// </summary>
    protected virtual string HostAddress
    {
        get { return ConnectionHelper.GetIpAddress(conParams); }
    }

    /// <summary>
    /// Сетевой порт. Может быть конфигурирован в Credentials или в имени устройства
    /// </summary>
    protected virtual int NetworkPort
    {
        get { return ConnectionHelper.GetNetworkPortFromAddress(conParams, 80); }
    }

    /// <summary>
    /// Номер подпотока
    /// </summary>
    protected virtual int GetSubStreamId()
    {
        return SubStreamId;
    }

    /// <summary>
    /// Медиа-путь RTSP
    /// </summary>
    protected virtual string GetMediaPath()
    {
        return MediaPath;
    }

    /// <summary>
    /// Обработчик готового видеокадра
    /// </summary>
    protected virtual Action<RawVideoFrame> VideoFrameCallback
    {
        get { return base.VideoFrameOutput; }
    }

    /// <summary>
    /// Обработчик готового аудиокадра
    /// </summary>
    protected virtual Action<RawFrame> RawFrameCallback
    {
        get { return base.AudioFrameOutput; }
    }

    #endregion Properties

    #region ctor

    /// <summary>
    /// ctor
    /// </summary>
    protected RtspFrameProviderBase5(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        ClientSession = new ArchiveStreamSettings(conParams, subParams);
    }

    /// <summary>
    /// ctor
    /// </summary>
    protected RtspFrameProviderBase5(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        ClientSession = new ArchiveStreamSettings(conParams);
    }

    /// <summary>
    /// ctor
    /// </summary>
    protected RtspFrameProviderBase5(ConnectionParameters conParams, SubStreamParameters[] subParams)
        : base(conParams, subParams)
    {
        // Only the first sub-stream sets up the session; an empty array throws here.
        ClientSession = new ArchiveStreamSettings(conParams, subParams[0]);
    }

    #endregion ctor

    /// <summary>
    /// Подключиться к устройству
    /// </summary>
    /// <param name="cancelToken">Токен останова</param>
    /// <returns>Результат подключения: true - подключение произошло, false - подключения не произошло.</returns>
    protected override bool OpenStream(CancellationToken cancelToken)
    {
        ClientSession.SetNetworkStreamType(ResolveNetworkStreamType());
        ClientSession.SetIpAddress(HostAddress);

        // The address is read back from the session rather than from HostAddress, so an empty
        // value is checked as the session actually stores it.
        if (string.IsNullOrEmpty(ClientSession.GetIpAddress()))
        {
            throw new ConnectionException("Отсутствует IP-адрес для подключения");
        }

        ClientSession.SetMediaPath(GetMediaPath());
        // Only null is rejected; an empty media path is still allowed through to the connector.
        if (ClientSession.GetMediaPath() == null)
        {
            throw new ConnectionException("Отсутствует RTSP медиапуть для подключения");
        }

        // The value of NetworkPort is passed to SetNetworkPort; derived classes that override
        // NetworkPort change what reaches the session here.
        ClientSession.SetNetworkPort(NetworkPort);

        StreamReader = CreateStreamReader(ClientSession);
        // Channels are created only after a successful connect, since their ports and track ids
        // come from the negotiated session.
        var result = StreamReader.Connect();
        if (result)
        {
            RtpChannels = CreateRtpChannels(StreamReader.GetCurrentSession());
        }

        return result;
    }

    /// <summary>
    /// Создание коннектора. Используется также в производных классах
    /// </summary>
    /// <param name="rtspConnection">Контекст, описывающий RTSP-подключение</param>
    /// <returns>Коннектор</returns>
    protected virtual RtspRequest CreateStreamReader(ArchiveStreamSettings rtspConnection)
    {
        return new RtspStreamReader2(rtspConnection, DeviceConnector);
    }

    /// <summary>
    /// Запуск приёма и обработки данных
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        // Decoders are created and subscribed before the receiver starts, so no frame decoded in
        // the first packets is lost to a missing handler.
        VideoDecoder = CreateVideoDecoder();
        VideoDecoder.FrameReceived += VideoFrameCallback;

        AudioDecoder = CreateAudioDecoder();
        AudioDecoder.FrameReceived += RawFrameCallback;

        // The stream context is built by CreateRtpParser, which returns RtpParserParameters;
        // any other context type cannot be used by the channel handlers below.
        frameSource = (object) StreamContext as RtpParserParameters;
        if (frameSource == null)
        {
            throw new NoNullAllowedException(@"Не удалось преобразовать тип параметров Rtp-парсера");
        }

        FrameSource = ServiceLocator.Create<RtspRtpReceiver>(StreamContext);
        // The handler is detached again in ClearSources; both must use the same base method for
        // the unsubscribe to take effect.
        FrameSource.StateChanged += base.OnFrameSourceStateChanged;

        ConfigureChannels(frameSource.GetChannels(), frameSource.GetStreamInfo());

        // Запуск сессии
        FrameSource.ReceiveLoop(cancelToken);
    }

    /// <summary>
    /// Создание контекста передачи данных между коннектором и парсером
    /// </summary>
    /// <returns>Параметры Rtp-парсера</returns>
    protected override ParserParameters CreateRtpParser()
    {
        return new RtpParserParameters(StreamReader.GetConnection(),
            StreamReader.GetSessionInfo(),
            StreamReader.GetTransportMode(),
            RtpChannels,
            StreamReader.GetCurrentSession(),
            StreamReader.GetSynchronizer());
    }

    /// <summary>
    /// Создание декодера видео
    /// </summary>
    protected VideoStreamDecoder CreateVideoDecoder()
    {
        return new VideoStreamDecoder(MemoryManager);
    }

    /// <summary>
    /// Типы потоков данных
    /// </summary>
    protected virtual NetworkStreamType ResolveNetworkStreamType()
    {
        // Sound adds an audio track, and motion detection or I/O processing add an events track;
        // for example sound on with motion detection gives VideoAudioEvents.
        NetworkStreamType streamType = conParams.IsSoundOn ? NetworkStreamType.VideoAudio
                                           : NetworkStreamType.Video;

        if (conParams.IsCamMDEnabled || conParams.IsIOProcessingOn)
        {
            streamType = (streamType == NetworkStreamType.VideoAudio)
                             ? NetworkStreamType.VideoAudioEvents
                             : NetworkStreamType.VideoEvents;
        }

        return streamType;
    }

    /// <summary>
    /// Событие закрытия соединения
    /// </summary>
    protected override void ClearSources()
    {
        // Either object may be null when connection or start failed partway, so each is checked
        // before use.
        if (FrameSource != null)
        {
            FrameSource.StateChanged -= base.OnFrameSourceStateChanged;
        }

        if (StreamReader != null)
        {
            StreamReader.Disconnect();
        }
    }

    /// <summary>
    /// Получить RTSP-сессию из контекста
    /// </summary>
    protected virtual RtspSession ResolveDataSource()
    {
        return ServiceLocator.Create<RtspSession>(StreamContext);
    }

    /// <summary>
    /// Создание коннектора с приёмом по RTP
    /// </summary>
    protected virtual RtspRequest CreateRtpReader(ArchiveStreamSettings rtspConnection)
    {
        return new RtspRtpStreamReader(rtspConnection, DeviceConnector);
    }

    /// <summary>
    /// Создание простого коннектора
    /// </summary>
    protected virtual RtspRequest CreateSimpleReader(ArchiveStreamSettings rtspConnection)
    {
        return new RequestSigner(rtspConnection);
    }

    /// <summary>
    /// Создание rtp каналов по описанию потока
    /// </summary>
    /// <param name="streamInfo">Описание медиапотока</param>
    /// <returns>Список rtp каналов</returns>
    protected virtual List<RtpChannel> CreateRtpChannels(RtspMediaStreamInfoBase streamInfo)
    {
        var channels = new List<RtpChannel>();

        if (streamInfo.StreamType == NetworkStreamType.VideoAudio
            || streamInfo.StreamType == NetworkStreamType.Video
            || streamInfo.StreamType == NetworkStreamType.VideoAudioEvents
            || streamInfo.StreamType == NetworkStreamType.VideoEvents)
        {
            // Ports arrive as strings from the stream description; int.Parse throws on null or
            // non-numeric text, so a stream type that promises a track must also supply its ports.
            var videoChannel = new RtpChannel(int.Parse(streamInfo.VideoRtpPort), int.Parse(streamInfo.VideoRtcpPort),
                streamInfo.VideoTrackId, null, false, null, null);
            channels.Add(videoChannel);
        }

        if (streamInfo.StreamType == NetworkStreamType.VideoAudio
            || streamInfo.StreamType == NetworkStreamType.Audio
            || streamInfo.StreamType == NetworkStreamType.VideoAudioEvents)
        {
            var audioChannel = new RtpChannel(int.Parse(streamInfo.AudioRtpPort), int.Parse(streamInfo.AudioRtcpPort),
                streamInfo.AudioTrackId, null, false, null, null);
            channels.Add(audioChannel);
        }

        if (streamInfo.StreamType == NetworkStreamType.VideoEvents
            || streamInfo.StreamType == NetworkStreamType.VideoAudioEvents)
        {
            var metadataChannel = new RtpChannel(int.Parse(streamInfo.MetadataRtpPort), int.Parse(streamInfo.MetadataRtcpPort),
                streamInfo.MetadataTrackId, null, false, null, null);
            channels.Add(metadataChannel);
        }

        // Only reachable when the negotiated type is none of the video, audio or event
        // combinations; failing here stops connection instead of starting a receiver with nothing
        // to parse.
        if (channels.Count == 0)
        {
            throw new ApplicationException("Отсутствуют Rtp-каналы для обработки полезной нагрузки. Не удалось запустить парсинг данных по RTP");
        }

        return channels;
    }

    /// <summary>
    /// Связать rtp каналы и перехватчики
    /// </summary>
    /// <param name="rtpChannels">Rtp каналы</param>
    /// <param name="streamInfo">Описание медиапотока</param>
    protected void ConfigureChannels(IEnumerable<RtpChannel> rtpChannels, RtspMediaStreamInfoBase streamInfo)
    {
        foreach (var rtpChannel in rtpChannels)
        {
            // Присваиваем каждому каналу своё значение перехватчика
            if (rtpChannel.TrackId == streamInfo.VideoTrackId)
            {
                rtpChannel.ChunkParser = new ChunkCallback(OnVideoChunk);
            }
            else if (rtpChannel.TrackId == streamInfo.AudioTrackId)
            {
                rtpChannel.ChunkParser = new ChunkCallback(OnAudioChunk);
            }
            else if (rtpChannel.TrackId == streamInfo.MetadataTrackId)
            {
                rtpChannel.ChunkParser = new ChunkCallback(OnMetadataChunk);
            }

            // Every channel gets the raw callback, whatever its track; the default handler does
            // nothing, and derived classes override it to see packets before parsing.
            rtpChannel.RawChunkReceived = OnRawChunk;
        }
    }

    /// <summary>
    /// Создание декодера аудио
    /// </summary>
    protected virtual AudioFrameDispatcher CreateAudioDecoder()
    {
        return new AudioFrameDispatcher(MemoryManager);
    }

    /// <summary>
    /// Callback RTP-пакета с видео
    /// </summary>
    /// <param name="rtpChunk">Блок данных</param>
    /// <param name="isSynchro">Признак синхр.</param>
    /// <param name="syncTime">Время</param>
    protected virtual void OnVideoChunk(ByteDataChunk rtpChunk, bool isSynchro, double syncTime)
    {
        // A null chunk marks the end of data or a break in the stream; flushing lets the decoder
        // emit whatever frame it was still assembling instead of mixing it with later packets.
        if (rtpChunk == null)
        {
            VideoDecoder.Flush();
            return;
        }

        // The clock comes from the current stream description on every chunk, so a description
        // replaced during the session takes effect at the next packet.
        VideoDecoder.AddChunk(rtpChunk, isSynchro, frameSource.GetStreamInfo().GetClock());
    }

    /// <summary>
    /// Callback RTP-пакета с аудио
    /// </summary>
    /// <param name="rtpChunk">Блок данных</param>
    /// <param name="isSynchro">Признак синхр.</param>
    /// <param name="syncTime">Время</param>
    protected virtual void OnAudioChunk(ByteDataChunk rtpChunk, bool isSynchro, double syncTime)
    {
        // Audio packets may still arrive when sound is off, for example when a derived class
        // requests audio itself; they are dropped here rather than decoded.
        if (rtpChunk == null || !conParams.IsSoundOn)
        {
            return;
        }

        AudioDecoder.AddChunk(rtpChunk, frameSource.GetStreamInfo().FrameBufferField);
    }

    /// <summary>
    /// Обработать данные полученные в формате ONVIF
    /// </summary>
    /// <param name="rtpChunk">Блок данных</param>
    /// <param name="isSynchro">Признак синхр.</param>
    /// <param name="syncTime">Время</param>
    protected virtual void OnMetadataChunk(ByteDataChunk rtpChunk, bool isSynchro, double syncTime)
    {
        // Metadata is only parsed when camera motion detection is enabled; with I/O processing
        // alone the events channel is opened but its packets are ignored.
        if (rtpChunk == null || !conParams.IsCamMDEnabled)
        {
            return;
        }

        // The helper is built lazily on the first metadata packet and kept for the rest of the
        // session, so Initialize runs once per provider instance.
        if (DetectionHelper == null)
        {
            DetectionHelper = new OnvifDetectionHelper(conParams,
                new Action<Rect[]>(base.OnMotionDetected),
                new Action(base.OnMotionEnded));
            ((DetectionBaseHelper<ByteDataChunk, DetectionArea3>) DetectionHelper).Initialize();
        }

        ((DetectionBaseHelper<ByteDataChunk, DetectionArea3>) DetectionHelper).ProcessDetectionData(rtpChunk);
    }

    /// <summary>
    /// Callback необработанного RTP-пакета
    /// </summary>
    /// <param name="rtpChunk">Блок данных</param>
    protected virtual void OnRawChunk(ByteDataChunk rtpChunk)
    { }
}
