/*
 * Answers archive queries for a client: it lists configured channels and event types, searches
 * journal events and special events across remote servers, and fetches one decoded video frame
 * near a given time. Both event searches follow the same path. The selected channels are grouped
 * by the server they are bound to, and each server is queried once per archive type it offers. The
 * partial results are folded together by the shared result merger, which then fills in GUI names
 * on the final result. Dispose only sets a volatile flag, which searches and frame lookups check
 * between steps; a request already in progress is not interrupted.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NewArchive = Gardalor.NewArchive;

public partial class ArchiveEventsReader : IArchiveEventsReader, IDisposable
{
    private readonly IArchiveServerInfoSource archiveInfoService;

    private readonly FrameDecodingService frameDecodingService;

    private readonly ArchiveFramesReceiverFabric archiveFramesReceiverFabric;

    /// <summary>
    /// Volatile so that a search loop on another thread sees the change; flipping it releases
    /// nothing and only stops further servers, requests and merges.
    /// </summary>
    private volatile Boolean isDisposed = false;
    /// <summary>
    /// A single merger shared by every search and by each server's per-archive sub-requests; it
    /// folds partial results together and also enriches the final result with GUI names.
    /// </summary>
    private readonly IResultMerger readOnlyDisplayedEventsProvider = new ResultMerger();

    public ArchiveEventsReader(IArchiveServerInfoSource archiveInfoService, FrameDecodingService frameDecodingService,
        ArchiveFramesReceiverFabric archiveFramesReceiverFabric)
    {
        if (archiveInfoService == null)
            throw new ArgumentNullException(nameof(archiveInfoService));
        if (frameDecodingService == null)
            throw new ArgumentNullException(nameof(frameDecodingService));
        if (archiveFramesReceiverFabric == null)
            throw new ArgumentNullException(nameof(archiveFramesReceiverFabric));

        this.archiveInfoService = archiveInfoService;
        this.frameDecodingService = frameDecodingService;
        this.archiveFramesReceiverFabric = archiveFramesReceiverFabric;
    }

    public void Dispose()
    {
        isDisposed = true;
    }

    /// <summary>
    /// Reads channels from the local runtime config rather than from servers. A null or empty-Guid
    /// filter returns every channel; otherwise only channels whose analytic module list contains
    /// that plugin id are returned. An exception is logged and the channels gathered so far are
    /// returned, so the list can be partial.
    /// </summary>
    public List<RawChannelInfo> GetChannels(Guid? filteredPlugin)
    {
        List<RawChannelInfo> channels = new List<RawChannelInfo>();

        try
        {
            if (RuntimeContext.Config != null && RuntimeContext.Config.ChannelsConfig != null && RuntimeContext.Config.ChannelsConfig.SecChannels != null)
            {
                foreach (SecChannel sc in RuntimeContext.Config.ChannelsConfig.SecChannels)
                {
                    if (filteredPlugin.HasValue && filteredPlugin.Value != Guid.Empty)
                    {
                        if (sc.AnalyticModules.Contains(filteredPlugin.Value))
                        {
                            channels.Add(new RawChannelInfo(sc.Id, sc.Name, sc.Ip));
                        }
                    }
                    else
                    {
                        channels.Add(new RawChannelInfo(sc.Id, sc.Name, sc.Ip));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex);
        }

        return channels;
    }


    /// <summary>
    /// Walks the event catalog and skips two fixed identifiers. When isOnlyWithGuiName is set, it
    /// also skips entries without a GUI name, then filters the rest on the save mode compiled from
    /// each description's defaults.
    /// </summary>
    public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName)
    {
        List<EventTypeInfo> eventTypes = new List<EventTypeInfo>();
        try
        {
            if (EventCatalog.GetReadOnlyECD().EventDescriptions != null)
            {
                foreach (KeyValuePair<Guid, EventDescription> evnt in EventCatalog.GetReadOnlyECD().EventDescriptions)
                {
                    if (!isOnlyWithGuiName || !string.IsNullOrEmpty(evnt.Value.GUIName))
                    {
                        if (!(evnt.Key == new Guid("00000000-0000-0000-0000-000000000001") || evnt.Key == new Guid("00000000-0000-0000-0000-000000000002")))
                        {
                            EventSaveMode compiledMode = EventDescriptionCompiler.CompileDefault(evnt.Value).SaveMode;
                            // With a null flag, every type whose mode is not NoSave passes; true
                            // keeps Both and UnifiedLog; false keeps Both and SpecialList. For
                            // example, a SpecialList type appears for null and false, but not for
                            // true.
                            if (!(onlyUnifiedLogEvents.HasValue || compiledMode == EventSaveMode.NoSave)
                            || (onlyUnifiedLogEvents == true && (compiledMode == EventSaveMode.Both || compiledMode == EventSaveMode.UnifiedLog))
                            || (onlyUnifiedLogEvents == false && (compiledMode == EventSaveMode.Both || compiledMode == EventSaveMode.SpecialList)))
                            {
                                eventTypes.Add(new EventTypeInfo(evnt.Value.GUID, evnt.Value.GUIName, evnt.Value.SubClassNames));
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex);
        }
        return eventTypes;
    }

    /// <summary>
    /// Поиск событий по журналу
    /// </summary>
    public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams)
    {
        var result = new FindUnifiedLogEventsResult();
        // If any of the five selections is explicitly empty, no event can match, so no server is
        // contacted and an empty result with GUI names filled in is returned.
        if (searchParams.SelectedChannels.Nothing ||
            searchParams.SelectedCategories.Nothing ||
            searchParams.SelectedEventTypes.Nothing ||
            searchParams.SelectedInitiatorTypes.Nothing ||
            searchParams.SelectedInitiators.Nothing)
        {
            return readOnlyDisplayedEventsProvider.EnrichGuiNames(result, searchParams);
        }

        try
        {
            if (!isDisposed && RuntimeContext.Config != null && RuntimeContext.Config.ChannelsBindings != null)
            {
                // Each entry maps a server id to the selected channel ids bound to it, so every
                // server gets one query restricted to its own channels.
                Dictionary<Guid, List<Guid>> serverToChannelIdsList = GetChannelsGroupedByRemoteServer(searchParams);
                foreach (var pair in serverToChannelIdsList)
                {
                    // Groups whose server id GetServer does not resolve are skipped, and so is
                    // every remaining group once the reader is disposed.
                    if (!isDisposed && RuntimeContext.Config.GetServer(pair.Key) != null)
                    {
                        // A per-server try block, so a failing server is logged and skipped while
                        // the other servers still add to the merged result.
                        try
                        {
                            FindUnifiedLogEventsResult serverResult = GetArchiveEventsFromRemoteServer(searchParams, pair.Key, pair.Value);
                            result = readOnlyDisplayedEventsProvider.Merge(result, serverResult);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.Error(ex, "clsdjsdsdjj");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex);
        }
        return readOnlyDisplayedEventsProvider.EnrichGuiNames(result, searchParams);
    }

    public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams searchParams)
    {
        var result = new FindSpecialEventsResult();

        // Only channels and categories are checked here, unlike the journal search, which checks
        // five selections. A null channel selection means every channel.
        if ((searchParams.SelectedChannels != null && searchParams.SelectedChannels.Nothing) ||
            searchParams.SelectedCategories.Nothing)
        {
            return readOnlyDisplayedEventsProvider.EnrichGuiNames(result, searchParams);
        }

        try
        {
            if (!isDisposed && RuntimeContext.Config != null && RuntimeContext.Config.ChannelsBindings != null)
            {
                // Here the grouping only decides which servers are contacted; each request carries
                // the original channel selection rather than the per-server list used by the
                // journal search.
                Dictionary<Guid, List<Guid>> serverToChannelIdsList = GetChannelsGroupedByRemoteServer(searchParams);
                foreach (var pair in serverToChannelIdsList)
                {
                    if (!isDisposed && RuntimeContext.Config.GetServer(pair.Key) != null)
                    {
                        // As in the journal search, a failing server is logged while the others
                        // still contribute.
                        try
                        {
                            FindSpecialEventsResult serverResult = GetSpecialEventsFromRemoteServer(searchParams, pair.Key);
                            result = readOnlyDisplayedEventsProvider.Merge(result, serverResult);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.Error(ex, "clrtueireij");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex);
        }

        return readOnlyDisplayedEventsProvider.EnrichGuiNames(result, searchParams);
    }


    public bool FindVideoFrameNearest(
        Guid srcId, DateTime time, out int width, out int height, out int stride, out int format, out byte[] bytes,
        out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest)
    {
        // The outputs are reset first, so every false return, including one after a caught
        // exception, leaves zeros and nulls.
        width = 0;
        height = 0;
        stride = 0;
        format = 0;
        bytes = null;
        frameTime = null;

        // Next maps to StrictNext and Prev to StrictPrev; any other direction maps to Nearest.
        NewArchive.SearchTypes searchType = dir == FrameSearchDirection.Next ?
                                            NewArchive.SearchTypes.StrictNext :
                                            dir == FrameSearchDirection.Prev ?
                                            NewArchive.SearchTypes.StrictPrev :
                                            NewArchive.SearchTypes.Nearest;

        try
        {
            if (!isDisposed)
            {
                // In player mode with no signed-in user, the request is made with the super-user's
                // name and password hash; otherwise the current network user is used as is.
                User u = new User();
                if (SecurityConfig.IsPlayerMode && NetworkProtocolProvider.CurrentUser == null)
                {
                    u.Name = SecurityConfig.SuperUserConfig.SuperUser.Name;
                    u.PassHash = SecurityConfig.SuperUserConfig.SuperUser.PassHash;
                }
                else
                {
                    u = NetworkProtocolProvider.CurrentUser;
                }

                using (ArchiveFrameSource receiver = new ArchiveFrameSource(archiveFramesReceiverFabric, srcId, u, null, false))
                {
                    // Requests one frame (portion length 1) at the given position, looking it up
                    // synchronously with a 60000 ms timeout and without seeking back to an
                    // I-frame.
                    using (var frame = receiver.GetNextFrames(sound: true, fps: 1, forward: false,
                        includeMotionData: false, maxPortionLen: 1, timeout: 60000, lastFrame: Guid.Empty,
                        searchType: searchType, pos: time, seekToPrevIFrame: false, shortStreamOnlyIFrames: false,
                        synchronousLookup: true))
                    {
                        // Only a video frame is decoded; no frame or a non-video frame falls
                        // through to the final return false.
                        if (frame != null && frame.frame != null && frame.frame.FrameWrapper.IsVideoFrame())
                        {
                            using (var dv = frameDecodingService.CreateSoundDecoder(false))
                            using (var img = dv.DecodeVideoFrame(frame.frame, popData: true))
                            {
                                if (img == null)
                                {
                                    return false;
                                }

                                width = img.GetWidth();
                                height = img.GetHeight();
                                stride = img.GetStride();
                                // The format is reported as 0 whatever image the decoder produced.
                                format = 0;
                                bytes = img.GetDecodedData();
                                // The timestamp comes from the found frame, so it can differ from
                                // the requested time for nearest, next and previous searches.
                                frameTime = frame.frame.FrameWrapper.TimeStamp;
                                return true;
                            }
                        }
                    }
                }
            }
        }
        //при прерывании потока плееру нужны эти исключения
        catch (ThreadInterruptedException) { }
        catch (ThreadAbortException) { }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex);
        }
        return false;
    }


    #region Вспомогательные внутренние методы

    /// <summary>
    /// Example: channels A and B are bound to S1 and C to S2, the selection is {A, C, system id},
    /// and the servers are S1, S2 and S3. This gives S1:[A, system id], S2:[C, system id] and
    /// S3:[system id].
    /// </summary>
    private static Dictionary<Guid, List<Guid>> GetChannelsGroupedByRemoteServer(UnifiedLogEventsSearchParams b)
    {
        Dictionary<Guid, List<Guid>> serverToIdList = new Dictionary<Guid, List<Guid>>();
        foreach (var pair in RuntimeContext.Config.ChannelsBindings)
        {
            if (b.SelectedChannels.Contains(pair.Key))
            {
                if (!serverToIdList.ContainsKey(pair.Value.ServerId))
                {
                    serverToIdList.Add(pair.Value.ServerId, new List<Guid>());
                }
                serverToIdList[pair.Value.ServerId].Add(pair.Key);
            }
        }
        // The system-event id is not bound to a channel, so it is added to every configured
        // server, creating entries for servers that have no selected channels.
        if (b.SelectedChannels.Contains(CoreEvent.SystemEventId))
        {
            foreach (SecServer ss in RuntimeContext.Config.Servers)
            {
                if (!serverToIdList.ContainsKey(ss.Id))
                {
                    serverToIdList.Add(ss.Id, new List<Guid>());
                }
                serverToIdList[ss.Id].Add(CoreEvent.SystemEventId);
            }
        }
        return serverToIdList;
    }

    private static Dictionary<Guid, List<Guid>> GetChannelsGroupedByRemoteServer(SpecialEventsSearchParams b)
    {
        Dictionary<Guid, List<Guid>> serverToIdList = new Dictionary<Guid, List<Guid>>();
        foreach (var pair in RuntimeContext.Config.ChannelsBindings)
        {
            // A null selection means every bound channel, so every server that has a binding is
            // included.
            if (b.SelectedChannels == null || b.SelectedChannels.Contains(pair.Key))
            {
                if (!serverToIdList.ContainsKey(pair.Value.ServerId))
                {
                    serverToIdList.Add(pair.Value.ServerId, new List<Guid>());
                }
                serverToIdList[pair.Value.ServerId].Add(pair.Key);
            }
        }
        return serverToIdList;
    }

    /// <summary>
    /// Always queries the Schedule archive and, when the server reports it, the Motiondetection
    /// archive, sending one request per archive type and merging the answers. A failed request for
    /// one archive type is logged, and the other type's events are still returned.
    /// </summary>
    private FindUnifiedLogEventsResult GetArchiveEventsFromRemoteServer(UnifiedLogEventsSearchParams b, Guid remoteServerId, List<Guid> remoteServerChannelIds)
    {
        SecServer remoteServer = RuntimeContext.Config.GetServer(remoteServerId);
        String uri = EndpointFormatter.CreateServerUri(remoteServer.ServerNetworkInfo.Ip, remoteServer.Port);
        List<FindUnifiedLogEventsOptions> findOptions = new List<FindUnifiedLogEventsOptions>();
        FindUnifiedLogEventsOptions sheduleFindOptions = NewFindUnifiedLogEventsOptions(b, remoteServerChannelIds, NewArchive.ArchiveTypes.Schedule);
        findOptions.Add(sheduleFindOptions);

        if (IsSupport_Motion_ArchiveType(archiveInfoService, NewArchive.ArchiveTypes.Motiondetection, remoteServerId))
        {
            FindUnifiedLogEventsOptions motionFindOpt = NewFindUnifiedLogEventsOptions(b, remoteServerChannelIds, NewArchive.ArchiveTypes.Motiondetection);
            findOptions.Add(motionFindOpt);
        }
        AuthInfo authInfo = AuthInfo.GetCurrent();
        FindUnifiedLogEventsResult res = new FindUnifiedLogEventsResult();
        foreach (FindUnifiedLogEventsOptions opt in findOptions)
        {
            UnifiedLogEventsRequest ulogReq = new UnifiedLogEventsRequest(uri, authInfo, opt);
            try
            {
                using (CommandRequestExecutor c = new CommandRequestExecutor(ulogReq))
                {
                    object retFromServer = null;
                    // The disposal flag is rechecked before each answer is read. An answer that is
                    // null or of another type is dropped without error.
                    if (!isDisposed && (retFromServer = c.GetPrepRetVal()) != null && retFromServer is FindUnifiedLogEventsResult)
                    {
                        FindUnifiedLogEventsResult result = (FindUnifiedLogEventsResult)retFromServer;
                        res = readOnlyDisplayedEventsProvider.Merge(res, result);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex, "Получение событий с конкертного сервера");
            }
        }
        return res;
    }

    private FindSpecialEventsResult GetSpecialEventsFromRemoteServer(SpecialEventsSearchParams b, Guid remoteServerId)
    {
        SecServer remoteServer = RuntimeContext.Config.GetServer(remoteServerId);
        // The server is looked up again here; the caller has already confirmed that GetServer
        // returns it.
        String uri = EndpointFormatter.CreateServerUri(remoteServer.ServerNetworkInfo.Ip, remoteServer.Port);
        AuthInfo authInfo = AuthInfo.GetCurrent();

        List<FindSpecialEventsOptions> findOptions = new List<FindSpecialEventsOptions>();
        var sheduleFindOptions = NewFindSpecialEventsOptions(b, NewArchive.ArchiveTypes.Schedule);
        findOptions.Add(sheduleFindOptions);

        if (IsSupport_Motion_ArchiveType(archiveInfoService, NewArchive.ArchiveTypes.Motiondetection, remoteServerId))
        {
            FindSpecialEventsOptions motionFindOpt = NewFindSpecialEventsOptions(b, NewArchive.ArchiveTypes.Motiondetection);
            findOptions.Add(motionFindOpt);
        }

        FindSpecialEventsResult res = new FindSpecialEventsResult();

        foreach (var opt in findOptions)
        {
            SpecialEventsRequest sevReq = new SpecialEventsRequest(uri, authInfo, opt);
            try
            {
                using (CommandRequestExecutor c = new CommandRequestExecutor(sevReq))
                {
                    object retFromServer = null;
                    if (!isDisposed && (retFromServer = c.GetPrepRetVal()) != null && retFromServer is FindSpecialEventsResult)
                    {
                        FindSpecialEventsResult eventsFromServer = (FindSpecialEventsResult)retFromServer;
                        res = readOnlyDisplayedEventsProvider.Merge(res, eventsFromServer);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex, "Получение спец событий с конкертного сервера");
            }
        }

        return res;
    }

    private static FindSpecialEventsOptions NewFindSpecialEventsOptions(SpecialEventsSearchParams b, NewArchive.ArchiveTypes arch)
    {
        // The window starts at 0 and covers Offset+Limit rows; for example, offset 40 and limit 20
        // ask each source for its first 60 rows. Skipping per source would lose rows, because one
        // page of the combined result can draw from any server or archive type.
        return new FindSpecialEventsOptions(b.SelectedChannels, b.SelectedEventTypeId, b.SelectedCategories, b.StartTime, b.FinishTime,
            b.IsSearchFromBegin, 0, b.Offset + b.Limit, b.Comment, arch, b.QueryOptions);
    }

    private static FindUnifiedLogEventsOptions NewFindUnifiedLogEventsOptions(UnifiedLogEventsSearchParams b, List<Guid> channelIds, NewArchive.ArchiveTypes arch)
    {
        // The channel list is wrapped as a strict selection, so each server is asked only for the
        // channels bound to it.
        return new FindUnifiedLogEventsOptions(SelectedItemsStrict<Guid>.CreateStrictSelective(channelIds),
            b.SelectedCategories, b.SelectedEventTypes, b.StartTime, b.FinishTime, b.SelectedInitiatorTypes, b.SelectedInitiators, b.IsSearchFromBegin, 0, b.Offset + b.Limit, b.Comment, arch);
    }

    /// <summary>
    /// Despite its name, this checks whatever archive type is passed. It returns false when the
    /// server is missing from the reported infos, when its info is null, or when the info has no
    /// type list.
    /// </summary>
    private static Boolean IsSupport_Motion_ArchiveType(IArchiveServerInfoSource s, NewArchive.ArchiveTypes at, Guid serverId)
    {
        ArchiveServerInfo info;
        if (!s.GetArchiveServerInfos().TryGetValue(serverId, out info))
        {
            return false;
        }
        if (info == null)
        {
            return false;
        }
        return info.AvailableArchiveTypes != null && info.AvailableArchiveTypes.Contains(at);
    }

    #endregion
}
