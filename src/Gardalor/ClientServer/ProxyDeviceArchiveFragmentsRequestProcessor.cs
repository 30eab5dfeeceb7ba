/*
 * Streams a camera's on-device archive fragment list to the client. _Initialize finds the server's
 * real-time channel and, if its camera service is a CameraStreamProvider, starts an asynchronous
 * fragment query. The query's callback, AsyncGetFragmentsResult, enqueues the result list and sets
 * _finished. The base stream reads from _queue through queueReader. The stream is done once
 * _finished is set and the queue is drained, and _Release cancels a pending query and empties the
 * queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    class ProxyDeviceArchiveFragmentsRequestProcessor : StreamedRequestProcessor<ProxyDeviceArchiveFragmentsRequest, List<ArchiveFragment>>
    {
        readonly RequestValidator _requestValidator;

        readonly DataQueue<List<ArchiveFragment>> _queue;

        RealTimeCameraChannel _arcChannel;

        bool _finished;
        private CancellationTokenSource _cancellationToken;

        public override string ToString()
        {
            return "ProxyDeviceArchiveFragmentsRequestProcessor";
        }


        public ProxyDeviceArchiveFragmentsRequestProcessor(RequestValidator requestValidator)
        {
            _requestValidator = requestValidator;
            // Holds up to 64 fragment lists, and the callback adds one list each time it runs.
            _queue = new DataQueue<List<ArchiveFragment>>(64, false, false);
            MaxSentObjects = 2;
            queueReader = _queue;
        }


        public void AsyncGetFragmentsResult(DateTime startTime, DateTime endTime, List<ArchiveFragment> fragments)
        {
            _queue.Enqueue(fragments);
            // Set after the enqueue, so _WorkDone never sees _finished while the list is not yet
            // queued.
            _finished=true;
        } //end AsyncGetFragmentsResult()


        protected override void _Initialize(ProxyDeviceArchiveFragmentsRequest request)
        {
            _arcChannel = ServerContext.GetServerRealTimeCameraChannel(request.ChannelId);
            // The device's archive is the camera service's (CameraStreamProvider); a channel without one ends with none.
            var camera = _arcChannel?.CameraService as CameraStreamProvider;
            if (camera != null)
            {
                _cancellationToken = camera
                    .GetDeviceArchiveController().GetFragmentsAsync(request.StartTime, request.EndTime,
                        AsyncGetFragmentsResult);
            }
            else
                _finished = true;
        }

        protected override void _PrepareDataForSending(ProxyDeviceArchiveFragmentsRequest request)
        { }


        protected override bool _WorkDone
        {
            get
            {
                // Both conditions are needed, because finishing alone would end the stream before
                // the queued list is sent.
                return _finished && _queue.Count <= 0;
            }
        }


        protected override void _Release()
        {
            _arcChannel = null;
            // Cancels the device query if one was started; the token is null when the channel had
            // no provider.
            _cancellationToken?.Cancel();
            _queue.Clear();
        }


        protected override Exception _ValidateRequestSafe(ProxyDeviceArchiveFragmentsRequest request)
        {
            Exception error = _requestValidator.ValidateDeviceArchiveFragmentsRequest(request, ClientData);
            if (error is IncorrectLoginOrPasswordException)
            {
                // A wrong login or password also feeds the anti-flood check before the error is
                // returned.
                CheckAntiFloodWhenIncorrectLoginOrPassword();
            }

            return error;
        }
    }
}
