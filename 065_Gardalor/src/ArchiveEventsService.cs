/*
 * Answers archive event queries by sending them to the configured servers and merging what comes
 * back, and also fetches single decoded video frames. Unified-log searches group the selected
 * channels by the server each is bound to, run one long-running task per server, and fold each
 * server's answer into one shared result under a one-slot semaphore. Special-event searches visit
 * servers one after another. For each server a live-log request is sent, and a persistent-log
 * request is added only when the archive info lists that type. The volatile stop flag set by
 * Dispose makes loops and requests skip further work, and both searches end by passing the merged
 * result through the merger's CorrectResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Network;
using Gardalor.ClientServer;


/// <summary>
/// Disposal releases nothing here: it only raises the stop flag that the search and frame paths
/// check before doing work.
/// </summary>
internal class ArchiveEventsService : IService, IArchiveEventsReader, IDisposable
{
    readonly IArchiveInfoService _archiveInfoService;
    readonly IFrameDecodingService _frameDecodingService;
    readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
    readonly Gardalor.Config.IChannelsConfigReader _channelsConfigReader;
    readonly Gardalor.Config.IMultiServerConfigReader _multiServerConfigReader;
    readonly IGeneralConfigParamsReader _generalConfigParams;
    readonly ICloudUserConnectionInfoProvider _cloudUserConnectionInformationProvider;
    readonly EventDescriptionCatalog _eventsServerDescriptionCacheService;
    /// <summary>
    /// Volatile so a value written by Dispose on one thread is seen by server tasks running on
    /// others; nothing in this class sets it back to false.
    /// </summary>
    volatile bool _isStopRequested = false;
    /// <summary>
    /// Initial count 1 makes this a mutual-exclusion lock around the read, merge and assign-back of
    /// the shared unified-log result, because several server tasks can finish at the same moment.
    /// </summary>
    readonly SemaphoreSlim _mergedEventsSemaphore = new SemaphoreSlim(1);
    /// <summary>
    /// Created here rather than passed in; the same merger combines unified-log and special-event
    /// results and applies the final CorrectResult step to both.
    /// </summary>
    readonly IFindResultsMerger _archiveEventsSearchMergeService = new FindResultsMerger();

    /// <summary>
    /// Only the first five dependencies are checked for null; the general config reader and the
    /// cloud connection provider are stored as given.
    /// </summary>
    public ArchiveEventsService(IArchiveInfoService archiveInfoService, IFrameDecodingService frameDecodingService, IArchiveFramesReceiverFabric archiveFramesReceiverFabric, Gardalor.Config.IChannelsConfigReader channelsConfigReader, Gardalor.Config.IMultiServerConfigReader multiServerConfigReader, IGeneralConfigParamsReader generalConfigParams, ICloudUserConnectionInfoProvider cloudUserConnectionInformationProvider)
    {
        if (archiveInfoService == null)
        {
            throw new ArgumentNullException("archiveInfoService");
        }

        if (frameDecodingService == null)
        {
            throw new ArgumentNullException("frameDecodingService");
        }

        if (archiveFramesReceiverFabric == null)
        {
            throw new ArgumentNullException("archiveFramesReceiverFabric");
        }

        if (channelsConfigReader == null)
        {
            throw new ArgumentNullException("channelsConfigReader");
        }

        if (multiServerConfigReader == null)
        {
            throw new ArgumentNullException("multiServerConfigReader");
        }

        _archiveInfoService = archiveInfoService;
        _frameDecodingService = frameDecodingService;
        _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
        _channelsConfigReader = channelsConfigReader;
        _multiServerConfigReader = multiServerConfigReader;
        _generalConfigParams = generalConfigParams;
        _cloudUserConnectionInformationProvider = cloudUserConnectionInformationProvider;
        // Built once from the server general config's event descriptions;
        // CheckAndModifySearchParamsForUnifiedLogEvents reads its ServerEventDescriptions to prune
        // event types.
        _eventsServerDescriptionCacheService = new EventDescriptionCatalog(ClientPluginRegistry.GetServerGeneralConfig().EventDescriptions);
    }

    #region IDisposable
    public void Dispose()
    {
        _isStopRequested = true;
    }
    #endregion

    #region IArchiveEventsReader

    /// <summary>
    /// A null or Guid.Empty plugin id means no filter; otherwise a channel is listed only when that
    /// id is among its attached analysts. If the config does not exist the list is empty, and on an
    /// exception the channels added so far are returned after logging.
    /// </summary>
    public List<RawChannelInfo> GetChannels(Guid? filteredPlugin)
    {
        List<RawChannelInfo> result = new List<RawChannelInfo>();
        try
        {
            if (_channelsConfigReader.ConfigExists)
            {
                foreach (SecChannel channel in _channelsConfigReader.SecChannels)
                {
                    if (filteredPlugin != null && filteredPlugin != Guid.Empty)
                    {
                        if (channel.AttachedAnalysts.Contains((Guid)filteredPlugin))
                        {
                            result.Add(new RawChannelInfo(channel.Id, channel.Name, channel.Ip));
                        }
                    }
                    else
                    {
                        result.Add(new RawChannelInfo(channel.Id, channel.Name, channel.Ip));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.ReportException(ex, "");
        }

        return result;
    }

    /// <summary>
    /// Walks every event description in the server general config, applies the GUI-name and
    /// save-mode filters, and turns each survivor into an EventTypeInfo. Any exception is logged
    /// and the partial list is returned.
    /// </summary>
    public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName)
    {
        List<EventTypeInfo> result = new List<EventTypeInfo>();
        try
        {
            if (ClientPluginRegistry.GetServerGeneralConfig().EventDescriptions != null)
            {
                foreach (KeyValuePair<Guid, EventDescription> pair in ClientPluginRegistry.GetServerGeneralConfig().EventDescriptions)
                {
                    if (isOnlyWithGuiName && string.IsNullOrEmpty(pair.Value.GUIName))
                    {
                        continue;
                    }
                    // These two fixed ids are skipped whatever the other filters say.
                    if (pair.Key == new Guid("00000000-0000-0000-0000-000000000001") ||
                        pair.Key == new Guid("00000000-0000-0000-0000-000000000002"))
                    {
                        continue;
                    }

                    // The save mode comes from the compiled default form of the description, not
                    // from a field read directly off it.
                    EventSaveMode saveMode = EventDescriptionCompiler.CompileDefault(pair.Value).SaveMode;
                    bool isCorrespondsUnifiedLogEventsRequirement;
                    
                    // With a null filter, every type is kept except those whose mode is None: that
                    // case falls into this branch and matches neither test. With true, All and
                    // UnifiedLog are kept; with false, OnlyDescribed and All. For example, false
                    // with UnifiedLog is dropped, and null with UnifiedLog is kept.
                    if (onlyUnifiedLogEvents != null || saveMode == EventSaveMode.None)
                    {
                        if (onlyUnifiedLogEvents == true && (saveMode == EventSaveMode.All || saveMode == EventSaveMode.UnifiedLog))
                        {
                            isCorrespondsUnifiedLogEventsRequirement = true;
                        }
                        else if (onlyUnifiedLogEvents == false && (saveMode == EventSaveMode.OnlyDescribed || saveMode == EventSaveMode.All))
                        {
                            isCorrespondsUnifiedLogEventsRequirement = true;
                        }
                        else
                        {
                            isCorrespondsUnifiedLogEventsRequirement = false;
                        }
                    }
                    else
                    {
                        isCorrespondsUnifiedLogEventsRequirement = true;
                    }

                    if (isCorrespondsUnifiedLogEventsRequirement)
                    {
                        var eventDescription = pair.Value;
                        result.Add(
                            new EventTypeInfo(eventDescription.GUID, eventDescription.GUIName,
                                eventDescription.SubClassNames, eventDescription.EventSourceId));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.ReportException(ex, "");
        }

        return result;
    }

    /// <summary>
    /// A non-null value from replaceResultIfCorrect is an already corrected empty answer and ends
    /// the search early. Otherwise one task per known server does its own search and merge. Each
    /// task catches its own errors, so one failing server does not remove the others' events from
    /// the final result.
    /// </summary>
    public async Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams)
    {
        FindUnifiedLogEventsResult replaceResult = replaceResultIfCorrect(searchParams);
        if (replaceResult != null)
        {
            return replaceResult;
        }

        FindUnifiedLogEventsResult resultFromArchive = new FindUnifiedLogEventsResult();
        try
        {
            var channelsFromServers = getChannelsByServersMap(searchParams);
            List<Task> tasks = new List<Task>();
            foreach (var pair in channelsFromServers)
            {
                Guid serverId = pair.Key;
                List<Guid> channelIds = pair.Value;

                // Servers missing from the multi-server config are skipped. The stop flag is
                // checked only while tasks are being scheduled, so tasks that have already started
                // run to the end.
                if (_isStopRequested || _multiServerConfigReader.FindServer(serverId) == null)
                {
                    continue;
                }

                // LongRunning suits these tasks because each one blocks on synchronous network
                // sends and on the semaphore's Wait instead of awaiting.
                Task task = new Task(() =>
                {
                    try
                    {
                        // The parameters may be narrowed per server, but the channel list comes
                        // from the map, so each server is asked only about its own channels.
                        UnifiedLogEventsSearchParams modifiedSearchParams = CheckAndModifySearchParamsForUnifiedLogEvents(serverId, searchParams);
                        FindUnifiedLogEventsResult resultFromOneServer = findEventsForOneServerWithTryCatch(modifiedSearchParams, serverId, channelIds);
                        // Results are merged in the order the tasks finish, not in server order,
                        // and the lock keeps two merges from reading the same old value and losing
                        // one server's events.
                        _mergedEventsSemaphore.Wait();
                        try
                        {
                            resultFromArchive = _archiveEventsSearchMergeService.MergeResults(resultFromArchive, resultFromOneServer);
                        }
                        finally
                        {
                            _mergedEventsSemaphore.Release();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.ReportException(ex, "error while get events from server and merge results");
                    }
                }, TaskCreationOptions.LongRunning);
                task.Start();
                tasks.Add(task);
            }

            // This await does not fault because of server errors, since every task body catches
            // and logs its own exceptions.
            await Task.WhenAll(tasks.ToArray());
        }
        catch (Exception ex)
        {
            ErrorLogger.ReportException(ex, "error while find events from one server FindUnifiedLogEventsAsync");
        }

        // CorrectResult gets the caller's original parameters, including Offset and Limit, after
        // all servers have been merged.
        return _archiveEventsSearchMergeService.CorrectResult(resultFromArchive, searchParams);
    }

    /// <summary>
    /// A null channel selection means every configured server is asked; otherwise only the distinct
    /// servers bound to the selected channels are asked.
    /// </summary>
    public FindSpecialEventsResult FindSpecialEvents(
        SpecialEventsSearchParams searchParams)
    {
        var serversIds = searchParams.SelectedChannels == null
            ? GetAllServerDescriptionIds()
            : GetServersIdFromConfig(searchParams);

        return FindSpecialEvents(searchParams, serversIds);
    }

    /// <summary>
    /// Always asks every configured server, whatever channels are selected; the selection still
    /// travels inside each request's options.
    /// </summary>
    public FindSpecialEventsResult FindSpecialSystemEvents(SpecialEventsSearchParams searchParams)
    {
        var serversIds = GetAllServerDescriptionIds();

        return FindSpecialEvents(searchParams, serversIds);
    }

    /// <summary>
    /// The out values are reset first, so every false return leaves zeros and nulls. Any direction
    /// other than Forward or Backward, including Nearest, maps to a nearest search.
    /// </summary>
    public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format, out byte[] bytes, out DateTime? frameTime, ArchiveFrameSearchDirection dir = ArchiveFrameSearchDirection.Nearest)
    {
        width = 0;
        height = 0;
        stride = 0;
        format = 0;
        bytes = null;
        frameTime = null;

        SearchTypes searchType;
        if (dir == ArchiveFrameSearchDirection.Forward)
        {
            searchType = SearchTypes.Forward;
        }
        else if (dir == ArchiveFrameSearchDirection.Backward)
        {
            searchType = SearchTypes.Backward;
        }
        else
        {
            searchType = SearchTypes.Nearest;
        }

        try
        {
            if (!_isStopRequested)
            {
                User user = new User();
                // When alternative streams are enabled and no user is logged in, the super-user
                // credentials from the general config are used; otherwise the current user is
                // used.
                if (AlternativeStreamSupport.IsEnabled && NetworkProtocolProvider.CurrentUser == null)
                {
                    user.Name = _generalConfigParams.SuperUser;
                    user.PassHash = _generalConfigParams.SuperPass;
                }
                else
                {
                    user = NetworkProtocolProvider.CurrentUser;
                }

                using (RemoteArchiveFrameSource frameSource = new RemoteArchiveFrameSource(_archiveFramesReceiverFabric, srcId, user, null, false))
                {
                    // Asks the remote source for one batch at the requested time in the chosen
                    // search direction, and disposes it with the source when done.
                    using (FrameBatchMessage frames = frameSource.GetNextFrames(true, 1d, false, false, 1, 60000, Guid.Empty, searchType, time, false, false, true))
                    {
                        // Only a video frame goes on to decoding; a missing batch, a missing frame
                        // or a non-video frame falls through to the final false.
                        if (frames != null && frames.frame != null && frames.frame.FrameWrapper.IsVideoFrame())
                        {
                            using (IVideoFrameDecoder decoder = _frameDecodingService.CreateVideoDecoder(false))
                            {
                                using (DecodedVideoFrame decodedFrame = decoder.DecodeVideoFrame(frames.frame, true))
                                {
                                    if (decodedFrame == null)
                                    {
                                        return false;
                                    }

                                    width = decodedFrame.GetWidth();
                                    height = decodedFrame.GetHeight();
                                    stride = decodedFrame.GetStride();
                                    // Format is reported as 0 for every decoded frame.
                                    format = 0;
                                    bytes = decodedFrame.GetBytes();
                                    // The reported time is the found frame's own timestamp, which
                                    // can differ from the requested time in a forward, backward or
                                    // nearest search.
                                    frameTime = frames.frame.FrameWrapper.TimeStamp;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception ex)
        {
            ErrorLogger.ReportException(ex, "");
        }

        // Reached after a stop request, when no video frame was found, or after any exception;
        // thread interrupt and abort are swallowed without logging, and other exceptions are
        // logged first.
        return false;
    }

    #endregion

    

    /// <summary>
    /// The Select is deferred, so the server list is read only when FindSpecialEvents iterates over
    /// it.
    /// </summary>
    private IEnumerable<Guid> GetAllServerDescriptionIds()
    {

        return _multiServerConfigReader.Servers.Select(x => x.Id);
        
    }

    #region Helpers

    /// <summary>
    /// Despite the name, errors from looking up the server or building its URLs are not caught here
    /// and reach the caller's catch in the task. Each archive type gets its own request and client,
    /// and a failing request is logged while the other archive type is still tried.
    /// </summary>
    FindUnifiedLogEventsResult findEventsForOneServerWithTryCatch(
        UnifiedLogEventsSearchParams searchParams, Guid serverId, List<Guid> channelIds)
    {
        NetworkProtocol networkProtocol = NetworkProtocolProvider.GetNetworkProtocol();
        // The caller has already checked that the server exists; the URLs depend on the protocol
        // currently chosen by NetworkProtocolProvider.
        ServerUrls urls = _multiServerConfigReader.FindServer(serverId).GetServerUrls(networkProtocol);

        List<FindUnifiedLogEventsOptions> liveAndStorageOptions = new List<FindUnifiedLogEventsOptions>();

        FindUnifiedLogEventsOptions liveLogOptions =
            GetFindUnifiedLogEventsOptions(searchParams, channelIds, ArchiveTypes.LiveLog);

        liveAndStorageOptions.Add(liveLogOptions);

        // Persistent-log history is queried only when the archive info lists that type for this
        // server; an unknown server or null info means live log only.
        if (IsServerHasArchiveType(_archiveInfoService, ArchiveTypes.PersistentLog, serverId))
        {
            FindUnifiedLogEventsOptions persistentLogOptions =
                GetFindUnifiedLogEventsOptions(searchParams, channelIds, ArchiveTypes.PersistentLog);
            liveAndStorageOptions.Add(persistentLogOptions);
        }

        FindUnifiedLogEventsResult partialResult = new FindUnifiedLogEventsResult();

        // The current authentication info is taken once and reused for both the live and
        // persistent requests.
        AuthInfo authenticationInfo = AuthInfo.GetCurrent();

        foreach (FindUnifiedLogEventsOptions options in liveAndStorageOptions)
        {
            UnifiedLogEventsRequest request = new UnifiedLogEventsRequest(urls, authenticationInfo, options);

            try
            {
                using (ServerClient client = new ServerClient(request))
                {
                    object response;
                    // Short-circuit order matters: after a stop request Send is never called. A
                    // null response or one of another type is ignored, leaving the partial result
                    // unchanged.
                    if (!_isStopRequested && (response = client.Send()) != null &&
                        response is FindUnifiedLogEventsResult)
                    {
                        FindUnifiedLogEventsResult responseFindUnifiedLogEventsResult =
                            (FindUnifiedLogEventsResult)response;

                        partialResult = _archiveEventsSearchMergeService.MergeResults(partialResult, responseFindUnifiedLogEventsResult);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ReportException(ex, "Получение событий с конкертного сервера");
            }
        }

        return partialResult;
    }


    /// <summary>
    /// Same pattern as the unified-log helper, except that the options carry the caller's full
    /// channel selection instead of a per-server channel list.
    /// </summary>
    FindSpecialEventsResult findOneServerSpecialEventsWithTryCatch(
        SpecialEventsSearchParams searchParams, Guid serverId)
    {
        
        NetworkProtocol networkProtocol = NetworkProtocolProvider.GetNetworkProtocol();
        ServerUrls urls = _multiServerConfigReader.FindServer(serverId).GetServerUrls(networkProtocol);
        

        AuthInfo authenticationInfo = AuthInfo.GetCurrent();
        List<FindSpecialEventsOptions> liveAndPersistentLogOptions = new List<FindSpecialEventsOptions>();
        FindSpecialEventsOptions liveLogOptions =
            GetFindSpecialEventsOptions(searchParams, ArchiveTypes.LiveLog);
        liveAndPersistentLogOptions.Add(liveLogOptions);

        if (IsServerHasArchiveType(_archiveInfoService, ArchiveTypes.PersistentLog, serverId))
        {
            FindSpecialEventsOptions persistentLogOptions =
                GetFindSpecialEventsOptions(searchParams,
                    ArchiveTypes.PersistentLog);
            liveAndPersistentLogOptions.Add(persistentLogOptions);
        }

        FindSpecialEventsResult result = new FindSpecialEventsResult();
        foreach (FindSpecialEventsOptions options in liveAndPersistentLogOptions)
        {
            SpecialEventsRequest request = new SpecialEventsRequest(urls, authenticationInfo, options);

            try
            {
                using (ServerClient client = new ServerClient(request))
                {
                    object response;
                    if (!_isStopRequested && (response = client.Send()) != null &&
                        response is FindSpecialEventsResult)
                    {
                        var responseList = (FindSpecialEventsResult)response;
                        result = _archiveEventsSearchMergeService.MergeResults(result, responseList);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ReportException(ex, "Получение спец событий с конкертного сервера");
            }
        }

         
        return result;
    }

    /// <summary>
    /// Groups the selected channel ids by bound server. If the system event id is selected, it is
    /// added under every configured server, even servers with none of the selected channels. For
    /// example, A and B on S1, C on S2, plus the system id, with servers S1, S2 and S3, gives S1
    /// [A, B, sys], S2 [C, sys] and S3 [sys].
    /// </summary>
    Dictionary<Guid, List<Guid>> getChannelsByServersMap(UnifiedLogEventsSearchParams searchParams)
    {
        Dictionary<Guid, List<Guid>> channelsFromServers = new Dictionary<Guid, List<Guid>>();

        foreach (Gardalor.Config.ChannelFullConfig channelConfig in _channelsConfigReader.GetAllConfigs())
        {
            ChannelBindings bindings = channelConfig.Bindings;

            if (searchParams.SelectedChannels.Contains(channelConfig.ChDef.Id))
            {
                if (!channelsFromServers.ContainsKey(bindings.ServerId))
                {
                    channelsFromServers.Add(bindings.ServerId, new List<Guid>());
                }

                channelsFromServers[bindings.ServerId].Add(channelConfig.ChDef.Id);
            }
        }

        if (searchParams.SelectedChannels.Contains(CoreEvent.SystemEventId))
        {
            foreach (SecServer server in _multiServerConfigReader.Servers)
            {
                if (!channelsFromServers.ContainsKey(server.Id))
                {
                    channelsFromServers.Add(server.Id, new List<Guid>());
                }

                channelsFromServers[server.Id].Add(CoreEvent.SystemEventId);
            }
        }

        return channelsFromServers;
    }

    private IEnumerable<Guid> GetServersIdFromConfig(SpecialEventsSearchParams searchParams)
    {
        // Distinct avoids asking one server twice when several selected channels are bound to it.
        return _channelsConfigReader.GetAllConfigs()
            .Where(channelConfig => searchParams.SelectedChannels.Contains(channelConfig.ChDef.Id))
            .Select(channelConfig => channelConfig.Bindings.ServerId)
            .Distinct();
    }

    private static FindSpecialEventsOptions GetFindSpecialEventsOptions(
        SpecialEventsSearchParams searchParams,
        ArchiveTypes archiveType)
    {
        // Every request starts at 0 and asks for Offset plus Limit records. For example, Offset 40
        // and Limit 20 ask each archive for its first 60, while the original Offset and Limit stay
        // in searchParams for CorrectResult.
        var request = new FindSpecialEventsOptions(searchParams.SelectedChannels,
            searchParams.SelectedEventTypeId, 
            searchParams.SelectedCategories, searchParams.StartTime, searchParams.FinishTime,
            searchParams.IsSearchFromBegin, 
            0, searchParams.Offset + searchParams.Limit, searchParams.Comment, archiveType, searchParams.QueryOptions,
            searchParams.NeedOptionalFields, searchParams.SelectedEventTypeIds);
        return request;
    }

    FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams searchParams, IEnumerable<Guid> serversIds)
    {
        FindSpecialEventsResult result = new FindSpecialEventsResult();

        // A non-null channel selection that selects nothing, or empty categories, gives a
        // corrected empty result at once. A null channel selection is allowed here, but the
        // categories must be non-null.
        if ((searchParams.SelectedChannels != null && searchParams.SelectedChannels.Nothing) || searchParams.SelectedCategories.Nothing)
        {
            return _archiveEventsSearchMergeService.CorrectResult(result, searchParams);
        }
        try
        {
            // Nothing is queried when the channel config does not exist. Servers are visited one
            // at a time, and the stop flag is checked again before each one.
            if (!_isStopRequested && _channelsConfigReader.ConfigExists)
            {
                foreach (var serverId in serversIds)
                {
                    if (!_isStopRequested && _multiServerConfigReader.FindServer(serverId) != null)
                    {
                        try
                        {
                            // A failure for one server is logged and skipped, and the result
                            // merged so far is kept.
                            FindSpecialEventsResult resultFromOneServer = findOneServerSpecialEventsWithTryCatch(searchParams, serverId);
                            result = _archiveEventsSearchMergeService.MergeResults(result, resultFromOneServer);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.ReportException(ex, "clrtueireij");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.ReportException(ex, "");
        }

        return _archiveEventsSearchMergeService.CorrectResult(result, searchParams);
    }

    static FindUnifiedLogEventsOptions GetFindUnifiedLogEventsOptions(
        UnifiedLogEventsSearchParams searchParams,
        List<Guid> channelIds,
        ArchiveTypes archiveType)
    {
        // The server's own channel ids replace the caller's channel selection, and Offset plus
        // Limit from 0 is requested, as in the special-event options.
        FindUnifiedLogEventsOptions request = new FindUnifiedLogEventsOptions(
            SelectedItemsStrict<Guid>.CreateStrictSelective(channelIds),
            searchParams.SelectedCategories, searchParams.SelectedEventTypes, searchParams.StartTime,
            searchParams.FinishTime,
            searchParams.SelectedInitiatorTypes, searchParams.SelectedInitiators, searchParams.IsSearchFromBegin,
            0, searchParams.Offset + searchParams.Limit, searchParams.Comment, archiveType,
            searchParams.TypeAndCategoryComparisonType);

        return request;
    }

    /// <summary>
    /// False when the server has no archive info entry, when the entry is null, or when its
    /// available types are null or lack the requested type.
    /// </summary>
    static bool IsServerHasArchiveType(IArchiveInfoService archiveInfoService, ArchiveTypes archiveType,
        Guid serverId)
    {
        ArchiveServerInfo archiveServerInfo;
        if (!archiveInfoService.GetAllArchiveInfo().TryGetValue(serverId, out archiveServerInfo))
        {
            return false;
        }

        if (archiveServerInfo == null)
        {
            return false;
        }

        bool isServerHasArchiveType = archiveServerInfo.AvailableArchiveTypes != null &&
                                      archiveServerInfo.AvailableArchiveTypes.Contains(archiveType);
        return isServerHasArchiveType;
    }

    /// <summary>
    /// Returns a corrected empty result to end the search early, or null to go on. Both category
    /// and type filters being empty under Or ends it. Under any other comparison, any empty
    /// selection (channels, categories, types, initiator types or initiators) ends it. A stop
    /// request or missing channel config also ends it.
    /// </summary>
    FindUnifiedLogEventsResult replaceResultIfCorrect(UnifiedLogEventsSearchParams searchParams)
    {
        FindUnifiedLogEventsResult result = new FindUnifiedLogEventsResult();
        bool isBothFiltersEmpty = searchParams.SelectedCategories.Nothing &&
                                  searchParams.SelectedEventTypes.Nothing &&
                                  searchParams.TypeAndCategoryComparisonType == ComparisonType.Or;
        bool isClientSelectNoData = searchParams.SelectedChannels.Nothing ||
                             searchParams.SelectedCategories.Nothing ||
                             searchParams.SelectedEventTypes.Nothing ||
                             searchParams.SelectedInitiatorTypes.Nothing || 
                             searchParams.SelectedInitiators.Nothing;
        bool isConfigNotCorrectOrServerStop = isBothFiltersEmpty ||
                                              (isClientSelectNoData &&
                                               searchParams.TypeAndCategoryComparisonType !=
                                               ComparisonType.Or);
        if (isConfigNotCorrectOrServerStop)
        {
            return _archiveEventsSearchMergeService.CorrectResult(result, searchParams);
        }

        if (_isStopRequested || !_channelsConfigReader.ConfigExists)
        {
            return _archiveEventsSearchMergeService.CorrectResult(result, searchParams);
        }

        return null;
    }

    /// <summary>
    /// Applies only when the cloud provider asks for optimisation and the server's local URL is the
    /// current server. It then removes every selected event type found in the catalog's server
    /// descriptions: with selected types X, Y and Z and catalog ids Y and Z, only X remains.
    /// </summary>
    UnifiedLogEventsSearchParams CheckAndModifySearchParamsForUnifiedLogEvents(Guid serverId, UnifiedLogEventsSearchParams searchParams)
    {
        if (!_cloudUserConnectionInformationProvider.NeedOptimizeUnifiedLogEvents())
        {
            return searchParams;
        }
        ServerUrls urls = _multiServerConfigReader.GetServerUrls(serverId);
        if (!_cloudUserConnectionInformationProvider.IsCurrentServer(urls.LocalUrl))
        {
            return searchParams;
        }
        var allServerEventTypeIds = _eventsServerDescriptionCacheService.ServerEventDescriptions.Select(description => description.GUID);
        var selectedEventTypes = SelectedItemsStrict<Guid>.CreateStrictSelective(
            searchParams.SelectedEventTypes.Items.ToList().Where(id => !allServerEventTypeIds.Contains(id)));
        // Every other field, including Offset and Limit, is copied unchanged into the new
        // parameters.
        return new UnifiedLogEventsSearchParams(searchParams.SelectedChannels, searchParams.SelectedCategories, selectedEventTypes, searchParams.StartTime, searchParams.FinishTime, searchParams.SelectedInitiatorTypes, searchParams.SelectedInitiators,
            searchParams.IsSearchFromBegin, searchParams.Offset, searchParams.Limit, searchParams.Comment, searchParams.TypeAndCategoryComparisonType);
    }

    #endregion
}
