/*
 * Runs one unified log event search for the client and streams back a single result. _Initialize
 * narrows the requested channels to configured channels the user may view in the archive, and
 * keeps the system-event id if it was requested. It copies every other search option unchanged
 * into new options and queries the archive utility. A non-empty result is queued together with the
 * archive's last record time. The stream ends once that queue is empty, and a search failure is
 * logged and leaves the stream empty.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using CoreLogEvent = Gardalor.RealTimeFrameProviding.CoreEvent;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    class UnifiedLogEventsRequestProcessor : StreamedRequestProcessor<UnifiedLogEventsRequest, FindUnifiedLogEventsResult>
    {
        readonly IAuthorizator _authorizator;
        readonly IChannelsConfigReader _channelsConfigReader;

        DataQueue<FindUnifiedLogEventsResult> _queue;

        public override string ToString()
        {
            return "UnifiedLogEventsRequestProcessor";
        }


        public UnifiedLogEventsRequestProcessor(IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
        {
            _authorizator = authorizator;
            _channelsConfigReader = channelsConfigReader;
            _queue = new DataQueue<FindUnifiedLogEventsResult>(32, false, false);
            queueReader = _queue;
        }


        protected override void _Initialize(UnifiedLogEventsRequest request)
        {
            try
            {
                var archiveUtility = ServerContext.GetArchiveUtility();
                List<IArchiveEventWithInitiator> evQueue;
                var selectedChannelIDs = new List<Guid>();

                // Only channels present in the configuration can pass, so requested ids with no
                // config are dropped.
                foreach (var channelConfig in _channelsConfigReader.SecChannels)
                {
                    var id = channelConfig.Id;

                    // Example: the request selects A, B and C; if B is not configured and the user
                    // has no archive access to C, only A remains.
                    if (request.Options.SelectedChannels.Contains(id) &&
                        _authorizator.IsGrantedArchiveForUser(request.AuthInfo, id))
                    {
                        selectedChannelIDs.Add(id);
                    }
                }

                // The system-event id is not among the configured channels, so it is added here
                // without an archive permission check.
                if (request.Options.SelectedChannels.Contains(CoreLogEvent.SystemEventId))
                {
                    selectedChannelIDs.Add(CoreLogEvent.SystemEventId);
                }

                var options = request.Options;
                // Only the channel selection differs from the client's options; all other options
                // are passed through in the same order.
                var newOptions = new FindUnifiedLogEventsOptions(SelectedItemsStrict<Guid>.CreateStrictSelective(selectedChannelIDs),
                    options.SelectedCategories,
                    options.SelectedEventTypes,
                    options.StartTime,
                    options.FinishTime,
                    options.SelectedInitiatorTypes,
                    options.SelectedInitiators,
                    options.IsSearchFromBegin,
                    options.Offset,
                    options.Limit,
                    options.Comment,
                    options.ArchiveType,
                    options.TypeAndCategoryComparisonType);

                // A positive count with a non-null list queues one result. Zero results queue
                // nothing, so _WorkDone is true at once and the stream ends empty.
                if (archiveUtility.FindUnifiedLogEvents(newOptions, out evQueue) > 0 && evQueue != null)
                {
                    var opLastTime = archiveUtility.GetLastRecordTime();
                    _queue.Enqueue(new FindUnifiedLogEventsResult(opLastTime, evQueue.ToArray()));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with an empty message and swallowed, so the client gets an
                // empty stream rather than an error.
                LoggerFactory.LogErrorWithMessage(ex, "");
            }
        }


        protected override void _PrepareDataForSending(UnifiedLogEventsRequest request)
        {
        }


        protected override bool _WorkDone
        {
            get
            {
                // Done once the single queued result has been read.
                return _queue.Count <= 0;
            }
        }


        protected override void _Release()
        {
            _queue = null;
        }
    }
}
