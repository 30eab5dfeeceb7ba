/*
 * Shares one PostgreSqlMotionStorage across every camera that asks for it, records each camera id,
 * and periodically drops stored partitions older than the earliest archived frame among those
 * cameras. GetOrCreateStorage sets the storage and events reader that FlushIfDue later relies on,
 * so it has to run first. One lock guards all mutable state, and a flush blocks inside that lock
 * for up to 60 seconds.
 */
using Gardalor.Analysis;
using Gardalor.Archiving;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public class MoDbStorageManager
{
	public static MoDbStorageManager Instance
	{
		get
		{
			lock (InstanceLock)
			{
				return _instance
					?? (_instance = new MoDbStorageManager());
			}
		}
	}

	public PostgreSqlMotionStorage GetOrCreateStorage(Guid cameraId, ArchiveDatabaseConfig config, Gardalor.Archiving.IArchiveEventsReader eventsReader)
	{
		lock (_syncRoot)
		{
			if (_storage == null)
			{
				// Only the first caller's config and events reader take effect, and later calls'
				// arguments are ignored.
				_storage = new PostgreSqlMotionStorage(config, null);
				_eventsReader = eventsReader;
				PluginContext.LogManager?.LogDebug(
					"MoDbStorageManager: MoDbPostgreSqlStorage created");
			}

			// The duplicate check keeps the list unique, so each camera is queried once per flush.
			if (!_cameraIds.Contains(cameraId))
			{
				_cameraIds.Add(cameraId);
			}

			return _storage;
		}
	}

	public void FlushIfDue()
	{
		lock (_syncRoot)
		{
			DateTime now = DateTime.UtcNow;
			// The strict comparison means a call exactly 60 seconds after the last flush still
			// returns early. The initial MinValue lets the first call through.
			if ((now - _lastFlushTime).TotalSeconds <= FlushIntervalSeconds)
			{
				return;
			}

			{
				DateTime threshold = GetEarliestFirstFrameTime();
				// The time is stamped before cleanup, so a slow or failing cleanup is not retried
				// until the next interval.
				_lastFlushTime = now;
				// Wait returns after at most 60 seconds even if cleanup is still running. A fault
				// inside the task surfaces here as an AggregateException.
				Task.Run(async () =>
					{
						await _storage.CleanupOldPartitionsAsync(threshold);
					}).Wait(60000);
			}
		}
	}

	/// <summary>
	/// Returns the earliest of the cameras' earliest archived frames, so only data older than every
	/// camera's archive start is removed. Returns DateTime.MinValue when no camera reports a frame.
	/// </summary>
	private DateTime GetEarliestFirstFrameTime()
	{
		DateTime? timeStamp = null;
		foreach (var cameraId in _cameraIds)
		{
			// Searching forward from DateTime.MinValue yields the camera's earliest stored frame.
			_eventsReader.FindVideoFrameNearest(cameraId, DateTime.MinValue, out _, out _, out _, out _, out _,
				out DateTime? firstFrameTs, FrameSearchDirection.Next);
			if (firstFrameTs != null && (timeStamp == null || firstFrameTs < timeStamp))
			{
				timeStamp = firstFrameTs.Value;
			}
		}

		return timeStamp ?? DateTime.MinValue;
	}

	private readonly object _syncRoot = new object();
	private readonly List<Guid> _cameraIds = new List<Guid>();
	private DateTime _lastFlushTime = DateTime.MinValue;

	private MoDbStorageManager()
	{
	}


	private static readonly object InstanceLock = new object();
	private const int FlushIntervalSeconds = 60;
	private static MoDbStorageManager _instance;
	private PostgreSqlMotionStorage _storage;
	private IArchiveEventsReader _eventsReader;
}
