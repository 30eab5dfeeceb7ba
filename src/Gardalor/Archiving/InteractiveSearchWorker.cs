/*
 * Runs an interactive archive search for frames or video objects and feeds the results into a
 * buffered queue of packs. Each pass gets batch limits from a limits controller and queries the
 * archive. Each query's links go to ProcessFindedLinks, which moves each channel's resume point
 * and optionally filters the links by index similarity. Surviving links are queued one by one. The
 * pass ends when enough objects are found, when the controller reports completion, on termination,
 * or on error, and a closing pack marks the end. Keep-alive packs are queued at least every 300 ms
 * while the search runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor;
using Gardalor.Search;
using Gardalor.Archiving;
using Gardalor.NewArchive;

namespace Gardalor.Archiving
{
    public class InteractiveSearchWorker : BufferHelper<FramePartPack>
    {
        private readonly AnalyseSystemFabric _analyseSystemFabric;
        private readonly Archive _archive;
        private readonly List<Guid> _channels;
        private readonly InteractiveSearchParams _searchParams;
        private readonly ArchiveTypes _archiveType;
        private DateTime _prevSendedMessageTime;
        private int _objectCountToFound;
        /// <summary>
        /// Counts links queued in the current EnqueueNext call; once it reaches
        /// _objectCountToFound, the search stops.
        /// </summary>
        private int _objectCountFoundAlready;
        /// <summary>
        /// Timestamp of the last link returned by a query, starting at the search's fromTime; every
        /// queued pack carries it so the consumer knows how far the search got.
        /// </summary>
        private DateTime _lastSearchTime;
        /// <summary>
        /// Minimum gap, 300 ms, between keep-alive packs; queued links also reset the timer.
        /// </summary>
        private static readonly TimeSpan MessageSendKeepAliveDeltaTime = new TimeSpan(0, 0, 0, 0, 300);

        public InteractiveSearchWorker(AnalyseSystemFabric analyseSystemFabric, Archive archive,
                                       InteractiveSearchParams searchParams, ArchiveTypes archiveType)
            : base(Guid.Empty, KeepCount, 8192)
        {
            if (analyseSystemFabric == null)
                throw new ArgumentNullException("analyseSystemFabric");
            if (archive == null)
                throw new ArgumentNullException("archive");
            if (searchParams == null)
                throw new ArgumentNullException("searchParams");

            _analyseSystemFabric = analyseSystemFabric;
            _archive = archive;
            _channels = new List<Guid>(searchParams.ChannelParams.Count);
            foreach (var param in searchParams.ChannelParams)
                _channels.Add(param.Channel);
            _searchParams = searchParams;
            _archiveType = archiveType;
            // MinValue makes the first keep-alive check succeed at once.
            _prevSendedMessageTime = DateTime.MinValue;
            _lastSearchTime = searchParams.fromTime;
        }

        private const int KeepCount = 10;

        protected override int EnqueueNext()
        {
            try
            {
                List<FramePartLink> links = null;
                // Raises the target count by 20% in the shared params; for example, 5 becomes 6.
                // The raised value is also the count at which the search ends.
                _searchParams.objectsNum = (int)Math.Round(_searchParams.objectsNum * 1.2);
                _objectCountToFound = _searchParams.objectsNum;
                _objectCountFoundAlready = 0;

                var searchLimits = new InteractiveSearchLimitsController(_searchParams);

                bool stopSearching = false;
                // Indexes are prepared once before the loop, so each query and each filter pass
                // reuses them.
                if (IndexatorEnabled(_searchParams))
                    PrepareIndexatorParamsForSearch(_searchParams.IndexatorParams, 
                        _channels, 
                        _analyseSystemFabric.GetIndexSearchProvider(), 
                        _analyseSystemFabric.GetAverageIndexBuilder());
                while (!stopSearching)
                {
                    // Each query's batch size, and its time quantum when acceleration is on, comes
                    // from the limits controller, which the found and not-found calls below
                    // adjust.
                    _searchParams.objectsNum = searchLimits.GetObjectsNum();
                    if (_searchParams.UseAcceleration)
                        _searchParams.IndexatorParams.QueryTimeQuantum = searchLimits.GetQueryTimeQuantum();

                    int findedReadedFrames = 0;
                    if (_searchParams.FramePartType == FramePartType.Frame)
                        findedReadedFrames = _archive.FindFrames(_channels, _searchParams, _archiveType, ref links);
                    else if (_searchParams.FramePartType == FramePartType.VideoObject)
                        findedReadedFrames = _archive.FindVideoObjects(_channels, _searchParams, _archiveType, ref links);
                    
                    // A null result means no query ran, for example when FramePartType is neither
                    // Frame nor VideoObject, so the search ends as incomplete.
                    if (links == null)
                    {
                        dataQueue.Enqueue(new FramePartPack(null, _lastSearchTime, true)); //incompleted search
                        return -1;
                    }
                    // Completion is judged on the raw count returned by the archive, before index
                    // filtering.
                    stopSearching = searchLimits.IsSearchCompleted(findedReadedFrames);

                    if (ProcessFindedLinks(ref links))
                        return -1;
                    // Links is the filtered list here, so a batch whose links were all rejected by
                    // the indexator also counts as nothing found.
                    if (links.Count == 0) //Значит больше не было объектов(увеличивать запросы нет смысла)
                        searchLimits.OnNothingFound();
                    else
                        searchLimits.OnSomethingFound();

                    if (Terminated) //если этот FW выгружается, поиск прерван
                    {
                        dataQueue.Enqueue(new FramePartPack(null, _lastSearchTime, true)); //incompleted search
                        return -1;
                    }
                    if (DateTime.Now > _prevSendedMessageTime + MessageSendKeepAliveDeltaTime)
                    {
                        dataQueue.Enqueue(new FramePartPack(null, _lastSearchTime, false)); //keep alive message
                        _prevSendedMessageTime = DateTime.Now;
                    }
                }
                // Closing pack for a normal end; every exit path queues one pack flagged true, and
                // every path returns -1.
                dataQueue.Enqueue(new FramePartPack(null, _lastSearchTime, true));
                return -1;
            }
            catch (Exception ex)
            {
                dataQueue.Enqueue(new FramePartPack(null, _lastSearchTime, true)); //incompleted search
                ErrorLogger.LogException(ex, "");
                return -1;
            }
        }

        /// <summary>
        /// Returns true once the target count is reached, after queuing a closing pack; the caller
        /// then stops. Resume points and _lastSearchTime come from the unfiltered links, so the
        /// next query starts after objects the indexator rejected too.
        /// </summary>
        private bool ProcessFindedLinks(ref List<FramePartLink> links)
        {
            foreach (var link in links) { RememberLastLink(link, _searchParams.ChannelParams); }
            if (links.Count > 0)
                _lastSearchTime = links[links.Count - 1].timestmp;
            if (IndexatorEnabled(_searchParams))
                links = FilterLinksByIndexator(links, _searchParams.IndexatorParams);
            for (int i = 0; i < links.Count; i++)
            {
                var link = links[i];
                _objectCountFoundAlready++;
                dataQueue.Enqueue(new FramePartPack(link, _lastSearchTime, false));
                if (_objectCountFoundAlready >= _objectCountToFound) //найдено достаточное количество кадров
                {
                    dataQueue.Enqueue(new FramePartPack(null, _lastSearchTime, true));
                    return true;
                }
                _prevSendedMessageTime = DateTime.Now;
            }
            return false;
        }

        /// <summary>
        /// Replaces the first channel entry matching the link's source with one that resumes from
        /// the link's time and object id and keeps its ToTime. When called for every link in order,
        /// the last link of each channel wins. Links from unknown channels change nothing.
        /// </summary>
        private static void RememberLastLink(FramePartLink lastLink, List<InteractiveSearchChannelParams> channelSearchParams)
        {
            for (int i = 0; i < channelSearchParams.Count; i++)
            {
                if (channelSearchParams[i].Channel == lastLink.srcid)
                {
                    channelSearchParams[i] = new InteractiveSearchChannelParams()
                    {
                        Channel = lastLink.srcid,
                        FromTime = lastLink.timestmp,
                        ToTime = channelSearchParams[i].ToTime,
                        StartObject = lastLink.id
                    };
                    break;
                }
            }
        }

        public static void PrepareIndexatorParamsForSearch(IndexatorSearchParams indexatorParams,
                                                           List<Guid> channels, ArchivistIndexSearchProvider indexSearchProvider, 
                                                           AverageIndexBuilder averageIndexBuilder)
        {
            // Pattern indexes are built only when none were deserialized; the threshold default is
            // applied only in that case too.
            if(indexatorParams.DeserializedPatternIndexes == null)
            {
                if(indexatorParams.SearchCondition == SearchPatternCondition.InequalityFullWide) //использование индексов сжатой картинки
                    indexatorParams.ConstructAverageIndexes(averageIndexBuilder);
                else
                    indexatorParams.ConstructPatternIndexes();
                // A threshold near zero counts as unset; for example, 0.005 is replaced by
                // SashIndex.DefaultThreshold, while 0.02 is kept.
                if (Math.Abs(indexatorParams.Threshold) < 0.01)
                    indexatorParams.Threshold = SashIndex.DefaultThreshold;
            }
            // Sash search indexes are built once and reused by later calls.
            if (indexatorParams.UseSashAcceleration && indexatorParams.SearchIndexes == null)
            {
                var gtor = new SashIndexesCreator(indexSearchProvider);
                indexatorParams.SearchIndexes = gtor.CreateSearchIndexes(indexatorParams, channels);
            }
        }

        private static bool IndexatorEnabled(InteractiveSearchParams searchParams)
        {
            return searchParams.IndexatorParams != null;
        }


        /// <summary>
        /// Keeps links, in their original order, whose global index is found and matches the
        /// pattern closely enough; each kept link gets its average color distance. Links with no
        /// stored index are dropped.
        /// </summary>
        public static List<FramePartLink> FilterLinksByIndexator(List<FramePartLink> links, IndexatorSearchParams indxPar)
        {
            var linksNew = new List<FramePartLink>(links.Count);
            foreach (var link in links)
            {
                var testedIndex = GlobalIndexator.GetInstance().GetIndex(link.index);
                if (testedIndex != null)
                {
                    var avgDist = 0d;
                    if (CheckRightObjectIfFiltering(testedIndex, indxPar, ref avgDist))
                    {
                         link.ColorDistance = avgDist;
                        linksNew.Add(link);
                    }
                }
            }
            return linksNew;
        }

        private static bool CheckRightObjectIfFiltering(MIndex testedIndex, IndexatorSearchParams indxPar, ref double avgDist)
        {
            // Accepts when the matching index count reaches the required count; for example, with
            // 3 required, 3 matches pass and 2 fail. avgDist is passed by reference to the match
            // count call.
            int necssSameInd = indxPar.GetSimilarCountToAcceptForIndexator();
            int coinsideIndexesCount = testedIndex.CountCoincidingIndexes(indxPar, ref avgDist);
            if (coinsideIndexesCount >= necssSameInd)
                return true;
            return false;
        }
    }
}
