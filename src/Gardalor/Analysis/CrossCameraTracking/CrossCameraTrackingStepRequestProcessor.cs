/*
 * Streams cross-camera tracking search results to a client one channel at a time. _Initialize
 * groups the request's object patterns by channel, reduces groups of more than three patterns
 * through IndexSelector, builds one search parameter set per channel, and starts workers for the
 * first one. Each _PrepareDataForSending call first checks, once, that some channel has archive
 * within its time range. It then either feeds the next interactive search result into the tracking
 * worker or, once that worker has all objects, forwards its results to the queue, adding
 * keep-alive events when nothing is ready. _WorkDone turns true only after the work is flagged
 * finished and the queue is drained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis.Bricks;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;

namespace Gardalor.Analysis.CrossCameraTracking
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    public partial class CrossCameraTrackingStepRequestProcessor :
        StreamedRequestProcessor<CrossCameraTrackingProcessStepRequest, object>
    {
        private readonly IRequestValidator _requestValidator;

        protected readonly AnalyseFabric AnalyseSystemFabric;
        protected InteractiveSearchWorker SearchWorker;
        protected CrossCameraTrackingSearchWorker GroupTrackingSearchWorker;

        private DataQueue<object> _queue;
        private bool _archiveChecked;
        private bool _isWorkFinished;
        private int _foundCnt;
        private int _iterationCount; //кол-во итераций алгоритма поиска - сколько каналов, столько итераций
        private int _currentIteration;
        private List<InteractiveSearchParams> _channelSearchParams; //Список параметров поиска для канала во всем массиве каналов 

        public CrossCameraTrackingStepRequestProcessor(IRequestValidator requestValidator, AnalyseFabric analyseSystemFabric)
        {
            if (analyseSystemFabric == null)
                throw new ArgumentNullException("analyseSystemFabric");

            AnalyseSystemFabric = analyseSystemFabric;

            _requestValidator = requestValidator;
            // Unlike the start processor, this queue holds up to 512 items, because each found
            // result adds two entries and a keep-alive can be added on every step.
            _queue = new DataQueue<object>(512, false, false);
            queueReader = _queue;
            MaxSentObjects = 5;

            // With _archiveChecked false, the first _PrepareDataForSending call runs the
            // archive-presence check, and no later call repeats it.
            _archiveChecked = false;
        }

        public override string ToString()
        {
            return "CrossCameraTrackingStepRequestProcessor";
        }

        protected override void _Initialize(CrossCameraTrackingProcessStepRequest request)
        {
            var searchParams = request.SearchParams;

            // There is one iteration per channel; _currentIteration starts at zero and is
            // incremented by SetNextInteractiveSearchChannelParams before each parameter set is
            // taken.
            _iterationCount = searchParams.ChannelParams.Count;
            _currentIteration = 0;
            //Группировка паттернов объектов Дерева поиска по видеоканалу
            var indexatorPatternsDict = new Dictionary<Guid, List<IndexatorPattern>>();
            // Patterns are bucketed by ChannelId. With no patterns the dictionary stays empty, so
            // every channel later takes the else branch and gets an empty pattern list.
            if (searchParams.IndexatorParams.ObjectPatterns != null)
            {
                foreach (var pattern in searchParams.IndexatorParams.ObjectPatterns)
                {
                    if (indexatorPatternsDict.ContainsKey(pattern.ChannelId))
                        indexatorPatternsDict[pattern.ChannelId].Add(pattern);
                    else
                        indexatorPatternsDict.Add(pattern.ChannelId, new List<IndexatorPattern> { pattern });
                }
            }

            var indexatorPatternsDictMin = new Dictionary<Guid, List<IndexatorPattern>>();
            foreach (var dictkey in indexatorPatternsDict)
            {
                var tmpPattlist = dictkey.Value;

                // Only channels with more than three patterns are reduced. BuildMatrixFromPatterns
                // fills bestPatIndx with chosen indices, which are mapped back to patterns, and
                // ElementAtOrDefault gives the default value for an index outside the list. If no
                // index is chosen, execution falls through and the full list is kept.
                if (tmpPattlist.Count > 3)
                {
                    var bestPatIndx = new List<int>();

                    IndexSelector.BuildMatrixFromPatterns(
                        tmpPattlist.Select(z => z.GetDeserializedIndex()).ToList(),
                        2,
                        bestPatIndx,
                        1
                    );

                    if (bestPatIndx.Count != 0)
                    {
                        var newpatlist = bestPatIndx
                                .Select(a => tmpPattlist.ElementAtOrDefault(a))
                                .ToList();

                        indexatorPatternsDictMin.Add(dictkey.Key, newpatlist);
                        continue;
                    }
                }
                indexatorPatternsDictMin.Add(dictkey.Key, tmpPattlist); // если количество паттернов не больше трех, берем все 
            }

            _channelSearchParams = new List<InteractiveSearchParams>(_iterationCount);
            /* Заполняем список параметров Поиска по сформированному списку каналов. Для каждого канала формируется 
             * отдельный параметр поиска */
            foreach (var iscChannel in searchParams.ChannelParams)
            {
                // Each parameter set is constructed from the request's search params, then
                // narrowed to this one channel with its pattern list emptied, ready to be refilled
                // below.
                var iscParam = new InteractiveSearchParams(searchParams);
                iscParam.ChannelParams.Clear();
                iscParam.ChannelParams.Add(iscChannel);
                iscParam.IndexatorParams.SearchCondition = SearchPatternCondition.Impression; //ищем по любому сходству
                iscParam.IndexatorParams.ObjectPatterns.Clear();

                // A channel that owns patterns searches with Constants.GroupTrackingSearchLevel
                // and only its own patterns, while any other channel gets threshold 0.16 and the
                // patterns of all channels combined. For example, with patterns on channels A and
                // B, A uses A's, B uses B's, and channel C uses both sets.
                if (indexatorPatternsDictMin.ContainsKey(iscChannel.Channel))
                {
                    iscParam.IndexatorParams.Threshold = Constants.GroupTrackingSearchLevel; //для конкретного канала порог - заданный для группового трекинга
                    //берем только те паттерны, которые относятся к данному каналу
                    iscParam.IndexatorParams.ObjectPatterns.AddRange(indexatorPatternsDictMin[iscChannel.Channel]);
                }
                else
                {
                    //для остальных каналов порог - 0,16
                    iscParam.IndexatorParams.Threshold = 0.16;
                    //добавляем все паттерны 
                    iscParam.IndexatorParams.ObjectPatterns.AddRange(indexatorPatternsDictMin.Values.SelectMany(p => p));
                }
                _channelSearchParams.Add(iscParam);
            }

            // This starts workers for the first channel; it requires ChannelParams to contain at
            // least one entry, since the first element of _channelSearchParams is read.
            SetNextInteractiveSearchChannelParams(request);
        }

        protected override void _PrepareDataForSending(CrossCameraTrackingProcessStepRequest request)
        {
            try
            {
                // If no channel has archive covering its interval, an end status marked NoArchive
                // is queued and the work ends without any search.
                if (!_archiveChecked)
                {
                    bool foundArchiveChanel = ChechArchivePresent();

                    _archiveChecked = true;
                    if (!foundArchiveChanel)
                    {
                        FinishWithNoArchive();
                        return;
                    }
                }
                
                // обработка результатов поиска 
                if (!GroupTrackingSearchWorker.ThatsAllObjects)
                {
                    var archiveFramePartResult = SearchWorker.GetNext(5000);

                    if (archiveFramePartResult != null)
                        GroupTrackingSearchWorker.AddNewArchiveFramePartResult(archiveFramePartResult);

                    _queue.Enqueue(new KeepAliveEvent());
                }
                else
                {
                    // After all objects are in, each call yields one of three outcomes: a
                    // keep-alive when no result is ready, iteration-end handling when the archive
                    // object's SearchFinished is set, or a found object passed on by
                    // ResultHandling.
                    var archiveFramePartResult = GroupTrackingSearchWorker.GetNext(5000);
                    if (archiveFramePartResult == null)
                        _queue.Enqueue(new KeepAliveEvent());
                    else if (archiveFramePartResult.ArchiveObject.SearchFinished)
                        IterationFinishResultHandling(archiveFramePartResult, request);
                    else
                        ResultHandling(archiveFramePartResult);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and end the stream by setting _isWorkFinished.
                ErrorLogger.ProcessException(ex, "Ошибка при обработке данных для межкамерного трекинга.");
                _isWorkFinished = true;
            }
        }

        /// <summary>
        /// Завершает обработку, когда ни одного подходящего архива не найдено.
        /// </summary>
        private void FinishWithNoArchive()
        {
            ArchiveFramePartResultStatus endSign = ArchiveFramePartResultStatus.Empty;
            // The status starts from ArchiveFramePartResultStatus.Empty with NoArchive set, and it
            // is queued as the last item before work is flagged finished.
            endSign.NoArchive = true;
            _queue.Enqueue(endSign);
            _isWorkFinished = true;
        }

        /// <summary>
        /// Проверяет, есть ли доступные архивы. Проверяет наличие архивов на всех видеонаблюдателях.
        /// </summary>
        /// <returns>Истина, если архив найден, ложь, если не найден.</returns>
        private bool ChechArchivePresent()
        {
            //проверим наличие архивов
            ArchiveServerInfo serverInfo;
            // If the archive info cannot be obtained, the result is false, which leads to the
            // NoArchive finish. Otherwise every channel of every parameter set is checked against
            // the server's channel list. Channels unknown to the server are skipped, and one
            // covered channel is enough for true.
            if (ArchiveServiceLocator.GetInstance().GetArchiveInfo(true, ArchiveChannelType.MediaChannel, out serverInfo))
            {
                bool foundArchive = false;
                
                foreach (var channelSrchParam in _channelSearchParams)
                {
                    if ((channelSrchParam == null) || (channelSrchParam.ChannelParams == null) ||
                        (channelSrchParam.ChannelParams.Count == 0))
                        continue;
                    foreach (var channelParams in channelSrchParam.ChannelParams)
                    {
                        var chInfo =
                            serverInfo.ChannelsInfo.Find(a => a.Id == channelParams.Channel);
                        if (chInfo == null) continue;
                        var fromTime = channelParams.FromTime;
                        var toTime = channelParams.ToTime;
                        if (ChanelArchivePresent(chInfo, fromTime, toTime))
                            foundArchive = true;
                    }
                }

                return foundArchive;
            }
            return false;
        }

        /// <summary>
        /// Проверяет наличие архива на видеонаблюдателе.
        /// </summary>
        /// <param name="chInfo">Данные по каналу архива, полученные с ВН.</param>
        /// <param name="fromTime">Время начала поиска.</param>
        /// <param name="toTime">Время окончания поиска.</param>
        /// <returns>Истина, если архив есть, ложь, если его нет.</returns>
        private bool ChanelArchivePresent(ArchiveChannelInfo chInfo, DateTime fromTime, DateTime toTime)
        {
            if ((chInfo.FirstFrameTime == null) || (chInfo.LastFrameTime == null))
                return false;
            // Archive counts as present when the requested interval overlaps the stored one, with
            // boundaries included. For example, stored 10:00–12:00 with a request of 12:00–13:00
            // counts, but a request of 12:01–13:00 does not. A missing first or last frame time
            // means no archive.
            if ((fromTime > chInfo.LastFrameTime.Value) || (toTime < chInfo.FirstFrameTime.Value))
                return false;
            return true;
        }

        protected override bool _WorkDone
        {
            // Finished work alone is not enough: queued items must be sent first, so the NoArchive
            // status or the last results still reach the client.
            get { return _isWorkFinished && _queue.Count == 0; }
        }

        /// <summary>
        /// Инициализирует объекты обработки видеопоследовательности, обработки результатов
        /// обработки видеопоследовательности и объект получения результатов обработки.
        /// </summary>
        /// <param name="searchParams">Параметры поиска для данной ВП.</param>
        /// <param name="request">Запрос от аналитического процесса.</param>
        protected virtual void InitSearchWorkers(InteractiveSearchParams searchParams,
            CrossCameraTrackingProcessStepRequest request)
        {
            // The method is virtual so a derived class can supply other workers. The search worker
            // reads from the archive service with the current channel's parameters, and a new
            // tracking worker collects its results.
            SearchWorker = new InteractiveSearchWorker(AnalyseSystemFabric,
                ArchiveServiceLocator.GetInstance(), searchParams, request.ArchiveType);

            GroupTrackingSearchWorker = new CrossCameraTrackingSearchWorker();
        }

        private void ResultHandling(ArchiveFramePartResult res)
        {
            _queue.Enqueue(res.ArchiveObject);
            _queue.Enqueue(res.ArchiveFramePart);
            // _foundCnt counts forwarded results, and each result adds two queue items, the object
            // first and then its frame part.
            _foundCnt++;
        }

        /// <summary>
        /// Подготавливает поиск на следующем видеоканале.
        /// </summary>
        /// <param name="request">Запрос на проведение межкамерного трекинга.</param>
        private void SetNextInteractiveSearchChannelParams(CrossCameraTrackingProcessStepRequest request)
        {
            // The counter is incremented before indexing, so iteration 1 uses entry 0. Previous
            // workers are terminated before new ones are created, so at most one pair exists at a
            // time.
            _currentIteration++;
            var newParams = _channelSearchParams[(_currentIteration - 1)];
            DisposeSearchWorkers();

            InitSearchWorkers(newParams, request);
        }

        protected override void _Release()
        {
            // The queue reference is dropped first, then the workers are terminated and the
            // parameter list is cleared.
            _queue = null;
            DisposeSearchWorkers();
            _channelSearchParams.Clear();
        }

        private void DisposeSearchWorkers()
        {
            if (SearchWorker != null)
            {
                // The search worker is only flagged Terminated, while the tracking worker is also
                // disposed. Both fields are set to null, so a repeated call skips them.
                SearchWorker.Terminated = true;
                SearchWorker = null;
            }
            if (GroupTrackingSearchWorker != null)
            {
                GroupTrackingSearchWorker.Terminated = true;
                GroupTrackingSearchWorker.Dispose();
                GroupTrackingSearchWorker = null;
            }
        }

        protected override Exception _ValidateRequestSafe(CrossCameraTrackingProcessStepRequest request)
        {
            return _requestValidator.ValidateGroupTrackingProcessStepRequest(request, ClientData);
        }
    }
}
