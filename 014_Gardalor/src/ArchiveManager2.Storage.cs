using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The archive's files as the archive engine (ArchiveManager2) keeps them: the drive collection (ArchiveStorageManager)
/// holds each loaded logic drive and the archive files found on it, under the archive's logic-drive archive
/// (ArchiveManager, keyed by the drives' ring id); the space cleaner (DriveSpaceCleaner, made when the archive opens
/// over its drives) takes out the files older than the channels' configured depth on each pass of the worker.
/// </summary>
public partial class ArchiveManager2
{
	private readonly Dictionary<Guid, ArchiveManager> _channelArchives = new Dictionary<Guid, ArchiveManager>();
	private ArchiveStorageManager _driveCollection;
	private DriveSpaceCleaner _spaceCleaner;

	/// <summary>The archive's drive collection: its logic drives and the archive files they hold.</summary>
	public ArchiveStorageManager DriveCollection
	{
		get
		{
			lock (_lockObject)
				return _driveCollection ?? (_driveCollection = new ArchiveStorageManager(_drivesService));
		}
	}

	/// <summary>Adds the logic-drive archive of a ring (the drives whose configs name that ring id).</summary>
	public void AddChannelArchive(Guid archiveId, bool isUseOnlyWriteArchive)
	{
		var archiveDriver = new ArchiveManager(archiveId, null, DriveCollection);
		lock (_lockObject)
		{
			if (_channelArchives.ContainsKey(archiveDriver.ArchiveKey))
				return;
			_channelArchives.Add(archiveDriver.ArchiveKey, archiveDriver);
		}
		DriveCollection.AddLogicDrive(archiveDriver.ArchiveKey);
	}

	private ArchiveQueryService _queryService;

	/// <summary>The archive's events database (null until the archive writer is started).</summary>
	public ArchiveQueryService QueryService
	{
		get { lock (_lockObject) return _queryService; }
	}

	/// <summary>
	/// Starts the archive's events database as the archive engine does (ArchiveManager2.StartArchiveWriter): the query
	/// service over the drive collection (with the databases' backups unless the debug params turn them off), made the
	/// notifier of each ring's archive, then set running.
	/// </summary>
	public bool StartArchiveWriter()
	{
		bool backups = !DebugParams.Instance.DebugServerParams.DisableDbBackups;
		var queryService = new ArchiveQueryService(DriveCollection, _config, _drivesService, backups);
		lock (_lockObject)
		{
			_queryService = queryService;
			foreach (ArchiveManager archiveManager in _channelArchives.Values)
				archiveManager.Notifier = queryService;
		}
		queryService.StartRun();
		return true;
	}

	/// <summary>
	/// Searches the events database for the saved events of one event type (ArchiveManager2.FindSpecialEvents: the query
	/// service's search, so the events database must have been started).
	/// </summary>
	public int FindSpecialEvents(FindSpecialEventsOptions options, out List<IArchiveEvent> events)
	{
		return QueryService.FindSpecialEvents(options, out events);
	}

	/// <summary>Searches the events database's unified log (ArchiveManager2.FindUnifiedLogEvents: the query service's search).</summary>
	public int FindUnifiedLogEvents(FindUnifiedLogEventsOptions options, out List<IArchiveEventWithInitiator> events)
	{
		return QueryService.FindUnifiedLogEvents(options, out events);
	}

	private readonly Guid _eventsSubscriptionId = Guid.NewGuid();

	/// <summary>
	/// Starts the events writer when the archive is started (the server's start calls only Init): an archive that uses
	/// its database starts the events database (StartArchiveWriter, once) and, as the archive engine's constructor does,
	/// takes every event of the running server's system events channel into it.
	/// </summary>
	private void StartEventsWriter()
	{
		if (!_isUseDatabase)
			return;
		if (QueryService == null)
			StartArchiveWriter();
		if (ArchiveServices.IsRealTimeChannelAvailable())
			ArchiveServices.ServerRealTimeSystemEventsChannel.SubscribeEvents(_eventsSubscriptionId,
				new SystemEventsSubscriber(SelectedItems<Guid>.CreateAll(), (sender, e) => WriteEvent(e.ChEvent, e.ChEvent.RawEvent.EventTime)));
	}

	/// <summary>Stops the events writer (as the engine's RequestWriterStop/WaitWriterStop): no more events taken, the database saved and stopped.</summary>
	private void StopEventsWriter(int waitStopMs)
	{
		if (ArchiveServices.IsRealTimeChannelAvailable())
			ArchiveServices.ServerRealTimeSystemEventsChannel.UnsubscribeEvents(_eventsSubscriptionId);
		ArchiveQueryService queryService;
		lock (_lockObject)
		{
			queryService = _queryService;
			_queryService = null;
			foreach (ArchiveManager archiveManager in _channelArchives.Values)
				archiveManager.Notifier = null;
		}
		if (queryService == null)
			return;
		queryService.Stop();
		queryService.IsChannelActive(waitStopMs);
	}

	/// <summary>
	/// Saves the event into the events database as the archive engine's event queue does (ArchiveManager2.SaveEvent):
	/// an event whose type the catalog keeps and saves goes, as its database record, to the part of a video drive for
	/// its time; the drives' index times then move to the event's time.
	/// </summary>
	public void WriteEvent(CoreEvent coreEvent, DateTime eventTime)
	{
		var queryService = QueryService;
		EventDescription eventDescription;
		if (queryService != null
			&& EventCatalog.GetServerConfig().EventDescriptions.TryGetValue(coreEvent.RawEvent.GetType().GUID, out eventDescription)
			&& eventDescription.SaveMode != EventSaveMode.NeverSave)
		{
			ArchiveDbData archiveData = ArchiveDbConverter.TryConvertToArchiveDbData(coreEvent);
			if (archiveData != null)
				queryService.SaveEvent(eventTime, archiveData, Gardalor.NewArchive.ArchiveTypes.Video);
		}
		DriveCollection.UpdateArchiveTimes(eventTime);
	}

	private readonly NonLockingArchiveFrameQueue<QueuedCoreEvent> _eventsQueue = new NonLockingArchiveFrameQueue<QueuedCoreEvent>();

	/// <summary>Queues the event for the events database (as ArchiveManager2.WriteEventAsync); the worker saves it on its next pass.</summary>
	public void WriteEventAsync(CoreEvent coreEvent)
	{
		_eventsQueue.Enqueue(new QueuedCoreEvent(coreEvent));
	}

	/// <summary>
	/// Saves the queued events as the archive engine's worker does: only events of a channel the archive keeps
	/// (registered through AddChannel) or system events, only while the archive uses its database; an event that fails
	/// is logged and the others are still saved.
	/// </summary>
	private void SaveQueuedEvents()
	{
		QueuedCoreEvent queuedEvent;
		while ((queuedEvent = _eventsQueue.Dequeue()) != null)
			using (queuedEvent)
			{
				CoreEvent coreEvent = queuedEvent.CoreEvent;
				if (!_isUseDatabase || coreEvent.RawEvent == null
					|| !(DriveCollection.HasChannel(((IQueuedEvent)queuedEvent).ChannelId) || ((IQueuedEvent)queuedEvent).ChannelId == CoreEvent.SystemEventId))
					continue;
				try
				{
					WriteEvent(coreEvent, ((IQueuedEvent)queuedEvent).EventTime);
				}
				catch (Exception ex)
				{
					LoggerFactory.LogException(ex, "Ошибка при сохранении события в архив.");
				}
			}
	}

	/// <summary>Registers the logic drive with its ring's archive (false when the ring has none, or the drive's folders can't be made).</summary>
	public bool LoadDriveArchive(ArchiveLogicDriveConfig logicDriveInfo, long startPos, long endPos, bool isCanReadFromSelfDb, bool isCanWriteFromSelfDb, bool isCanCorrectBadFrames)
	{
		ArchiveManager archiveDriver;
		lock (_lockObject)
			if (!_channelArchives.TryGetValue(logicDriveInfo.RingId, out archiveDriver))
				return false;
		return archiveDriver.AddLogicDrive(logicDriveInfo, startPos, endPos, isCanReadFromSelfDb, isCanWriteFromSelfDb, isCanCorrectBadFrames);
	}

	/// <summary>
	/// Takes the archive files of the logic drive's files folder into the drive collection, as the archive engine
	/// loads them: a file whose name is its header's id, of this drive, holding a frame or event time and of the
	/// drive's current or previous part (or of none: it goes to the current part, or to one new part for the drive).
	/// </summary>
	private void LoadDriveFiles(ArchiveLogicDriveConfig logicDriveInfo, Guid ringId)
	{
		var folder = Path.Combine(logicDriveInfo.ArchiveBaseDirectory, ArchiveManager.FilesFolderName);
		if (!Directory.Exists(folder))
			return;
		ArchiveManager archiveDriver;
		lock (_lockObject)
			if (!_channelArchives.TryGetValue(ringId, out archiveDriver))
				return;
		var newDbId = Guid.NewGuid();
		foreach (var fileName in Directory.GetFiles(folder).Where(f => string.IsNullOrEmpty(Path.GetExtension(f))))
		{
			try
			{
				Guid fileId;
				long? length;
				ArchiveFileHeader header;
				if (!ArchiveStore.TryReadHeader(fileName, out fileId, out length, out header) || fileId == Guid.Empty || header == null || !length.HasValue
					|| !string.Equals(Path.GetFileName(fileName), fileId.ToString("N"), StringComparison.OrdinalIgnoreCase)
					|| header.LogicDriveId != logicDriveInfo.ArchiveLogicDriveId)
					continue;
				if ((header.MinDateTime == null && header.MinEventDateTime == null)
					|| !(header.DbId == logicDriveInfo.CurId || header.DbId == logicDriveInfo.PrevId || header.DbId == fileId || header.DbId == Guid.Empty))
					continue;
				if (header.DbId == Guid.Empty || header.DbId == fileId)
					header.DbId = logicDriveInfo.CurId == Guid.Empty ? newDbId : logicDriveInfo.CurId;
				// A drive with no current part takes it from its files' part and time range.
				if (logicDriveInfo.CurId == Guid.Empty && header.MinDateTime.HasValue && header.MaxDateTime.HasValue)
				{
					logicDriveInfo.CurInit(header.DbId, header.MinDateTime.Value, header.MaxDateTime.Value);
					logicDriveInfo.PrevClear();
					logicDriveInfo.Serialize();
				}
				archiveDriver.PrepareArchiveFile(Path.GetFileName(fileName), fileId, logicDriveInfo.ArchiveLogicDriveId, false, true, length, header);
				foreach (var channelId in header.ChannelsGuids)
				{
					var lastTime = header.GetLastFrameDateTime(channelId, FrameTypes.Image); // the header keeps video under Image
					if (lastTime.HasValue)
						DriveCollection.RegisterFrame(channelId, lastTime.Value, fileId, FrameTypes.Video);
					lastTime = header.GetLastFrameDateTime(channelId, FrameTypes.Sound);
					if (lastTime.HasValue)
						DriveCollection.RegisterFrame(channelId, lastTime.Value, fileId, FrameTypes.Sound);
				}
			}
			catch (Exception ex)
			{
				LoggerFactory.LogException(ex, "arerureujjk.");
			}
		}
	}

	/// <summary>True when the archive file may be read: a file of a loaded logic drive only while the drive collection holds it.</summary>
	private bool IsFileKept(Guid fileId, ArchiveFileHeader header)
	{
		ArchiveStorageManager driveCollection;
		lock (_lockObject)
			driveCollection = _driveCollection;
		return driveCollection == null || !driveCollection.ContainsLogicDrive(header.LogicDriveId) || driveCollection.FindFileById(fileId) != null;
	}

	/// <summary>
	/// The archive depth in days the cleaner keeps: the deepest of the channels' configured depths (their thinning
	/// plans' last day); none (0) when the archive keeps no channel or some channel's depth is not positive.
	/// </summary>
	public double GetMaxChannelDeepnessInDays()
	{
		double maxDays = 0d;
		lock (_lockObject)
		{
			foreach (var channel in _channels.Values)
			{
				var plan = channel.ThinningPlan as ThinningPlan;
				var days = plan == null || plan.Rules.Count == 0 ? 0d : plan.Rules.Max(r => r.Deepness.Y);
				if (days <= 0)
					return 0d;
				maxDays = Math.Max(maxDays, days);
			}
		}
		return maxDays;
	}

	/// <summary>Takes out the archive files older than the channels' configured depth (nothing before the archive is opened over its drives).</summary>
	public void DeleteFilesByChannelsDeepness()
	{
		var cleaner = _spaceCleaner;
		var maxDays = GetMaxChannelDeepnessInDays();
		if (cleaner == null || maxDays <= 0)
			return;
		cleaner.DeleteFilesByMaxDeepness(maxDays);
	}
}
