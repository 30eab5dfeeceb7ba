/*
 * Replicates one channel's archive frames from the server that the config assigns to that channel,
 * and passes each frame on through the NewFrame event. StartReplication gets credentials and
 * config, with the backup config as a fallback, disposes any earlier client, then sends the first
 * request for frames at or after the start time. From then on each OnFramesReceived callback that
 * carries a frame raises NewFrame and sends the next request. The transfer is therefore a chain of
 * one request per callback. A callback with no frame ends the chain with either the completed
 * handlers or the connection-lost handlers. Those handlers live in delegate fields that are
 * updated without a lock.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;

// ReSharper disable once CheckNamespace
internal partial class ChannelReplicator : IChannelReplicator
{
	private ReplicationClient _replicationClient;

	private readonly Guid _channelId;

	private readonly IStorageService _storageService;

	private readonly IArchiveFramesReceiverFabric _framesReceiverFabric;

	private readonly IConfigStorageService _configStorageService;

	private const int MaxAttempts = 4;

	private Action _connectionLost;

	private Action _replicationCompleted;

	private readonly IMcLogger _logger = LoggerHub.ConfigStorageServerLogger;

	public event Action<RawFrameWrapper> NewFrame;

	public void AddConnectionLostHandler(Action handler)
	{
		// Lock-free add: it combines the handler with a snapshot and publishes the result with
		// CompareExchange. If another thread changed the field in the meantime, CompareExchange
		// returns the newer list and the loop retries on it, so concurrent adds or removes are not
		// lost.
		var current = _connectionLost;
		Action original;
		do
		{
			original = current;
			var updated = (Action)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref _connectionLost, updated, original);
		} while ((object)current != original);
	}

	/// <summary>
	/// Same compare-and-swap loop as the add, using Delegate.Remove. Removing a handler that was
	/// never added leaves the list unchanged.
	/// </summary>
	public void RemoveConnectionLostHandler(Action handler)
	{
		var current = _connectionLost;
		Action original;
		do
		{
			original = current;
			var updated = (Action)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref _connectionLost, updated, original);
		} while ((object)current != original);
	}

	/// <summary>
	/// Same lock-free combine loop as AddConnectionLostHandler, applied to the completion handlers.
	/// </summary>
	public void AddReplicationCompletedHandler(Action handler)
	{
		var current = _replicationCompleted;
		Action original;
		do
		{
			original = current;
			var updated = (Action)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref _replicationCompleted, updated, original);
		} while ((object)current != original);
	}

	/// <summary>
	/// Same lock-free remove loop, applied to the completion handlers.
	/// </summary>
	public void RemoveReplicationCompletedHandler(Action handler)
	{
		var current = _replicationCompleted;
		Action original;
		do
		{
			original = current;
			var updated = (Action)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref _replicationCompleted, updated, original);
		} while ((object)current != original);
	}

	public double FrameIntervalSeconds()
	{
		// 250 ms expressed in seconds, which is 0.25.
		return 250.0 / 1000.0;
	}

	public double ReplicationTimeoutMs()
	{
		// 180000 ms, or three minutes.
		return 180000.0;
	}

	public ChannelReplicator(Guid channelId, IStorageService storageService, IArchiveFramesReceiverFabric framesReceiverFabric, IConfigStorageService configStorageService)
	{
		_channelId = channelId;
		_storageService = storageService;
		_framesReceiverFabric = framesReceiverFabric;
		_configStorageService = configStorageService;
		_logger.LogInfo($"Начали реплицировать канал: {channelId}.");
	}

	public void StartReplication(DateTime startTime)
	{
		var storageAuthInfo = _storageService.GetStorageInfo().StorageAuthInfo;
		var user = new User
		{
			Name = storageAuthInfo.UserName,
			PassHash = storageAuthInfo.Password
		};
		CommonConfig commonConfig;
		// Config from storage is preferred. Any exception while loading it falls back to the copy
		// kept by the config storage service.
		try
		{
			commonConfig = _storageService.LoadStorageSettings().ReceiveConfig();
		}
		catch (Exception exception)
		{
			_logger.LogInfo("Не смогли получить конфигурацию с хранилища, берем из бекапа. " + exception);
			commonConfig = _configStorageService.GetConfig();
		}
		// Any earlier client is disposed before the server check. A restart that finds no server
		// for the channel therefore still ends the previous replication.
		var secServer = commonConfig.GetServerByChannel(_channelId);
		((IReplicationClient)_replicationClient)?.Dispose();
		// No server owns the channel: nothing is requested and no event is raised.
		if (secServer == null)
		{
			return;
		}
		// Both the received and the request-failed callbacks go to OnFramesReceived. The first
		// request passes startTime with AfterOrEqual, and every later request passes null for the
		// time.
		_replicationClient = new ReplicationClient(_framesReceiverFabric, _channelId, user, secServer.GetServerUrl(), true);
		((IReplicationClient)_replicationClient).AddFramesReceivedHandler(OnFramesReceived);
		((IReplicationClient)_replicationClient).AddRequestFailedHandler(OnFramesReceived);
		((IReplicationClient)_replicationClient).RequestNextFrames(rotatedFirst: true, 1.0, active: false, wait: true, 32, Guid.Empty, SearchTypes.AfterOrEqual, startTime, false, false, false);
	}

	private void OnFramesReceived(Guid channelId, FrameResult result)
	{
		// A null result counts as a lost connection, and no further request is sent.
		if (result == null)
		{
			RaiseConnectionLost();
			return;
		}
		// A result without a frame ends the chain: IsCompleted true means replication is done,
		// while false or null counts as a lost connection.
		if (((IFrameResult)result).frame == null)
		{
			if (result.IsCompleted == true)
			{
				RaiseReplicationCompleted();
			}
			else
			{
				RaiseConnectionLost();
			}
			return;
		}
		// The finally block issues the next request even if a NewFrame subscriber throws, so the
		// chain keeps going while the exception still reaches the caller.
		try
		{
			this.RaiseNewFrame(((IFrameResult)result).frame.FrameWrapper);
		}
		finally
		{
			((IReplicationClient)_replicationClient).RequestNextFrames(rotatedFirst: true, 1.0, active: false, wait: true, 32, Guid.Empty, SearchTypes.AfterOrEqual, null, false, false, false);
		}
	}

	/// <summary>
	/// Stops the client but keeps the reference. Does nothing if no client has been created yet.
	/// </summary>
	public void Stop()
	{
		((IReplicationClient)_replicationClient)?.Stop();
	}

	private void RaiseReplicationCompleted()
	{
		_replicationCompleted?.Invoke();
	}

	private void RaiseConnectionLost()
	{
		_connectionLost?.Invoke();
	}

	private void RaiseNewFrame(RawFrameWrapper rawFrame)
	{
		this.NewFrame?.Invoke(rawFrame);
	}
}
