/*
 * Keeps running frame processors keyed by query id, all writing into one shared result queue, and
 * hands callers the queued results of queries still in the dictionary. TryQueryData builds,
 * registers and starts a processor. FilterCameraIds stops and disposes the listed processors it
 * finds, and Dispose disposes every processor under a lock and empties the dictionary.
 * LoadStatisticsAsync reads the queue and drops results whose source id is not a key. A small
 * adapter below wraps the common configuration in a ServersConfig.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.AccessControl;
using Gardalor.ClientServer.Documents;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.ClientServer.RawProcessors.Logging;
using Gardalor.ClientServer.RawProcessors.Queues;
using Gardalor.Common.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

class RawQueryChannelRegistry : IService, IDisposable, IArchiveQueryService
{
	public int ChannelCount => queries.Count;
	private readonly object @lock = new object();
	/// <summary>
	/// Keyed by the QueryId of the channel parameters. ChannelCount reports how many entries are
	/// here.
	/// </summary>
	private readonly ConcurrentDictionary<Guid, DataWorkerFramesProcessor> queries = new ConcurrentDictionary<Guid, DataWorkerFramesProcessor>();
	private const int defaultLogVerbosity = 5;
	/// <summary>
	/// A single queue handed to every processor created in TryQueryData and read back by
	/// LoadStatisticsAsync.
	/// </summary>
	private readonly AsyncRawHttpDataWorkerResultQueue queue = new AsyncRawHttpDataWorkerResultQueue(defaultLogVerbosity, false, false);

	public void Dispose()
	{
		lock (@lock)
		{
			foreach (DataWorkerFramesProcessor query in queries.Values)
				query.Dispose();
			queries.Clear();
		}
	}

	public bool TryQueryData(DataQueryChannelParams queryChannelParams, AuthInfo authInfo, DataQueryCallback callback)
	{
		// The processor is built before the id check, so a duplicate id still creates one, which
		// is disposed at once.
		DataWorkerFramesProcessor query = new DataWorkerFramesProcessor(authInfo, queryChannelParams, defaultLogVerbosity, queue, callback);
		// Calling twice with the same QueryId returns false the second time, and the first
		// processor keeps running untouched.
		if (!queries.TryAdd(queryChannelParams.QueryId, query))
		{
			query.Dispose();

			return false;
		}

		// Start runs only after the entry is added, so this processor's results pass the
		// ContainsKey check in LoadStatisticsAsync.
		query.Start();

		return true;
	}

	public List<Guid> FilterCameraIds(List<Guid> queriesIds)
	{
		// Ids with no entry are skipped. For [a, b] with only a registered, the returned list is
		// [a].
		List<DataWorkerFramesProcessor> queriesForDisposing = new List<DataWorkerFramesProcessor>(queriesIds.Count);
		List<Guid> removedQueriesIds = new List<Guid>(queriesIds.Count);

		foreach (Guid queryId in queriesIds)
		{
			if (queries.TryGetValue(queryId, out DataWorkerFramesProcessor query))
			{
				queriesForDisposing.Add(query);
				removedQueriesIds.Add(queryId);
			}
		}

		// Matches are collected first, then each is stopped and then disposed, in that order.
		foreach (DataWorkerFramesProcessor query in queriesForDisposing)
		{
			query.Stop();
			query.Dispose();
		}

		return removedQueriesIds;
	}

	public IEnumerable<ChannelIdentity> GetServerArchiveRecords(Guid channelId)
	{
		// The query is lazy, so the dictionary is read when the caller enumerates the result, not
		// when this method returns.
		return queries.Where(x => x.Value.ChannelId == channelId)
			.Select(x =>
			{
				return new ChannelIdentity(x.Key, x.Value.ChannelId, x.Value.IsEnabled);
			});
	}

	public async Task<Gardalor.ClientServer.RawProcessors.MediaFrame> LoadStatisticsAsync(CancellationToken cancellationToken)
	{
		for (; ; )
		{
			Gardalor.ClientServer.RawProcessors.MediaFrame queryResult = await queue.DequeueAsync(cancellationToken);

			// A null from the queue ends the wait and is passed on to the caller.
			if (queryResult == null)
				return null;

			// Results from processors with no entry here are discarded, and the loop waits for the
			// next result.
			if (!queries.ContainsKey(queryResult.SourceId))
				continue;

			return queryResult;
		}
	}
}

/// <summary>
/// The servers' configuration as a single server's web-socket streams read it (the channels' bindings, for the
/// users' rights): this server's common configuration. The configuration store's reader (078 ServersConfigReader) reads
/// the store's file through IConfigService, which the single server does not have.
/// </summary>
internal class CommonConfigServersReader : Gardalor.ConfigProviding.IServersConfigReader
{
	private readonly Gardalor.Config.ICommonConfigReader _commonConfigReader;

	public CommonConfigServersReader(Gardalor.Config.ICommonConfigReader commonConfigReader)
	{
		_commonConfigReader = commonConfigReader;
	}

	public Gardalor.ConfigProviding.ServersConfig GetConfig()
	{
		// Builds a new ServersConfig from the current common configuration on each call.
		return new Gardalor.ConfigProviding.ServersConfig(_commonConfigReader.GetCommonConfig());
	}
}
