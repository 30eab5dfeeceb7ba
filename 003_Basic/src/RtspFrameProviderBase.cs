/*
 * Abstract frame provider that opens an RTSP connection and sends RTP payloads to video, audio and
 * metadata handlers. TryOpenConnection takes the stream type, address, media path and port from
 * conParams and overridable members, connects in the configured order with at most one fallback,
 * and builds RTP channels from the client's ActiveStreamInfo. CreateParserParameters then wraps
 * the client's streams together with those channels, so it needs a successful connection first.
 * SetupSessionHandlers casts those parameters, creates the sinks and the RTP session, binds
 * per-track callbacks and starts the receive loop. ReleaseResources detaches the handlers and
 * stops streaming.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Device.Alarm.Detection;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;

public abstract class RtspFrameProviderBase : FrameProviderBase
{
    /// <summary>
    /// Created by the constructors; TryOpenConnection fills in stream type, address, profile and
    /// port before each connection attempt.
    /// </summary>
    protected RtspStreamSettings SessionSettings;

    /// <summary>
    /// Holds the most recently created client; a fallback attempt overwrites the first client.
    /// </summary>
    protected RtspClientBase RtspClient;

    /// <summary>
    /// Stays null until TryOpenConnection succeeds.
    /// </summary>
    protected List<RtpChannel> RtpChannels;

    /// <summary>
    /// ParserParams cast in SetupSessionHandlers; the data callbacks read the media formats from it
    /// on every chunk.
    /// </summary>
    protected RtpParserParameters RtpParameters;

    protected VideoFrameSink VideoSink;

    protected RawFrameSink AudioSink;

    /// <summary>
    /// Created lazily on the first metadata chunk that is accepted.
    /// </summary>
    protected OnvifDetectionHelper OnvifDetection;

    protected RtspRtpParserBase RtpSession;

    protected virtual string CameraIpAddress
    {
        get { return ConnectionInfoHelper.GetIpAddress(conParams); }
    }

    protected virtual int ConnectionPort
    {
        // Falls back to port 80 when conParams gives no network port.
        get { return ConnectionInfoHelper.GetNetworkPort(conParams, 80); }
    }

    /// <summary>
    /// Used for TCP connections when entry 554 of ExternalNetworkPortStorage is not externally
    /// defined.
    /// </summary>
    protected virtual int GetDefaultRtspPort()
    {
        return RtspPort;
    }

    protected virtual string GetRtspMediaPath()
    {
        return RtspPath;
    }

    /// <summary>
    /// Read once when SetupSessionHandlers subscribes, so an override changes which method receives
    /// assembled video frames.
    /// </summary>
    protected virtual Action<RawVideoFrame> VideoFrameHandler
    {
        get { return HandleVideoFrame; }
    }

    protected virtual Action<RawFrame> RawFrameHandler
    {
        get { return HandleRawFrame; }
    }

    protected RtspFrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams,
        subParams)
    {
        SessionSettings = new RtspStreamSettings(conParams, subParams);
    }

    protected RtspFrameProviderBase(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) :
        base(conParams, archiveSubParams)
    {
        SessionSettings = new RtspStreamSettings(conParams);
    }

    protected RtspFrameProviderBase(ConnectionParameters conParams, SubStreamParameters[] subParams) : base(
        conParams, subParams)
    {
        // Only the first element is used; an empty array throws IndexOutOfRangeException and a
        // null array throws NullReferenceException.
        SessionSettings = new RtspStreamSettings(conParams, subParams[0]);
    }

    /// <summary>
    /// Starts from audio on or off, then adds metadata if camera motion detection or IO processing
    /// is on. For example, sound on with MD enabled gives VideoAndAudioAndMetadata, sound off with
    /// only IO processing gives VideoAndMetadata, and neither gives VideoOnly.
    /// </summary>
    protected virtual NetworkStreamType GetNetworkStreamType()
    {
        var i = conParams.IsSoundOn ? NetworkStreamType.VideoAndAudio : NetworkStreamType.VideoOnly;
        if (conParams.IsCamMDEnabled || conParams.IsIOProcessingOn)
        {
            i = (i == NetworkStreamType.VideoAndAudio)
                ? NetworkStreamType.VideoAndAudioAndMetadata
                : NetworkStreamType.VideoAndMetadata;
        }

        return i;
    }

    protected override bool TryOpenConnection()
    {
        SessionSettings.StreamType = GetNetworkStreamType();
        SessionSettings.DeviceAddress = CameraIpAddress;
        if (string.IsNullOrEmpty(SessionSettings.DeviceAddress))
        {
            throw new ConnectionException("Отсутствует IP-адрес для подключения");
        }

        SessionSettings.ProfileName = GetRtspMediaPath();
        // Only null is rejected here, so an empty media path is still passed on.
        if (SessionSettings.ProfileName == null)
        {
            throw new ConnectionException("Отсутствует RTSP медиапуть для подключения");
        }

        var flag = false;
        // Each case stores the port in StreamIndex. An externally defined entry 554 (for TCP) or
        // 80 (for HTTP) overrides the default. A ConnectionOrder value matching no case leaves
        // flag false and RtspClient unchanged.
        switch (SessionSettings.ConnectionOrder)
        {
            case RtspProtocolConnectionOrder.OnlyTCP:
                SessionSettings.StreamIndex =
                    ((!conParams.ExternalNetworkPortStorage[554].IsExternallyDefined)
                        ? GetDefaultRtspPort()
                        : conParams.ExternalNetworkPortStorage[554].PortValue);
                RtspClient =
                    CreateConnection(SessionSettings, ConnectionType.Tcp);
                flag = RtspClient.StartStreaming();
                break;
            case RtspProtocolConnectionOrder.OnlyHTTP:
                SessionSettings.StreamIndex =
                    ((!conParams.ExternalNetworkPortStorage[80].IsExternallyDefined)
                        ? ConnectionPort
                        : conParams.ExternalNetworkPortStorage[80].PortValue);
                RtspClient =
                    CreateConnection(SessionSettings, ConnectionType.Http);
                flag = RtspClient.StartStreaming();
                break;
            case RtspProtocolConnectionOrder.FirstHTTPThenTCP:
                SessionSettings.StreamIndex =
                    ((!conParams.ExternalNetworkPortStorage[80].IsExternallyDefined)
                        ? ConnectionPort
                        : conParams.ExternalNetworkPortStorage[80].PortValue);
                RtspClient =
                    CreateConnection(SessionSettings, ConnectionType.Http);
                flag = RtspClient.StartStreaming();
                // Only one retry is made on the other transport, and its client replaces the
                // failed one in RtspClient.
                if (!flag)
                {
                    ErrorLogger.Log(
                        "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP.");
                    SessionSettings.StreamIndex =
                        ((!conParams.ExternalNetworkPortStorage[554].IsExternallyDefined)
                            ? GetDefaultRtspPort()
                            : conParams.ExternalNetworkPortStorage[554].PortValue);
                    RtspClient =
                        CreateConnection(SessionSettings, ConnectionType.Tcp);
                    flag = RtspClient.StartStreaming();
                }

                break;
            case RtspProtocolConnectionOrder.FirstTCPThenHTTP:
                SessionSettings.StreamIndex =
                    ((!conParams.ExternalNetworkPortStorage[554].IsExternallyDefined)
                        ? GetDefaultRtspPort()
                        : conParams.ExternalNetworkPortStorage[554].PortValue);
                RtspClient =
                    CreateConnection(SessionSettings, ConnectionType.Tcp);
                flag = RtspClient.StartStreaming();
                if (!flag)
                {
                    ErrorLogger.Log(
                        "Ошибка при подключении к камере по RTP over TCP, сейчас будет выполнена попытка подключения по RTP over HTTP.");
                    SessionSettings.StreamIndex =
                        ((!conParams.ExternalNetworkPortStorage[80].IsExternallyDefined)
                            ? ConnectionPort
                            : conParams.ExternalNetworkPortStorage[80].PortValue);
                    RtspClient =
                        CreateConnection(SessionSettings, ConnectionType.Http);
                    flag = RtspClient.StartStreaming();
                }

                break;
        }

        if (flag)
        {
            // Channels are built from the stream info the connected client reports, and only after
            // a successful connection.
            RtpChannels = CreateRtpChannels(RtspClient.ActiveStreamInfo);
        }

        return flag;
    }

    protected override void ReleaseResources()
    {
        if (RtpSession != null)
        {
            RtpSession.Stopped -= OnSessionStopped;
        }

        if (RtspClient != null)
        {
            // Assigning null drops every ReceiveError handler, not just OnReceiveError, before
            // streaming stops.
            RtspClient.ActiveStreamInfo.ReceiveError = null;
            RtspClient.StopStreaming();
        }
    }

    /// <summary>
    /// The sinks are subscribed and the channel callbacks are bound before ReceiveLoop, so no
    /// incoming chunk finds a handler missing. If the cast fails, the sinks have already been
    /// created and subscribed when the exception is thrown.
    /// </summary>
    protected override void SetupSessionHandlers()
    {
        VideoSink = CreateVideoSink();
        VideoSink.VideoFrameReceived += VideoFrameHandler;
        AudioSink = CreateAudioSink();
        AudioSink.FrameReceived += RawFrameHandler;
        RtpParameters = ParserParams as RtpParserParameters;
        if (RtpParameters == null)
        {
            throw new NoNullAllowedException("Не удалось преобразовать тип параметров Rtp-парсера");
        }

        RtpSession = CreateRtpSession();
        RtpSession.Stopped += OnSessionStopped;
        ConfigureRtpChannels(RtpParameters.Channels, RtpParameters.MediaDescription);
        RtpSession.ReceiveLoop();
    }

    protected virtual RtspRtpParserBase CreateRtpSession()
    {
        return FrameReaderFactory.Create<RtpFrameReader>(ParserParams);
    }

    /// <summary>
    /// Sends each type to its overridable factory and subscribes OnReceiveError on every client it
    /// returns. TryOpenConnection passes only Tcp or Http, so Udp is reached only through direct
    /// calls. An undefined enum value throws ArgumentOutOfRangeException.
    /// </summary>
    protected RtspClientBase CreateConnection(RtspStreamSettings settings,
        ConnectionType connectionType)
    {
        RtspClientBase d;
        switch (connectionType)
        {
            case ConnectionType.Tcp:
                d = CreateTcpConnection(settings);
                break;
            case ConnectionType.Http:
                d = CreateHttpConnection(settings);
                break;
            case ConnectionType.Udp:
                d = CreateUdpConnection(settings);
                break;
            default:
                throw new ArgumentOutOfRangeException("connectionType", connectionType, "Указан недопустимый тип соединения");
        }

        d.ActiveStreamInfo.ReceiveError += OnReceiveError;
        return d;
    }

    protected virtual RtspClientBase CreateUdpConnection(RtspStreamSettings settings)
    {
        return new UdpRtspClient(settings, ConnectionFactory);
    }

    protected virtual RtspClientBase CreateTcpConnection(RtspStreamSettings settings)
    {
        return new RtspCameraClient(settings, ConnectionFactory);
    }

    protected virtual RtspClientBase CreateHttpConnection(RtspStreamSettings settings)
    {
        // Unlike the TCP and UDP clients, this one is not given ConnectionFactory.
        return new RtspTunnelClient(settings);
    }

    /// <summary>
    /// Dereferences RtspClient and uses RtpChannels, so it requires a successful TryOpenConnection.
    /// When statistics gathering is enabled for subParams, the data stream is wrapped in a
    /// StatisticsWrapper.
    /// </summary>
    protected override ParserParameters CreateParserParameters()
    {
        return new RtpParserParameters(
            (StatisticsSettings.IsGatherStatisticsEnabled(subParams)
                ? new StatisticsWrapper(RtspClient.DataStream)
                : RtspClient.DataStream), RtspClient.VideoStream, RtspClient.MetadataStream, RtpChannels, RtspClient.ActiveStreamInfo, RtspClient.CurrentAuthType);
    }

    /// <summary>
    /// Adds one channel per media kind that StreamType includes, in the order video, audio, audio
    /// output, metadata. For example, VideoAndAudioAndMetadata yields three channels: video, audio,
    /// metadata. AudioOutput yields only the output channel. int.Parse throws FormatException if a
    /// channel string is not numeric.
    /// </summary>
    protected virtual List<RtpChannel> CreateRtpChannels(MediaDescriptionFilter streamInfo)
    {
        var list = new List<RtpChannel>();
        if (streamInfo.StreamType == NetworkStreamType.VideoAndAudio ||
            streamInfo.StreamType == NetworkStreamType.VideoOnly ||
            streamInfo.StreamType == NetworkStreamType.VideoAndAudioAndMetadata ||
            streamInfo.StreamType == NetworkStreamType.VideoAndMetadata)
        {
            var item = new RtpChannel(int.Parse(streamInfo.VideoRtpChannel), int.Parse(streamInfo.VideoRtcpChannel), streamInfo.VideoTrackId, null, false, null, null);
            list.Add(item);
        }

        if (streamInfo.StreamType == NetworkStreamType.VideoAndAudio ||
            streamInfo.StreamType == NetworkStreamType.AudioOnly ||
            streamInfo.StreamType == NetworkStreamType.VideoAndAudioAndMetadata)
        {
            var item2 = new RtpChannel(int.Parse(streamInfo.AudioRtpChannel),
                int.Parse(streamInfo.AudioRtcpChannel), streamInfo.AudioTrackId, null, false, null, null);
            list.Add(item2);
        }

        if (streamInfo.StreamType == NetworkStreamType.AudioOutput)
        {
            var item3 = new RtpChannel(int.Parse(streamInfo.AudioOutputRtpChannel),
                int.Parse(streamInfo.AudioOutputRtcpChannel), streamInfo.AudioOutputTrackId, null, false, null, null);
            list.Add(item3);
        }

        if (streamInfo.StreamType == NetworkStreamType.VideoAndMetadata ||
            streamInfo.StreamType == NetworkStreamType.VideoAndAudioAndMetadata)
        {
            var item4 = new RtpChannel(int.Parse(streamInfo.MetadataRtpChannel),
                int.Parse(streamInfo.MetadataRtcpChannel), streamInfo.MetadataTrackId, null, false, null, null);
            list.Add(item4);
        }

        // A StreamType that none of the checks above include leaves the list empty and ends the
        // connection setup with an exception.
        if (list.Count == 0)
        {
            throw new ApplicationException(
                "Отсутствуют Rtp-каналы для обработки полезной нагрузки. Не удалось запустить парсинг данных по RTP");
        }

        return list;
    }

    /// <summary>
    /// Matches by TrackId with video checked first, so a channel whose id equals both the video and
    /// audio ids gets the video callback. A channel matching none of the three, such as audio
    /// output, gets no ChunkCallback. Every channel still gets ChunkDoneCallback.
    /// </summary>
    protected void ConfigureRtpChannels(IEnumerable<RtpChannel> channels, MediaDescriptionFilter streamInfo)
    {
        foreach (var rtpChannel in channels)
        {
            if (rtpChannel.TrackId == streamInfo.VideoTrackId)
            {
                rtpChannel.ChunkCallback =OnVideoDataReceived;
            }
            else if (rtpChannel.TrackId == streamInfo.AudioTrackId)
            {
                rtpChannel.ChunkCallback =OnAudioDataReceived;
            }
            else if (rtpChannel.TrackId == streamInfo.MetadataTrackId)
            {
                rtpChannel.ChunkCallback =OnMotionDataReceived;
            }

            rtpChannel.ChunkDoneCallback =OnDataChunkReceived;
        }
    }

    protected virtual VideoFrameSink CreateVideoSink()
    {
        return new VideoFrameSink(FrameConsumer);
    }

    protected virtual RawFrameSink CreateAudioSink()
    {
        return new RawFrameSink(FrameConsumer);
    }

    /// <summary>
    /// The event arguments are ignored, so every receive error becomes the same unknown-error
    /// device event.
    /// </summary>
    private void OnReceiveError(object sender, EventArgs e)
    {
        RaiseDeviceEvent(new ReceiveDataUnknownErrorDeviceEvent());
    }

    /// <summary>
    /// A null chunk is treated as a reset signal that clears the video sink's state. The timestamp
    /// is not used.
    /// </summary>
    protected virtual void OnVideoDataReceived(ByteDataChunk chunk, bool isKeyFrame, double timestamp)
    {
        if (chunk == null)
        {
            VideoSink.Reset();
            return;
        }

        VideoSink.ProcessData(chunk, isKeyFrame,
            RtpParameters.MediaDescription.VideoFormat);
    }

    protected virtual void OnAudioDataReceived(ByteDataChunk chunk, bool isKeyFrame, double timestamp)
    {
        // Audio is dropped when sound is off, and a null chunk is simply ignored rather than
        // resetting the sink as it does for video.
        if (chunk == null || !conParams.IsSoundOn)
        {
            return;
        }

        AudioSink.ProcessData(chunk,
            RtpParameters.MediaDescription.AudioFormat);
    }

    protected virtual void OnMotionDataReceived(ByteDataChunk chunk, bool isKeyFrame, double timestamp)
    {
        // The metadata stream is also requested when only IO processing is on, but in that case
        // this handler drops every chunk.
        if (chunk == null || !conParams.IsCamMDEnabled)
        {
            return;
        }

        if (OnvifDetection == null)
        {
            // Initialize runs once, when the helper is first created. Later chunks reuse the same
            // helper and its detected and cleared callbacks.
            OnvifDetection = new OnvifDetectionHelper(conParams, OnMotionDetected, OnMotionCleared);
            OnvifDetection.Initialize();
        }

        OnvifDetection.ProcessDetectionData(chunk);
    }

    /// <summary>
    /// Empty hook assigned to every channel's ChunkDoneCallback; derived classes override it for
    /// per-chunk work.
    /// </summary>
    protected virtual void OnDataChunkReceived(ByteDataChunk chunk)
    {
    }
}
