/*
 * Serves a streamed cross-camera tracking step. _Initialize splits the request into one search per
 * channel, each carrying that channel's object patterns (thinned by clustering above three) or,
 * for a channel with none, every channel's patterns. The first data call checks that some channel
 * has archive frames inside its requested range, and if none does it queues a no-archive status
 * and finishes. After that, results move from the interactive search worker into the cross-camera
 * worker until it reports all objects. They are then drained into the shared queue as state and
 * frame-part pairs, with keep-alive events when nothing is ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using CommonTools.DataQueue;
using Gardalor.RealTimeFrameProviding;


namespace InteractiveSearch.Common.CrossCameraTracking
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    partial class CrossCameraTrackingStepRequestProcessor
        : StreamedRequestProcessor<CrossCameraTrackingProcessStepRequest, Object>
    {

        /// <summary>
        /// Only the factory is checked for null, and the validator is stored as given.
        /// </summary>
        public CrossCameraTrackingStepRequestProcessor(GroupTrackingRequestValidator requestValidator, AnalyseSystemFactory analyseSystemFabric)
        {
            if (analyseSystemFabric == null)
            {
                throw new ArgumentNullException("analyseSystemFabric");
            }
            _analyseSystemFabric = analyseSystemFabric;
            _requestValidator = requestValidator;
            _queue = new DataQueue<Object>(512, false, false);
            // queueReader is set to the same queue that the handling methods below fill.
            queueReader = _queue;
            MaxSentObjects = 5;
            _archiveChecked = false;//архивный индексатор работает долго поэтому будем проверять архив только при обработке самого запроса
        }

        public override string ToString()
        {
            return "CrossCameraTrackingStepRequestProcessor";
        }

        protected override void _Initialize(CrossCameraTrackingProcessStepRequest request)
        {
            InteractiveSearchParams rs = request.SearchParams;
            // There is one search iteration per channel param, and _currentIteration becomes 1
            // through the call at the end of this method.
            _iterationCount = rs.ChannelParams.Count;
            _currentIteration = 0;
            //группируем каналу паттерны
            Dictionary<Guid, List<IndexatorPattern>> dicygs = new Dictionary<Guid, List<IndexatorPattern>>();
            // With no pattern list, no channel has its own patterns, so every per-channel search
            // gets an empty pattern set.
            if (rs.IndexatorParams.ObjectPatterns != null)
            {
                foreach (IndexatorPattern patternc in rs.IndexatorParams.ObjectPatterns)
                {
                    if (dicygs.ContainsKey(patternc.ChannelId))
                    {
                        dicygs[patternc.ChannelId].Add(patternc);
                    }
                    else
                    {
                        dicygs.Add(patternc.ChannelId, new List<IndexatorPattern> { patternc });
                    }
                }
            }
            //мержим паттерны одного канала с минимальным порогом 
            Dictionary<Guid, List<IndexatorPattern>> dicygsMerged = new Dictionary<Guid, List<IndexatorPattern>>();
            foreach (KeyValuePair<Guid, List<IndexatorPattern>> kvı in dicygs)
            {
                // Only channels with more than three patterns are clustered. The code treats the
                // values ClusterIndexes puts in mergedListast as positions in that channel's
                // pattern list, so six patterns with positions 0 and 4 returned become two.
                // ElementAtOrDefault gives null for a position outside the list.
                if(kvı.Value.Count > 3)
                {
                    List<int> mergedListast = new List<int>();
                    MotionIndexSelector.ClusterIndexes(kvı.Value.Select(z => (MotionObjectIndex)z.GetDeserializedIndex()).ToList(), 2, mergedListast, 1);
                    // If clustering yields no positions, control falls through and the channel
                    // keeps its full list.
                    if (mergedListast.Count > 0)
                    {
                        List<IndexatorPattern> patterns = mergedListast.Select(b => kvı.Value.ElementAtOrDefault(b)).ToList();
                        dicygsMerged.Add(kvı.Key, patterns);
                        continue;
                    }
                }
                dicygsMerged.Add(kvı.Key, kvı.Value);               
            }

            //создаем отдельный поиск для каждого канала из параметра
            //каждый такой поиск будет отдавать свои уникальные результаты на каждый канал отдельно
            _channelSearchParams = new List<InteractiveSearchParams>(_iterationCount);
            foreach (InteractiveSearchChannelParams channelParam in rs.ChannelParams)
            {
                // Each copy keeps the request's other settings but holds exactly one channel, an
                // Unknown search condition and a rebuilt pattern list.
                InteractiveSearchParams newSPs = new InteractiveSearchParams(rs);
                newSPs.ChannelParams.Clear();
                newSPs.ChannelParams.Add(channelParam);
                newSPs.IndexatorParams.SearchCondition = SearchPatternCondition.Unknown;
                newSPs.IndexatorParams.ObjectPatterns.Clear();
                if (dicygsMerged.ContainsKey(channelParam.Channel))
                    newSPs.IndexatorParams.ObjectPatterns.AddRange(dicygsMerged[channelParam.Channel]);
                else
                {
                    // A channel without its own patterns searches with all channels' merged
                    // patterns, so with channels A (2 patterns) and B (none), B's search gets A's
                    // 2 patterns.
                    newSPs.IndexatorParams.ObjectPatterns.AddRange(dicygsMerged.Values.SelectMany(p => p));
                }
                _channelSearchParams.Add(newSPs);
            }
            // This starts the first channel's workers. With no channel params the list is empty,
            // and reading element 0 throws ArgumentOutOfRangeException.
            SetNextInteractiveSearchChannelParams(request);
        }
        protected override void _PrepareDataForSending(CrossCameraTrackingProcessStepRequest request)
        {
            try
            {
                // The flag is set before the result is acted on, so the archive check runs only on
                // the first call, whatever it finds.
                if (!_archiveChecked)
                {
                    bool bhm = ChechArchivePresent();
                    _archiveChecked = true;
                    if (!bhm)
                    {
                        FinishWithNoArchive();
                        return;
                    }
                }

                // In the collection phase, until the cross-camera worker reports ThatsAllObjects,
                // each call moves at most one search result into it and queues one keep-alive,
                // whether or not GetNext returned a result.
                if (!_groupTrackingSearchWorker.ThatsAllObjects)
                {
                    ArchiveFramePartResult receivedResult = _searchWorker.GetNext(5000);

                    if (receivedResult != null)
                    {
                        _groupTrackingSearchWorker.AddNewArchiveFramePartResult(receivedResult);
                    }

                    _queue.Enqueue(new KeepAliveEvent());
                    return;
                }
                // In the delivery phase, results come from the cross-camera worker. A finished
                // search state ends the current channel's iteration and goes to
                // IterationFinishResultHandling instead of being sent as a frame part.
                ArchiveFramePartResult c = _groupTrackingSearchWorker.GetNext(5000);
                if (c == null)
                {
                    _queue.Enqueue(new KeepAliveEvent());
                    return;
                }

                if (c.SearchState.SearchFinished)
                {
                    IterationFinishResultHandling(c, request);
                }
                else
                {
                    ResultHandling(c);
                }

                return;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the failing call queues nothing
                // more.
                ErrorLogger.LogException(ex, "Ошибка при обработке данных для межкамерного трекинга.");
            }
        }

        #region Archive checking

        private void FinishWithNoArchive()
        {
            ArchiveFramePartResultStatus status = ArchiveFramePartResultStatus.Empty;
            status.NoArchive = true; //при запуске поиска не был найден архив
            _queue.Enqueue(status);
            // Once the queued status has been taken from the queue, _WorkDone becomes true.
            _isWorkFinished = true;
        }

        private bool ChechArchivePresent()
        {
            ArchiveServerInfo archInfo;
            // If archive server info can't be read, the request is treated as having no archive.
            if (!ArchiveServices.GetInstance().TryGetArchiveServerInfoFromBase(true, ArchiveChannelType.All, out archInfo))
            {
                return false; //данные об архивах не получены
            }

            bool bres = false;
            // The result is true if any channel's requested interval overlaps its archived frames.
            // Channels absent from the archive info are ignored.
            foreach (InteractiveSearchParams searchParam in _channelSearchParams)
            {
                if (searchParam == null || searchParam.ChannelParams == null || searchParam.ChannelParams.Count == 0)
                    continue;

                //определяем первый кадр в канале отличный от пустого
                foreach (InteractiveSearchChannelParams channelSearchParam in searchParam.ChannelParams)
                {
                    ArchiveChannelInfo cinfo = archInfo.ChannelsInfo.Find(b => b.Id == channelSearchParam.Channel);

                    if (cinfo != null)
                    {
                        DateTime ist = channelSearchParam.FromTime;
                        DateTime ien = channelSearchParam.ToTime;

                        if (ChanelArchivePresent(cinfo, ist, ien))
                        {
                            bres = true;
                        }
                    }
                }
            }

            return bres;
        }

        private bool ChanelArchivePresent(ArchiveChannelInfo chInfo, DateTime fromTime, DateTime toTime)
        {
            // A channel lacking a first or last frame time counts as having no archive.
            if (!chInfo.FirstFrameTime.HasValue || !chInfo.LastFrameTime.HasValue)
                return false;

            // This is an inclusive overlap test. With frames from 10:00 to 12:00, a request for
            // 11:30–13:00 passes, 12:00–13:00 passes on the boundary, and 12:01–13:00 fails
            // because it starts after the last frame.
            if (fromTime > chInfo.LastFrameTime.Value || toTime < chInfo.FirstFrameTime.Value)
                return false;

            return true;
        }

        #endregion
        protected override bool _WorkDone
        {
            // Work counts as done only when it is finished and every queued item has been taken,
            // so a no-archive status is still delivered.
            get { return _isWorkFinished && _queue.Count == 0; }
        }

        /// <summary>
        /// The method is virtual so a derived class can supply other workers, and each call builds
        /// a new cross-camera worker for the channel.
        /// </summary>
        protected virtual void InitSearchWorkers(InteractiveSearchParams searchParams, CrossCameraTrackingProcessStepRequest request)
        {
            _searchWorker = new InteractiveSearchWorker(_analyseSystemFabric,
                                                         ArchiveServiceLocator.GetInstance(), searchParams, request.ArchiveType);
            _groupTrackingSearchWorker = new CrossCameraTrackingSearchWorker();
        }
        private void ResultHandling(ArchiveFramePartResult res)
        {
            // The state is queued before its frame part, so the reader receives each pair in that
            // order.
            _queue.Enqueue(res.SearchState);
            _queue.Enqueue(res.FramePart);
            _foundCnt++;
        }
        private void SetNextInteractiveSearchChannelParams(CrossCameraTrackingProcessStepRequest request)
        {
            // The counter is incremented before indexing, so the first call reads element 0.
            // Calling this when _currentIteration already equals _iterationCount reads past the
            // list end and throws. The previous channel's workers are stopped before the new ones
            // are made.
            _currentIteration++;
            InteractiveSearchParams ss = _channelSearchParams[_currentIteration - 1];
            DisposeSearchWorkers();
            InitSearchWorkers(ss, request);
        }


        protected override void _Release()
        {
            _queue = null;
            DisposeSearchWorkers();
            _channelSearchParams.Clear();            
        }
        private void DisposeSearchWorkers()
        {
            // The interactive search worker is only flagged Terminated and dropped, while the
            // cross-camera worker is also disposed. Nulling both makes a repeated call do nothing.
            if (_searchWorker != null)
            {
                _searchWorker.Terminated = true;
                _searchWorker = null;
            }
            if (_groupTrackingSearchWorker != null)
            {
                _groupTrackingSearchWorker.Terminated = true;
                _groupTrackingSearchWorker.Dispose();
                _groupTrackingSearchWorker = null;
            }
            
        }

        readonly GroupTrackingRequestValidator _requestValidator;
        protected override Exception _ValidateRequestSafe(CrossCameraTrackingProcessStepRequest request)
        {
            // This hands the request and the client data to the validator and returns its result.
            return _requestValidator.ValidateGroupTrackingProcessStepRequest(request, ClientData);
        }

        private readonly AnalyseSystemFactory _analyseSystemFabric;

        private InteractiveSearchWorker _searchWorker;
        private CrossCameraTrackingSearchWorker _groupTrackingSearchWorker;


        private DataQueue<Object> _queue;

        /// <summary>
        /// Set by the one-time archive check in _PrepareDataForSending.
        /// </summary>
        private bool _archiveChecked;
        /// <summary>
        /// Set by FinishWithNoArchive, and together with an empty queue it makes _WorkDone true.
        /// </summary>
        private bool _isWorkFinished;
        private int _foundCnt;
        /// <summary>
        /// The number of channel params, one search iteration each.
        /// </summary>
        private int _iterationCount;
        /// <summary>
        /// How many channel searches have started, counted from 1.
        /// </summary>
        private int _currentIteration;
        /// <summary>
        /// One single-channel set of search params per request channel, in request order.
        /// </summary>
        private List<InteractiveSearchParams> _channelSearchParams;
    }
}
