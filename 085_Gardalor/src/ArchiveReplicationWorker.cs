/*
 * Copies one channel's archive into the local archive, one queued time interval at a time.
 * StartDownload takes an interval from the settings queue, builds an ArchiveFrameBuffer for it and
 * starts replication from the buffer's start time. The replicator's NewFrame callback pushes
 * frames into a bounded queue and blocks while the consumer lags. A driving loop calls
 * CanContinueSync and ProcessPendingFrame, which moves one frame per call into the buffer and
 * writes the batches it releases. _synchronizationStartTimestamp survives _ClearState, so later
 * intervals start from the last frame actually written.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.Archiving.ExternalSync;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

class ArchiveReplicationWorker
{
	#region Data members
	const string _kLogDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";
	const int _kDequeueTimeOut = 500;
	const int _kTimeOutReceiveTimeMilliseconds = 120000;
	/// <summary>
	/// Length in milliseconds (five minutes) of the leading piece kept when a loop is detected; see
	/// _DivideSynchronizationInterval.
	/// </summary>
	const int _kMinStanDuration = 300000;
	/// <summary>
	/// Bounds the source queue. The NewFrame handler also uses it to flag a source error once the
	/// queue is nearly full.
	/// </summary>
	const int _kMaxSourceFrameQueueCount = 6000;
	const string _kProcessName = "ReplicationDownloader";
	const int _kLogChannelTimeOutSeconds = 30000;

	Guid _channelSourceId;

	IDateQueue _syncSettingsProvider = null;
	IChannelReplicator _channelSource = null;
	FrameReceiver _frameReceiver = null;
	FrameSourceInfo _archiveRecorder = null;

	DataQueue<RawFrameWrapper> _sourceDataQueue;

	/// <summary>
	/// Set to the current time here and in _ClearState, so the receive timeout also counts from
	/// construction or reset.
	/// </summary>
	DateTime _videoSourceLastFrameTimeUtc = DateTime.UtcNow;
	/// <summary>
	/// Timestamp of the newest frame written so far. _ClearState never resets it, so it carries
	/// over between intervals.
	/// </summary>
	DateTime? _synchronizationStartTimestamp;

	IArchiveTimeRange _currentInerval;
	ArchiveFrameBuffer _archiveSyncState;
	bool _reachedEndOfSource = false;

	/// <summary>
	/// Frame taken from the queue but not yet handed to the buffer. It is kept across calls when
	/// ProcessPendingFrame returns early on overflow.
	/// </summary>
	RawFrameWrapper _processingFrame;

	/// <summary>
	/// These flags are set by the replicator callbacks and reset by _ClearState. They are volatile
	/// so those writes are seen by the processing loop.
	/// </summary>
	volatile bool _videoSourceEnded = false; // достигли конца видеоисточника
	volatile bool _videoSourceError = false; // ошибка источника видео
	volatile bool _archiveOverflow = false;
	volatile bool _archiveLoopDetected = false;

	readonly ArchiveStatusReporter _log;
	readonly ArchiveStatusReporter _logAmbientArchiveSize;
	#endregion

	#region Properties
	public DateTime? LastSyncedFrameTime
	{
		get { return _synchronizationStartTimestamp; }
	}

	/// <summary>
	/// True after an interval is found complete, either at start or during processing.
	/// </summary>
	public bool Interrupted
	{
		get { return _archiveLoopDetected; }
	}

	string _LastSynchronizedFrameTimestampStr
	{
		get 
		{
			// Returns the literal "null" for logging when no frame has been written yet.
			return _synchronizationStartTimestamp?.ToLocalTime().ToString(_kLogDateTimeFormat) ?? "null";
		}
	}
	#endregion

	public ArchiveReplicationWorker(Guid videoSourceId, IDateQueue syncSettingsProvider, FrameReceiver frameReceiver, FrameSourceInfo archiveRecorder, IChannelReplicator channelSource)
	{
		_channelSourceId = videoSourceId;

		_syncSettingsProvider = syncSettingsProvider;
		_channelSource = channelSource;
		_frameReceiver = frameReceiver;

		_archiveRecorder = archiveRecorder;

		string processName = _kProcessName;
		// On Unix the channel id is appended, giving each worker its own reporter name.
		if (Environment.OSVersion.IsUnix())
			processName = processName + "_" + videoSourceId.ToString("D");
		_log = new ArchiveStatusReporter(processName, _kLogChannelTimeOutSeconds, false);
		_logAmbientArchiveSize = new ArchiveStatusReporter(processName, _kLogChannelTimeOutSeconds, false);

		_sourceDataQueue = new DataQueue<RawFrameWrapper>(_kMaxSourceFrameQueueCount, false, false);

		_synchronizationStartTimestamp = null;

		// Connection loss sets the error flag, and replication completion sets the end-of-source
		// flag. Both stop NewFrame from queueing.
		_channelSource.AddConnectionLostHandler(new Action(_PCMLostOrShutDown));
		_channelSource.AddReplicationCompletedHandler(new Action(_PositioningDone));

		_channelSource.NewFrame += ExternalArchiveFramesReceiverNewFrame;
	}

	/// <summary> Запуск синхронизации. Если метод вернул false, то нет смысла продолжать. </summary>
	public bool StartDownload()
	{
		// Stops the replicator and resets per-interval state before a new interval is taken.
		_ClearState();

		if (!_syncSettingsProvider.TryDequeue(out _currentInerval))
		{
			_log.ReportStatus(string.Format("Канал {0} Список с интервалами для синхронизации пуст.", _channelSourceId.ToString("D")), "", false);
			return false;
		}

		// The receiver is only asked for the last frame's timestamp while nothing has been written
		// by this worker.
		if (!_synchronizationStartTimestamp.HasValue)
			_synchronizationStartTimestamp = _frameReceiver.FindTimestampOfLastFrame();

		_log.ReportStatus(string.Format("Канал {0} Старуем загрузку.", _channelSourceId.ToString("D")), $"Интервал [{_currentInerval.StartTime.ToLocalTime().ToString(_kLogDateTimeFormat)}   --   " + $"{_currentInerval.EndTime.ToLocalTime().ToString(_kLogDateTimeFormat)}]. " + $"Время последнего синхронизированного кадра [{_LastSynchronizedFrameTimestampStr}]", true);

		_archiveSyncState = new ArchiveFrameBuffer(_currentInerval, _synchronizationStartTimestamp);

		// The buffer reports Completed at once when nothing in the interval is left to fetch. The
		// interval is put back into the settings queue and false is returned, so replication never
		// starts.
		if (_archiveSyncState.State == DownloadedState.Completed)
		{
			_log.ReportStatus(string.Format("Канал {0} Интревал не может быть синхронизирован.", _channelSourceId.ToString("D")), 
				$"Удаляем интервал из списка сихронизируемых. " +
				$"Интервал [{_currentInerval.StartTime.ToLocalTime().ToString(_kLogDateTimeFormat)}   ---  " +
				$"{_currentInerval.EndTime.ToLocalTime().ToString(_kLogDateTimeFormat)}]. " +
				$"Время последнего синхронизированного кадра {_LastSynchronizedFrameTimestampStr}", true);

			_syncSettingsProvider.Enqueue(_currentInerval);
			_archiveLoopDetected = true;
			return false;
		}

		var beginSync = _archiveSyncState.DownloadStartTime;

		// Позиционируем источник видеоданных на момент начала сихронизации
		_log.ReportStatus(string.Format("Канал {0} Позиционируем устройство с которого производится сихронизация.", 
			_channelSourceId.ToString("D")), $"Запрашиваем архив начиная с момента вермени [{beginSync.ToLocalTime().ToString(_kLogDateTimeFormat)}]", true);

		// Replication starts from the buffer's computed start time, not the interval start.
		_channelSource.StartReplication(beginSync);
		_logAmbientArchiveSize.Start();

		return true;
	}

	public void StopDownload()
	{
		// Snapshot taken before _ClearState nulls the field, so the final state can still be
		// logged.
		var cState = _archiveSyncState;

		if (_currentInerval != null)
			_log.ReportStatus(string.Format("Канал {0} Останавливаем загрузку. ", _channelSourceId.ToString("D")), 
				$"Интервал [{_currentInerval.StartTime.ToLocalTime().ToString(_kLogDateTimeFormat)}  --  " +
				$"{_currentInerval.EndTime.ToLocalTime().ToString(_kLogDateTimeFormat)}]. " +
				$"Длительность [{(_currentInerval.EndTime - _currentInerval.StartTime).TotalSeconds.ToString("F")} секунд]. " + 
				$"Время последнего синхронизированного кадра [{_LastSynchronizedFrameTimestampStr}]. " + 
				$"Состояние в котором завершилась синхронизация ({(cState != null ? cState.State.ToString() : "unknown")})", true);
		_ClearState();
	}

	/// <summary> Проверяет условия прерывания процесса обработки источника видеоданных </summary>
	public bool CanContinueSync()
	{
		// The 120000 ms limit is measured against the last time a frame was received.
		bool conditionWaitFramesTimeout = DateExtension.IsTimeExpired(DateTime.UtcNow, _videoSourceLastFrameTimeUtc, _kTimeOutReceiveTimeMilliseconds, true);

		bool result = !_reachedEndOfSource && !conditionWaitFramesTimeout;

		if (!result)
		{
			_log.ReportStatus(string.Format("Канал {0} Прерываем процесс синхронизации.", 
				_channelSourceId.ToString("D")), $"{(conditionWaitFramesTimeout ? "Время истекло" : "")}", true);
		}

		return result;
	}

	public void ProcessPendingFrame(out bool overflowState)
	{
		// A frame kept from an earlier overflow return is retried before anything new is dequeued.
		// The dequeue waits up to 500 ms and may yield null.
		if (_processingFrame == null)
			_processingFrame = _sourceDataQueue.Dequeue(_kDequeueTimeOut);

		overflowState = false;

		// Returning here skips the reset at the end, so the pending frame is kept for the next
		// call.
		if (!_archiveRecorder.CanWriteFrames()) // критическое состояние загрузки архива, необходим сброс
		{
			_log.ReportStatus(string.Format("Канал {0} Архив синхронизации перегружен.", _channelSourceId.ToString("D")), "", true);
			overflowState = true;
			_archiveOverflow = true;
			return;
		}

		_archiveOverflow = false;

		if (_processingFrame != null)
		{
			if (_processingFrame.IsVideoFrame() && !_processingFrame.IsDependentFrame()) // это I кадр
			{
				bool isWarnLevel = (_archiveSyncState.State == DownloadedState.WaitFirstSuitableIFrame);
				_log.ReportStatus(string.Format("Канал {0} Получили I кадр.", _channelSourceId.ToString("D")),
							$"Время кадра [{_processingFrame.TimeStamp.ToLocalTime().ToString(_kLogDateTimeFormat)}]", isWarnLevel);
			}
			_archiveSyncState.ProcessFrameForArchiveSave(_processingFrame); // кадры для записи в архив должны передаватьсчя в сохраняемой последовательности
		}

		// The buffer is asked to flush its remainder only when the queue gave nothing and the
		// source has signalled its end.
		bool lastFrame = (_processingFrame == null) && _videoSourceEnded; // нет больше кадров, источник видеоданных достиг конца записи
		RawFrameWrapper[] framesToWrite;

		if (_archiveSyncState.QueryFrameForArchiveSave(out framesToWrite, lastFrame))
		{
			if (framesToWrite.Any())
				_log.ReportStatus(string.Format("Канал {0} Записываем порцию кадров в архив синхронизации.", _channelSourceId.ToString("D")),
					$"Количество кадров в порции {framesToWrite.Length}. " + 
					$"Временной интервал порции [{framesToWrite.First().TimeStamp.ToLocalTime().ToString(_kLogDateTimeFormat)}  --   " +
					$"{framesToWrite.Last().TimeStamp.ToLocalTime().ToString(_kLogDateTimeFormat)}]", false);
			_archiveRecorder.WriteFramesToArchive(framesToWrite);

			// Advances the resume point to the newest written frame, which the next StartDownload
			// uses.
			_synchronizationStartTimestamp = framesToWrite.Last().TimeStamp;
		}

		// The 120000 ms timeout in CanContinueSync counts from the last call of this method
		// that got a frame.
		if (_processingFrame != null)
			_videoSourceLastFrameTimeUtc = DateTime.UtcNow;

		// The finished interval goes back into the settings queue, and both the end-of-source and
		// interrupted flags are set.
		if (_archiveSyncState.State == DownloadedState.Completed)
		{
			_log.ReportStatus(string.Format("Канал {0} Интервал синхронизирован. Удаляем интервал из списка сихронизируемых.", 
				_channelSourceId.ToString("D")), 
				$"Интервал [{_currentInerval.StartTime.ToLocalTime().ToString(_kLogDateTimeFormat)}   --  " +
				$"{_currentInerval.EndTime.ToLocalTime().ToString(_kLogDateTimeFormat)}]. " +
				$"Время последнего синхронизированного кадра {_LastSynchronizedFrameTimestampStr}", true);

			_syncSettingsProvider.Enqueue(_currentInerval);
			_reachedEndOfSource = true;
			_archiveLoopDetected = true;
		}

		// Instead of the whole interval, only its leading part is enqueued again.
		if (_archiveSyncState.State == DownloadedState.LoopErrorDetected) // обнаружили, зацикливание источника
		{
			var correctedInterval = _DivideSynchronizationInterval();
			_log.ReportStatus(string.Format("Канал {0} Обноружено зацикливание. Корректируем список интервалов.", _channelSourceId.ToString("D")),
				$"Интервал [{correctedInterval.StartTime.ToLocalTime().ToString(_kLogDateTimeFormat)}   --  " +
				$"{correctedInterval.EndTime.ToLocalTime().ToString(_kLogDateTimeFormat)}]. " +
				$"Время последнего синхронизированного кадра {_LastSynchronizedFrameTimestampStr}", false);

			_syncSettingsProvider.Enqueue(correctedInterval);
			_reachedEndOfSource = true;
		}


		// Ends the interval when the queue is empty and the source has either ended or failed.
		if (_processingFrame == null)
		if (_videoSourceEnded || _videoSourceError)
		{
			_log.ReportStatus(string.Format("Канал {0} Нет кадров для синхронизации.", 
				_channelSourceId.ToString("D")), 
				$"Причина." +
				$"{(_videoSourceError ? "Ошибка приема кадров из источника." : "")}" +
				$"{(_videoSourceEnded ? "Достигли конца архива в источнике." : "")}", false);

			_reachedEndOfSource = true;
		}

		// Cleared so the next call dequeues a new frame.
		_processingFrame = null;
	}

	IArchiveTimeRange _DivideSynchronizationInterval()
	{
		// Duration() ignores sign. A 10:00–11:00 interval exceeds 300000 ms, so 10:00–10:05 is
		// returned. A three-minute interval is returned unchanged.
		if ((_currentInerval.EndTime - _currentInerval.StartTime).Duration() > TimeSpan.FromMilliseconds(_kMinStanDuration))
			return new SyncInterval(_currentInerval.StartTime, _currentInerval.StartTime + TimeSpan.FromMilliseconds(_kMinStanDuration));
		return _currentInerval; // в случае минимального интревала, нельзя "отрезать" кусок 
	}

	#region implementation
	void ExternalArchiveFramesReceiverNewFrame(RawFrameWrapper frame)
	{
		// With 5999 frames queued, the next one sets the error flag. From then on every frame is
		// dropped until _ClearState.
		if (_sourceDataQueue.Count + 1 >= _kMaxSourceFrameQueueCount)
			_videoSourceError = true;

		if (_videoSourceError || _videoSourceEnded) // Статус пассивного, т.е. в поток добавлять не надо
			return; 

		_sourceDataQueue.Enqueue(frame);

		var checkArchiveState = _archiveSyncState;
		while (Object.ReferenceEquals(checkArchiveState, _archiveSyncState))
		{
			if (!(_archiveOverflow || (_sourceDataQueue.Count >= SynchronizationSettings.IFrameSkipCount 
				&& _sourceDataQueue.PositiveConditionCount(wrapper => wrapper.IsVideoFrame() && !wrapper.IsDependentFrame() ) > 0)))
				break;

			System.Threading.Thread.Sleep(10);
		}
	}

	void _PositioningDone()
	{
		_videoSourceEnded = true;
	}

	void _PCMLostOrShutDown()
	{
		_videoSourceError = true;
	}

	void _ClearState()
	{
		// The replicator is stopped first, so the queue is cleared after frames from it stop
		// arriving.
		_channelSource.Stop();

		_sourceDataQueue.Clear();

		_videoSourceEnded = false;
		_videoSourceError = false;
		_currentInerval = null;
		_archiveSyncState = null;
		_videoSourceLastFrameTimeUtc = DateTime.UtcNow;
		_reachedEndOfSource = false;
		_processingFrame = null;
		_archiveOverflow = false;
		_archiveLoopDetected = false;
	}
	#endregion
}
