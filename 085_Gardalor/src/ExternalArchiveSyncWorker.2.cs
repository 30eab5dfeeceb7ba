/*
 * Runs external archive synchronisation on its own background thread, which the constructor starts
 * once every field is set. The loop idles while IsEnabled is false and is gated by a 250 ms
 * elapsed check. After a completed sync it also waits out the optional delay. It then opens a sync
 * scope and pushes frames through ExternalArchiveFrameSync until frames run out, syncing is
 * disabled or the scope expires. Dispose only sets a flag that the loop polls, so the thread stops
 * after its current step.
 */
using System;
using System.Threading;

internal class ExternalArchiveSyncWorker : IDisposable
{
	private const int PauseMs = 500;

	/// <summary>
	/// Written by Dispose on the caller's thread and polled by Run; volatile so the worker thread
	/// sees the change.
	/// </summary>
	private volatile bool _disposed;

	private readonly ExternalArchiveFrameSync _frameSync;

	private readonly ITimeSpanFactory _syncMonitorProvider;

	private readonly double _syncDelayMs;

	private readonly double _syncIntervalMs;

	/// <summary>
	/// Set from outside while Run reads it both between passes and between frames; volatile for the
	/// same reason as _disposed.
	/// </summary>
	private volatile bool _isEnabled;

	private readonly double _syncTimeoutMs;

	///<summary>
	///индикатор включенного архива
	///</summary>
	public bool IsEnabled
	{
		get
		{
			return _isEnabled;
		}
		set
		{
			_isEnabled = value;
		}
	}

	public void Dispose()
	{
		_disposed = true;
	}

	public ExternalArchiveSyncWorker(Guid channelId, ISyncMonitor monitoring, IArchiveInfo archiveInfo, IArchiveWriter archiveWriter, IExternalFrameReceiver externalArchiveFramesReceiver, ITimeSpanFactory externalSyncMonitorProvider, double syncDelayMs = 0.0)
	{
		if (monitoring == null)
		{
			throw new ArgumentNullException("monitoring");
		}
		if (archiveInfo == null)
		{
			throw new ArgumentNullException("archiveInfo");
		}
		if (archiveWriter == null)
		{
			throw new ArgumentNullException("archiveWriter");
		}
		if (externalArchiveFramesReceiver == null)
		{
			throw new ArgumentNullException("externalArchiveFramesReceiver");
		}
		if (externalSyncMonitorProvider == null)
		{
			throw new ArgumentNullException("externalSyncMonitorProvider");
		}
		_syncMonitorProvider = externalSyncMonitorProvider;
		_syncDelayMs = syncDelayMs;
		_disposed = false;
		_frameSync = new ExternalArchiveFrameSync(channelId, monitoring, archiveInfo, archiveWriter, externalArchiveFramesReceiver);
		_syncIntervalMs = externalArchiveFramesReceiver.GetSyncInterval();
		_syncTimeoutMs = externalArchiveFramesReceiver.GetSyncTimeout();
		// The thread is started last so Run sees every field assigned above.
		new Thread(Run, ArchiveUtils.GetThreadStackSize())
		{
			IsBackground = true,
			Name = "External Arch Sync"
		}.Start();
	}

	private void Run()
	{
		try
		{
			int lastCheckTick = 0;
			int lastSyncTick = 0;
			// One scope provider, built from the receiver's sync interval, serves the whole life
			// of the thread and is disposed when the loop ends.
			using (ISyncScopeProvider monitor = _syncMonitorProvider.CreateTimeSpan(_syncIntervalMs))
			{
				while (!_disposed)
				{
					try
					{
						if (!IsEnabled)
						{
							Thread.Sleep(250);
							continue;
						}
						if (!ArchiveUtils.CheckElapsed(ref lastCheckTick, 250.0))
						{
							Thread.Sleep(250);
							continue;
						}
						// Holds off new syncs for _syncDelayMs after the last completed sync;
						// lastSyncTick stays 0 until a sync completes.
						if (_syncDelayMs > 0.0 && ArchiveUtils.IsWithinPeriod(lastSyncTick, _syncDelayMs))
						{
							Thread.Sleep(500);
							continue;
						}
						using (ISyncScope scope = monitor.OpenScope(500, _syncTimeoutMs))
						{
							// No scope was granted within the 500 ms wait, so the loop goes back
							// to the top.
							if (scope == null)
							{
								continue;
							}
							if (_frameSync.TryStartSync())
							{
								while (!_disposed && _frameSync.HasNextFrame())
								{
									if (!IsEnabled || scope.IsExpired)
									{
										break;
									}
									bool throttled;
									_frameSync.SyncNextFrame(out throttled);
									scope.SetLastSyncTime(_frameSync.LastSyncTime);
									if (throttled)
									{
										Thread.Sleep(500);
									}
								}
							}
							// Only a completed sync restarts the delay window; a sync cut short by
							// expiry or disabling is retried without that delay.
							if (_frameSync.IsCompleted)
							{
								lastSyncTick = Environment.TickCount;
							}
							_frameSync.EndSync();
						}
					}
					catch (Exception ex)
					{
						// Errors are logged and the loop continues, so one failing pass does not
						// end the thread.
						ArchiveLog.Error(ex, "mdkwmdwkmk");
					}
				}
			}
		}
		catch (Exception ex2)
		{
			ArchiveLog.Error(ex2, "cklwkwk");
		}
		finally
		{
			// Runs once when the thread ends, whether through Dispose or an exception outside the
			// loop.
			_frameSync.EndSync();
		}
	}
}
