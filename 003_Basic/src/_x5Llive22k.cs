/*
 * Connects to a camera over RTSP and feeds its RTP video, audio and metadata into decoders and
 * motion detection, and holds the parsed state of an HTTP Digest challenge. TryOpenConnection
 * picks the stream kinds, opens a TCP or HTTP-tunnel client in the configured order (with optional
 * fallback) and builds RTP channels from the client's setup context. ReceiveFrames then creates
 * the decoders, takes the session parser from FrameSource, binds per-track handlers and only then
 * starts the payload monitor. CloseConnection detaches the packet-loss and error handlers before
 * closing the client.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Events;
using Basic.Data;
using Basic.Device.Alarm.Detection;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Rtp;

/// <summary>
/// Holds the values of one Digest challenge plus credentials and a client nonce; the parameterless
/// constructor leaves every field at its default.
/// </summary>
public class DigestAuthenticator
{
    public string Realm;

    public string Nonce;

    public string Username;

    public string Password;

    public string Qop;

    public string ClientNonce;

    /// <summary>
    /// Stays 0 here; nothing in this class increments it.
    /// </summary>
    public int NonceCount;

    private readonly RandomNumberGenerator randomGenerator = RandomNumberGenerator.Create();

    public DigestAuthenticator()
    {
    }

    /// <summary>
    /// Realm and nonce are cut from the challenge between double quotes. Qop is read only when the
    /// text "qop" appears anywhere in the challenge, otherwise it stays null.
    /// </summary>
    public DigestAuthenticator(string challenge, string username, string password)
    {
        Realm = SdpAttributeParser.ExtractValue(challenge, "realm=", new[] { '\"' }, new[] { '\"' });
        Nonce = SdpAttributeParser.ExtractValue(challenge, "nonce=", new[] { '\"' }, new[] { '\"' });
        if (challenge.Contains("qop"))
        {
            // A comma is passed as an end character next to the quote, so a qop list value can
            // stop at its first entry.
            Qop = SdpAttributeParser.ExtractValue(challenge, "qop=", new[] { '\"' }, new[] { ',', '\"' });
        }
        Username = username;
        Password = password;
        var array = new byte[16];
        var array2 = new byte[16];
        var array3 = new byte[16];
        randomGenerator.GetBytes(array);
        randomGenerator.GetBytes(array2);
        randomGenerator.GetBytes(array3);
        // Each hex part comes from only the first four bytes of its 16-byte buffer. The "x2"
        // format sets a minimum of two digits, so parts vary in length, and a negative value
        // prints as eight two's-complement digits.
        ClientNonce = BitConverter.ToInt32(array, 0).ToString("x2") + BitConverter.ToInt32(array2, 0).ToString("x2") + BitConverter.ToInt32(array3, 0).ToString("x2");
    }
}

public abstract class RtspStreamProviderBase : CameraStreamBase
{
    /// <summary>
    /// Built in the constructor, then filled in by TryOpenConnection before each client is created.
    /// </summary>
    protected RtspStreamOptions ConnectionSettings;

    /// <summary>
    /// Replaced on every connection attempt, so after a fallback it refers to the second client.
    /// </summary>
    protected RtspClientBase Connection;

    /// <summary>
    /// Null until a connection opens successfully; CreateFrameSource passes it to the session.
    /// </summary>
    protected List<RtpChannel> Channels;

    protected RtspRtpSession Parser;

    protected VideoFrameDecoder VideoDecoder;

    protected RawFrameDecoder AudioDecoder;

    /// <summary>
    /// Created lazily on the first metadata chunk that arrives while camera motion detection is
    /// enabled.
    /// </summary>
    protected OnvifDetectionHelper MotionDetectionHelper;

    protected MediaTransport PayloadMonitor;

    protected virtual string HostAddress => NetworkAddressHelper.GetIpAddress(conParams);

    /// <summary>
    /// Port taken from the connection address, with 80 passed as the default.
    /// </summary>
    protected virtual int NetworkPort => NetworkAddressHelper.GetNetworkPortFromAddress(conParams, 80);

    protected virtual int GetRtspPort() => Port;

    protected virtual string GetMediaPath() => ChannelName;

    protected virtual Action<RawVideoFrame> VideoFrameCallback => OnVideoFrameDecoded;

    protected virtual Action<RawFrame> RawFrameCallback => OnRawFrameDecoded;

    protected RtspStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        ConnectionSettings = new RtspStreamOptions(conParams, subParams);
    }

    protected RtspStreamProviderBase(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        ConnectionSettings = new RtspStreamOptions(conParams);
    }

    /// <summary>
    /// Only the first substream configures the options, so an empty array throws
    /// IndexOutOfRangeException.
    /// </summary>
    protected RtspStreamProviderBase(ConnectionParameters conParams, SubStreamParameters[] subParams)
        : base(conParams, subParams)
    {
        ConnectionSettings = new RtspStreamOptions(conParams, subParams[0]);
    }

    /// <summary>
    /// Sound picks the base kind, then motion detection or IO processing adds metadata. Example:
    /// sound on, motion detection off, IO off gives VideoAndAudio; sound off with IO on gives
    /// VideoAndMetadata.
    /// </summary>
    protected virtual NetworkStreamType GetNetworkStreamType()
    {
        var networkStreamType = conParams.IsSoundOn ? NetworkStreamType.VideoAndAudio : NetworkStreamType.VideoOnly;
        if (conParams.IsCamMDEnabled || conParams.IsIOProcessingOn)
        {
            networkStreamType = networkStreamType == NetworkStreamType.VideoAndAudio ? NetworkStreamType.VideoAndAudioAndMetadata : NetworkStreamType.VideoAndMetadata;
        }
        return networkStreamType;
    }

    /// <summary>
    /// Returns false without throwing when every attempt fails. An unrecognised ConnectionOrder
    /// leaves the result false and Connection unchanged.
    /// </summary>
    protected override bool TryOpenConnection()
    {
        ConnectionSettings.TransportType = GetNetworkStreamType();
        // The host address is stored in the Realm field, and a null or empty address throws
        // ConnectionException.
        ConnectionSettings.Realm = HostAddress;
        if (string.IsNullOrEmpty(ConnectionSettings.Realm))
        {
            throw new ConnectionException("Отсутствует IP-адрес для подключения");
        }
        ConnectionSettings.SessionCookie = GetMediaPath();
        // Only null is rejected; an empty media path passes through.
        if (ConnectionSettings.SessionCookie == null)
        {
            throw new ConnectionException("Отсутствует RTSP медиапуть для подключения");
        }
        var flag = false;
        switch (ConnectionSettings.ConnectionOrder)
        {
            case RtspProtocolConnectionOrder.OnlyTCP:
                // An externally defined port stored under the standard RTSP key 554 overrides
                // GetRtspPort; the HTTP cases do the same with key 80 and NetworkPort.
                ConnectionSettings.ChannelNumber = conParams.ExternalNetworkPortStorage[554].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[554].PortValue : GetRtspPort();
                Connection = CreateClient(ConnectionSettings, ConnectionType.Tcp);
                flag = Connection.Open();
                break;
            case RtspProtocolConnectionOrder.OnlyHTTP:
                ConnectionSettings.ChannelNumber = conParams.ExternalNetworkPortStorage[80].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[80].PortValue : NetworkPort;
                Connection = CreateClient(ConnectionSettings, ConnectionType.Http);
                flag = Connection.Open();
                break;
            case RtspProtocolConnectionOrder.FirstHTTPThenTCP:
                ConnectionSettings.ChannelNumber = conParams.ExternalNetworkPortStorage[80].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[80].PortValue : NetworkPort;
                Connection = CreateClient(ConnectionSettings, ConnectionType.Http);
                flag = Connection.Open();
                // The HTTP client that failed is simply replaced; its ErrorOccurred subscription
                // stays attached.
                if (!flag)
                {
                    Logger.Warning("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP.");
                    ConnectionSettings.ChannelNumber = conParams.ExternalNetworkPortStorage[554].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[554].PortValue : GetRtspPort();
                    Connection = CreateClient(ConnectionSettings, ConnectionType.Tcp);
                    flag = Connection.Open();
                }
                break;
            case RtspProtocolConnectionOrder.FirstTCPThenHTTP:
                ConnectionSettings.ChannelNumber = conParams.ExternalNetworkPortStorage[554].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[554].PortValue : GetRtspPort();
                Connection = CreateClient(ConnectionSettings, ConnectionType.Tcp);
                flag = Connection.Open();
                if (!flag)
                {
                    Logger.Warning("Ошибка при подключении к камере по RTP over TCP, сейчас будет выполнена попытка подключения по RTP over HTTP.");
                    ConnectionSettings.ChannelNumber = conParams.ExternalNetworkPortStorage[80].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[80].PortValue : NetworkPort;
                    Connection = CreateClient(ConnectionSettings, ConnectionType.Http);
                    flag = Connection.Open();
                }
                break;
        }
        if (flag)
        {
            // Channels depend on the setup context filled by a successful Open, so they are built
            // only on success.
            Channels = CreateChannels(Connection.SetupContext);
        }
        return flag;
    }

    protected override void CloseConnection()
    {
        if (PayloadMonitor != null)
        {
            PayloadMonitor.PacketLost -= HandlePacketLost;
        }
        if (Connection != null)
        {
            // Clearing the event before Close2 keeps errors raised while closing from reaching
            // OnConnectionError as device events.
            Connection.SetupContext.ErrorOccurred = null;
            Connection.Close2();
        }
    }

    /// <summary>
    /// Decoders are subscribed and channel handlers bound before PayloadMonitor.Start, so no
    /// payload is processed before its handler exists.
    /// </summary>
    protected override void ReceiveFrames()
    {
        VideoDecoder = CreateVideoDecoder();
        VideoDecoder.FrameDecoded += VideoFrameCallback;
        AudioDecoder = CreateAudioDecoder();
        AudioDecoder.FrameDecoded += RawFrameCallback;
        // FrameSource must be the RtspRtpSession built by CreateFrameSource; any other type throws
        // NoNullAllowedException.
        Parser = FrameSource as RtspRtpSession;
        if (Parser == null)
        {
            throw new NoNullAllowedException("Не удалось преобразовать тип параметров Rtp-парсера");
        }
        PayloadMonitor = CreatePayloadMonitor();
        PayloadMonitor.PacketLost += HandlePacketLost;
        AssignChannelHandlers(Parser.Channels, Parser.SetupContext);
        PayloadMonitor.Start();
    }

    protected virtual MediaTransport CreatePayloadMonitor() => ComponentResolver.Create<RtpPayloadTransport>(FrameSource);

    /// <summary>
    /// Maps the connection type to a client factory and hooks OnConnectionError to every client it
    /// returns, failed attempts included.
    /// </summary>
    protected RtspClientBase CreateClient(RtspStreamOptions options, ConnectionType connectionType)
    {
        RtspClientBase rtspClient;
        switch (connectionType)
        {
            case ConnectionType.Tcp:
                rtspClient = CreateTcpClient(options);
                break;
            case ConnectionType.Http:
                rtspClient = CreateClockRequest(options);
                break;
            case ConnectionType.Udp:
                rtspClient = CreateUdpClient(options);
                break;
            default:
                throw new ArgumentOutOfRangeException("connectionType", connectionType, "Указан недопустимый тип соединения");
        }
        rtspClient.SetupContext.ErrorOccurred += OnConnectionError;
        return rtspClient;
    }

    protected virtual RtspClientBase CreateUdpClient(RtspStreamOptions options) => new UdpRtspClient(options, TcpFactory);

    protected virtual RtspClientBase CreateTcpClient(RtspStreamOptions options) => new TcpRtspClient(options, TcpFactory);

    protected virtual RtspClientBase CreateClockRequest(RtspStreamOptions options) => new RtspTunnelClient(options);

    /// <summary>
    /// When statistics gathering is enabled for the substream, only Connection.AudioStream is
    /// wrapped in a StatisticsDataStream. The session's IsEnabled follows AllowLogDelays.
    /// </summary>
    protected override StreamParser CreateFrameSource() => new RtspRtpSession(SubStreamParametersExtensions.IsGatherStatisticsEnabled(subParams) ? new StatisticsDataStream(Connection.AudioStream) : Connection.AudioStream, Connection.VideoStream, Connection.MetadataStream, Channels, Connection.SetupContext, Connection.AuthenticationMode)
    {
        IsEnabled = AllowLogDelays
    };

    /// <summary>
    /// Adds one channel per media kind the negotiated stream type contains, with int.Parse throwing
    /// on non-numeric channel numbers. VideoAndAudioAndMetadata yields video, audio and metadata
    /// channels; AudioOutput yields only an output-sound channel.
    /// </summary>
    protected virtual List<RtpChannel> CreateChannels(ChannelSetupContext context)
    {
        var list = new List<RtpChannel>();
        if (context.StreamType == NetworkStreamType.VideoAndAudio || context.StreamType == NetworkStreamType.VideoOnly || context.StreamType == NetworkStreamType.VideoAndAudioAndMetadata || context.StreamType == NetworkStreamType.VideoAndMetadata)
        {
            var item = new RtpChannel(int.Parse(context.VideoRtpChannel), int.Parse(context.VideoRtcpChannel), context.VideoTrackId, null, false, null, null)
            {
                ChannelType = RtpChannelType.Video
            };
            list.Add(item);
        }
        if (context.StreamType == NetworkStreamType.VideoAndAudio || context.StreamType == NetworkStreamType.AudioOnly || context.StreamType == NetworkStreamType.VideoAndAudioAndMetadata)
        {
            var item2 = new RtpChannel(int.Parse(context.AudioRtpChannel), int.Parse(context.AudioRtcpChannel), context.AudioTrackId, null, false, null, null)
            {
                ChannelType = RtpChannelType.Audio
            };
            list.Add(item2);
        }
        if (context.StreamType == NetworkStreamType.AudioOutput)
        {
            var item3 = new RtpChannel(int.Parse(context.OutputAudioRtpChannel), int.Parse(context.OutputAudioRtcpChannel), context.OutputAudioTrackId, null, false, null, null)
            {
                ChannelType = RtpChannelType.OutputSound
            };
            list.Add(item3);
        }
        if (context.StreamType == NetworkStreamType.VideoAndMetadata || context.StreamType == NetworkStreamType.VideoAndAudioAndMetadata)
        {
            var item4 = new RtpChannel(int.Parse(context.MetadataRtpChannel), int.Parse(context.MetadataRtcpChannel), context.MetadataTrackId, null, false, null, null)
            {
                ChannelType = RtpChannelType.Metadata
            };
            list.Add(item4);
        }
        // An empty list, for example from a stream type that none of the checks match, throws
        // instead of starting a parser with nothing to read.
        if (list.Count == 0)
        {
            throw new ApplicationException("Отсутствуют Rtp-каналы для обработки полезной нагрузки. Не удалось запустить парсинг данных по RTP");
        }
        return list;
    }

    /// <summary>
    /// Handlers are chosen by comparing track ids in video, audio, metadata order, so the first
    /// match wins. An output-sound channel gets no data handler unless its track id equals one of
    /// those three; every channel gets the raw-data handler.
    /// </summary>
    protected virtual void AssignChannelHandlers(IEnumerable<RtpChannel> channels, ChannelSetupContext context)
    {
        foreach (var rtpChannel in channels)
        {
            if (rtpChannel.TrackId == context.VideoTrackId)
            {
                rtpChannel.DataHandler = new DataChunkHandler(OnDataReceived);
            }
            else if (rtpChannel.TrackId == context.AudioTrackId)
            {
                rtpChannel.DataHandler = new DataChunkHandler(OnAudioDataReceived);
            }
            else if (rtpChannel.TrackId == context.MetadataTrackId)
            {
                rtpChannel.DataHandler = new DataChunkHandler(OnMetadataReceived);
            }
            rtpChannel.RawDataHandler = OnRawDataReceived;
        }
    }

    /// <summary>
    /// The soft-reset-on-skipped-frames setting comes from configuration and defaults to false.
    /// </summary>
    protected virtual VideoFrameDecoder CreateVideoDecoder() => new VideoFrameDecoder(MemoryManager)
    {
        UseSoftResetWhenSkipFrames = GetConfigValue("UseSoftResetWhenSkipFrames", false)
    };

    protected virtual RawFrameDecoder CreateAudioDecoder() => new RawFrameDecoder(MemoryManager);

    /// <summary>
    /// Any client error is reported to the device as an unknown receive-data error; the event
    /// arguments are ignored.
    /// </summary>
    private void OnConnectionError(object sender, EventArgs e)
    {
        RaiseDeviceEvent(new ReceiveDataUnknownErrorDeviceEvent());
    }

    /// <summary>
    /// A null chunk resets the video decoder instead of decoding; the codec comes from the
    /// session's current setup context.
    /// </summary>
    protected virtual void OnDataReceived(ByteDataChunk chunk, bool isMarker, double timestamp)
    {
        if (chunk == null)
        {
            VideoDecoder.Reset();
            return;
        }
        VideoDecoder.Decode(chunk, isMarker, Parser.SetupContext.VideoCodec);
    }

    /// <summary>
    /// Audio chunks are dropped while sound is off, even though the channel exists whenever the
    /// stream type includes audio.
    /// </summary>
    protected virtual void OnAudioDataReceived(ByteDataChunk chunk, bool isMarker, double timestamp)
    {
        if (chunk == null || !conParams.IsSoundOn)
        {
            return;
        }
        AudioDecoder.Decode(chunk, Parser.SetupContext.AudioCodec);
    }

    protected virtual void OnMetadataReceived(ByteDataChunk chunk, bool isMarker, double timestamp)
    {
        if (chunk == null || !conParams.IsCamMDEnabled)
        {
            return;
        }
        // The helper is initialised once and reused, reporting through RaiseMotionDetected and
        // RaiseNoMotionDetected.
        if (MotionDetectionHelper == null)
        {
            MotionDetectionHelper = new OnvifDetectionHelper(conParams, RaiseMotionDetected, RaiseNoMotionDetected);
            MotionDetectionHelper.Initialize();
        }
        MotionDetectionHelper.ProcessDetectionData(chunk);
    }

    /// <summary>
    /// Does nothing here; derived providers can override it to see every channel's raw data.
    /// </summary>
    protected virtual void OnRawDataReceived(ByteDataChunk chunk)
    {
    }
}
