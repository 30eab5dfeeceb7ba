/*
 * Pulls archived video frames for one channel from the server that owns it and forwards each frame
 * to subscribers. RequestFramesFrom reads the storage credentials and fetches the shared config
 * from the storage, falling back to the locally provided config on any error. It then finds the
 * channel's server and opens a new archive search from the given start time. Each received frame
 * is raised through NewFrame, and the next batch is then requested, until a result without a frame
 * raises end-of-stream or failure. The failed and end-of-stream handlers are kept as delegates
 * changed by lock-free compare-and-swap loops.
 */
using System;
using System.Threading;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

internal class ChannelReplicator : IChannelReplicator {
	private ArchiveFrameSearch _frameSearch;
	private readonly Guid _channelId;
	private readonly IStorageSessionManager _storageSessionManager;
	private readonly ArchiveFramesReceiverFabric _receiverFabric;
	private readonly IConfigProvider _configProvider;
	private Action _failed;
	private Action _endOfStream;

	public event Action<RawFrameWrapper> NewFrame;

	/// <summary>
	/// Builds the combined delegate from the value read. If another thread replaced _failed in the
	/// meantime, CompareExchange returns that newer value and the loop retries with it, so
	/// concurrent adds are not lost.
	/// </summary>
	public void AddFailedHandler(Action handler) {
		var current = _failed;
		Action original;
		do {
			original = current;
			Action combined = (Action)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref _failed, combined, original);
		} while (current != original);
	}

	/// <summary>
	/// Same loop using Delegate.Remove. Removing a handler that is not present yields the same
	/// delegate, so the exchange succeeds on the first pass and nothing changes.
	/// </summary>
	public void RemoveFailedHandler(Action handler) {
		var current = _failed;
		Action original;
		do {
			original = current;
			Action combined = (Action)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref _failed, combined, original);
		} while (current != original);
	}

	public void AddEndOfStreamHandler(Action handler) {
		var current = _endOfStream;
		Action original;
		do {
			original = current;
			Action combined = (Action)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref _endOfStream, combined, original);
		} while (current != original);
	}

	public void RemoveEndOfStreamHandler(Action handler) {
		var current = _endOfStream;
		Action original;
		do {
			original = current;
			Action combined = (Action)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref _endOfStream, combined, original);
		} while (current != original);
	}

	public double RetryBackoffFactor() {
		return 0.25d;
	}

	/// <summary>
	/// 180000 milliseconds is three minutes.
	/// </summary>
	public double IdleTimeoutMs() {
		return 180000d;
	}

    private readonly global::Gardalor.IMcLogger _logger = LoggerProvider.ServerLogger;
    public ChannelReplicator(Guid channelId, IStorageSessionManager storageSessionManager, ArchiveFramesReceiverFabric receiverFabric, IConfigProvider configProvider) {
		_channelId = channelId;
		_storageSessionManager = storageSessionManager;
		_receiverFabric = receiverFabric;
		_configProvider = configProvider;
		_logger.LogInfo($"Начали реплицировать канал: {channelId}.");
	}

	public void RequestFramesFrom(DateTime startTime) {
        Gardalor.AuthInfo storageAuthInfo = _storageSessionManager.GetStorageInfo().StorageAuthInfo;
		User user = new User {
			Name = storageAuthInfo.UserName,
			PassHash = storageAuthInfo.Password
		};
		CommonConfig commonConfig;
		try {
			commonConfig = _storageSessionManager.GetConfigStorageServer().ReceiveConfig();
        }
        catch (Exception e) {
            _logger.LogInfo($"Не смогли получить конфигурацию с хранилища, берем из бекапа. " + e);
            commonConfig = _configProvider.GetConfig();
        }

        SecServer server = commonConfig.GetServerByChannel(_channelId);

        // Disposed before the null check, so a channel with no owning server in the config still
        // ends any earlier search. No new search is started and no handler is raised.
        _frameSearch?.Dispose();
        if (server == null) {
			return;
		}

        _frameSearch = new ArchiveFrameSearch(_receiverFabric, _channelId, user, server.GetServerUrl(), true);
        _frameSearch.AddFramesReceivedHandler(OnFramesReceived);
        // Errors are routed to the same callback, so they are classified by OnFramesReceived like
        // any other result.
        _frameSearch.AddErrorHandler(OnFramesReceived);
        // Only this first request passes startTime; the follow-up requests in OnFramesReceived
        // pass null in that position.
        _frameSearch.RequestNextFrames(true, ClientConfigProvider.FramesRequestCount, false, true, 32, AddressHelper.EmptyId, SearchTypes.Video, startTime, false, false, false);
	}

	public void Stop2() {
		_frameSearch?.Stop();
	}

	private void OnFramesReceived(Guid id, ArchiveFrameResult result) {
		if (result == null) {
			RaiseFailed();
		}
		else
		{
			// A result without a frame counts as end of stream only when IsEndOfStream is exactly
			// true; false or null is reported as failure.
			if (((FrameResponse)result).frame == null) {
				bool? isEndOfStream = result.IsEndOfStream;
				bool flag = true;
				if (isEndOfStream.GetValueOrDefault() == flag && isEndOfStream.HasValue) {
					RaiseEndOfStream();
				}
				else {
					RaiseFailed();
				}
			}
			else
			{
				// The next batch is requested in finally, so the search continues even if a
				// NewFrame subscriber throws; the exception still propagates out of this callback.
				try {
					RaiseNewFrame(((FrameResponse)result).frame.FrameWrapper);
				}
				finally {
					_frameSearch.RequestNextFrames(true, ClientConfigProvider.FramesRequestCount, false, true, 32, AddressHelper.EmptyId, SearchTypes.Video, null, false, false, false);
				}
			}
		}
	}

	private void RaiseEndOfStream() {
		// Copying the delegate to a local before invoking avoids a race where the last handler is
		// removed between the null check and the call.
		Action endOfStream = _endOfStream;
		endOfStream?.Invoke();
	}

	private void RaiseFailed() {
		Action failed = _failed;
		failed?.Invoke();
	}

	private void RaiseNewFrame(RawFrameWrapper rawFrame) {
		Action<RawFrameWrapper> raiseNewFrame = NewFrame;
		raiseNewFrame?.Invoke(rawFrame);
	}
}
