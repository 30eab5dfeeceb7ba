/*
 * Streams one snapshot of the monitored system to the client. _PrepareDataForSending copies the
 * server states, attaches to each started server the channels whose ServerId matches, grouping DVR
 * channels by device IP, enqueues the snapshot and marks the work done; _Release drops the queue
 * afterwards.
 */
namespace Gardalor.MonitoringServer
{
    using Gardalor.ClientServer;
    using Gardalor.Monitoring;
    using CommonTools.DataQueue;

    [RequestProcessorRegInfo(NeedAuth = false, NeedConfig = false, NeedLicense = false, NeedSameVersion = false)]
    internal class SystemStateRequestProcessor : StreamedRequestProcessor<MonitoringSystemStateRequest, VideoSystemState>
    {
        // данные для сервера должны буфферизоваться в очереди
        private DataQueue<VideoSystemState> _queue;

        /// <summary>
        /// Set after the single snapshot is enqueued and reported through _WorkDone.
        /// </summary>
        private bool _workDone;

        public SystemStateRequestProcessor()
        {
            _queue = new DataQueue<VideoSystemState>(1, false, false);
            // queueReader is given the same queue that _PrepareDataForSending fills.
            queueReader = _queue;
        }

        /// <summary>
        /// No per-request setup; the request argument is not read here or in
        /// _PrepareDataForSending.
        /// </summary>
        protected override void _Initialize(MonitoringSystemStateRequest request)
        {
        }

        protected override void _PrepareDataForSending(MonitoringSystemStateRequest request)
        {
            VideoSystemState data = new VideoSystemState();
            // Server states are gathered under the server lock first and channels under the
            // channel-states lock after, never both at once.
            lock (AgentMain.ServerStatesLockObj)
            {
                foreach (var ServerUrl in AgentMain.ServerStates.Keys)
                {
                    data.serverStates.Add(ServerUrl, AgentMain.ServerStates[ServerUrl]);
                }
            }

            lock (AgentMain.ChannelStates)
            {
                foreach (var ServerUrl in data.serverStates.Keys)
                {
                    // Both dictionaries are replaced for every server, so a stopped server or one
                    // without ServerInformation ends up with empty channel and DVR lists.
                    data.serverStates[ServerUrl].ChannelsInformation = new System.Collections.Generic.Dictionary<System.Guid, Gardalor.Monitoring.ChannelInfo>();
                    data.serverStates[ServerUrl].DvrsInformation = new System.Collections.Generic.Dictionary<string, DvrInfo>();

                    var server = data.serverStates[ServerUrl].ServerInformation;
                    if (server != null && server.ServerState == ServerStates.Started)
                    {
                        foreach (var chState in AgentMain.ChannelStates.Keys)
                        {
                            if (AgentMain.ChannelStates[chState].ServerId == server.ServerId)
                            {
                                // Plain channels are keyed by their Guid; DVR channels go under
                                // their DVR's Ip and, inside it, under ChannelId. Example: two DVR
                                // channels with the same Ip and ChannelIds 1 and 2 give one
                                // DvrInfo holding both.
                                if (!AgentMain.ChannelStates[chState].IsDvrChannel)
                                {
                                    data.serverStates[ServerUrl].ChannelsInformation.Add(chState, AgentMain.ChannelStates[chState]);
                                }
                                else
                                {
                                    string dvrIp = AgentMain.ChannelStates[chState].Ip;
                                    var dvrChannelId = AgentMain.ChannelStates[chState].ChannelId;
                                    var dvrModel = AgentMain.ChannelStates[chState].BrandName;
                                    var isVservEncoder = AgentMain.ChannelStates[chState].IsVideoServer;

                                    if (data.serverStates[ServerUrl].DvrsInformation.ContainsKey(dvrIp))
                                    {
                                        data.serverStates[ServerUrl].DvrsInformation[dvrIp].channelsStates.Add(dvrChannelId, AgentMain.ChannelStates[chState]);
                                    }
                                    else
                                    {
                                        // The first channel seen for a DVR decides IsVideoServer
                                        // and, when non-empty, HddInfo; later channels of that DVR
                                        // do not change them.
                                        var di = new DvrInfo(dvrIp)
                                        {
                                            IsVideoServer = isVservEncoder
                                        };
                                        di.channelsStates.Add(dvrChannelId, AgentMain.ChannelStates[chState]);
                                        if (AgentMain.ChannelStates[chState].DvrHddInfo.Count > 0)
                                        {
                                            di.HddInfo = AgentMain.ChannelStates[chState].DvrHddInfo;
                                        }

                                        data.serverStates[ServerUrl].DvrsInformation.Add(dvrIp, di);
                                    }

                                    // Name is rewritten by every channel of the DVR, so the
                                    // BrandName of the last one enumerated remains.
                                    data.serverStates[ServerUrl].DvrsInformation[dvrIp].Name = dvrModel;
                                }
                            }
                        }
                    }
                }
            }

            // Exactly one snapshot is queued per request before the work is marked done.
            _queue.Enqueue(data);
            _workDone = true;
        }

        protected override bool _WorkDone
        {
            get
            {
                return _workDone;
            }
        }

        protected override void _Release()
        {
            _queue = null;
        }
    }
}
