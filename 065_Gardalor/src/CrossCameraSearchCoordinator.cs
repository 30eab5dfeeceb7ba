/*
 * Runs one cross-camera search across several servers and merges their results. The constructor
 * creates a CrossCameraTrackingSearchServer per server key, all writing to one shared DataQueue
 * created with 2048, whose notifications call CheckQueue; StartServerSearches then sends each
 * server its filtered request. CheckQueue takes one item, maps its request id to a server, buffers
 * found parts per channel, records completion and NoArchive flags and asks for more.
 * AddFramesToResult then passes buffered parts to the callback. When every server is done and the
 * buffers are empty, the finished handler gets the NoArchive result and Close shuts everything
 * down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.NewArchive;
using CommonTools.DataQueue;

public class CrossCameraSearchCoordinator
{
	public CrossCameraSearchCoordinator(
		InteractiveSearchParams searchParams,
		FrameDecodingService frameDecodingService,
		IMultiServerConfigReader multiServerConfigReader,
		Action<FramePartWithReqId> recievedNewObject,
		SearchFinishedHandler crossCameraSearchFinished,
		FramePartLink sampleForSearch,
		Dictionary<Guid, List<Guid>> serverChannelsWithTracking)
	{
		if (multiServerConfigReader == null)
		{
			throw new ArgumentNullException(nameof(multiServerConfigReader));
		}

		_searchParams = searchParams;
		_frameDecodingService = frameDecodingService;
		_multiServerConfigReader = multiServerConfigReader;
		_recievedNewObject = recievedNewObject;
		_crossCameraSearchFinished = crossCameraSearchFinished;
		_sampleForSearch = sampleForSearch;
		InitializeResults(serverChannelsWithTracking);
	}

	private bool _requestCanceled;
	/// <summary>
	/// Set by Close and checked by NotifySearchFinished, so calls made after the first
	/// NotifySearchFinished (which ends in Close) return without invoking the handler. It is
	/// volatile so that a read on another thread sees the write.
	/// </summary>
	private volatile bool _searchCanceled;
	/// <summary>
	/// Maps server id to tracked channel ids. Its keys decide which servers are searched, and its
	/// channels decide both the per-server channel filter and the per-channel buffers.
	/// </summary>
	private Dictionary<Guid, List<Guid>> _serverChannelsWithTracking;
	private Dictionary<Guid, ServerSearchBase> _searchServers;
	/// <summary>
	/// Maps server id to the request id of its running search, which stays Guid.Empty until
	/// StartServerSearches assigns one; CheckQueue scans it to map an incoming reqId back to its
	/// server.
	/// </summary>
	private Dictionary<Guid, Guid> _searchTasksIds;
	private Dictionary<Guid, bool> _searchCompletedForServer;
	/// <summary>
	/// Set for a server when its finishing status carries NoArchive; servers skipped for having no
	/// channels keep false.
	/// </summary>
	private Dictionary<Guid, bool> _searchNoArchiveForServer;
	/// <summary>
	/// Maps channel id to found parts waiting to be passed to the callback.
	/// </summary>
	private Dictionary<Guid, Queue<FramePartWithReqId>> _framesByChannels;
	private DataQueue<DataWithReqId> _frameQueue;
	private readonly InteractiveSearchParams _searchParams;
	private readonly FrameDecodingService _frameDecodingService;
	private readonly IMultiServerConfigReader _multiServerConfigReader;
	private Action<FramePartWithReqId> _recievedNewObject;
	private SearchFinishedHandler _crossCameraSearchFinished;
	private readonly FramePartLink _sampleForSearch;

	public void StartServerSearches()
	{
		foreach (KeyValuePair<Guid, ServerSearchBase> searchServer in _searchServers)
		{
			Guid serverId = searchServer.Key;
			InteractiveSearchParams searchParams = FilterSearchParams(serverId, _searchParams);

			// IsSearchFinished is true here only when every server, including those not yet
			// reached in this loop, is marked completed. For example, when no server has a tracked
			// channel among the parameters, the last server triggers the finish and the method
			// returns.
			if (searchParams.ChannelParams.Count == 0)
			{
				// сервер не содержит каналов с включенной видеоаналитикой,
				// не заполняем сервера на которых отсутствуют каналы для поиска
				_searchCompletedForServer[serverId] = true;
				if (IsSearchFinished())
				{
					NotifySearchFinished();
					return;
				}
				continue;
			}
			// A new request id per start, so items still arriving for an earlier request no longer
			// match in CheckQueue.
			_searchTasksIds[serverId] = Guid.NewGuid();
			_searchCompletedForServer[serverId] = false;
		
			ServerSearchBase crossCameraSearchServer = searchServer.Value;
			
			crossCameraSearchServer.StartSearch(_searchTasksIds[serverId], searchParams, 10);
			// Asks for the first result; CheckQueue asks again after each item it takes for this
			// server's request.
			crossCameraSearchServer.RecieveData(_searchTasksIds[serverId]);
		}
	}

	public void NotifySearchFinished()
	{
		if (_searchCanceled)
		{
			return;
		}
		// True only if every server's finishing status reported NoArchive.
		bool searchResult = IsAnyServerContainsAllObjects();
		_crossCameraSearchFinished?.Invoke(searchResult);
		Close();
	}

	private InteractiveSearchParams FilterSearchParams(Guid serverId, InteractiveSearchParams searchParams)
	{
		List<Guid> channelsWithTracking = _serverChannelsWithTracking[serverId];
		// Copies the parameters, then keeps only the channel entries whose channel is tracked on
		// this server, in their original order.
		InteractiveSearchParams filteredParams = new InteractiveSearchParams(searchParams)
		{
			ChannelParams = new List<InteractiveSearchChannelParams>()
		};
		
		for(int i = 0; i < searchParams.ChannelParams.Count; i ++)
		{
			InteractiveSearchChannelParams channelParam = searchParams.ChannelParams[i];
			if (channelsWithTracking.Contains(channelParam.Channel))
			{
				filteredParams.ChannelParams.Add(channelParam);
			}
		}

		return filteredParams;
	}

	private bool IsSearchFinished()
	{
		// All is true on an empty dictionary, so a coordinator with no servers counts as finished.
		return _searchCompletedForServer.Values.All(b => b);
	}

	private bool IsAnyServerContainsAllObjects()
	{
		return _searchNoArchiveForServer.Values.All(b => b);
	}

	private void InitializeResults(Dictionary<Guid, List<Guid>> serverChannelsWithTracking)
	{
		_requestCanceled = false;
		_searchCanceled = false;
		_serverChannelsWithTracking = serverChannelsWithTracking;
		_searchServers = new Dictionary<Guid, ServerSearchBase>();
		_searchTasksIds = new Dictionary<Guid, Guid>();
		_searchCompletedForServer = new Dictionary<Guid, bool>();
		_searchNoArchiveForServer = new Dictionary<Guid, bool>();
		_framesByChannels = new Dictionary<Guid, Queue<FramePartWithReqId>>();
		_frameQueue = new DataQueue<DataWithReqId>(2048);
		// CheckQueue is registered as the queue's notification callback, together with the
		// SynchronizationContext current on the constructing thread, which is null when that
		// thread has none.
		_frameQueue.SetNotifyData(SynchronizationContext.Current, CheckQueue);
		foreach (KeyValuePair<Guid, List<Guid>> serverChannelsWithTrackingPair in _serverChannelsWithTracking)
		{
			foreach (Guid channelId in serverChannelsWithTrackingPair.Value)
			{
				// Add throws on a duplicate, so a channel id must appear under only one server.
				_framesByChannels.Add(channelId, new Queue<FramePartWithReqId>());
			}
		}
		foreach (KeyValuePair<Guid, List<Guid>> pair in _serverChannelsWithTracking)
		{
			Guid serverId = pair.Key;
			CrossCameraTrackingSearchServer crossCameraSearchServer = new CrossCameraTrackingSearchServer(_frameDecodingService, _multiServerConfigReader, serverId, _frameQueue);
			
			_searchServers.Add(serverId, crossCameraSearchServer);
			_searchTasksIds.Add(serverId, Guid.Empty);
			_searchCompletedForServer.Add(serverId, false);
			_searchNoArchiveForServer.Add(serverId, false);
		}
	}

	private void CheckQueue(object o)
	{
		try
		{
			// Each call handles at most one queued item.
			if (_frameQueue.Count == 0 || _requestCanceled)
			{
				return;
			}

			DataWithReqId data = _frameQueue.Dequeue();
			FramePartWithReqId frame = null;
			Guid serverId = Guid.Empty;
			// Items whose reqId matches no server's current request, or that are not found parts,
			// leave frame null and are dropped by the return below.
			foreach (KeyValuePair<Guid, Guid> searchTasksIdForServerIdPair in _searchTasksIds)
			{
				if (searchTasksIdForServerIdPair.Value == data.reqId)
				{
					serverId = searchTasksIdForServerIdPair.Key;
					frame = data as FramePartWithReqId;
				}
			}
			if (frame == null)
			{
				return;
			}

			// Only parts with a link are buffered, keyed by the status channel, which must be a
			// channel in the map. An item without a link can still carry the finish flags.
			if (frame.Link != null)
			{
				Guid channelId = frame.SearchStatus.Channel;
				_framesByChannels[channelId].Enqueue(frame);
			}
			if (frame.SearchStatus.SearchFinished)
			{
				_searchCompletedForServer[serverId] = true;
				if (frame.SearchStatus.NoArchive)
				{
					_searchNoArchiveForServer[serverId] = true;
				}
			}
			// Close sets _searchServers to null, so no further data is requested once the search
			// is closed.
			if (_searchServers != null)
			{
				_searchServers[serverId].RecieveData(data.reqId);
			}

			AddFramesToResult();
			
		}
		catch (Exception exc)
		{
			// Any failure, such as a status channel missing from the buffers, ends the whole
			// search before the error is logged.
			NotifySearchFinished();
			ErrorReporter.BugTrace(exc,"");
		}
	}

	private FramePartWithReqId DequeueNextFrame()
	{
		FramePartWithReqId result = null;
		// Takes from the first non-empty channel queue in the dictionary's enumeration order, so
		// one channel's backlog is drained before the next channel is served.
		foreach(KeyValuePair<Guid, Queue<FramePartWithReqId>> queueFramesForChannel in _framesByChannels)
		{
			if (queueFramesForChannel.Value.Count > 0)
			{
				result = queueFramesForChannel.Value.Dequeue();
				break;
			}
		}

		return result;
	}

	private void AddFramesToResult()
	{
		if (_searchServers == null)
		{
			NotifySearchFinished();
			return;
		}
		while (true)
		{
			// Completion is reported once all servers are done and no frames are still buffered.
			if (IsSearchFinished() && _framesByChannels.Values.All(q => q.Count == 0))
			{
				NotifySearchFinished();
				return;
			}
			
			// When the buffers are empty but servers are still running, the method just returns;
			// the next queue item calls it again.
			FramePartWithReqId frame = DequeueNextFrame();
			if (frame == null)
			{
				if (IsSearchFinished())
				{
					NotifySearchFinished();
				}
				return;
			}
			if (_sampleForSearch != null)
			{
				// The sample's own link is skipped so the seed is not reported as a new find. Link
				// is non-null here because only linked parts are buffered.
				if (frame.Link.id.Equals(_sampleForSearch.id))
				{
					continue;
				}
			}
			_recievedNewObject?.Invoke(frame);
		}
	}

	public void Close()
	{
		if (_searchServers != null)
		{
			foreach (KeyValuePair<Guid, ServerSearchBase> searchServerPair in _searchServers)
			{
				if (searchServerPair.Value != null)
				{
					searchServerPair.Value.Close();
				}
			}
			_searchServers = null;
		}
		// Any items still queued are discarded.
		while (_frameQueue.Count > 0)
		{
			FramePartWithReqId frame = (FramePartWithReqId)_frameQueue.Dequeue();
		}

		_recievedNewObject = null;
		_crossCameraSearchFinished = null;
		_searchCanceled = true;
	}
}
