/*
 * Records the intervals in which live frames arrived for one source and serves them as a date
 * queue. Frame timestamps go into a SyncIntervalTracker, which is written now and then to a
 * per-source file and read back by LoadIntervals. TryDequeue hands the tracked intervals, the
 * current UTC time and a 45000 ms wait floor to a SyncIntervalFinder. Dispose writes the intervals
 * one last time.
 */
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.Util;

class SynchronousFrameSender : IDisposable, IDateQueue
{
	private readonly SyncIntervalFinder _frameRateController;
	private readonly SyncIntervalTracker _plotStartEndInMemorySaver;
	private readonly Guid _sourceGuid;
	private int _minSaveIntervalMs = 0;
	private const double _minSaveIntervalMsMax = 120000;

	// Чтобы не заиметь слишком маленький интервал ожидания
	private const double _absoluteMinWaitIntervalMs = 45000;
	// Чтобы не слишком часто теребить сохранение инфы о внешних интервалах
	private const double _minExternalIntervalsRecheckMs = 2000;

	public SynchronousFrameSender(Guid sourceGuid)
	{
		_sourceGuid = sourceGuid;
		_frameRateController = new SyncIntervalFinder();
		_plotStartEndInMemorySaver = new SyncIntervalTracker(_minExternalIntervalsRecheckMs);
	}

	public void NotifyAboutRealtimeVideoFrame(RawFrameWrapper frame)
	{
		_plotStartEndInMemorySaver.RecordActivity(frame.TimeStamp);

		// The save runs only when TimeoutChecks.RestartIfElapsed reports true for this counter and
		// the 120000 limit, not on every frame.
		if (TimeoutChecks.RestartIfElapsed(ref _minSaveIntervalMs, _minSaveIntervalMsMax))
			TrySaveIntervals();
	}

	public bool TryDequeue(out IArchiveTimeRange result)
	{
		List<ISyncInterval> plotStartEndInMemories = _plotStartEndInMemorySaver.GetIntervals();
		var endTime = DateTime.UtcNow;

		ISyncInterval interval;
		bool found = _frameRateController.TryFindInterval(plotStartEndInMemories, endTime, _absoluteMinWaitIntervalMs, out interval);
		// The cast needs the found interval to implement IArchiveTimeRange; a null interval casts
		// to null.
		result = (IArchiveTimeRange)interval;
		return found;
	}

	public void Enqueue(IArchiveTimeRange archiveInterval)
	{
		// A range that does not implement ISyncInterval fails here with InvalidCastException.
		_plotStartEndInMemorySaver.MergeInterval((ISyncInterval)archiveInterval);
	}

	public void TrySaveIntervals()
	{
		try
		{
			var saveData = _plotStartEndInMemorySaver.SaveToBytes();
			ArchiveFileHelper.WriteBytes(GetTempIntervaldFileName(), saveData);
		}
		catch (OutOfMemoryException)
		{
			// Out-of-memory is rethrown, while any other failure is only logged, so a failed save
			// does not stop frame handling or disposal.
			throw;
		}
		catch (Exception e)
		{
			LoggerFactory.WriteOnlyDebugInfo(e, "Error in Try Save Intervals");
		}
	}

	public void LoadIntervals()
	{
		try
		{
			var loadData = ArchiveFileHelper.ReadBytes(GetTempIntervaldFileName());
			// A null read leaves the tracker unchanged.
			if (loadData != null)
				_plotStartEndInMemorySaver.LoadFromBytes(loadData);
		}
		catch (OutOfMemoryException)
		{
			throw;
		}
		catch (Exception e)
		{
			LoggerFactory.WriteOnlyDebugInfo(e, "Error in Try Load Intervals");
		}
	}

	private string GetTempIntervaldFileName()
	{
		// The N format gives 32 hex digits without hyphens, so each source maps to one fixed file
		// name.
		var fileName = _sourceGuid.ToString("N") + ".Uptime";

		return Path.Combine(AppDataLocator.GetAppDataPath(), "ExternalSync", fileName);
	}

	#region IDisposable interface
	public void Dispose()
	{
		TrySaveIntervals();
	}
	#endregion
}
