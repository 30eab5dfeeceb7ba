/*
 * Replies with the stream statistics of every enabled camera in one response message. _Initialize
 * does all the work: it walks the enabled channels, asks each live real-time channel for its
 * statistics, and enqueues a single response that the base class reads through queueReader. Work
 * counts as done once that queue is empty, which happens after the response has been taken or
 * straight away if building it failed. _PrepareDataForSending is empty because the data is ready
 * before sending starts.
 */
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    class CameraStreamsInfoRequestProcessor : StreamedRequestProcessor<CameraStreamsInfoRequest, CameraStreamsInfoRequestResponse>
    {
        readonly IChannelsConfigReader _channelsConfigReader;
        DataQueue<CameraStreamsInfoRequestResponse> _queue;
        
        public override string ToString() => "CameraStreamsInfoRequestProcessor";

        public CameraStreamsInfoRequestProcessor(IChannelsConfigReader channelsConfigReader)
        {
            _channelsConfigReader = channelsConfigReader;
            // One assignment stores the queue in both the base reader and the local field, so both
            // refer to the same instance.
            queueReader = _queue = new DataQueue<CameraStreamsInfoRequestResponse>(1, false, false);
        }

        protected override void _Initialize(CameraStreamsInfoRequest request)
        {
            try
            {
                var camerasStreamsInfo = new List<CameraStreamsInfo>();
                foreach (var sc in _channelsConfigReader.SecChannels.Where(sc => !sc.IsDisabled))
                {
                    var realTimeCameraChannel = ServerContext.GetServerRealTimeCameraChannel(sc.Id);
                    // Channels with no real-time channel object are skipped, so the response can
                    // hold fewer entries than there are enabled channels.
                    if (realTimeCameraChannel != null)
                    {
                        var streamsStatistics = realTimeCameraChannel.GetStreamsStatistics();
                        var camerasStreamsInfo_i = new CameraStreamsInfo(sc.Id, streamsStatistics);
                        camerasStreamsInfo.Add(camerasStreamsInfo_i);
                    }
                }

                var response = new CameraStreamsInfoRequestResponse(camerasStreamsInfo);
                _queue.Enqueue(response);
            }
            catch (Exception ex)
            {
                // Any exception is logged and nothing is enqueued, so _WorkDone becomes true at
                // once and no response is sent.
                LoggerFactory.LogErrorWithMessage(ex, "");
            }
        }

        protected override void _PrepareDataForSending(CameraStreamsInfoRequest request)
        {
        }

        protected override bool _WorkDone
        {
            get { return _queue.Count <= 0; }
        }

        protected override void _Release()
        {
            // Drops the reference to the queue; the base reader field keeps its own reference.
            _queue = null;
        }
    }
}
