/*
 * Runs one cross-camera tracking start request on a background thread and hands its result to a
 * callback on the caller's synchronization context. It also builds archive and interactive
 * analysis steps from the injected dependencies. StartSearch cancels any earlier run, stores the
 * parameters, callback and context, then starts a new worker. TaskThreadProc sends the request and
 * publishes the links and error flags into shared fields. It then posts CallTaskCompletedCallback
 * with its own thread as state. Each stage checks _taskIsStopped and compares the thread with
 * _taskThread, so a cancelled or superseded run drops its result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.Config;

public class CrossCameraTrackingService : SearchServiceBase
{
	/// <summary>
	/// Passed into every start request; unlike the other constructor arguments it is not
	/// null-checked.
	/// </summary>
	protected readonly AuthInfo Credentials;
	CrossCameraTrackingStartParameters _trackingStartParameters;
	private List<FramePartLink> _framePartLinks;
	private SynchronizationContext _syncContext;
	private Thread _taskThread;
	private SearchResultCallback _taskCompletedCallback;
	private bool _isConnectionError;
	private bool _isDeserializationError;
	/// <summary>
	/// Volatile because Cancel and StartSearch write it on the caller's thread while the worker and
	/// the posted callback read it.
	/// </summary>
	private volatile bool _taskIsStopped;

	private readonly IEnumerable<Plan> _plans;
	private readonly SystemFabricAnalyser _analyseSystemFabric;
	private readonly FrameDecodingService _frameDecodingService;
	private readonly IMultiServerConfigReader _multiServerConfigReader;

	public CrossCameraTrackingService(IEnumerable<Plan> plans, SystemFabricAnalyser analyseSystemFabric,
		FrameDecodingService frameDecodingService, IMultiServerConfigReader multiServerConfigReader, AuthInfo auth)
	{
		if (plans == null)
		{
			throw new ArgumentNullException("plans");
		}
		if (analyseSystemFabric == null)
		{
			throw new ArgumentNullException("analyseSystemFabric");
		}
		if (frameDecodingService == null)
		{
			throw new ArgumentNullException("frameDecodingService");
		}
		if (multiServerConfigReader == null)
		{
			throw new ArgumentNullException("multiServerConfigReader");
		}

		_plans = plans;
		_analyseSystemFabric = analyseSystemFabric;
		_frameDecodingService = frameDecodingService;
		_multiServerConfigReader = multiServerConfigReader;
		Credentials = auth;
	}

	private void TaskThreadProc()
	{
		// Fields are copied to locals because Cancel or a new StartSearch may replace them from
		// another thread while the request is running.
		var startParameters = _trackingStartParameters;
		var syncContext = _syncContext;
		// Exits when the run was cancelled before the thread began, or when a newer StartSearch
		// has already replaced _taskThread.
		if (startParameters == null || _taskIsStopped || !ReferenceEquals(_taskThread, Thread.CurrentThread))
			return;
		_framePartLinks = null;
		_isConnectionError = false;
		_isDeserializationError = false;
		// Results go into locals first and are copied to the shared fields only after the
		// ownership check below, so a stale worker cannot overwrite a newer search's result.
		List<FramePartLink> links = null;
		bool connectionError = false;
		bool deserializationError = false;
		try
		{
			using (ServerRequestExecutor fab = new ServerRequestExecutor(new CrossCameraTrackingStartRequest(string.Empty,
				startParameters.ChannelId, Credentials, startParameters)))
			{
				// The response is cast with 'as', so a response of any other type leaves links
				// null instead of throwing.
				var res = fab.GetResponse();
				if (_taskIsStopped)
					links = null;
				else
					links = res as List<FramePartLink>;
			}
		}
		catch (ServerConnectionException ex)
		{
			// The two known failures are turned into flags for the callback rather than rethrown;
			// other exception types are not caught here.
			connectionError = true;
			ErrorReporter.Log(ex, "Ошибка соединения с сервером при старте межкамерного трекинга");
		}
		catch (ServerRequestDeserializationException ex)
		{
			deserializationError = true;
			ErrorReporter.Log(ex, "Ошибка запроса межкамерного трекинга: сервер несовместим");
		}

		// Checked again after the blocking request, because cancellation or a new search may have
		// happened while it waited.
		if (_taskIsStopped || !ReferenceEquals(_taskThread, Thread.CurrentThread))
			return;
		_framePartLinks = links;
		_isConnectionError = connectionError;
		_isDeserializationError = deserializationError;

		// Posting sends the callback to the thread that called StartSearch. If that thread had no
		// synchronization context, the default one runs it on the thread pool.
		syncContext.Post(CallTaskCompletedCallback, Thread.CurrentThread);
	}

	/// <summary>
	/// Runs on the captured context with the worker thread as state. Cancel or a new search can
	/// occur between Post and this call, so ownership is checked once more before reading the
	/// shared fields.
	/// </summary>
	private void CallTaskCompletedCallback(object state)
	{
		if (_taskIsStopped || !ReferenceEquals(state, _taskThread))
			return;
		// Copied to a local so the null check and the call use the same delegate.
		var callback = _taskCompletedCallback;
		if (callback != null)
		{
			var args = new CrossCameraClientTaskCompletedArgs
			{
				FramePartLinks = _framePartLinks,
				IsConnectionError = _isConnectionError,
				IsDeserializationError = _isDeserializationError
			};

			callback(args);
		}
	}

	/// <summary>
	/// Any earlier search is cancelled first, but its thread is not joined. The old thread then
	/// finds it is no longer the current one and discards its result.
	/// </summary>
	public bool StartSearch(Guid channelId, DateTime time, CrossCameraTrackingStartSearchDirection searchDirection,
		bool isStart, SearchResultCallback completedCallback)
	{
		// Setting the stop flag makes the old worker discard its result at its next check, even
		// though it keeps running.
		Cancel();
		_trackingStartParameters = new CrossCameraTrackingStartParameters
		{
			OriginalFrameUtcTime = time, 
			ChannelId = channelId,
			SearchDirection = searchDirection,
			DecreaseRate = ThresholdDecreaseRate.Standard,
			IsStart = isStart
		};
		_taskCompletedCallback = completedCallback;
		// Must be cleared after Cancel, which sets it, or the new worker would exit immediately.
		_taskIsStopped = false;

		// When the caller has no context, a plain SynchronizationContext is used, whose Post
		// queues the callback to the thread pool.
		_syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
		// A background thread does not keep the process alive while the request is still blocking.
		_taskThread = new Thread(TaskThreadProc) { Name = "CrossCameraTrackingClientThread", IsBackground = true };
		_taskThread.Start();
		// Always returns true; the outcome arrives only through the callback.
		return true;
	}

	/// <summary>
	/// Leaves _taskThread and the callback in place; a callback that is already posted is dropped
	/// by its _taskIsStopped check.
	/// </summary>
	public void Cancel()
	{
		_taskIsStopped = true;
		_framePartLinks = null;
		_trackingStartParameters = null;

		_isConnectionError = false;
		_isDeserializationError = false;
	}

	public virtual AnalysedPart CreateArchiveOperation(
		FramePartLink framePart, AnalysisContext crossCameraTrackingApplicationConfigReader, 
		ArchiveFramesReceiverFabric parameters)
	{
		return new ArchiveFrameTrackingStep(_plans, _analyseSystemFabric, framePart, parameters, 
			crossCameraTrackingApplicationConfigReader, _frameDecodingService, _multiServerConfigReader);
	}

	public virtual AnalysedPart CreateInteractiveOperation(IndexatorPattern indexPattern,
		ServerTrackingDataBlock trackingData, AnalysisContext crossCameraTrackingApplicationConfigReader)
	{
		return new PatternFrameSearch(_plans, _analyseSystemFabric, _frameDecodingService, indexPattern,
			trackingData, crossCameraTrackingApplicationConfigReader, _multiServerConfigReader);
	}

	/// <summary>
	/// Delegates directly to FramePartMerger.BuildTimedParts.
	/// </summary>
	public List<ArchiveInterval> ConvertFrameParts(List<FramePartWithReqId> framePartWithReqIds)
	{
		return FramePartMerger.BuildTimedParts(framePartWithReqIds);
	}
}
