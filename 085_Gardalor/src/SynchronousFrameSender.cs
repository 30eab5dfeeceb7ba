using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Keeps the spans of received live video, saves them to disk at most every two minutes, and hands
/// out ranges for syncing.
/// </summary>
class SynchronousFrameSender : IDisposable, IDateQueue
{
	private readonly FrameRateController _frameRateController;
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
		_frameRateController = new FrameRateController();
		_plotStartEndInMemorySaver = new SyncIntervalTracker(_minExternalIntervalsRecheckMs);
	}

	public void NotifyAboutRealtimeVideoFrame(RawFrameWrapper frame)
	{
		// Every frame extends the tracked spans. The save is throttled by the timeout check below.
		_plotStartEndInMemorySaver.SetLastDate(frame.TimeStamp);

		if (TimeoutChecks.RestartIfElapsed(ref _minSaveIntervalMs, _minSaveIntervalMsMax))
			TrySaveIntervals();
	}

	public bool TryDequeue(out IArchiveTimeRange result)
	{
		List<IArchiveTimeRange> plotStartEndInMemories = _plotStartEndInMemorySaver.GetDates();
		// Ranges are cut against UTC now, with at least 45 s of wait passed in, so very recent
		// video is not handed out too early.
		var endTime = DateTime.UtcNow;

		return _frameRateController.FindInterval(plotStartEndInMemories, endTime, _absoluteMinWaitIntervalMs, out result);
	}

	public void Enqueue(IArchiveTimeRange archiveInterval)
	{
		// Gives a range back to the tracker, so it can be handed out again.
		_plotStartEndInMemorySaver.AddInterval(archiveInterval);
	}

	public void TrySaveIntervals()
	{
		try
		{
			var saveData = _plotStartEndInMemorySaver.ReadState();
			ArchiveFileHelper.TrySaveByteFile(GetTempIntervaldFileName(), saveData);
		}
		catch (OutOfMemoryException)
		{
			throw;
		}
		catch (Exception e)
		{
			LoggerFactory.WriteLineIfDebug(e, "Error in Try Save Intervals");
		}
	}

	public void LoadIntervals()
	{
		try
		{
			var loadData = ArchiveFileHelper.TryReadByteFile(GetTempIntervaldFileName());
			// A missing or unreadable file leaves the tracker empty.
			if (loadData != null)
				_plotStartEndInMemorySaver.WriteState(loadData);
		}
		catch (OutOfMemoryException)
		{
			throw;
		}
		catch (Exception e)
		{
			LoggerFactory.WriteLineIfDebug(e, "Error in Try Load Intervals");
		}
	}

	private string GetTempIntervaldFileName()
	{
		// One file per channel, named from the channel Guid without dashes.
		var fileName = _sourceGuid.ToString("N") + ".Uptime";

		return Path.Combine(StartupSettingsProvider.GetCommonAppDataDir(), "ExternalSync", fileName);
	}

	#region IDisposable interface
	public void Dispose()
	{
		// Saves on dispose, so the last spans survive a restart.
		TrySaveIntervals();
	}
	#endregion
}
