/*
 * Serves archive queries from the client side: it lists configured channels and event types,
 * searches unified-log and special events across archive servers, and fetches one decoded video
 * frame near a given time. Both event searches follow the same path: check the selections, group
 * channels by the server they are bound to, send one request per archive type to each known
 * server, fold every reply through one result merger, then pass the merged set to GetNextResult. A
 * volatile disposal flag is checked before each server and each request. Errors are reported and
 * swallowed, so callers get empty or partial results rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.Old;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Each instance has its own disposal flag and result merger. Separate readers made by the same
/// service therefore never stop or share results with each other.
/// </summary>
class ArchiveEventsReader
    : IArchiveEventsReader, IDisposable
{
    private readonly ArchiveInfoProvider _archiveInfoService;
    private readonly FrameDecodingService _frameDecodingService;
    private readonly ArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
    private readonly IChannelsConfigReader _channelsConfigReader;
    private readonly IMultiServerConfigReader _multiServerConfigReader;
    private readonly IGeneralConfigParamsReader _generalConfigParams;
    /// <summary>
    /// Volatile so a Dispose call on one thread is seen by a search loop on another. Once set, no
    /// further server is visited and no further request is executed, but results merged so far are
    /// still returned.
    /// </summary>
    private volatile bool _isDisposed;
    /// <summary>
    /// Every reply from every server and archive type is folded through this merger, and it also
    /// produces the final result handed back to callers.
    /// </summary>
    private readonly IResultMerger _resultMerger = new ResultMerger();

    public ArchiveEventsReader(
        ArchiveInfoProvider archiveInfoService,
        FrameDecodingService frameDecodingService,
        ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
        IChannelsConfigReader channelsConfigReader,
        IMultiServerConfigReader multiServerConfigReader,
        IGeneralConfigParamsReader generalConfigParams)
    {
        // Five of the six dependencies are required and throw ArgumentNullException when missing;
        // generalConfigParams is stored as given and is read only by FindVideoFrameNearest.
        if (archiveInfoService == null)
        { throw new ArgumentNullException("archiveInfoService"); }

        if (frameDecodingService == null)
        { throw new ArgumentNullException("frameDecodingService"); }

        if (archiveFramesReceiverFabric == null)
        { throw new ArgumentNullException("archiveFramesReceiverFabric"); }

        if (channelsConfigReader == null)
        { throw new ArgumentNullException("channelsConfigReader"); }

        if (multiServerConfigReader == null)
        { throw new ArgumentNullException("multiServerConfigReader"); }

        _archiveInfoService = archiveInfoService;
        _frameDecodingService = frameDecodingService;
        _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
        _channelsConfigReader = channelsConfigReader;
        _multiServerConfigReader = multiServerConfigReader;
        _generalConfigParams = generalConfigParams;
    }

    public void Dispose()
    {
        // Only raises the flag; it does not cancel a request that is already executing.
        _isDisposed = true;
    }

    /// <summary>
    /// A null filter, or one holding Guid.Empty, returns every configured security channel. Any
    /// other value returns only channels whose AttachedAnalysts contains that plugin id. If the
    /// config does not exist the list is empty; if reading it throws, whatever was collected before
    /// the error is returned.
    /// </summary>
    public List<RawChannelInfo> GetChannels(Guid? filteredPlugin)
    {
        var list = new List<RawChannelInfo>();

        try
        {
            if (_channelsConfigReader.ConfigExists)
            {
                var secChannels = _channelsConfigReader.SecChannels;

                foreach (var secChannel in secChannels)
                {
                    if (filteredPlugin.HasValue && filteredPlugin.Value != Guid.Empty)
                    {
                        var val = filteredPlugin.Value;
                        if (secChannel.AttachedAnalysts.Contains(val))
                        {
                            list.Add(new RawChannelInfo(secChannel.Id, secChannel.Name, secChannel.Ip));
                        }
                    }
                    else
                    {
                        list.Add(new RawChannelInfo(secChannel.Id, secChannel.Name, secChannel.Ip));
                    }
                }
            }
        }
        catch (Exception err)
        {
            ErrorReporter.ReportError(err, "");
        }

        return list;
    }

    /// <summary>
    /// A null onlyUnifiedLogEvents keeps every type whose compiled SaveMode is not Default. True keeps
    /// unified-log modes, false keeps selected-category modes, and UnifedLogAndSelectedCategories
    /// passes either way.
    /// </summary>
    public List<EventTypeInfo> GetEventTypes(Boolean? onlyUnifiedLogEvents, Boolean isOnlyWithGuiName)
    {
        var list = new List<EventTypeInfo>();
        try
        {
            // The repository is fetched twice, once for the null check and once for the loop.
            if (FrameDecoderFactory.GetSettingsRepository().EventDescriptions != null)
            {
                foreach (var item in FrameDecoderFactory.GetSettingsRepository().EventDescriptions)
                {
                    // The GUI-name check runs before anything else, so with isOnlyWithGuiName set,
                    // an entry whose GUIName is null or "" is dropped whatever its save mode.
                    if (isOnlyWithGuiName && (string.IsNullOrEmpty(item.Value.GUIName)))
                    {
                        continue;
                    }

                    // These two fixed keys are never listed, whatever the other arguments are.
                    if ((item.Key != new Guid("00000000-0000-0000-0000-000000000001"))
                        && (item.Key != new Guid("00000000-0000-0000-0000-000000000002")))
                    {
                        // The save mode comes from the default compilation of the description, not
                        // from the description itself.
                        var t = EventInfoCompiler.CompileDefault(item.Value);
                        // With a filter given, Default-mode types fall through both branches below
                        // and are dropped; without one every mode but Default reaches the else branch.
                        if (
                            onlyUnifiedLogEvents.HasValue
                            || (t.SaveMode == EventSaveMode.Default))
                        {
                            if (
                                (onlyUnifiedLogEvents == true)
                                && ((t.SaveMode == EventSaveMode.UnifedLogOnly)
                                    || (t.SaveMode == EventSaveMode.UnifedLogAndSelectedCategories)))
                            {
                                list.Add(new EventTypeInfo(
                                    item.Value.GUID,
                                    item.Value.GUIName,
                                    item.Value.SubClassNames
                                    ));
                            }
                            else if ((onlyUnifiedLogEvents == false)
                                     && ((t.SaveMode == 
                                         EventSaveMode.SelectedCategoriesOnly)
                                         || (t.SaveMode == EventSaveMode.UnifedLogAndSelectedCategories)))
                            {
                                list.Add(new EventTypeInfo(
                                    item.Value.GUID,
                                    item.Value.GUIName,
                                    item.Value.SubClassNames
                                    ));
                            }
                        }
                        else
                        {
                            list.Add(new EventTypeInfo(
                                item.Value.GUID,
                                item.Value.GUIName,
                                item.Value.SubClassNames
                                ));
                        }
                    }
                }
            }
        }
        catch (Exception err)
        {
            // An exception ends the scan; the entries added before it are still returned.
            ErrorReporter.ReportError(err, "");
        }

        return list;
    }

    public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams)
    {
        FindUnifiedLogEventsResult result = new FindUnifiedLogEventsResult();
        // If any selection is marked Nothing, no server is queried and the empty result still goes
        // through GetNextResult, so callers always get the merger's output shape.
        if (searchParams.SelectedChannels.Nothing
            || searchParams.SelectedCategories.Nothing
            || searchParams.SelectedEventTypes.Nothing
            || searchParams.SelectedInitiatorTypes.Nothing
            || searchParams.SelectedInitiators.Nothing)
            return _resultMerger.GetNextResult(result, searchParams);

        try
        {
            // A disposed reader or a missing channels config is treated like an empty selection
            // rather than as an error.
            if (_isDisposed || !_channelsConfigReader.ConfigExists)
            {
                return _resultMerger.GetNextResult(result, searchParams);
            }

            // Keys are server ids and values are the selected channel ids bound to that server, so
            // each server is queried once with only its own channels.
            var subp = FindSubQueries(searchParams);
            foreach (var p in subp)
            {
                if (!_isDisposed)
                {
                    // Servers that have bindings but are no longer in the multi-server config are
                    // skipped silently.
                    if (_multiServerConfigReader.FindServer(p.Key) != null)
                    {
                        // The try sits inside the loop, so a server that fails is reported and the
                        // remaining servers are still queried and merged.
                        try
                        {
                            var serverSearchResult = LoadFromServer(searchParams, p.Key, p.Value);
                            result = _resultMerger.MergeResults(result, serverSearchResult);
                        }
                        catch (Exception x)
                        {
                            ErrorReporter.ReportError(x, "clsdjsdsdjj");
                        }
                    }
                }
            }
        }
        catch (Exception err)
        {
            ErrorReporter.ReportError(err, "");
        }

        // GetNextResult is applied once, to the result merged from all servers.
        return _resultMerger.GetNextResult(result, searchParams);
    }
    public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams searchParams)
    {
        FindSpecialEventsResult result = new FindSpecialEventsResult();
        // A null SelectedChannels means no channel filter and passes this check;
        // SelectedCategories is dereferenced without a null test.
        if ((searchParams.SelectedChannels != null && searchParams.SelectedChannels.Nothing)
            || searchParams.SelectedCategories.Nothing)
            return _resultMerger.GetNextResult(result, searchParams);

        try
        {
            if (_isDisposed || !_channelsConfigReader.ConfigExists)
            {
                return _resultMerger.GetNextResult(result, searchParams);
            }

            // Only the keys are used below: each server receives the original SelectedChannels
            // from searchParams, not the channel list grouped for it.
            var subp = FindSubQueries(searchParams);
            foreach (var p in subp)
            {
                if (!_isDisposed)
                {
                    if (_multiServerConfigReader.FindServer(p.Key) != null)
                    {
                        try
                        {
                            var serverSearchResult = LoadFromServer(searchParams, p.Key);
                            result = _resultMerger.MergeResults(result, serverSearchResult);
                        }
                        catch (Exception x)
                        {
                            ErrorReporter.ReportError(x, "clrtueireij");
                        }
                    }
                }
            }
        }
        catch (Exception err)
        {
            ErrorReporter.ReportError(err, "");
        }

        return _resultMerger.GetNextResult(result, searchParams);
    }
    /// <summary>
    /// Example: channels A and B bound to server S1 and C bound to S2, with A and C selected, give
    /// {S1: [A], S2: [C]}. Channels not in the selection never create a server entry.
    /// </summary>
    private Dictionary<Guid, List<Guid>> FindSubQueries(UnifiedLogEventsSearchParams searchParams)
    {
        Dictionary<Guid, List<Guid>> result = new Dictionary<Guid, List<Guid>>();

        foreach (var chCfg in _channelsConfigReader.GetAllConfigs())
        {
            ChannelBindings chBinds = chCfg.Bindings;
            if (searchParams.SelectedChannels.Contains(chCfg.ChDef.Id))
            {
                if (!result.ContainsKey(chBinds.ServerId))
                {
                    result.Add(chBinds.ServerId, new List<Guid>());
                }

                result[chBinds.ServerId].Add(chCfg.ChDef.Id);
            }
        }

        // The system event pseudo-channel has no binding, so when it is selected it is added to
        // every configured server. A server is then queried even if none of its real channels were
        // selected.
        if (searchParams.SelectedChannels.Contains(CoreEvent.SystemEventId))
        {
            foreach (var server in _multiServerConfigReader.Servers)
            {
                if (!result.ContainsKey(server.Id))
                {
                    result.Add(server.Id, new List<Guid>());
                }

                result[server.Id].Add(CoreEvent.SystemEventId);
            }
        }
        return result;
    }
    /// <summary>
    /// Same grouping as the unified-log overload, except that a null SelectedChannels takes every
    /// configured channel and so every server that has a bound channel. There is no system-event
    /// step here.
    /// </summary>
    private Dictionary<Guid, List<Guid>> FindSubQueries(SpecialEventsSearchParams searchParams)
    {
        Dictionary<Guid, List<Guid>> result = new Dictionary<Guid, List<Guid>>();

        foreach (var chCfg in _channelsConfigReader.GetAllConfigs())
        {
            ChannelBindings chBinds = chCfg.Bindings;
            if ((searchParams.SelectedChannels == null)
                || (searchParams.SelectedChannels.Contains(chCfg.ChDef.Id)))
            {
                if (!result.ContainsKey(chBinds.ServerId))
                {
                    result.Add(chBinds.ServerId, new List<Guid>());
                }

                result[chBinds.ServerId].Add(chCfg.ChDef.Id);
            }
        }

        return result;
    }
    /// <summary>
    /// The caller has already checked that FindServer returns a server for serverId, so server is
    /// not null here.
    /// </summary>
    private FindUnifiedLogEventsResult LoadFromServer(UnifiedLogEventsSearchParams searchParams, Guid serverId, List<Guid> channelIds)
    {
        SecServer server = _multiServerConfigReader.FindServer(serverId);
        string uri = ClientSession.GetServerServiceUri(server.Ip, server.Port);

        var findUnifiedLogEventsOptions = new List<FindUnifiedLogEventsOptions>();
        // The current raw archive is always queried. The legacy raw archive is queried only when
        // the server reports that it has one, so a server may receive one or two requests.
        var unifiedLogEventsOptions1 = CreateFindUnifiedLogEventsOptions(searchParams, channelIds, ArchiveTypes.RawArhive);
        findUnifiedLogEventsOptions.Add(unifiedLogEventsOptions1);
        if (ExpectedArchives(_archiveInfoService, ArchiveTypes.LegacyRawArhive, serverId))
        {
            var unifiedLogEventsOptions2 = CreateFindUnifiedLogEventsOptions(searchParams, channelIds, ArchiveTypes.LegacyRawArhive);
            findUnifiedLogEventsOptions.Add(unifiedLogEventsOptions2);
        }

        // The same auth info and uri are used for every archive type on this server.
        var authInfo = AuthInfo.GetCurrent();
        var result = new FindUnifiedLogEventsResult();
        foreach (var opt in findUnifiedLogEventsOptions)
        {
            var request = new UnifiedLogEventsRequest(uri, authInfo, opt);
            try
            {
                object resultFromServer;
                using (ServerRequestExecutor client = new ServerRequestExecutor(request))
                {
                    // Because of short-circuit evaluation, Execute is not called once the reader
                    // is disposed, yet the executor is still disposed by the using block. A reply
                    // that is null or of another type is ignored without an error.
                    if (!_isDisposed && (resultFromServer = client.Execute()) != null && (resultFromServer is FindUnifiedLogEventsResult))
                    {
                        FindUnifiedLogEventsResult res = resultFromServer as FindUnifiedLogEventsResult;
                        result = _resultMerger.MergeResults(result, res);
                    }
                }
            }
            catch (Exception x1)
            {
                // A failure on one archive type is reported and the next archive type is still
                // tried.
                ErrorReporter.ReportError(x1, "Получение событий с конкертного сервера");
            }
        }
        // Holds the merge of zero, one or two archive replies; it is empty if every request failed
        // or was skipped.
        return result;
    }
    /// <summary>
    /// Mirrors the unified-log overload: the raw archive is always queried and the legacy archive
    /// only when ExpectedArchives reports it, with results merged per reply.
    /// </summary>
    private FindSpecialEventsResult LoadFromServer(SpecialEventsSearchParams searchParams, Guid serverId)
    {
        SecServer server = _multiServerConfigReader.FindServer(serverId);
        string uri = ClientSession.GetServerServiceUri(server.Ip, server.Port);
        var authInfo = AuthInfo.GetCurrent();
        var findSpecialEventsOptions = new List<FindSpecialEventsOptions>();
        var unifiedLogEventsOptions1 = CreateFindUnifiedLogEventsOptions(searchParams, ArchiveTypes.RawArhive);
        findSpecialEventsOptions.Add(unifiedLogEventsOptions1);
        if (ExpectedArchives(_archiveInfoService, ArchiveTypes.LegacyRawArhive, serverId))
        {
            var unifiedLogEventsOptions2 = CreateFindUnifiedLogEventsOptions(searchParams, ArchiveTypes.LegacyRawArhive);
            findSpecialEventsOptions.Add(unifiedLogEventsOptions2);
        }

        var result = new FindSpecialEventsResult();
        foreach (var opt in findSpecialEventsOptions)
        {
            var request = new SpecialEventsRequest(uri, authInfo, opt);
            try
            {
                object resultFromServer;
                using (ServerRequestExecutor client = new ServerRequestExecutor(request))
                {
                    if (!_isDisposed && (resultFromServer = client.Execute()) != null && (resultFromServer is FindSpecialEventsResult))
                    {
                        FindSpecialEventsResult res = (FindSpecialEventsResult)resultFromServer;
                        result = _resultMerger.MergeResults(result, res);
                    }
                }
            }
            catch (Exception x)
            {
                ErrorReporter.ReportError(x, "Получение спец событий с конкертного сервера");
            }
        }
        return result;
    }
    /// <summary>
    /// Every archive is asked from position 0 for Offset + Limit items instead of from Offset. For
    /// example, Offset 40 and Limit 20 request the first 60 items from each archive, and the merged
    /// set is then passed to GetNextResult with the same searchParams.
    /// </summary>
    private static FindSpecialEventsOptions CreateFindUnifiedLogEventsOptions(SpecialEventsSearchParams searchParams, ArchiveTypes archiveType)
    {
        var r = new FindSpecialEventsOptions(
              searchParams.SelectedChannels,
              searchParams.SelectedEventTypeId,
              searchParams.SelectedCategories,
              searchParams.StartTime,
              searchParams.FinishTime,
              searchParams.IsSearchFromBegin,
              0,
              searchParams.Offset + searchParams.Limit,
              searchParams.Comment,
              archiveType,
               searchParams.QueryOptions);
        return r;
    }
    /// <summary>
    /// The server's own channel ids are wrapped as a strict selection in place of the user's
    /// channel selection. All other filters and the 0 / Offset + Limit window are copied as they
    /// are, as in the special-events overload.
    /// </summary>
    private static FindUnifiedLogEventsOptions CreateFindUnifiedLogEventsOptions(UnifiedLogEventsSearchParams searchParams, List<Guid> channelIds, ArchiveTypes archiveType)
    {
        var r = new FindUnifiedLogEventsOptions(
              SelectedItemsStrict<Guid>.CreateStrictSelective(channelIds),
              searchParams.SelectedCategories,
              searchParams.SelectedEventTypes,
              searchParams.StartTime,
              searchParams.FinishTime,
              searchParams.SelectedInitiatorTypes,
              searchParams.SelectedInitiators,
              searchParams.IsSearchFromBegin,
              0,
              searchParams.Offset + searchParams.Limit,
              searchParams.Comment,
              archiveType);
        return r;
    }
    /// <summary>
    /// Returns false when the server id is unknown, when its entry is null, or when it has no list
    /// of archive types. Only a list that actually contains archiveType gives true.
    /// </summary>
    private static bool ExpectedArchives(ArchiveInfoProvider serversInfo, ArchiveTypes archiveType, Guid serverId)
    {

        ArchiveServerInfo serverInfo;
        if (!serversInfo.GetServers().TryGetValue(serverId, out serverInfo))
            return false;
        if (serverInfo == null)
            return false;
        return serverInfo.AvailableArchiveTypes != null && serverInfo.AvailableArchiveTypes.Contains(archiveType);
    }

    /// <summary>
    /// Returns true only when a video frame was found and decoded. The out values then carry its
    /// size, stride, buffer and the timestamp of the raw frame.
    /// </summary>
    public bool FindVideoFrameNearest(Guid srcId, DateTime time, out Int32 width, out Int32 height, out Int32 stride, out Int32 format, out Byte[] bytes, out DateTime? frameTime, ArchiveFrameSearchDirection dir = ArchiveFrameSearchDirection.Any)
    {
        // All outputs are set before any work starts, so every false return, including those after
        // exceptions, leaves zeros and nulls.
        width = 0;
        height = 0;
        stride = 0;
        format = 0;
        bytes = null;
        frameTime = null;

        // Next and Previous map directly. Any, and every other value, becomes a Nearest search.
        SearchTypes searchType;
        if (dir == ArchiveFrameSearchDirection.Next)
            searchType = SearchTypes.Next;
        else if (dir == ArchiveFrameSearchDirection.Previous)
            searchType = SearchTypes.Previous;
        else
        {
            searchType = SearchTypes.Nearest;
        }
        try
        {
            if (!_isDisposed)
            {
                User user = new User();
                // In super-user mode with nobody logged in, a user is built from the configured
                // super-user name and password hash. Otherwise the current user is used as it is.
                if (AppSettings.IsSuperUser
                    && ClientApp.CurrentUser == null)
                {
                    user.Name = _generalConfigParams.SuperUser;
                    user.PassHash = _generalConfigParams.SuperPass;
                }
                else
                {
                    user = ClientApp.CurrentUser;
                }

                // The nested using blocks release the search, the raw frame, the decoder and the
                // decoded wrapper on every path, including the early returns.
                using (
                    var enumerator = new ArchiveFrameSearch(
                          _archiveFramesReceiverFabric,
                          srcId,
                          user,
                          null,
                          false))
                {
                    using (var raw = enumerator.GetNextFrames(
                          true,
                          1.0,
                          false,
                          false,
                          1,
                          60000,
                          Guid.Empty,
                          searchType,
                          time,
                          false,
                          false,
                          true))
                    {
                        // A frame that is found but is not a video frame gives false without
                        // reaching the decoder.
                        if (raw != null && raw.frame != null && raw.frame.FrameWrapper.IsVideoFrame())
                        {
                            using (var decoder = _frameDecodingService.CreateDecoder(false))
                            {
                                using (var frameWrapper = decoder.DecodeVideoFrame(raw.frame, true))
                                {
                                    if (frameWrapper == null)
                                    {
                                        return false;
                                    }
                                    width = 
                                        frameWrapper.GetWidth();
                                    height = 
                                        frameWrapper.GetHeight();
                                    stride = 
                                        frameWrapper.GetStride();
                                    // format is always reported as 0, whatever the decoded frame
                                    // holds.
                                    format = 0;
                                    bytes = 
                                        frameWrapper.GetBuffer();
                                    // The timestamp is taken from the raw archive frame, not from
                                    // the decoded wrapper.
                                    frameTime = 
                                        raw.frame.FrameWrapper.TimeStamp;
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
            // Thread interruption and abort are caught above without being reported. Any other
            // error is reported here, and the method then falls through to return false.
            ErrorReporter.ReportError(ex, "");
        }
        return false;
    }
}
