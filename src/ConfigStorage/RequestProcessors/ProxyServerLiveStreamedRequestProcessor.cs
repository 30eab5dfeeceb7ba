/*
 * Serves one proxy-server request for a camera's live video or sound by attaching its own frame
 * queue to a shared RealTimeCameraChannel. _Initialize picks the queue type, then looks up or
 * creates the channel for the requested channel id in the static ChannelsMap and attaches the
 * queue under this instance's _id. The base class then reads frames through queueReader. _Release
 * detaches the queue using the same stream-type mapping; the channel itself stays in the map for
 * later requests. _Initialize must run before _Release, which dereferences _request.
 */
using System;
using CommonTools.DataQueue;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using ConfigStorage;
using Gardalor.ClientServer;

namespace ConfigStorage.RequestProcessors
{
    /// <summary>
    /// Процессор, продолжительное время отправляющий кадры в ответ на запрос видеопотоков с прокси-сервера
    /// </summary>
    internal class ProxyServerLiveStreamedRequestProcessor : StreamedRequestProcessor<ProxyServerStreamedRequest, Gardalor.RealTimeFrameProviding.FrameRef>
    {
        /// <summary>
        /// Shared by all processor instances and keyed by SecChannel.Id; every access locks the
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<Guid, RealTimeCameraChannel> ChannelsMap = new Dictionary<Guid, RealTimeCameraChannel>();

        /// <summary>
        /// Key under which this instance's queue is attached and detached, so many processors can
        /// feed from one camera stream.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();
        private readonly RequestValidator _requestValidator;
        private readonly IChannelsConfigReader _channelsConfigReader;
        private readonly IMultiServerConfigReader _multiServerConfigReader;

        private DataQueue<FrameRef> _queue;
        private ProxyServerStreamedRequest _request;

        public override string ToString() => "ProxyServerLiveStreamedRequestProcessor";

        public ProxyServerLiveStreamedRequestProcessor(
            RequestValidator requestValidator,
            IChannelsConfigReader channelsConfigReader,
            IMultiServerConfigReader multiServerConfigReader)
        {
            MaxSentObjects = 2; // Можно отправлять по 2 кадра за раз, чтобы меньше нагружать сервер
            _requestValidator = requestValidator;
            _channelsConfigReader = channelsConfigReader;
            _multiServerConfigReader = multiServerConfigReader;
        }

        /// <summary>
        /// Создаёт уникальный канал, который далее будет использоваться всеми клиентскими запросами
        /// </summary>
        private RealTimeCameraChannel CreateRealTimeCameraChannel(
            IServerForChannelResolver serverForChannelResolver,
            SecChannel chDef,
            ProxyServerStreamedRequest request)
        {
            if (chDef == null)
                return null;

            var proxyRequest = request.SubRequest as ProxyRequest;
            if (proxyRequest == null)
                throw new ArgumentException("request.SubRequest");

            ICameraServiceProvider camSvc;
            // The AuthInfo and connection settings of whichever request first creates the channel
            // stay baked into it for every later request that shares it.
            if (chDef.IsProxyEnabled)
            {
                // Вторая точка входа для ProxyCameraService
                ConnectionParameters connectionParams = _channelsConfigReader.ExtractProxyConnectionParameters(chDef.Id);
                var subStreamParameters = chDef.ExtractSubStreamParameters();
                camSvc = new ProxyCameraServiceProvider(
                    serverForChannelResolver,
                    _multiServerConfigReader,
                    connectionParams,
                    subStreamParameters,
                    proxyRequest.AuthInfo);
            }
            else
            {
                // Without proxying, the device plugin registry builds a direct camera service from
                // the channel definition.
                camSvc = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            }

            var result =
                new RealTimeCameraChannel(true, true) // сначала обязательно отключить все стримы, затем (!!) донастроить их
                {
                    CameraService = camSvc,
                    ChannelId = chDef.Id,
                    Name = chDef.Name,
                };

            // Motion detection and skydome streams do not start by themselves, and Audio is always
            // off for proxied channels.
            result.DisableAutoStart(ChannelStreamTypes.MotionDetection);
            result.DisableAutoStart(ChannelStreamTypes.SkydomeVirtual);
            result.DisableStreamType(ChannelStreamTypes.Audio);

            // With sound off on the channel, all four sound stream types are disabled.
            if (!chDef.IsSoundOn)
            {
                result.DisableStreamType(ChannelStreamTypes.Sound);
                result.DisableStreamType(ChannelStreamTypes.SoundLive);
                result.DisableStreamType(ChannelStreamTypes.SoundLiveAux);
                result.DisableStreamType(ChannelStreamTypes.SoundLiveAux2);
            }

            if (!chDef.IsCamMDEnabled)
                result.DisableStreamType(ChannelStreamTypes.MotionDetection);

            // Only the four video stream types start automatically.
            result.EnableAutoStart(ChannelStreamTypes.Video);
            result.EnableAutoStart(ChannelStreamTypes.VideoAux);
            result.EnableAutoStart(ChannelStreamTypes.VideoLive);
            result.EnableAutoStart(ChannelStreamTypes.VideoLiveAux);

            return result;
        }

        /// <summary>
        /// Возвращает канал для указанной камеры
        /// </summary>
        private RealTimeCameraChannel GetRealTimeCameraChannel(
            IServerForChannelResolver serverForChannelResolver,
            SecChannel secChannel,
            ProxyServerStreamedRequest request)
        {
            // Monitor locks are reentrant, so taking this lock again while _Initialize already
            // holds it on the same thread does not block.
            lock (ChannelsMap) // функции OpenSubStream и CloseSubStream раньше вызывались синхронно, сделал здесь критическую секцию, чтобы не было проблем после замены функции OpenSubStream на ConstructCameraService
            {
                // Когда нет канала вообще, создаём его
                if (!ChannelsMap.ContainsKey(secChannel.Id))
                {
                    RealTimeCameraChannel newCam = CreateRealTimeCameraChannel(serverForChannelResolver, secChannel, request);
                    if (newCam != null)
                        ChannelsMap.Add(secChannel.Id, newCam);
                    else
                        return null;
                }
                // An existing channel is returned as is, even if this request's parameters differ
                // from the one that created it.
                return ChannelsMap[secChannel.Id];
            }
        }

        protected override void _Initialize(ProxyServerStreamedRequest request)
        {
            // Kept for _Release, which needs the same channel id and stream type to detach.
            _request = request;
            var proxyRequest = request.SubRequest as ProxyRequest;
            if (proxyRequest == null)
                throw new ArgumentException("_request.SubRequest");

            // IsVideo picks the queue type here, and the same flag picks the stream-type
            // conversion in both attach and detach, so they stay consistent.
            if (proxyRequest.IsVideo)
                _queue = new DependentFrameQueue(3, 5000, false);
            else
                _queue = new SoundQueue(24, 0, false);

            // Base-class field through which the streamed frames are read and sent.
            queueReader = _queue;

            lock (ChannelsMap) // функции OpenSubStream и CloseSubStream раньше вызывались синхронно, сделал здесь критическую секцию, чтобы не было проблем после замены функции OpenSubStream на ConstructCameraService
            {
                RealTimeCameraChannel camera =
                    GetRealTimeCameraChannel(
                        _channelsConfigReader.ServerForChannelResolver,
                        _channelsConfigReader.FindChannelConfig(proxyRequest.ChannelId).ChDef,
                        request);
                if (camera == null)
                    return;

                if (proxyRequest.IsVideo)
                {
                    ChannelStreamTypes realTimeStreamType = proxyRequest.StreamType.ToVideoChannelStreamType();
                    // Attached while ChannelsMap is still locked, so a concurrent _Release on the
                    // same channel cannot interleave.
                    camera.AttachFrameQueue(realTimeStreamType, _id, _queue);
                }
                else
                {
                    ChannelStreamTypes realTimeStreamType = proxyRequest.StreamType.ToSoundChannelStreamType();
                    camera.AttachFrameQueue(realTimeStreamType, _id, _queue);
                }
            }
        }

        /// <summary>
        /// Nothing to prepare: the camera channel pushes frames into the queue on its own.
        /// </summary>
        protected override void _PrepareDataForSending(ProxyServerStreamedRequest request) { }

        /// <summary>
        /// Never reports completion, so streaming lasts until the base class releases the
        /// processor.
        /// </summary>
        protected override bool _WorkDone => false;

        protected override void _Release()
        {
            lock (ChannelsMap) // функции OpenSubStream и CloseSubStream раньше вызывались синхронно, сделал здесь критическую секцию, чтобы не было проблем после замены функции OpenSubStream на ConstructCameraService
            {
                // The channel is looked up by the sub-request's channel id, the same id it was
                // created and attached under in _Initialize.
                Guid channelId = (_request.SubRequest as ProxyRequest)?.ChannelId ?? _request.ChannelId;
                // No channel under this id means nothing was attached, so there is nothing to
                // detach.
                if (ChannelsMap.ContainsKey(channelId))
                {
                    RealTimeCameraChannel camera = ChannelsMap[channelId];
                    if (camera != null)
                    {
                        var proxyRequest = _request.SubRequest as ProxyRequest;
                        if (proxyRequest == null)
                            throw new ArgumentException("_request.SubRequest");

                        if (proxyRequest.IsVideo)
                        {
                            ChannelStreamTypes streamType = proxyRequest.StreamType.ToVideoChannelStreamType();
                            // Same stream type and _id as in _Initialize, so only this processor's
                            // queue is removed.
                            camera.DetachFrameQueue(streamType, _id);
                        }
                        else
                        {
                            ChannelStreamTypes realTimeStreamType = proxyRequest.StreamType.ToSoundChannelStreamType();
                            camera.DetachFrameQueue(realTimeStreamType, _id);
                        }
                    }
                }
            }
            // Only the queue reference is dropped; the channel and its camera service remain in
            // ChannelsMap.
            _queue = null;
        }

        /// <summary>
        /// Validation uses the base class's ClientData as well as the request.
        /// </summary>
        protected override Exception _ValidateRequestSafe(ProxyServerStreamedRequest request) =>
            _requestValidator.ValidateProxyServerLiveStreamedRequest(request, ClientData);
    }
}
