/*
 * Relays playback of a camera's on-device archive to the client as a stream of frames and events.
 * _Initialize builds a private RealTimeCameraChannel from the channel config, with its own camera
 * service and event receiver, and sets the device archive play parameters from the request. It
 * then attaches a frame queue and an event queue under this processor's _id and starts
 * primary-archive reception. Each _PrepareDataForSending call moves the frames and events that
 * have arrived into _objQueue, which the base stream reads through queueReader. Because _WorkDone
 * is always false, the stream runs until release, when the channel is detached, stopped and
 * released and all three queues are emptied.
 */
using System;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    class ProxyDeviceArchiveFramesRequestProcessor : StreamedRequestProcessor<ProxyDeviceArchiveFramesRequest, Object>
    {
        readonly RequestValidator _requestValidator;

        readonly IChannelsConfigReader _channelsConfigReader;

        /// <summary>
        /// Key under which this processor's queues are attached to and detached from the channel.
        /// </summary>
        private readonly Guid _id;

        DependentFrameQueue _queue;

        DataQueue<object> _objQueue;

        DataQueue<CoreEvent> _evQueue;

        RealTimeCameraChannel _arcChannel;


        public override string ToString()
        {
            return "ProxyDeviceArchiveFramesRequestProcessor";
        }


        public ProxyDeviceArchiveFramesRequestProcessor(RequestValidator requestValidator, IChannelsConfigReader channelsConfigReader)
        {
            _id = Guid.NewGuid();
            _requestValidator = requestValidator;
            _channelsConfigReader = channelsConfigReader;
            MaxSentObjects = 2;
            _queue = new DependentFrameQueue(20, 20, false);
            _objQueue = new DataQueue<object>(1024, false, false);
            _evQueue = new DataQueue<CoreEvent>(1024, false, false);
            queueReader = _objQueue;
        }


        protected override void _Initialize(ProxyDeviceArchiveFramesRequest request)
        {
            SecChannel c = _channelsConfigReader.FindChannelConfig(request.ChannelId)?.ChDef;
            if (c == null)
            {
                // A channel with no config aborts initialization with an exception before any
                // channel is built.
                throw new NullReferenceException("chDef");
            }

            _arcChannel = new RealTimeCameraChannel(_startCagingIt: true, _isFrameCagingEnabled: true)
            {
                ChannelId = c.Id,
                ChDef = c,
                CameraService = AnalystSource.GetInstance().ConstructCameraService(c),
                EventReceiver = new ServerEventReceiver(c.Id)
            };
            _arcChannel.StartEventsProcessing();
            ((CameraStreamProvider)_arcChannel.CameraService).GetDeviceArchiveController()
                .SetPlayParameters(request.StartTime, request.DvrSearchMode, request.Forward, request.Speed);
            // Queues are attached before StartReceivingFrames, so frames received from the start
            // reach _queue.
            _arcChannel.AttachFrameQueue(ChannelStreamTypes.PrimaryArchive, _id, _queue);
            _arcChannel.AttachEventQueue(_id, _evQueue);
            _arcChannel.StartReceivingFrames(ChannelStreamTypes.PrimaryArchive);
        }

        protected override void _PrepareDataForSending(ProxyDeviceArchiveFramesRequest request)
        {
            bool retrievedFrame = false;

            // Waits up to 1000 ms for the first frame, then drains the queue without waiting until
            // it is empty.
            object data = _queue.Dequeue(1000);
            while (data != null)
            {
                _objQueue.Enqueue(data);
                retrievedFrame = true;
                data = _queue.Dequeue();
            }

            const int evQueueTimeoutMiliseconds = 1000;
            // If frames were moved, the event wait is skipped (0 ms). The two timed waits
            // therefore add up to at most 2000 ms, reached only when no frame arrived.
            var evQueueTimeout = retrievedFrame ? 0 : evQueueTimeoutMiliseconds;
            data = _evQueue.Dequeue(evQueueTimeout);
            while (data != null)
            {
                _objQueue.Enqueue(data);
                data = _evQueue.Dequeue();
            }
        }


        protected override bool _WorkDone
        {
            get
            {
                return false;
            }
        }


        protected override void _Release()
        {
            if (_arcChannel != null)
            {
                _arcChannel.DetachEventQueue(_id);
                _arcChannel.DetachFrameQueue(ChannelStreamTypes.PrimaryArchive, _id);
                // Queues are detached before reception stops and the camera service is released.
                _arcChannel.StopReceivingFrames(ChannelStreamTypes.PrimaryArchive);
                _arcChannel.CameraService.Release();
                _arcChannel.StopEventsProcessing();
                _arcChannel = null;
            }

            _queue.Clear();
            _queue = null;
            _objQueue.Clear();
            _objQueue = null;
            _evQueue.Clear();
            _evQueue = null;
        }


        protected override Exception _ValidateRequestSafe(ProxyDeviceArchiveFramesRequest request)
        {
            return _requestValidator.ValidateDeviceArchiveFramesRequest(request, ClientData);
        }
    }
}
