/*
 * Relays real-time frames from one camera channel to a requester through a single queue, either as
 * a video processor or as a sound processor. Each instance attaches its queue to the channel under
 * its own _id. It also registers itself in a static video or sound table keyed by requester id, so
 * a requester's two processors can find each other. When both exist, sound is moved onto the video
 * processor's queue. When the video processor is released, sound returns to the sound processor,
 * which meanwhile sends empty frames while its queue is idle. A server configuration change
 * rechecks the user's rights, and losing them ends the stream through _WorkDone.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.Queues;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    internal class ProxyRequestProcessor : StreamedRequestProcessor<ProxyRequest, FrameRef>
    {
        /// <summary>
        /// One table per kind, guarded by RequestProcessorsLocker. A new request from the same
        /// requester replaces the earlier entry.
        /// </summary>
        private static readonly Dictionary<Guid, ProxyRequestProcessor> ProxyVideoProcessors =
            new Dictionary<Guid, ProxyRequestProcessor>();

        private static readonly Dictionary<Guid, ProxyRequestProcessor> ProxySoundProcessors =
            new Dictionary<Guid, ProxyRequestProcessor>();

        private static readonly object RequestProcessorsLocker = new object();

        private readonly RequestValidator _requestValidator;
        private readonly ICommonConfigController _commonConfigReader;
        private readonly IAuthorizator _authorizator;
        /// <summary>
        /// Identifies this processor's queue when attaching it to and detaching it from the
        /// channel.
        /// </summary>
        private readonly Guid _id;
        private DataQueue<FrameRef> _commonQueue;
        /// <summary>
        /// Per-instance count of SwitchSoundOn calls not yet undone: the sound queue is attached
        /// when it rises from 0 and detached when it falls back to 0 or below.
        /// </summary>
        private int _soundRequestCount;
        private readonly object _soundSwitchLock;
        private bool _isSendingSound;
        private bool _accessDenied;
        private int _lastSentDummySoundTick;
        private const int SendDummySoundTimeout = 2000;
        private ProxyRequest _proxyRequest;

        public override string ToString() => nameof(ProxyRequestProcessor);

        public ProxyRequestProcessor(RequestValidator requestValidator,
            ICommonConfigController commonConfigReader, IAuthorizator authorizator)
        {
            _id = Guid.NewGuid();
            _commonQueue = new DependentAndSoundFrameQueue(20, 20);
            _soundSwitchLock = new object();
            // Starting from the construction tick keeps the first empty sound frame from being
            // sent immediately.
            _lastSentDummySoundTick = Environment.TickCount;
            _requestValidator = requestValidator;
            _commonConfigReader = commonConfigReader;
            _authorizator = authorizator;
            MaxSentObjects = 2;
            queueReader = _commonQueue;
        }
        
        private void SwitchSoundOn()
        {
            lock (_soundSwitchLock)
            {
                // _isSendingSound makes repeated calls do nothing until SwitchSoundOff clears it.
                if (_isSendingSound)
                    return;

                var commonQueue = _commonQueue;
                // _commonQueue is null after _Release, so a released processor never attaches
                // sound again.
                if (commonQueue == null)
                    return;

                _isSendingSound = true;

                var serverRealTimeCameraChannel = ServerContext.GetServerRealTimeCameraChannel(_proxyRequest.ChannelId);
                // Sound is attached only if the validator allows this client to receive it, but
                // the count is increased either way.
                if (_requestValidator.CanReceiveSound(_proxyRequest, ClientData) && _soundRequestCount <= 0)
                {
                    var channelStreamType = _proxyRequest.StreamType.ToSoundChannelStreamType();
                    serverRealTimeCameraChannel.AttachFrameQueue(channelStreamType, _id, commonQueue);
                }
                _soundRequestCount++;
            }
        }

        private void SwitchSoundOff()
        {
            lock (_soundSwitchLock)
            {
                _isSendingSound = false;

                var serverRealTimeCameraChannel = ServerContext.GetServerRealTimeCameraChannel(_proxyRequest.ChannelId);
                if (serverRealTimeCameraChannel != null)
                {
                    // For example, a count of 1 drops to 0, so the sound queue is detached and the
                    // count is reset to 0.
                    if (--_soundRequestCount <= 0)
                    {
                        var channelStreamType = _proxyRequest.StreamType.ToSoundChannelStreamType();
                        serverRealTimeCameraChannel.DetachFrameQueue(channelStreamType, _id);
                        _soundRequestCount = 0;
                    }
                }
            }
        }

        protected override void _Initialize(ProxyRequest request)
        {
            _proxyRequest = request;

            // The handler is removed again in _Release.
            _commonConfigReader.ConfigOnServerChanged += CheckUserAccessPermission;

            // Registration comes before attaching, so the paired processor can be found from
            // either side.
            if (request.IsVideo)
                lock (RequestProcessorsLocker)
                    ProxyVideoProcessors[request.RequesterId] = this;
            else
                lock (RequestProcessorsLocker)
                    ProxySoundProcessors[request.RequesterId] = this;

            if (request.IsVideo)
            {
                var channelStreamType =request.StreamType.ToVideoChannelStreamType();
                ServerContext.GetServerRealTimeCameraChannel(request.ChannelId)
                    .AttachFrameQueue(channelStreamType, _id, _commonQueue);
                // If the requester also has a sound processor, sound is attached to this video
                // queue first and only then detached from the sound processor.
                var processor = GetPairedRequestProcessor(ProxySoundProcessors);
                if (processor == null)
                    return;
                SwitchSoundOn();
                processor.SwitchSoundOff();
            }
            else
            {
                // A sound processor starts with sound on its own queue, then hands it to the
                // requester's video processor if one is registered.
                SwitchSoundOn();
                var processor = GetPairedRequestProcessor(ProxyVideoProcessors);
                if (processor == null)
                    return;
                processor.SwitchSoundOn();
                SwitchSoundOff();
            }
        }

        protected override void _PrepareDataForSending(ProxyRequest request)
        {
            if (_proxyRequest.IsVideo)
                return;

            // Only a sound processor that is not carrying sound itself and has an empty queue
            // sends an empty MJPEG frame. TimeoutHelper.ShouldISendDummySound decides, from the
            // last tick and the 2000 ms timeout, when the next one is due.
            if (!_commonQueue.HasData && !_isSendingSound && TimeoutHelper.ShouldISendDummySound(ref _lastSentDummySoundTick,
                    SendDummySoundTimeout))
                _commonQueue.Enqueue(new FrameRef(RawFrameWrapper.CreateFromRawFrame(new RawMJPEGFrame
                {
                    UndecodedRefData = new ByteArrayReference(new byte[0])
                }), _proxyRequest.ChannelId));
        }

        /// <summary>
        /// The stream ends only when a configuration change has revoked the user's access.
        /// </summary>
        protected override bool _WorkDone => _accessDenied;

        protected override void _Release()
        {
            var serverRealTimeCameraChannel = ServerContext.GetServerRealTimeCameraChannel(_proxyRequest.ChannelId);

            _commonConfigReader.ConfigOnServerChanged -= CheckUserAccessPermission;
            
            if (serverRealTimeCameraChannel != null)
            {
                if (_proxyRequest.IsVideo)
                {
                    serverRealTimeCameraChannel.FullDetachFrameQueue(_id);

                    lock (RequestProcessorsLocker)
                        ProxyVideoProcessors.Remove(_proxyRequest.RequesterId);

                    // With the video processor gone, the paired sound processor takes sound back
                    // onto its own queue.
                    var processor = GetPairedRequestProcessor(ProxySoundProcessors);
                    processor?.SwitchSoundOn();
                }
                else
                {
                    serverRealTimeCameraChannel.FullDetachFrameQueue(_id);
                    // The paired video processor stops carrying sound before this processor leaves
                    // the table.
                    var processor = GetPairedRequestProcessor(ProxyVideoProcessors);
                    processor?.SwitchSoundOff();
                    lock (RequestProcessorsLocker)
                        ProxySoundProcessors.Remove(_proxyRequest.RequesterId);
                }
            }
            else
            {
                // If the channel no longer exists, the processor is only removed from its table.
                lock (RequestProcessorsLocker)
                {
                    if (_proxyRequest.IsVideo)
                        ProxyVideoProcessors.Remove(_proxyRequest.RequesterId);
                    else
                        ProxySoundProcessors.Remove(_proxyRequest.RequesterId);
                }
            }
            
            // Clearing the queue makes any later SwitchSoundOn call on this instance return early.
            _commonQueue = null;
        }

        private ProxyRequestProcessor GetPairedRequestProcessor(Dictionary<Guid, ProxyRequestProcessor> requestProcessors)
        {
            lock (RequestProcessorsLocker)
            {
                requestProcessors.TryGetValue(_proxyRequest.RequesterId, out var processor);
                return processor;
            }
        }

        protected override Exception _ValidateRequestSafe(ProxyRequest request)
        {
            // On a WAN connection, MaxSentObjects rises from the constructor's 2 to 10 before the
            // request is validated.
            SetMaxSentObjects();
            return _requestValidator.ValidateProxyRequest(request, ClientData);
        }

        private void SetMaxSentObjects()
        {
            if (NetworkType == NetworkType.Wan)
                MaxSentObjects = 10;
        }

        private void CheckUserAccessPermission()
        {
            try
            {
                var user = _authorizator.TryGetAuthenticatedUser(_proxyRequest.AuthInfo);
                // Rights are re-evaluated on every configuration change. If the check throws, the
                // error is logged and _accessDenied keeps its previous value.
                _accessDenied = !_authorizator.IsGrantedRtForUser(user, _proxyRequest.ChannelId);
            }
            catch (Exception e)
            {
                LoggerFactory.LogErrorWithMessage(e, "Error check user access permission");
            }
        }
    }
}
