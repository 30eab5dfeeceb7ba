/*
 * Searches for special events on every server that hosts at least one selected channel and merges
 * the answers into one result. The public FindSpecialEvents picks those servers from the channel
 * bindings and starts one task per server on a task aggregator. It blocks until all tasks finish,
 * then merges the per-server results collected in a concurrent bag. Each server is asked about its
 * main archive, and also about its source video archive when the archive server info lists one.
 * Failures are logged and skipped per request, per server and for the whole search. Even the early
 * empty-selection return passes through EnrichGuiNames.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Common;
using Gardalor.Common.JS.ModelsDTO;
using Gardalor.Common.Lib.Extensions;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration;
using Gardalor.NewArchive;
using Gardalor.Network;
using Gardalor.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Gardalor.ClientServer;
using Gardalor.Common.Services;
using Gardalor.Common.Therads;

internal class SpecialEventsFinder
{
    private readonly IArchiveServerInfoSource _archiveConnection;
    private readonly IResultMerger _resultHelper = new ResultMerger();
    /// <summary>
    /// Collects the per-server tasks of one search so that WhenAll can wait for them. It is cleared
    /// after each wait.
    /// </summary>
    private readonly TaskAggregator _eventFindingTasksAggregator = new TaskAggregator();
    public SpecialEventsFinder(IArchiveServerInfoSource archiveConnection)
    {
        _archiveConnection = archiveConnection;
    }

    public FindSpecialEventsResult FindSpecialEvents(CommonConfig config, SpecialEventsSearchParams searchParams)
    {
        var servers = GetServersContainingSelectedChannels(config, searchParams);
        return FindSpecialEvents(searchParams, servers);
    }

    private FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams searchParams,
        List<SecServer> servers)
    {
        var allResults = new FindSpecialEventsResult();

        // With no channels or no categories selected, no server is contacted and an empty,
        // enriched result is returned.
        if (searchParams.SelectedChannels.Nothing ||
            searchParams.SelectedCategories.Nothing)
        {
            return _resultHelper.EnrichGuiNames(allResults, searchParams);
        }

        // A ConcurrentBag is used because each server task adds its result from its own thread.
        var results = new ConcurrentBag<FindSpecialEventsResult>();

        try
        {
            foreach (var server in servers)
            {
                // The lambda captures the loop variable. Since C# 5, foreach gives each iteration
                // its own variable, so each task gets its own server.
                _eventFindingTasksAggregator.StartNew(string.Empty, ()=> { RequestEventsAndAggregate(searchParams, server, results);});
            }

            // Blocks the calling thread until every server task ends. RequestEventsAndAggregate
            // catches its own errors, so one failing server does not stop the other servers'
            // results from being merged.
            _eventFindingTasksAggregator.WhenAll().Wait();
            _eventFindingTasksAggregator.Clear();

            // Results are merged one at a time into the running total, in the bag's order, which
            // need not match the order in which the servers were started.
            foreach (var result in results)
            {
                allResults = _resultHelper.Merge(allResults, result);
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "Error during send request to other server");
        }

        return _resultHelper.EnrichGuiNames(allResults, searchParams);
    }

    private void RequestEventsAndAggregate(SpecialEventsSearchParams searchParams, SecServer server, ConcurrentBag<FindSpecialEventsResult> results)
    {
        try
        {
            FindSpecialEventsResult findSpecialEventsResult = FindSpecialEventsFromServer(searchParams, server);
            results.Add(findSpecialEventsResult);
        }
        catch (Exception ex)
        {
            // A failed server adds nothing to the bag, so its events are simply absent from the
            // merged result.
            LoggerFactory.LogException(ex, $"Error during send request to other server - serverId: {server.Id}");
        }
    }

    private FindSpecialEventsResult FindSpecialEventsFromServer(SpecialEventsSearchParams searchParams, SecServer server)
    {
        // The protocol and credentials come from the current process-wide settings, not from the
        // search parameters.
        NetworkProtocol protocol = NetworkProtocolProvider.GetNetworkProtocol();
        var serverUrls = server.GetServerUrls(protocol);
        var authInfo = AuthInfo.GetCurrent();

        var optionsList = new List<FindSpecialEventsOptions>();
        var mainArchiveOptions = GetFindSpecialEventsOptions(searchParams, ArchiveTypes.Archive);
        optionsList.Add(mainArchiveOptions);

        // The source video archive is queried only when the archive server info for this server
        // lists that type.
        if (HasArchiveType(_archiveConnection, ArchiveTypes.SourceVideoArchive, server.Id))
        {
            var sourceVideoArchiveOptions = GetFindSpecialEventsOptions(searchParams, ArchiveTypes.SourceVideoArchive);
            optionsList.Add(sourceVideoArchiveOptions);
        }

        var serverResult = new FindSpecialEventsResult();
        foreach (var findSpecialEventsOptions in optionsList)
        {
            var specialEventRequest = new SpecialEventsRequest(serverUrls.LocalUrl, authInfo, findSpecialEventsOptions);
            try
            {
                using (var client = new VideoServerHttpClient(specialEventRequest))
                {
                    // The as cast turns any response that is not a result into null, which is
                    // skipped like an empty answer.
                    var result = client.SendRequestAndGetData() as FindSpecialEventsResult;
                    if (result == null)
                    {
                        continue;
                    }

                    serverResult = _resultHelper.Merge(serverResult, result);
                }
            }
            catch (Exception ex)
            {
                // Because each request has its own catch, the other archive's result is still
                // merged when one archive request fails.
                LoggerFactory.LogException(ex, $"Error during send request to other server - serverId: {server.Id}");
            }
        }

        return serverResult;
    }

    private static FindSpecialEventsOptions GetFindSpecialEventsOptions(SpecialEventsSearchParams searchParams,
        ArchiveTypes archiveTypes)
    {
        // Each server is asked from position 0 for Offset + Limit events, because a page offset
        // can only be applied to the merged list. For example, with Offset 20 and Limit 10, every
        // server returns up to its first 30 events.
        var findSpecialEventsOptions = new FindSpecialEventsOptions(
            searchParams.SelectedChannels, searchParams.SelectedEventTypeId,
            searchParams.SelectedCategories,
            searchParams.StartTime, searchParams.FinishTime, searchParams.IsSearchFromBegin,
            0, searchParams.Offset + searchParams.Limit, searchParams.Comment, 
            archiveTypes,
            searchParams.QueryOptions, searchParams.NeedOptionalFields, searchParams.SelectedEventTypeIds);
        return findSpecialEventsOptions;
    }

    private List<SecServer> GetServersContainingSelectedChannels(CommonConfig config,
        SpecialEventsSearchParams searchParams)
    {
        // ChannelsBindings maps a channel key to a binding that names its server, and Distinct
        // keeps one id per server. For example, three selected channels on two servers give two
        // ids.
        var allServerIdsContainingSelectedChannels =
            config.ChannelsBindings
                .Where(c => searchParams.SelectedChannels.Contains(c.Key))
                .Select(c => c.Value.ServerId).Distinct().ToList();

        // Servers that are bound to a selected channel but missing from config.Servers are dropped
        // without notice.
        var servers = config.Servers
            .Where(s => allServerIdsContainingSelectedChannels.Contains(s.Id))
            .ToList();
        return servers;
    }

    private static bool HasArchiveType(IArchiveServerInfoSource archiveConnection, ArchiveTypes checkableArchiveType, Guid checkableServerGuid)
    {
        // Returns false when the server is missing from the infos, when its info is null, or when
        // it lists no archive types.
        if (!archiveConnection.GetArchiveServerInfos().TryGetValue(checkableServerGuid, out var archiveServerInfo))
        {
            return false;
        }

        if (archiveServerInfo == null)
        {
            return false;
        }

        return archiveServerInfo.AvailableArchiveTypes != null &&
               archiveServerInfo.AvailableArchiveTypes.Contains(checkableArchiveType);
    }
}
