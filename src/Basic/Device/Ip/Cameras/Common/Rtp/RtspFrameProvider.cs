/*
 * Opens an RTSP session to a camera and turns its RTP payloads into video frames, audio frames and
 * motion-detection calls for the CameraStreamBase pipeline. OpenStream fills the shared
 * RtspStreamSettings with the stream type, host, media path and port. It then opens a TCP or
 * HTTP-tunnelled transport in the order ConnectionOrder gives, falling back to the other transport
 * where that order allows, and builds the RTP channel list from the transport's SDP data.
 * CreateRtpParser wraps the transport's streams and those channels in RtpParserSettings, and
 * PlaybackLoop takes that object from frameSource, wires decoders and channel handlers, and runs
 * the receiver. ClearSources removes the receiver subscription and tears the transport down.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Gardalor.Frames;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Ip.Cameras.Common.Http.Detectors;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using ConfigModel.Devices.Ip.Cameras.Addressing;
using ConfigModel.Devices.Ip.Dvr.RemoteReadonly;
using JetBrains.Annotations;

namespace Basic.Device.Ip.Cameras.Common.Rtp
{
    public abstract class RtspFrameProvider : CameraStreamBase
    {
        /// <summary>
        /// Settings shared by every transport attempt: OpenStream writes StreamType, Host,
        /// MediaPath and Port into it before each CreateTransport, so a fallback attempt reuses
        /// everything but the port.
        /// </summary>
        protected RtspStreamSettings client;

        // The streams' settings object (006's RTSP streams set their user agent through it): the client settings above.
        protected RtspStreamSettings StreamOptions4 { get { return client; } }

        // The stream's RTSP URI as 006's Axis streams compose it (the base composes the same from Host, Port and MediaPath).
        protected string ContentBase;
        /// <summary>
        /// Throttles the connection-failure error that OpenStream writes on each failed open, so
        /// repeated reconnects do not flood the log.
        /// </summary>
        private readonly RateLimitedLogger debugLog = new RateLimitedLogger(300000, false);
        /// <summary>
        /// Set by OpenStream to the last transport it tried; CreateRtpParser reads its streams and
        /// ClearSources tears it down.
        /// </summary>
        protected RtspConnectionBase transport;
        /// <summary>
        /// Built from the SDP data only after a successful open; CreateRtpParser passes it to the
        /// parser, so it must be filled first.
        /// </summary>
        protected List<RtpChannelDescription> rtpChannels;
        protected RtpParserSettings rtpParser;
        protected VideoStreamDecoder videoProcessor;
        protected AudioFrameDispatcher audioProcessor;
        /// <summary>
        /// Created lazily by OnMetadataData on the first metadata chunk; ClearSources does not
        /// reset it, so it outlives a reconnect.
        /// </summary>
        [CanBeNull]
        protected Device.Alarm.Detection.OnvifDetectionHelper detectionHelper;
        /// <summary>
        /// Created in PlaybackLoop; ClearSources detaches the packet-loss handler from it but does
        /// not run or stop it.
        /// </summary>
        [CanBeNull]
        protected RtspRtpStreamBase eventSource;

        protected virtual string IpAddress
        {
            get
            {
                // The address comes from the connection parameters; OpenStream throws a
                // ConnectionException when it is null or empty.
                return ConnectionParametersExtensions.GetIpAddress(conParams);
            }
        }

        protected virtual int HttpPort
        {
            get
            {
                // Falls back to 80 when the address carries no port; OpenStream uses this only
                // when no external port is stored under 80.
                return ConnectionParametersExtensions.GetNetworkPortFromAddress(conParams, 80);
            }
        }

        protected virtual int GetTcpPort()
        {
            // Returns the base class port; OpenStream uses it only when no external port is stored
            // under 554.
            return port;
        }

        // The transports to try, in order, as 006's generic RTSP stream (AddressRtspFrameProvider) names them; null
        // keeps the client settings' ConnectionOrder.
        protected List<ConnectionType> ConnectionTypes;

        /// <summary>
        /// Sets the client settings' ConnectionOrder from ConnectionTypes: the first of TCP and HTTP in the list goes
        /// first, the other follows when listed (the orders carry no UDP, which is skipped). False when neither is listed.
        /// </summary>
        protected virtual bool SelectConnectionTypes()
        {
            // Null means no explicit list was given, so the ConnectionOrder already in the client
            // settings is kept and opening proceeds.
            if (ConnectionTypes == null)
                return true;
            List<ConnectionType> typesL = ConnectionTypes.FindAll(t => t == ConnectionType.Tcp || t == ConnectionType.Http);
            // A list holding only UDP or HTTPS entries leaves nothing usable, and OpenStream then
            // returns false without opening anything.
            if (typesL.Count == 0)
                return false;
            // Example: [Udp, Http, Tcp] filters to [Http, Tcp], giving FirstHTTPThenTCP; [Tcp]
            // alone gives OnlyTCP.
            if (typesL[0] == ConnectionType.Http)
                client.ConnectionOrder = typesL.Contains(ConnectionType.Tcp) ? RtspProtocolConnectionOrder.FirstHTTPThenTCP : RtspProtocolConnectionOrder.OnlyHTTP;
            else
                client.ConnectionOrder = typesL.Contains(ConnectionType.Http) ? RtspProtocolConnectionOrder.FirstTCPThenHTTP : RtspProtocolConnectionOrder.OnlyTCP;
            return true;
        }

        protected virtual string GetMediaPath()
        {
            // OpenStream rejects only a null path; any other value is used as the RTSP media path
            // unchanged.
            return auxiliaryText;
        }

        /// <summary>
        /// Read once in PlaybackLoop when subscribing to the video decoder, so an override takes
        /// effect for the next playback loop; decoded video goes to PushFrame by default.
        /// </summary>
        protected virtual Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get
            {
                return PushFrame;
            }
        }

        /// <summary>
        /// Read once in PlaybackLoop when subscribing to the audio dispatcher; decoded audio goes
        /// to PushSecondaryFrame by default.
        /// </summary>
        protected virtual Action<RawFrame> AudioFrameHandler
        {
            get
            {
                return PushSecondaryFrame;
            }
        }

        protected RtspFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            client = new RtspStreamSettings(conParams, subParams);
        }

        protected RtspFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
            : base(conParams, archiveSubParams)
        {
            // Archive streams build settings from the connection parameters alone, with no
            // sub-stream parameters.
            client = new RtspStreamSettings(conParams);
        }

        protected RtspFrameProvider(ConnectionParameters conParams, SubStreamParameters[] subParams)
            : base(conParams, subParams)
        {
            // Only the first sub-stream's parameters shape the settings; an empty array throws
            // IndexOutOfRangeException here.
            client = new RtspStreamSettings(conParams, subParams[0]);
        }

        protected virtual NetworkStreamType GetStreamType()
        {
            // Example: sound on with camera motion detection and IO processing off gives
            // VideoAndAudio; sound off with motion detection on gives VideoAndMetadata.
            NetworkStreamType typeL = (conParams.IsSoundOn ? NetworkStreamType.VideoAndAudio : NetworkStreamType.VideoOnly);

            // Metadata is requested when either motion detection or IO processing needs camera
            // events, since both are fed from the metadata track.
            if (conParams.IsCamMDEnabled || conParams.IsIOProcessingOn)
            {
                typeL = (typeL == NetworkStreamType.VideoOnly ? NetworkStreamType.VideoAndMetadata : NetworkStreamType.VideoAndAudioAndMetadata);
            }

            return typeL;
        }

        protected override bool OpenStream(System.Threading.CancellationToken token)
        {
            // Runs first so the ConnectionOrder switch below sees the order derived from
            // ConnectionTypes.
            if (!SelectConnectionTypes())
            {
                return false;
            }

            client.StreamType = GetStreamType();
            client.Host = IpAddress;

            if (string.IsNullOrEmpty(client.Host))
            {
                // Thrown rather than returned as false, so a missing address surfaces as a
                // configuration error instead of a retryable failure.
                throw new ConnectionException("Отсутствует IP-адрес для подключения");
            }

            client.MediaPath = GetMediaPath();

            if (client.MediaPath == null)
            {
                throw new ConnectionException("Отсутствует RTSP медиапуть для подключения");
            }

            // Stays false when ConnectionOrder matches none of the four cases, which leads to the
            // throttled error below and no channel list.
            bool resultL = false;
            switch (client.ConnectionOrder)
            {
                case RtspProtocolConnectionOrder.OnlyTCP:
                    {
                        // A port stored externally under the RTSP default 554 overrides the
                        // camera's own TCP port.
                        client.Port = conParams.ExternalNetworkPortStorage[554].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[554].PortValue : GetTcpPort();
                        transport = CreateTransport(client, ConnectionType.Tcp);
                        resultL = transport.Open();
                        break;
                    }

                case RtspProtocolConnectionOrder.OnlyHTTP:
                    {
                        // A port stored externally under the HTTP default 80 overrides HttpPort
                        // for the HTTP tunnel.
                        client.Port = conParams.ExternalNetworkPortStorage[80].IsExternallyDefined
                            ? conParams.ExternalNetworkPortStorage[80].PortValue
                            : HttpPort;
                        transport = CreateTransport(client, ConnectionType.Http);
                        resultL = transport.Open();
                        break;
                    }

                case RtspProtocolConnectionOrder.FirstHTTPThenTCP:
                    {
                        client.Port = conParams.ExternalNetworkPortStorage[80].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[80].PortValue : HttpPort;
                        transport = CreateTransport(client, ConnectionType.Http);
                        resultL = transport.Open();

                        // The failed HTTP transport is replaced, so transport always ends up
                        // holding the last attempt, whether or not it opened.
                        if (!resultL)
                        {
                            LogFacade.LogDebugMessage("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP."); 
                            client.Port = conParams.ExternalNetworkPortStorage[554].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[554].PortValue : GetTcpPort();
                            transport = CreateTransport(client, ConnectionType.Tcp);
                            resultL = transport.Open();
                        }

                        break;
                    }

                case RtspProtocolConnectionOrder.FirstTCPThenHTTP:
                    {
                        // Same port rule as OnlyTCP; the HTTP attempt below runs only if this open
                        // returns false.
                        client.Port = conParams.ExternalNetworkPortStorage[554].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[554].PortValue : GetTcpPort();
                        transport = CreateTransport(client, ConnectionType.Tcp);
                        resultL = transport.Open();

                        if (!resultL)
                        {
                            LogFacade.LogDebugMessage("Ошибка при подключении к камере по RTP over TCP, сейчас будет выполнена попытка подключения по RTP over HTTP.");
                            client.Port = conParams.ExternalNetworkPortStorage[80].IsExternallyDefined ? conParams.ExternalNetworkPortStorage[80].PortValue : HttpPort;
                            transport = CreateTransport(client, ConnectionType.Http);
                            resultL = transport.Open();
                        }

                        break;
                    }
            }

            if (resultL)
            {
                // Channels are built only after a successful open, because the channel numbers and
                // payload types come from the session's SDP data.
                rtpChannels = BuildRtpChannels(transport.CurrentStreamInfo);
            }
            else
            {
                debugLog.ThrottledError(
                    "RTSP-Substream", "RTSP Connection failed. For more details see DevConDebug.log after enabling \"debug mode\"", false);
            }

            return resultL;
        }

        protected override void ClearSources()
        {
            if (eventSource != null)
            {
                // Matches the subscription made in PlaybackLoop, so the old receiver stops
                // reporting packet loss into this provider.
                eventSource.StateChanged -= OnBuildInSimpleAnalyticsPacketLost;
            }

            if (transport != null)
            {
                // Clears every handler on the stream info's format-error event, including the
                // OnVideoFormatError one CreateTransport attached, before the session is torn
                // down.
                transport.CurrentStreamInfo.VideoFormatError = null;
                transport.Teardown();
            }
        }

        protected override void PlaybackLoop(System.Threading.CancellationToken token)
        {
            // Decoders are created and subscribed before the receiver runs, because the channel
            // handlers call them as soon as data arrives.
            videoProcessor = CreateVideoProcessor();
            videoProcessor.FrameReceived += VideoFrameHandler;

            audioProcessor = CreateAudioProcessor();
            audioProcessor.FrameReceived += AudioFrameHandler;

            // Expects frameSource to hold the RtpParserSettings object that CreateRtpParser
            // returns; anything else throws before the receiver is created.
            rtpParser = frameSource as RtpParserSettings;

            if (rtpParser == null)
            {
                throw new NoNullAllowedException("Не удалось преобразовать тип параметров Rtp-парсера");
            }

            eventSource = CreateEventSource();
            eventSource.StateChanged += OnBuildInSimpleAnalyticsPacketLost;

            // Attaches OnVideoData, OnAudioData and OnMetadataData to the parser's channels by
            // payload type before the receiver starts delivering packets.
            ConfigureChannelHandlers(rtpParser.Channels, rtpParser.RtpParser);
            CheckSoundSupport(rtpParser.RtpParser);

            // Runs the receiver with the loop's token; every setup step above must be finished by
            // this point.
            eventSource.RunAsync(token);
        }

        private void CheckSoundSupport(SdpTrackParser responseL)
        {
            // Audio counts as present only for the three resolved types that carry an audio track;
            // AudioOutput does not count.
            bool hasSoundL = responseL.ResolvedStreamType == NetworkStreamType.VideoAndAudio
                || responseL.ResolvedStreamType == NetworkStreamType.AudioOnly
                || responseL.ResolvedStreamType == NetworkStreamType.VideoAndAudioAndMetadata;

            if (conParams.IsSoundOn && !hasSoundL)
            {
                // Raised once per playback loop when sound is requested but the SDP offers no
                // usable audio, tagged with the sub-stream's secondary channel type.
                var devEventL = new ReceiveDataUnknownErrorDeviceEvent { StreamTypesMask = StreamTypeExtensions.ToSecondaryChannelType(subParams.StreamType)};
                RaiseEvent(devEventL);
                LogFacade.LogErrorMessage("The camera does not support sound, or an unsupported codec is selected on the camera");
            }
        }

        [NotNull]
        protected virtual RtspRtpStreamBase CreateEventSource()
        {
            // The receiver reads its streams and channels from frameSource, so CreateRtpParser's
            // result must already be there.
            var receiverL = new InterleavedRtspReceiver();
            receiverL.InitializeParameters(frameSource);
            return receiverL;
        }

        protected RtspConnectionBase CreateTransport(RtspStreamSettings paramsL, ConnectionType typeL)
        {
            RtspConnectionBase res;
            switch (typeL)
            {
                case ConnectionType.Tcp:
                    res = CreateTcpTransport(paramsL);
                    break;
                case ConnectionType.Http:
                    res = CreateHttpTransport(paramsL);
                    break;
                case ConnectionType.Udp:
                    res = CreateUdpTransport(paramsL);
                    break;
                case ConnectionType.Https:
                    res = CreateHttpsTransport(paramsL);
                    break;
                default:
                    // HTTPS is handled by the switch, but OpenStream's four orders only ever ask
                    // for TCP or HTTP.
                    throw new ArgumentOutOfRangeException("connectionType", typeL, "Указан недопустимый тип соединения");
            }

            // Every created transport, including a failed first attempt, gets this handler; it
            // turns a format error into a device event.
            res.CurrentStreamInfo.VideoFormatError += OnVideoFormatError;
            return res;
        }

        [NotNull]
        protected virtual RtspConnectionBase CreateUdpTransport(
            [NotNull] RtspStreamSettings paramsL)
        {
            return new RtspUdpSession(paramsL, tcpClientFactory);
        }

        [NotNull]
        protected virtual RtspConnectionBase CreateTcpTransport(
            [NotNull] RtspStreamSettings paramsL)
        {
            return new RtspTcpSession(paramsL, tcpClientFactory);
        }

        [NotNull]
        protected virtual RtspConnectionBase CreateHttpTransport(
            [NotNull] RtspStreamSettings paramsL)
        {
            return new RtspHttpTunnelClient(paramsL);
        }

        [NotNull]
        protected virtual RtspConnectionBase CreateHttpsTransport(
            [NotNull] RtspStreamSettings paramsL)
        {
            return new HttpsTransport(paramsL);
        }

        protected override ParserParameters CreateRtpParser()
        {
            // With statistics gathering on, the video stream is wrapped so delays can be measured;
            // audio and metadata streams are passed unwrapped.
            return new RtpParserSettings(subParams.IsGatherStatisticsEnabled()
                                          ? new DelayMeasuringStream(transport.VideoStream)
                                          : transport.VideoStream,
                                          transport.AudioStream,
                                          transport.MetadataStream,
                                          rtpChannels,
                                          transport.CurrentStreamInfo,
                                          transport.CurrentAuthType)
            {
                IsEnabled = logFrameDelays
            };
        }

        [NotNull]
        protected virtual List<RtpChannelDescription> BuildRtpChannels(
            [NotNull] SdpTrackParser infoL)
        {
            List<RtpChannelDescription> resultL = new List<RtpChannelDescription>();

            // Each track is added only when the resolved type includes it, so
            // VideoAndAudioAndMetadata yields video, audio and metadata entries in that order.
            if (infoL.ResolvedStreamType == NetworkStreamType.VideoAndAudio || infoL.ResolvedStreamType == NetworkStreamType.VideoOnly
                || infoL.ResolvedStreamType == NetworkStreamType.VideoAndAudioAndMetadata || infoL.ResolvedStreamType == NetworkStreamType.VideoAndMetadata)
            {
                // int.Parse throws when the SDP channel value is null or not a number, which
                // aborts the open after the transport has already connected.
                var videoL = new RtpChannelDescription(
                    int.Parse(infoL.RtpChannel),
                    int.Parse(infoL.RtcpChannel),
                    infoL.VideoPayloadType,
                    null,
                    false,
                    null,
                    null)
                {
                    ChannelType = RtpChannelType.Video
                };

                resultL.Add(videoL);
            }

            if (infoL.ResolvedStreamType == NetworkStreamType.VideoAndAudio || infoL.ResolvedStreamType == NetworkStreamType.AudioOnly
                || infoL.ResolvedStreamType == NetworkStreamType.VideoAndAudioAndMetadata)
            {
                var audioL = new RtpChannelDescription(
                    int.Parse(infoL.SetupRtpChannel),
                    int.Parse(infoL.SetupRtcpChannel),
                    infoL.AudioPayloadType,
                    null,
                    false,
                    null,
                    null)
                {
                    ChannelType = RtpChannelType.Audio
                };

                resultL.Add(audioL);
            }

            // Output sound is added only for the AudioOutput type alone, never alongside video or
            // received audio.
            if (infoL.ResolvedStreamType == NetworkStreamType.AudioOutput)
            {
                var soundOutputL = new RtpChannelDescription(
                    int.Parse(infoL.ControlRtpChannel),
                    int.Parse(infoL.ControlRtcpChannel),
                    infoL.OutputAudioPayloadType,
                    null,
                    false,
                    null,
                    null)
                {
                    ChannelType = RtpChannelType.OutputSound
                };

                resultL.Add(soundOutputL);
            }

            if (infoL.ResolvedStreamType == NetworkStreamType.VideoAndMetadata || infoL.ResolvedStreamType == NetworkStreamType.VideoAndAudioAndMetadata)
            {
                var metadataL = new RtpChannelDescription(
                    int.Parse(infoL.SessionRtpChannel),
                    int.Parse(infoL.SessionRtcpChannel),
                    infoL.MetadataPayloadType,
                    null,
                    false,
                    null,
                    null)
                {
                    ChannelType = RtpChannelType.Metadata
                };

                resultL.Add(metadataL);
            }

            // An empty list means the resolved type matched no case above, so parsing cannot start
            // and an ApplicationException is thrown.
            if (resultL.Count == 0)
            {
                throw new ApplicationException("Отсутствуют Rtp-каналы для обработки полезной нагрузки. Не удалось запустить парсинг данных по RTP");
            }

            return resultL;
        }

        protected virtual void ConfigureChannelHandlers([NotNull] IEnumerable<RtpChannelDescription> paramsL, [NotNull] SdpTrackParser sdpL)
        {
            foreach (RtpChannelDescription r in paramsL)
            {
                // Payload types are checked video first, then audio, then metadata; a channel
                // whose type matches none keeps its Context but still gets ChunkHandler.
                if (r.PayloadType == sdpL.VideoPayloadType)
                {
                    r.Context = new ByteDataHandler(OnVideoData);
                }
                else if (r.PayloadType == sdpL.AudioPayloadType)
                {
                    r.Context = new ByteDataHandler(OnAudioData);
                }
                else if (r.PayloadType == sdpL.MetadataPayloadType)
                {
                    r.Context = new ByteDataHandler(OnMetadataData);
                }

                // Every channel gets the raw chunk hook, whatever its payload type.
                r.ChunkHandler = OnRawChunkReceived;
            }
        }

        [NotNull]
        protected virtual VideoStreamDecoder CreateVideoProcessor()
        {
            return new VideoStreamDecoder(memoryManager)
            {
                UseIframeFile = GetAdditionalParam("UseSoftResetWhenSkipFrames", false)
            };
        }

        [NotNull]
        protected virtual AudioFrameDispatcher CreateAudioProcessor()
        {
            return new AudioFrameDispatcher(memoryManager);
        }

        private void OnVideoFormatError(object oo, EventArgs aa)
        {
            // Raised with no stream mask, unlike the missing-sound event in CheckSoundSupport.
            RaiseEvent(new ReceiveDataUnknownErrorDeviceEvent());
        }

        #region Event handlers

        protected virtual void OnVideoData(ByteDataChunk packet, bool aa, double doubla)
        {
            // A null packet flushes the decoder instead of submitting data, so buffered video is
            // pushed out.
            if (packet == null)
            {
                videoProcessor.Flush();
                return;
            }

            // The setup state from the SDP parser is passed with each packet along with the flag
            // aa.
            videoProcessor.Submit(packet, aa, rtpParser.RtpParser.SetupState);
        }

        protected virtual void OnAudioData(ByteDataChunk packet, bool aa, double doubla)
        {
            // Audio packets are dropped when sound is off, even though the audio channel may still
            // be set up.
            if (packet == null || !conParams.IsSoundOn)
            {
                return;
            }

            // The codec comes from the SDP parser, so the dispatcher decodes according to what the
            // camera announced.
            audioProcessor.PushPayload(packet, rtpParser.RtpParser.AudioCodec);
        }

        protected virtual void OnMetadataData(ByteDataChunk eventChunk, bool aa, double doubla)
        {
            // Metadata is ignored unless camera motion detection is enabled, even when IO
            // processing caused the metadata track to be requested.
            if (eventChunk == null || !conParams.IsCamMDEnabled)
            {
                return;
            }

            if (detectionHelper == null)
            {
                // The helper reports through this provider's motion and no-motion callbacks and is
                // initialized once before its first chunk.
                detectionHelper = new Device.Alarm.Detection.OnvifDetectionHelper(conParams, this.OnMotionDetected, this.OnNoMotionDetected);
                detectionHelper.Initialize();
            }

            detectionHelper.ProcessDetectionData(eventChunk);
        }

        /// <summary>
        /// Empty hook that ConfigureChannelHandlers assigns to every channel; subclasses override
        /// it to see each raw chunk.
        /// </summary>
        protected virtual void OnRawChunkReceived(ByteDataChunk moduleBytes)
        {

        }

        #endregion
    }
}
