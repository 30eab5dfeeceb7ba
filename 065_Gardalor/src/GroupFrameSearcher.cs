/*
 * Runs one cross-camera search split across modules and merges their results into a single ordered
 * list. Init creates a ChannelSearcher per module, a result queue per channel, and one shared
 * output queue whose callback is tied to the SynchronizationContext current at construction.
 * StartSearches sends each module its own subset of channel parameters under a new request id. The
 * callback routes each result by request id, sets the finished and no-archive flags, asks that
 * module for more, and moves queued parts into the list through the indexer. Completion is
 * reported once, after which Release clears the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;

using Gardalor.Archiving;

using Gardalor.Archiving.InteractiveSearch;
using CommonTools.DataQueue;

public class GroupFrameSearcher
{
	private bool _isDisposing;
	private volatile bool _isDisposed;

	private Dictionary<Guid, List<Guid>> _searchData;
	private Dictionary<Guid, IChannelSearcher> _module2DataManager;
	private Dictionary<Guid, Guid> _module2RequestGuid;
	private Dictionary<Guid, bool> _module2RequestSearchFinished;

	/// <summary>
	/// Set when a module's final status reports no archive; success is reported only if this holds
	/// for every module.
	/// </summary>
	private Dictionary<Guid, bool> _module2Interrupted;

	/// <summary>
	/// Despite its name, this map is keyed by channel id, not by module id.
	/// </summary>
	private Dictionary<Guid, Queue<FramePartWithReqId>> _module2SearchResultsQueue;
	private DataQueue<DataWithReqId> _outputDataQueue;
	private readonly InteractiveSearchParams _searchParams;
	private readonly IFramePartIndexer _dataExtractor;
	private readonly List<FramePartWithReqId> _addedParts;

	private Action<FramePartWithReqId, int> _onFramePartReceived;
	private SearchCompletedCallback _searchFinished;
	private readonly FramePartLink _findFramePartLink;

	public GroupFrameSearcher(InteractiveSearchParams pars, IFramePartIndexer dataExtractor, Action<FramePartWithReqId, int> onFramePartReceived, SearchCompletedCallback onComplete, FramePartLink findFramePartLink, Dictionary<Guid, List<Guid>> searchData)
	{
		this._searchParams = pars;
		this._dataExtractor = dataExtractor;
		this._onFramePartReceived = onFramePartReceived;
		this._searchFinished = onComplete;
		this._findFramePartLink = findFramePartLink;
		Init(searchData);
		_addedParts = new List<FramePartWithReqId>();
	}

	public void StartSearches()
	{
		foreach (KeyValuePair<Guid, IChannelSearcher> pair in this._module2DataManager)
		{
			Guid camMoidule = pair.Key;
			// Keeps only the channel parameters of this module's channels; a module left with none
			// counts as finished at once.
			InteractiveSearchParams prms = GetModuleSearchParams(camMoidule, _searchParams);
			if (prms.ChannelParams.Count != 0)
			{

				this._module2RequestGuid[camMoidule] = Guid.NewGuid();
				this._module2RequestSearchFinished[camMoidule] = false;
				var manager = pair.Value;
				manager.StartSearchResultReceiving(this._module2RequestGuid[camMoidule], prms, 10);
				manager.StartRequestProcessing(this._module2RequestGuid[camMoidule]);
			}
			else
			{
				this._module2RequestSearchFinished[camMoidule] = true;
				// If this empty module was the last one unfinished, completion is reported and no
				// further modules are started.
				if (AreAllModulesSearchFinished())
				{
					NotifyCompletion();
					return;
				}
			}

		}
	}

	public void NotifyCompletion()
	{
		if (_isDisposed)
			return;
		// success is true only when every module ended with no archive; with no modules at all,
		// All returns true.
		var success = AreAllModulesReceivedFrames();
		if (_searchFinished != null)
			_searchFinished(success);
		Release();
	}

	private InteractiveSearchParams GetModuleSearchParams(Guid moduleId, InteractiveSearchParams prms)
	{
		var channels = _searchData[moduleId];

		var result = new InteractiveSearchParams(prms)
		{
			ChannelParams = new List<InteractiveSearchChannelParams>()
		};

		for (var i = 0; i < prms.ChannelParams.Count; i++)
		{
			var channelParam = prms.ChannelParams[i];
			if (channels.Contains(channelParam.Channel))
				result.ChannelParams.Add(channelParam);
		}
		return result;
	}

	private bool AreAllModulesSearchFinished()
	{
		return _module2RequestSearchFinished.Values.All(finished => finished == true);
	}

	private bool AreAllModulesReceivedFrames()
	{
		return _module2Interrupted.Values.All(finished => finished == true);
	}

	private void Init(Dictionary<Guid, List<Guid>> searchData)
	{
		_isDisposing = false;
		_isDisposed = false;

		_searchData = searchData;
		_module2DataManager = new Dictionary<Guid, IChannelSearcher>();
		_module2RequestGuid = new Dictionary<Guid, Guid>();
		_module2RequestSearchFinished = new Dictionary<Guid, bool>();
		_module2Interrupted = new Dictionary<Guid, bool>();
		_module2SearchResultsQueue = new Dictionary<Guid, Queue<FramePartWithReqId>>();
		_outputDataQueue = new DataQueue<DataWithReqId>(2048, false, false);
		_outputDataQueue.SetNotifyData(SynchronizationContext.Current, OutputDataQueueDequeueCallback, false);

		foreach (var moduleChannelData in _searchData)
		{
			foreach (var channel in moduleChannelData.Value)
			{
				// Dictionary.Add throws if the same channel id is listed under two modules.
				_module2SearchResultsQueue.Add(channel, new Queue<FramePartWithReqId>());
			}
		}

		foreach (var moduleChannelData in _searchData)
		{
			var module = moduleChannelData.Key;
			var proc = new ChannelSearcher(module, _outputDataQueue);
			_module2DataManager.Add(module, proc);
			_module2RequestGuid.Add(module, Guid.Empty);
			_module2RequestSearchFinished.Add(module, false);
			_module2Interrupted.Add(module, false);

		}
	}

	private void OutputDataQueueDequeueCallback(object state)
	{
		try
		{
			if (_outputDataQueue.Count == 0 || _isDisposing)
				return;

			var dequeuedDataWithReqId = _outputDataQueue.Dequeue();

			FramePartWithReqId framePart = null;

			var moduleId = Guid.Empty;
			// The request id identifies the module; data whose id matches no module is dropped,
			// because framePart stays null.
			foreach (var keyValuePair in _module2RequestGuid)
			{
				if (keyValuePair.Value == dequeuedDataWithReqId.reqId)
				{
					moduleId = keyValuePair.Key;
					framePart = dequeuedDataWithReqId as FramePartWithReqId;
				}
			}

			if (framePart == null)
				return;
			// Parts without a link or motion object are not queued, but their status still updates
			// the flags below.
			if (framePart.Link != null && framePart.MotionObjectFrame != null)
			{
				var chId = framePart.SearchStatus.Channel;
				// A channel missing from the search data throws here, and the catch then ends the
				// whole search.
				_module2SearchResultsQueue[chId].Enqueue(framePart);
			}

            if (framePart.SearchStatus.SearchFinished)
            {
                _module2RequestSearchFinished[moduleId] = true;

                if (framePart.SearchStatus.NoArchive)
                    _module2Interrupted[moduleId] = true;
            }
			if (_module2DataManager != null)
				_module2DataManager[moduleId].StartRequestProcessing(dequeuedDataWithReqId.reqId);
			MoveToModulesFrames();

		}
		catch (Exception ex)
		{
			// Any failure ends the search through the normal completion path, and the error is
			// logged afterwards.
			NotifyCompletion();
			ErrorLogger.Error(ex, "");
		}
	}

	private FramePartWithReqId GetModulesNextFrame()
	{
		FramePartWithReqId result = null;
		// Takes one part per call from the first non-empty channel queue, in the dictionary's
		// enumeration order.
		foreach (var channelQueue in _module2SearchResultsQueue)
		{
			var queue = channelQueue.Value;
			if (queue.Count > 0)
			{
				result = queue.Dequeue();
				break;
			}
		}
		return result;
	}

	private void MoveToModulesFrames()
	{
		if (_module2DataManager == null)
		{
			NotifyCompletion();
			return;
		}

		while (true)
		{
			// Once every module is finished and no frames are still queued, completion is reported
			// straight away.
			if (AreAllModulesSearchFinished() && _module2SearchResultsQueue.Values.All(q => q.Count == 0))
			{
				NotifyCompletion();
				return;
			}

			var fpr = GetModulesNextFrame();

			if (fpr == null)
			{
				if (AreAllModulesSearchFinished())
					NotifyCompletion();
				return;
			}

			if (_findFramePartLink != null)
			{

				// The starting part itself is skipped when a module returns it.
				if (fpr.Link.id.Equals(_findFramePartLink.id))
					continue;
			}


			// The indexer picks a position within the parts added so far, and that same index is
			// passed to the callback with the part.
			var index = _dataExtractor.GetInsertIndex(fpr, _addedParts);

			_addedParts.Insert(index, fpr);
			if (this._onFramePartReceived != null)
				_onFramePartReceived(fpr, index);

		}
	}

	public void Release()
	{
		if (this._module2DataManager != null)
		{
			foreach (var pair in _module2DataManager)
			{
				if (pair.Value != null)
					pair.Value.Release();
			}
			_module2DataManager = null;
		}


		// Results still waiting in the output queue are discarded.
		while (_outputDataQueue.Count != 0)
			_outputDataQueue.Dequeue();
		this._addedParts.Clear();
		this._onFramePartReceived = null;
		this._searchFinished = null;
		_isDisposed = true;
	}
}
