/*
 * Runs a storage archive: it loads archive files from logical drives, registers channels and their
 * media descriptions, writes frames and queued events, and answers frame-position and time
 * queries. The constructor wires up the drive collection and subscribes to system events.
 * InitializeNewArchive then builds the drive stores, space cleaner, description registry and
 * archive set, StartArchiveWriter creates the query service, and Start launches the worker thread.
 * The worker drains the event queue into the query service, periodically serializes drive
 * configuration and closes file handles, and on stop drains what is left and writes a Stop state.
 * Frame reads walk header Next/Prev links across the files DriveCollection holds, and most time
 * lookups go to the query service when the database is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using IArchiveFrameReader = DependencyStream; // a stream of frames each with its dependencies, as RawFramesStream.cs names it

public partial class ArchiveManager2 : IWriteEventAsync, IArchiveConfigurable, ArchiveWriter, ArchiveSynchronizer
{
	/// <summary>
	/// Interval for the worker's asynchronous DriveCollection.SerializeAll, measured from
	/// _lastDriveConfigsSaveTick (about 30 s).
	/// </summary>
	const int DriveConfigsSaveIntervalMs = 30100;
	/// <summary>
	/// Interval after which an unforced SaveLogicDriveConfigs closes the part files' handles (about
	/// 60.5 s), tracked in _lastHeadersSaveTick.
	/// </summary>
	const int FilesHeaderSaveIntervalMs = 60500;

	readonly ArchiveReaderBase _archiveReader;
	ArchiveSet _archiveSet;
	IDownloadRegistry _descriptionRegistry;
	/// <summary>
	/// Set to Environment.TickCount on every worker pass, so it shows how recently the worker loop
	/// ran. It is volatile because other threads read it.
	/// </summary>
	public volatile int LastWorkTickCount;
	/// <summary>
	/// Tri-state frame save flag: null means unknown, true is set after repeated failures, false
	/// after repeated successes. It changes only through the FramesSaveError setter.
	/// </summary>
	bool? _framesSaveError;
	int _framesSaveErrorTick;
	public ArchiveStorageManager DriveCollection;
	/// <summary>
	/// Keyed by ArchiveManager.ArchiveKey. File registration and deletes in this class use
	/// ServerSourceId as the key.
	/// </summary>
	public Dictionary<Guid, ArchiveManager> ChannelArchives;
	/// <summary>
	/// Null until StartArchiveWriter runs. Several query methods use it without a check, so they
	/// need that call first.
	/// </summary>
	ArchiveQueryService _queryService;
	Thread _workerThread;
	/// <summary>
	/// Raised by RequestStop, WaitWorkerStop and the finalizer. The worker loop polls it through
	/// IsStopRequested.
	/// </summary>
	volatile bool _stopRequested;
	public Gardalor.Archiving.ArchiveConfig CurrentConfig;
	public volatile bool IsStarted;
	DriveSpaceCleaner _spaceCleaner;
	readonly ArchiveIoStats _storageSettings;
	readonly ArchiveDrivesService _drivesService;
	readonly FrameDecodingService _frameDecodingService;
	readonly ICommonConfigReader _commonConfigReader;
	int _lastHeadersSaveTick;
	int _frameSaveFailures;
	int _frameSaveSuccesses;
	/// <summary>
	/// Filled from event callbacks and WriteEventAsync on other threads, and drained only by the
	/// worker thread.
	/// </summary>
	readonly NonLockingArchiveFrameQueue<QueuedCoreEvent> _eventsQueue = new NonLockingArchiveFrameQueue<QueuedCoreEvent>();
	/// <summary>
	/// The constructor overwrites this initializer. When it is false, link searches fall back to
	/// scanning file headers.
	/// </summary>
	readonly bool _isUseDatabase = true;
	readonly ArchiveStatusReporter _statusReporter = new ArchiveStatusReporter( "Status_Archive", 120000, false );
	readonly Guid _subscriptionId = Guid.NewGuid();
	/// <summary>
	/// Seeded at construction and reset when the worker starts, so the first periodic serialization
	/// comes one interval after startup.
	/// </summary>
	int _lastDriveConfigsSaveTick = Environment.TickCount;

	/// <summary>
	/// Only the decoding service and the config reader are checked for null; the drive service and
	/// config go straight into DriveCollection and the queue settings. When the real-time channel
	/// exists, all system events are routed to SaveNonChannelEvent under _subscriptionId, which the
	/// finalizer uses to unsubscribe.
	/// </summary>
	public ArchiveManager2( Gardalor.Archiving.ArchiveConfig archiveConfig, bool isUseDatabase, ArchiveDrivesService archiveDrivesService, FrameDecodingService frameDecodingService, Gardalor.Config.ICommonConfigReader commonConfigReader )
	{
		if( frameDecodingService == null )
		{
			throw new ArgumentNullException( "frameDecodingService" );
		}
		if( commonConfigReader == null )
		{
			throw new ArgumentNullException( "commonConfigReader" );
		}
		DriveCollection = new ArchiveStorageManager( archiveDrivesService );
		// The reader proxy receives this instance, so reads made through it come back into this
		// class.
		_archiveReader = new ArchiveReaderProxy( this );
		CurrentConfig = archiveConfig;
		_isUseDatabase = isUseDatabase;
		_drivesService = archiveDrivesService;
		_frameDecodingService = frameDecodingService;
		_commonConfigReader = commonConfigReader;
		ChannelArchives = new Dictionary<Guid, ArchiveManager>();
		// Queue settings are derived once from the initial config. StorageSettings returns this
		// same object afterwards.
		_storageSettings = ArchiveQueueSizeCalculator.CreateQueueSettings( archiveConfig );

		if( ArchiveServices.IsRealTimeChannelAvailable() )
		{
			ArchiveServices.ServerRealTimeSystemEventsChannel.SubscribeEvents( _subscriptionId,
				new SystemEventsSubscriber( SelectedItems<Guid>.CreateAll(), SaveNonChannelEvent ) );
		}
	}

	/// <summary>
	/// Runs on the event channel's thread. An event whose raw type GUID is not in the catalog, or
	/// whose description says NeverSave, is dropped before queuing; the rest wait for the worker.
	/// </summary>
	void SaveNonChannelEvent( object sender, NewChannelEventEventArgs e )
	{
		EventDescription eventDescription;
		if( EventCatalog.GetInstance().EventDescriptions.TryGetValue( e.ChEvent.RawEvent.GetType().GUID, out eventDescription ) )
		{
			if( eventDescription.SaveMode != EventSaveMode.NeverSave )
			{
				_eventsQueue.Enqueue( new QueuedCoreEvent( e.ChEvent ) );
			}
		}
	}

	/// <summary>
	/// Stops the query service, signals the worker and removes the event subscription. It does not
	/// join the worker thread.
	/// </summary>
	~ArchiveManager2()
	{
		if( _queryService != null )
		{
			_queryService.Stop();
		}
		_stopRequested = true;
		if( ArchiveServices.IsRealTimeChannelAvailable() )
		{
			ArchiveServices.ServerRealTimeSystemEventsChannel.UnsubscribeEvents( _subscriptionId );
		}
	}

	/// <summary>
	/// A missing config counts as a successful save; otherwise the serializer's result is returned.
	/// </summary>
	public bool SaveConfig()
	{
		return CurrentConfig == null || CurrentConfig.Serialize();
	}

	/// <summary>
	/// Picks the first logic drive with enough free space for a replication folder and points that
	/// entry's Directory and SizeLimit at the folder. Each pass first deletes any existing
	/// replication folder on every drive. If no drive fits, one DB file is deleted from the first
	/// logic drive part that has files, and the pass repeats. The loop ends when space is found, a
	/// delete fails, or nothing was deleted.
	/// </summary>
	public bool TryReserveReplicationSpace( long requestSizeInMb, out string path, out long requestSizeInBytes )
	{
		path = string.Empty;
		// Example: 500 MB becomes 500 × 1024 × 1024 = 524,288,000 bytes. The same figure is
		// compared against free space and stored as SizeLimit.
		requestSizeInBytes = requestSizeInMb * 1024 * 1024;

		bool result = false;
		bool hasChangedSomeDrives = true;

		// The retry flag is cleared at the top of every pass, so a pass that deletes nothing ends
		// the loop.
		while( !result & hasChangedSomeDrives )
		{
			hasChangedSomeDrives = false;
			try
			{
				foreach( ArchiveFileOptions archiveDrive in DriveCollection.GetLogicDriveEntries() )
				{
					string archiveDrivePath = archiveDrive.Config.ArchiveBaseDirectory;
					try
					{
						// This runs even for drives after the chosen one, so stale replication
						// folders are removed from all drives in the pass.
						if( Directory.Exists( Path.Combine( archiveDrivePath, "replication" ) ) )
						{
							DirectoryHelper.TryDeleteDirectoryWithFiles( Path.Combine( archiveDrivePath, "replication" ) );
						}

						// Once a drive is chosen, later drives only get their replication folder
						// cleared.
						if( !result )
						{
							if( !Directory.Exists( archiveDrivePath ) )
							{
								Directory.CreateDirectory( archiveDrivePath );
							}
							if( _drivesService.GetDriveInfo( archiveDrivePath ).AvailableFreeSpace >= requestSizeInMb * 1024 * 1024 )
							{
								path = Path.Combine( archiveDrivePath, "replication" );
								result = true;
								archiveDrive.SizeLimit = requestSizeInMb * 1024 * 1024;
								archiveDrive.Directory = path;
							}
						}
					}
					catch( Exception exc )
					{
						// A failure on one drive is logged and the next drive is tried.
						LoggerFactory.LogException( exc, "" );
					}

				}

				// Only one file is deleted per pass; the drives are then checked again from the
				// start.
				if( !result )
				{
					List<ArchiveLogicDrivePart> archCur = DriveCollection.GetLogicDriveParts();
					if( archCur != null && archCur.Count > 0 )
					{
						foreach( ArchiveLogicDrivePart ald in archCur )
						{
							List<ArchiveFileBase> archs = DriveCollection.GetDbFiles( ald.Id );
							if( archs != null && archs.Count > 0 )
							{
								// If ServerSourceId has no entry, the indexer throws. The outer
								// catch logs it and, because the retry flag is still false, the
								// loop ends with false.
								if( !ChannelArchives[ServerSourceId].DeleteArchiveFile( archs[0].Id, ServerSourceId ) )
								{
									// A failed delete leaves the retry flag false, which stops the
									// outer loop.
									break;
								}
								hasChangedSomeDrives = true;
								break;
							}
						}
					}
				}
			}
			catch( Exception exception )
			{
				LoggerFactory.LogException( exception, "" );
			}
		}


		return result;
	}

	/// <summary>
	/// Creates the per-archive manager and registers its logic drive. The query service is passed
	/// only when isUseOnlyWriteArchive is set, and it is null before StartArchiveWriter;
	/// StartArchiveWriter later sets Notifier on every manager anyway. Dictionary.Add throws for a
	/// key that is already present.
	/// </summary>
	public void AddChannelArchive( Guid archiveId, bool isUseOnlyWriteArchive )
	{
		ArchiveManager archiveDriver = new ArchiveManager( archiveId, isUseOnlyWriteArchive ? _queryService : null, DriveCollection );
		ChannelArchives.Add( archiveDriver.ArchiveKey, archiveDriver );

		DriveCollection.AddLogicDrive( archiveDriver.ArchiveKey );
	}

	/// <summary>
	/// Creates and starts the query service. Database backups are off on embedded servers or when
	/// the debug flag disables them. The method always returns true; a failure in the constructor
	/// or in StartRun propagates to the caller.
	/// </summary>
	public bool StartArchiveWriter()
	{
		bool backups;
		if( ServerEnvironment.IsEmbedded() )
		{
			backups = false;
		}
		else
		{
			backups = !DebugParams.Instance.DebugServerParams.DisableDbBackups;
		}

		_queryService = new ArchiveQueryService( DriveCollection, CurrentConfig, _drivesService, backups );

		// Managers added before this call get the new service as their notifier here.
		foreach( ArchiveManager archiveManager in ChannelArchives.Values )
		{
			archiveManager.Notifier = _queryService;
		}

		_queryService.StartRun();

		return true;
	}

	/// <summary>
	/// Routes the drive to the archive manager named by its RingId. Returns false when that archive
	/// was never added with AddChannelArchive.
	/// </summary>
	public bool LoadDriveArchive( ArchiveLogicDriveConfig logicDriveInfo, long startPos, long endPos, bool isCanReadFromSelfDb, bool isCanWriteFromSelfDb, bool isCanCorrectBadFrames )
	{
		ArchiveManager archiveDriver;
		if( !ChannelArchives.TryGetValue( logicDriveInfo.RingId, out archiveDriver ) )
		{
			return false;
		}

		return archiveDriver.AddLogicDrive( logicDriveInfo, startPos, endPos, isCanReadFromSelfDb, isCanWriteFromSelfDb, isCanCorrectBadFrames );
	}

	/// <summary>
	/// Does nothing for a drive with an empty id. Otherwise it loads the drive into its archive,
	/// always passing false for reading from the drive's own DB, and recomputes fragment sizes. It
	/// then scans the files folder and registers each valid archive file with the server archive. A
	/// failure on one file is logged and the scan continues.
	/// </summary>
	public void LoadArchiveInfoFromDrive( ArchiveLogicDriveConfig logicDriveInfo, long startPos, long endPos, bool isCanReadFromSelfDb, bool isCanWriteFromSelfDb, bool isCanCorrectBadFrames )
	{
		if( logicDriveInfo.ArchiveLogicDriveId != Guid.Empty )
		{
			LoggerFactory.GetLogger( "ArchiveActions" ).LogInfo( string.Format( "Начинаем загрузку инфы об архиве на диске {0} (driveId = {1}, archiveId = {2})", logicDriveInfo.ArchiveBaseDirectory, logicDriveInfo.ArchiveLogicDriveId, logicDriveInfo.ArchiveId ) );

			LoadDriveArchive( logicDriveInfo, startPos, endPos, false, isCanWriteFromSelfDb, isCanCorrectBadFrames );

			UpdateDrivesFragmentSize();

			try
			{
				// Only the presence of the DB folder is logged; nothing is read from it here.
				if( Directory.Exists( Path.Combine( logicDriveInfo.ArchiveBaseDirectory, ArchiveManager.DbFolderName ) ) )
				{
					LoggerFactory.GetLogger( "ArchiveActions" ).LogInfo( string.Format( "Начинаем обработку папки с БД ({0}, driveId = {1}, archiveId = {2})", logicDriveInfo.ArchiveBaseDirectory, logicDriveInfo.ArchiveLogicDriveId, logicDriveInfo.ArchiveId ) );
				}
				else
				{
					LoggerFactory.GetLogger( "ArchiveActions" ).LogInfo( string.Format( "Замечание: на логическом диске отсутствует папка с БД ({0}, driveId = {1}, archiveId = {2})", logicDriveInfo.ArchiveBaseDirectory, logicDriveInfo.ArchiveLogicDriveId, logicDriveInfo.ArchiveId ) );
				}
			}
			catch( Exception ex )
			{
				LoggerFactory.GetLogger( "ArchiveActions" ).LogException( ex, "arekifdkdfk" );
				LoggerFactory.LogException( ex, "arekifdkdfk" );
			}

			if( Directory.Exists( Path.Combine( logicDriveInfo.ArchiveBaseDirectory, ArchiveManager.FilesFolderName ) ) )
			{
				LoggerFactory.GetLogger( "ArchiveActions" ).LogInfo( string.Format( "Начинаем обработку папки с архивными файлами ({0}, driveId = {1}, archiveId = {2})", logicDriveInfo.ArchiveBaseDirectory, logicDriveInfo.ArchiveLogicDriveId, logicDriveInfo.ArchiveId ) );

				string[] files = Directory.GetFiles( Path.Combine( logicDriveInfo.ArchiveBaseDirectory, ArchiveManager.FilesFolderName ) );

				long cntCoolFiles = 0;
				int time = Environment.TickCount;
				// One id shared by every file in this scan that has no usable DbId. It is used
				// when the drive config has no current DbId.
				Guid newDbId = Guid.NewGuid();

				foreach( string fileName in files )
				{
					try
					{
						// Only extensionless names are archive data files. Sidecar files such as
						// .hdr, .copy.hdr, .db3 and .db3-journal have extensions and are skipped.
						if( !String.IsNullOrEmpty( Path.GetExtension( fileName ) ) )
						{
							continue;
						}

						Guid archiveId;
						long? fLength;
						ArchiveFileHeader fHeader;

						// A file is valid only if its header reads, its id is non-empty, its name
						// equals that id in 32-digit "N" form ignoring case, and both length and
						// header are present.
						if( ArchiveStore.TryReadHeader( fileName, out archiveId, out fLength, out fHeader ) && archiveId != Guid.Empty && Path.GetFileName( fileName ).ToUpperInvariant() == archiveId.ToString( "N" ).ToUpperInvariant() && fLength.HasValue
								 && fHeader != null )
						{
							// Files that belong to another logical drive are only logged.
							if( fHeader.LogicDriveId == logicDriveInfo.ArchiveLogicDriveId )
							{
								// The file is loaded only if it has a frame or event time and its
								// DbId is the drive's current id, its previous id, the file's own
								// id, or empty.
								if( ( fHeader.MinDateTime != null || fHeader.MinEventDateTime != null ) &&
									( fHeader.DbId == logicDriveInfo.CurId || fHeader.DbId == logicDriveInfo.PrevId ||
										fHeader.DbId == archiveId || fHeader.DbId == Guid.Empty ) )
								{
									// An empty DbId, or one equal to the file's own id, is
									// replaced so that every loaded file points at a real DB id.
									if( fHeader.DbId == Guid.Empty || fHeader.DbId == archiveId )
									{
										fHeader.DbId = logicDriveInfo.CurId == Guid.Empty ? newDbId : logicDriveInfo.CurId;
									}

									// The file is counted in cntCoolFiles whatever
									// AddArchiveFileToChannel returns.
									AddArchiveFileToChannel( Path.GetFileName( fileName ), archiveId, ServerSourceId, logicDriveInfo.ArchiveLogicDriveId, false, true, fLength, fHeader );

									cntCoolFiles++;

									if( fHeader.Version < 1.1 )
									{
										ArchiveFileBase archiveFile = DriveCollection.FindFileById( archiveId );
										if( archiveFile != null )
										{
											ArchiveFileHeader preloadedHeader = archiveFile.Header;
										}
									}

									// All three version checks read fHeader.Version as it was read
									// from the file. So a file at version 1.05 enters this block
									// and the 1.24 block, and ends at 1.24.
									if( fHeader.Version < 1.11 )
									{
										ArchiveFileBase archiveFile = DriveCollection.FindFileById( archiveId );
										if( archiveFile != null && archiveFile.Header != null )
										{
											archiveFile.Header.Version = 1.11;
											archiveFile.SetLocked( true );
										}
									}

									if( fHeader.Version < 1.24 )
									{
										ArchiveFileBase archiveFile = DriveCollection.FindFileById( archiveId );
										if( archiveFile != null && archiveFile.Header != null )
										{
											// With no current DbId in the drive config, a file
											// that has both min and max times initializes it. The
											// file's DbId and time range are used, the previous id
											// is cleared and the config is saved.
											if( logicDriveInfo.CurId == Guid.Empty )
											{
												if( archiveFile.Header.MinDateTime.HasValue && archiveFile.Header.MaxDateTime.HasValue )
												{
													_queryService.HasAccess( logicDriveInfo.ArchiveBaseDirectory, logicDriveInfo.PrevId, false );
													ArchiveLogicDriveConfig info = logicDriveInfo;
													Guid packId = archiveFile.Header.DbId;
													DateTime minTime = archiveFile.Header.MinDateTime.Value;
													DateTime maxTime = archiveFile.Header.MaxDateTime.Value;
													info.CurInit( packId, minTime, maxTime );
													logicDriveInfo.PrevClear();
													logicDriveInfo.Serialize();
												}
											}
											else
											{
												// Otherwise the file is bound to the drive's current
												// DbId.
												archiveFile.Header.DbId = logicDriveInfo.CurId;
											}
											archiveFile.Header.Version = 1.24;
											archiveFile.SetLocked( true );
											archiveFile.TryCloseRead( true );
											archiveFile.TryCloseWrite( true );
										}
									}

									// Gives DriveCollection each channel's latest video and sound
									// frame time from this file's header.
									foreach( Guid chanelId in fHeader.ChannelsGuids )
									{
										DateTime? lastTime = fHeader.GetLastFrameDateTime( chanelId, FrameTypes.Video );
										if( lastTime.HasValue )
										{
											DriveCollection.RegisterFrame( chanelId, lastTime.Value, archiveId, FrameTypes.Video );
										}
										lastTime = fHeader.GetLastFrameDateTime( chanelId, FrameTypes.Sound );
										if( lastTime.HasValue )
										{
											DriveCollection.RegisterFrame( chanelId, lastTime.Value, archiveId, FrameTypes.Sound );
										}
									}

								}
								else
								{
									// Only files marked as stubs with no frame or event time are
									// removed, together with their sidecar files. A file rejected
									// only for a foreign DbId is left in place.
									if( fHeader.IsStub != null && fHeader.IsStub == true && fHeader.MinDateTime == null && fHeader.MinEventDateTime == null )
									{
										try
										{
											LoggerFactory.GetLogger( "ArchiveActions" ).LogInfo( string.Format( "Обнаружен архивный файл заглушка {0} - удаляем этот файл (driveId = {1}, archiveId = {2})", fileName, logicDriveInfo.ArchiveLogicDriveId, logicDriveInfo.ArchiveId ) );
											if( File.Exists( fileName ) )
											{
												File.Delete( fileName );
											}
											// Each sidecar name is the data file path plus an
											// extension.
											ArchiveFileHelper.DeleteFile( string.Format( "{0}.{1}", fileName, "hdr" ) );
											ArchiveFileHelper.DeleteFile( string.Format( "{0}.{1}", fileName, "copy.hdr" ) );
											if( File.Exists( string.Format( "{0}.{1}", fileName, "db3" ) ) )
											{
												File.Delete( string.Format( "{0}.{1}", fileName, "db3" ) );
											}
											if( File.Exists( string.Format( "{0}.{1}", fileName, "db3-journal" ) ) )
											{
												File.Delete( string.Format( "{0}.{1}", fileName, "db3-journal" ) );
											}
										}
										catch( Exception exc )
										{
											LoggerFactory.LogException( exc, "" );
										}
									}
								}
							}
							else
							{
								LoggerFactory.GetLogger( "ArchiveActions" ).LogInfo( string.Format( "Обнаружен архивный файл {0} из другого логического диска. - ничего неделаем (driveId = {1}, archiveId = {2})", fileName, logicDriveInfo.ArchiveLogicDriveId, logicDriveInfo.ArchiveId ) );
							}
						}
						else
						{
							LoggerFactory.GetLogger( "ArchiveActions" ).LogInfo( string.Format( "Обнаружен неправильный (возможно поврежденный) архивный файл {0} - ничего не делаем (driveId = {1}, archiveId = {2})", fileName, logicDriveInfo.ArchiveLogicDriveId, logicDriveInfo.ArchiveId ) );
						}
					}
					catch( Exception ex )
					{
						LoggerFactory.LogException( ex, "arerureujjk." );
					}
				}

				// Clamped to at least 1 ms so the files-per-second figure never divides by zero.
				// For example, 500 files in 250 ms logs 2000 files/s.
				int timeDelta = Environment.TickCount - time;
				if( timeDelta < 1 )
				{
					timeDelta = 1;
				}
				LoggerFactory.GetLogger( "ArchiveActions" ).LogInfo( string.Format( "Обработано архивных файлов: {0} (всего файлов {1}), Время: {2} мс ({3} файлов/с)", cntCoolFiles, files.Length, timeDelta, (double)cntCoolFiles / timeDelta * 1000 ) );
			}
			else
			{
				LoggerFactory.GetLogger( "ArchiveActions" ).LogInfo( string.Format( "Замечание: на логическом диске отсутствует папка с архивными файлами ({0}, driveId = {1}, archiveId = {2})", logicDriveInfo.ArchiveBaseDirectory, logicDriveInfo.ArchiveLogicDriveId, logicDriveInfo.ArchiveId ) );
			}
		}
	}

	/// <summary>
	/// Returns false when the archive id has no manager; otherwise the manager's PrepareArchiveFile
	/// decides.
	/// </summary>
	public bool AddArchiveFileToChannel( string fileName, Guid archiveFileId, Guid archiveId, Guid logicDriveId, bool fromSelfDb, bool isCanCorrectBadFrames, long? fLength, ArchiveFileHeader fileHeader )
	{
		ArchiveManager archiveDriver;
		if( !ChannelArchives.TryGetValue( archiveId, out archiveDriver ) )
		{
			return false;
		}
		return archiveDriver.PrepareArchiveFile( fileName, archiveFileId, logicDriveId, fromSelfDb, isCanCorrectBadFrames, fLength, fileHeader );
	}

	/// <summary>
	/// Description entries for the thinning rules are registered before the archive lookup, so they
	/// exist even when this returns false. Only a known archive gets the channel added to
	/// DriveCollection.
	/// </summary>
	public bool RegisterArchiveChannel( Guid archiveId, Guid chanelId, string chanelName, ArchiveChannelType archiveType, ThinningPlan thinningPlan )
	{
		RegisterChannelParts( chanelId, chanelName, archiveType, thinningPlan );

		ArchiveManager archiveDriver;
		if( !ChannelArchives.TryGetValue( archiveId, out archiveDriver ) )
		{
			return false;
		}

		DriveCollection.AddChannel( chanelId, chanelName, archiveType );

		return true;
	}

	/// <summary>
	/// Registers one set of media descriptions per thinning rule; an empty plan registers nothing.
	/// It needs _descriptionRegistry, which only InitializeNewArchive creates.
	/// </summary>
	public void RegisterChannelParts( Guid chanelId, string chanelName, ArchiveChannelType archiveType, ThinningPlan thinningPlan )
	{
		foreach( ThinningRule rule in thinningPlan.Rules )
		{
			RegisterChannelRule( chanelId, chanelName, archiveType, rule );
		}
	}

	/// <summary>
	/// Builds one StoredRecord from the rule's depth and layer. It registers that record under the
	/// channel's main archive type, Host and Preview, all with the layer number as offset. Main
	/// channels use the Video type; every other channel type uses Sound.
	/// </summary>
	void RegisterChannelRule( Guid chanelId, string chanelName, ArchiveChannelType archiveType, ThinningRule thumbnailWriter )
	{
		PointD chanel = thumbnailWriter.Deepness;
		ThinningLayer thumb = thumbnailWriter.Layer;

		int deltaX = thumb.Layer;
		ArchiveTypes at = archiveType == ArchiveChannelType.Main ? ArchiveTypes.Video : ArchiveTypes.Sound;

		Guid archiveServerId = CurrentConfig.ArchiveId;

		StoredRecord _dbData = new StoredRecord( chanel, archiveServerId, chanelName, thumb );

		RegisterMediaIndex( chanelId, at, deltaX, _dbData );
		RegisterMediaIndex( chanelId, ArchiveTypes.Host, deltaX, _dbData );
		RegisterMediaIndex( chanelId, ArchiveTypes.Preview, deltaX, _dbData );
	}

	/// <summary>
	/// Always registers a video key; the audio key is added only for offset 0. Example: a layer-0
	/// rule yields 3 archive types × 2 media = 6 registrations, a layer-2 rule yields 3.
	/// </summary>
	void RegisterMediaIndex( Guid chanelId, ArchiveTypes archiveType, int thumbOffset, StoredRecord _dbData )
	{
		ArchiveMediaDescriptionKey _dbIndex = new ArchiveMediaDescriptionKey( archiveType, Gardalor.NewArchive.MediaTypes.Video, chanelId, thumbOffset );
		_descriptionRegistry.Register( _dbIndex, _dbData );

		if( thumbOffset == 0 )
		{
			ArchiveMediaDescriptionKey _dbSoundIndex = new ArchiveMediaDescriptionKey( archiveType, Gardalor.NewArchive.MediaTypes.Audio, chanelId, thumbOffset );
			_descriptionRegistry.Register( _dbSoundIndex, _dbData );
		}
	}

	/// <summary>
	/// Starts the worker thread only if none is held. A second call without WaitWorkerStop in
	/// between does nothing.
	/// </summary>
	public void Start()
	{
		if( _workerThread == null )
		{
			_workerThread = new Thread( WorkerLoop ) { Name = "Archive" };
			_workerThread.Start();
		}
	}
	/// <summary>
	/// Only sets the flag. The worker finishes its current pass and then runs the shutdown
	/// sequence.
	/// </summary>
	public void RequestStop()
	{
		_stopRequested = true;
	}

	/// <summary>
	/// Signals stop and joins the thread for up to waitStopMs. The thread reference is dropped
	/// whether or not the join finished, so the return value is the only sign of a timeout. With no
	/// thread it returns true.
	/// </summary>
	public bool WaitWorkerStop( int waitStopMs )
	{
		_stopRequested = true;
		bool stop = true;
		if( _workerThread != null )
		{
			stop = _workerThread.Join( waitStopMs );
			_workerThread = null;
		}
		return stop;
	}

	/// <summary>
	/// Despite the name, this closes the read and write handles of every part file of the server
	/// source. Unforced calls run at most once per FilesHeaderSaveIntervalMs, with
	/// _lastHeadersSaveTick passed by reference. Forced calls run at once and pass the force flag
	/// on. An error on one file is logged and the rest continue.
	/// </summary>
	public void SaveLogicDriveConfigs( bool isForced )
	{
		if( isForced || TimeoutChecks.RestartIfElapsed( ref _lastHeadersSaveTick, FilesHeaderSaveIntervalMs ) )
		{
			try
			{
				foreach( ArchiveFileBase archiveFile in DriveCollection.GetPartFiles( ServerSourceId ) )
				{
					try
					{
						archiveFile.TryCloseRead( isForced );
						archiveFile.TryCloseWrite( isForced );
					}
					catch( Exception exception )
					{
						LoggerFactory.LogException( exception, "" );
					}
				}
			}
			catch( Exception exception )
			{
				LoggerFactory.LogException( exception, "" );
			}
		}
	}

	/// <summary>
	/// Source of the write speed and the written and dropped frame counts. InitializeNewArchive
	/// gives it the drive stores and passes it to the storage container.
	/// </summary>
	readonly TransferRateMonitor _transferMonitor = new TransferRateMonitor();

	/// <summary>
	/// Body of the worker thread. It first decides whether frames and events may be written, based
	/// on the loaded logic drives and the server's drive settings. It then loops until stop is
	/// requested, and finally drains the queue and shuts the writer down. Every failure is logged,
	/// and a failure inside a pass does not end the loop.
	/// </summary>
	protected void WorkerLoop()
	{
		try
		{
			_statusReporter.ReportStatus( "ArchiveWorking", "archive starting", false );

			List<ArchiveFileOptions> archiveDrivers = DriveCollection.GetLogicDriveEntries();
			// With no loaded logic drive, both frame writes and database writes start disabled.
			var archiveDriversFlag = archiveDrivers != null && archiveDrivers.Any();
			_isFramesWriteEnabled = archiveDriversFlag;
			_isDatabaseEnabled = archiveDriversFlag;
			ServerSettings settings = ArchiveServices.ServerSettings;

			List<ArchiveDriveSettings> archiveDrives = settings != null ? settings.archiveDrivesList.FindAll( drive => drive.EnableArchiveOnDrive ) : null;
			if( archiveDrives != null && archiveDrives.Any() )
			{
				// Frames are written only if some loaded logic drive matches a drive enabled for
				// archiving. When enabled drives exist but none of them is loaded,
				// AllDrivesCorruptedError is raised.
				if( !archiveDrivers.FindAll( archiveDrive => archiveDrives.Any(
						drive => (drive.DriveId == archiveDrive.Config.ArchiveLogicDriveId) ) ).Any() )
				{
					AllDrivesCorruptedError = true;
					_isFramesWriteEnabled = false;
				}
			}
			else
			{
				_isFramesWriteEnabled = false;
			}

			List<ArchiveDriveSettings> databaseDrives = settings != null ? settings.archiveDrivesList.FindAll( drive => drive.EnableDatabaseOnDrive ) : null;
			if( databaseDrives != null && databaseDrives.Any() )
			{
				// Events need the same match, against drives enabled for the database, but a
				// mismatch does not raise the corrupted-drives flag.
				if( !archiveDrivers.FindAll( archiveDrive => databaseDrives.Any(
						databaseDrive => (databaseDrive.DriveId == archiveDrive.Config.ArchiveLogicDriveId) ) ).Any() )
				{
					_isDatabaseEnabled = false;
				}
			}
			else
			{
				_isDatabaseEnabled = false;
			}

			// A stop that arrives during setup exits before the Run state is written.
			if( _stopRequested )
			{
				return;
			}

			LastWorkTickCount = Environment.TickCount;

			// A clean shutdown later writes Stop over this Run state.
			SaveSystemState( ArchiveSystemState.Run );
			DriveCollection.SerializeAll();

			_lastDriveConfigsSaveTick = Environment.TickCount;
			_frameSaveFailures = 0;
			_frameSaveSuccesses = 0;
			int lastTimeTotalLogCheck = Environment.TickCount;
			int debugInfoExceptionCheckTime = 0;
			// Backdated so the first hourly write-speed event fires about 60 s after start: now −
			// 3,600,000 + 60,000 leaves 60,000 ms until the hour has elapsed.
			int debugInfoDatabaseSaveTime = Environment.TickCount - 3600000 + 60000;
			ArchiveTimer logTimeDelayer = new ArchiveTimer( 1500 );

			// Serialization is handed to this executor so the worker pass does not wait for it.
			AsyncExecutor asyncWriteLogicDriveConfigs = new AsyncExecutor( "WriteLogicDriveConfigs", 1, 2 );

			while( !IsStopRequested )
			{
				try
				{
					_statusReporter.ReportStatus( "ArchiveWorking", "archive working", false );

					LastWorkTickCount = Environment.TickCount;

					if( TimeoutChecks.RestartIfElapsed( ref debugInfoDatabaseSaveTime, 3600000 ) )
					{
						// The event carries the monitor's total rate divided by 1024 twice.
						ArchiveServices.DistributeCoreEvent( CoreEvent.CreateSystemEvent( new ArchiveWriteSpeedEvent( GetWriteSpeed() / 1024.0 / 1024.0 ), InitiatorProvider.GetInitiator( SystemInitiatorTypes.Archive ), EventCategories.System ) );
					}

					// The tick is reset right after the work is queued, not when serialization
					// completes, so the interval is measured between starts.
					if( TimeoutChecks.IsTimedOut( _lastDriveConfigsSaveTick, DriveConfigsSaveIntervalMs ) )
					{
						asyncWriteLogicDriveConfigs.ExecuteAsync( () => DriveCollection.SerializeAll() );

						_lastDriveConfigsSaveTick = Environment.TickCount;

						// lastTimeTotalLogCheck is never reset, so after the first minute
						// DbSaveError is refreshed on every configuration save.
						if( TimeoutChecks.IsTimedOut( lastTimeTotalLogCheck, 60000 ) )
						{
							DbSaveError = _queryService.HasUnsavedChanges;
						}
					}

					logTimeDelayer.RegisterPath( "" );

					// The dequeued event is disposed at the end of this block whether or not it
					// was saved.
					using( QueuedCoreEvent cachedEvent = _eventsQueue.Dequeue( 100 ) )
					{
						// Events are saved only while the database is enabled, and only for a
						// known channel or the system event id. Any other event is dropped.
						if( _isDatabaseEnabled && cachedEvent != null && ( DriveCollection.HasChannel( ((IQueuedEvent)cachedEvent).ChannelId ) || ((IQueuedEvent)cachedEvent).ChannelId == CoreEvent.SystemEventId ) )
						{
							try
							{
								SaveEvent( cachedEvent );
							}
							catch( Exception exc )
							{
								LoggerFactory.LogException( exc, "Ошибка при сохранении события в архив." );
							}
						}

						// Called on every pass; the interval check inside keeps the work to about
						// once a minute.
						SaveLogicDriveConfigs( false );

						// Every 10 minutes (600,000 ms) the archive start moves to the earliest
						// time the archive set knows for the current channels, if there is one.
						if( TimeoutChecks.RestartIfElapsed( ref debugInfoExceptionCheckTime, 600000 ) )
						{
							DateTime? lastDataTime = _archiveSet.GetArchiveInfo().GetFirstTime( DriveCollection.GetChannelIds() );
							if( lastDataTime.HasValue )
							{
								DriveCollection.SetArchiveStart( lastDataTime.Value );
							}
						}
					}
					logTimeDelayer.UnregisterPath( "_eventsQueue.Dequeue+Save" );
				}
				catch( Exception exc )
				{
					LoggerFactory.LogException( exc, "Ошибка в основном потоке Архива." );
				}
			}

			try
			{
				// The flags go back to unknown while stopping. FramesSaveError's setter may keep
				// its old value if that value changed within the last 30 s.
				FramesSaveError = null;
				DbSaveError = null;
				AllDrivesCorruptedError = null;

				try
				{
					// Drains at most 10,000 events. The first event that is null or cannot be
					// saved ends the drain, so events queued behind it stay in the queue.
					for( int ti = 0; ti < 10000; ti++ )
					{
						using( QueuedCoreEvent cachedEvent = _eventsQueue.Dequeue() )
						{
							if( _isDatabaseEnabled && cachedEvent != null && ( DriveCollection.HasChannel( ((IQueuedEvent)cachedEvent).ChannelId ) || ((IQueuedEvent)cachedEvent).ChannelId == CoreEvent.SystemEventId ) )
							{
								SaveEvent( cachedEvent );
							}
							else
							{
								break;
							}
						}
					}
				}
				catch( Exception exception )
				{
					LoggerFactory.LogException( exception, "" );
				}

				DriveCollection.SerializeAll();

				// Order: configs are serialized and file handles force-closed before the writer is
				// stopped and the archive is unloaded.
				SaveLogicDriveConfigs( true );

				RequestWriterStop();


				_archiveSet.UnloadAchive();

				// Waits up to 240,000 ms (4 minutes) for the query service; the result picks the
				// success or failure status message.
				if( _queryService != null )
				{
					//wait changes save
					bool closeSuccess = _queryService.IsChannelActive( 240000 );

					_statusReporter.ReportStatus( "ArchiveWorking", closeSuccess ? "Система архивирования удачно остановлена, все данные записаны на диск." : "При остановке системы архивирования воникли проблемы - не удалось записть все данные на диск.", true );
				}

				// Written last, so a Stop state means the shutdown sequence reached its end.
				SaveSystemState( ArchiveSystemState.Stop );
			}
			catch( Exception exc )
			{
				LoggerFactory.LogException( exc, "Ошибка при завершении основного потока Архива." );
			}
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
		}
	}

	private bool IsStopRequested
	{
		get { return _stopRequested; }
	}

	/// <summary>
	/// Writes the state as its integer value on one text line. The writer is disposed before
	/// ToArray so its buffer is flushed into the memory stream. A false result from WriteBytes is
	/// turned into an exception only so that it reaches the log.
	/// </summary>
	public void SaveSystemState( ArchiveSystemState archiveCurrentState )
	{
		try
		{
			using( MemoryStream stateMemoryStream = new MemoryStream() )
			{
				using( StreamWriter writer = new StreamWriter( stateMemoryStream ) )
				{
					writer.WriteLine( (int)archiveCurrentState );
				}
				if( !ArchiveFileHelper.WriteBytes( ArchivePathDefaults.GetStateFilePath(), stateMemoryStream.ToArray() ) )
				{
					throw new Exception( "dfdfddf" );
				}
			}
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
		}
	}

	/// <summary>
	/// Parses the integer written by SaveSystemState. Read or parse failures are logged and also
	/// yield Restart.
	/// </summary>
	public ArchiveSystemState LoadSystemState()
	{
		try
		{
			if( ArchiveFileHelper.FileExists( ArchivePathDefaults.GetStateFilePath() ) )
			{
				using( MemoryStream stateMemoryStream = new MemoryStream( ArchiveFileHelper.ReadBytes( ArchivePathDefaults.GetStateFilePath() ) ) )
				{
					using( StreamReader reader = new StreamReader( stateMemoryStream ) )
					{
						return (ArchiveSystemState)Convert.ToInt32( reader.ReadLine() );
					}
				}
			}
			// for correct archive restart after terminate process
			return ArchiveSystemState.Restart;
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
			return ArchiveSystemState.Restart;
		}
	}

	public long GetWriteSpeed()
	{
		return _transferMonitor.TotalRate();
	}

	public long GetFramesWrittenCount()
	{
		return _transferMonitor.FirstFrameTypeRate();
	}

	public long GetDroppedFrameCount()
	{
		return _transferMonitor.SecondFrameTypeRate();
	}

	/// <summary>
	/// Passes the chunk to the archive set; any exception counts as one failure toward
	/// FramesSaveError. Successes are counted separately through the OnFrameSaved callback wired in
	/// InitializeNewArchive.
	/// </summary>
	void SaveFrame( FrameSaveRequest evt )
	{
		try
		{
			MediaChunk chunk = evt.Chunk;
			_archiveSet.ReadMediaContainer( chunk );
			_statusReporter.ReportStatus( "ArchiveSaved", "frame saved to disk", false );
		}
		catch( Exception exc )
		{
			LoggerFactory.LogException( exc, "Ошибка при сохранении кадра в архив." );
			OnFrameSaveFailed();
		}
	}

	/// <summary>
	/// A failure resets the success streak. Three failures in a row (the counter passes 2) set
	/// FramesSaveError to true and restart the count. For example, fail, fail, fail sets it, while
	/// fail, success, fail does not.
	/// </summary>
	void OnFrameSaveFailed()
	{
		_frameSaveSuccesses = 0;
		_frameSaveFailures++;

		if( _frameSaveFailures > 2 )
		{
			FramesSaveError = true;
			_frameSaveFailures = 0;
		}
	}

	/// <summary>
	/// Raises the saved-frame notification, then mirrors OnFrameSaveFailed. Three successes in a
	/// row request FramesSaveError = false, which the setter applies only if the flag last changed
	/// at least 30 s ago.
	/// </summary>
	void OnFrameSaved( Guid logicDriveId, Gardalor.NewArchive.MediaTypes mt, int deltaX )
	{
		ArchiveFrameEvents.RaiseFrameSaved( logicDriveId, mt, deltaX );

		_frameSaveFailures = 0;
		_frameSaveSuccesses++;

		if( _frameSaveSuccesses > 2 )
		{
			FramesSaveError = false;
			_frameSaveSuccesses = 0;
		}
	}

	/// <summary>
	/// Events from WriteEventAsync are not filtered when queued, so the catalog and NeverSave
	/// checks are repeated here. A saveable event is converted once and saved to the Video
	/// database, and also to Preview when IsUseMainAndPreviewDbArchive is set. A null conversion
	/// saves nothing. Archive times are updated with the event time in every case, including
	/// unknown event types.
	/// </summary>
	private void SaveEvent( QueuedCoreEvent queuedEvent )
	{
		CoreEvent coreEvent = queuedEvent.CoreEvent;

		EventDescription eventDescription;
		if( EventCatalog.GetInstance().EventDescriptions.TryGetValue( coreEvent.RawEvent.GetType().GUID, out eventDescription ) )
		{
			if( eventDescription.SaveMode != EventSaveMode.NeverSave )
			{
				ArchiveTimer logDelayer = new ArchiveTimer( 1500 );
				logDelayer.RegisterPath( "" );

				ArchiveDbData archiveData = ArchiveDbConverter.TryConvertToArchiveDbData( coreEvent );
				logDelayer.UnregisterPath( "TryConvertToArchiveDbData" );

				List<ArchiveTypes> dbTypes = new List<ArchiveTypes>();
				dbTypes.Add( ArchiveTypes.Video );
				if( IsUseMainAndPreviewDbArchive )
				{
					dbTypes.Add( ArchiveTypes.Preview );
				}

				foreach( ArchiveTypes dbType in dbTypes )
				{
					if( archiveData != null )
					{
						logDelayer.RegisterPath( "" );
						_queryService.SaveEvent( ((IQueuedEvent)queuedEvent).EventTime, archiveData, dbType );
						logDelayer.UnregisterPath( string.Format( "_db.SaveArchiveDbData archiveType = {0}", dbType ) );
					}
				}

			}
		}
		DriveCollection.UpdateArchiveTimes( ((IQueuedEvent)queuedEvent).EventTime );
	}

	/// <summary>
	/// Without a query service it reports healthy; an exception while asking reports unhealthy.
	/// </summary>
	public bool IsArchiveHealthy()
	{
		try
		{
			if( _queryService != null )
			{
				return _queryService.IsReady();
			}

			return true;
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
			return false;
		}
	}

	/// <summary>
	/// Stops the query service if one exists. Errors are logged, not thrown.
	/// </summary>
	public void RequestWriterStop()
	{
		try
		{
			if( _queryService != null )
			{
				_queryService.Stop();
			}
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
		}
	}
	/// <summary>
	/// Uses IsChannelActive with a timeout as the wait and returns its result. Returns true when
	/// there is no service and false on an exception.
	/// </summary>
	public bool WaitWriterStop( int waitStopMs )
	{
		try
		{
			if( _queryService != null )
			{
				return _queryService.IsChannelActive( waitStopMs );
			}

			return true;
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
			return false;
		}
	}

	public void EmptyHandler()
	{
	}

	/// <summary>
	/// Skips |offset| frames by header links, reversing the skip direction for a negative offset,
	/// then reads up to objectsNum frames in the requested direction. The reading loop stops early
	/// when the chain ends, a file is no longer in DriveCollection, or a frame cannot be read. It
	/// then cuts the arrays to the i frames read and returns i. A broken skip returns 0 with null
	/// arrays.
	/// </summary>
	protected int ReadFrames( ArchivePos link, int offset, int objectsNum, bool forward, out RawFrameWrapper[] frames, out FrameLink[] positions )
	{
		try
		{
			frames = null;
			positions = null;

			ArchivePos archPos = link;
			Guid currFileId = Guid.Empty;
			bool rForward = forward;

			// Example: offset −2 with forward true steps back two frames and then reads forward
			// from there.
			if( offset < 0 )
			{
				offset = -offset;
				rForward = !rForward;
			}

			for( int i = 0; i < offset; i++ )
			{
				if( archPos == null )
				{
					return 0;
				}

				// Membership in DriveCollection is checked only when the file id changes, so
				// consecutive frames in one file cost one check.
				if( currFileId != archPos.FileId )
				{
					if( !DriveCollection.ContainsFile( ServerSourceId, archPos.FileId ) )
					{
						return 0;
					}
					currFileId = archPos.FileId;
				}

				ArchiveFrameHeader tmi_arch = GetFrameInfo( archPos );
				if( tmi_arch == null )
				{
					return 0;
				}

				archPos = rForward ? tmi_arch.Next : tmi_arch.Prev;
			}

			if( archPos == null )
			{
				return 0;
			}

			frames = new RawFrameWrapper[objectsNum];
			positions = new FrameLink[objectsNum];

			for( int i = 0; i < objectsNum; i++ )
			{
				if( archPos == null )
				{
					RawFrameWrapper[] frames1 = new RawFrameWrapper[i];
					FrameLink[] positions1 = new FrameLink[i];

					if( forward )
					{
						Array.Copy( frames, 0, frames1, 0, i );
						Array.Copy( positions, 0, positions1, 0, i );
					}
					else
					{
						// Backward frames sit at the tail of the arrays. With objectsNum 5 and 3
						// frames read they occupy indices 2–4, so copying starts at 5 − 3 = 2.
						Array.Copy( frames, objectsNum - i, frames1, 0, i );
						Array.Copy( positions, objectsNum - i, positions1, 0, i );
					}

					frames = frames1;
					positions = positions1;

					return i;
				}

				if( currFileId != archPos.FileId )
				{
					if( !DriveCollection.ContainsFile( ServerSourceId, archPos.FileId ) )
					{
						RawFrameWrapper[] frames1 = new RawFrameWrapper[i];
						FrameLink[] positions1 = new FrameLink[i];

						if( forward )
						{
							Array.Copy( frames, 0, frames1, 0, i );
							Array.Copy( positions, 0, positions1, 0, i );
						}
						else
						{
							Array.Copy( frames, objectsNum - i, frames1, 0, i );
							Array.Copy( positions, objectsNum - i, positions1, 0, i );
						}

						frames = frames1;
						positions = positions1;

						return i;
					}

					currFileId = archPos.FileId;
				}

				ArchiveFrame frame = ReadFrameWrapper( archPos );
				if( frame == null || frame.Header == null )
				{
					RawFrameWrapper[] frames1 = new RawFrameWrapper[i];
					FrameLink[] positions1 = new FrameLink[i];

					if( forward )
					{
						Array.Copy( frames, 0, frames1, 0, i );
						Array.Copy( positions, 0, positions1, 0, i );
					}
					else
					{
						Array.Copy( frames, objectsNum - i, frames1, 0, i );
						Array.Copy( positions, objectsNum - i, positions1, 0, i );
					}

					frames = frames1;
					positions = positions1;

					return i;
				}

				if( forward )
				{
					frames[i] = frame.frame;
					positions[i] = new FrameLink( frame.Header.SourceId, frame.frame.TimeStamp, archPos.ToByteArray() );
					archPos = frame.Header.Next;
				}
				else
				{
					// Backward reads fill from the last slot down, so the result stays in forward
					// time order and the earliest frame read ends at the lowest index used.
					frames[objectsNum - i - 1] = frame.frame;
					positions[objectsNum - i - 1] = new FrameLink( frame.Header.SourceId, frame.frame.TimeStamp, archPos.ToByteArray() );
					archPos = frame.Header.Prev;
				}
			}

			return objectsNum;
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "Ошибка при чтении блока кадров вперед." );
			frames = null;
			positions = null;
			return 0;
		}
	}

	/// <summary>
	/// Same skip-then-read walk as ReadFrames, with one addition. When skipping is allowed and the
	/// speed is above 1, or only independent frames are wanted, a video step can jump ahead to a
	/// later independent frame. Playback at speed therefore reads fewer frames. Non-video frames
	/// are read one by one.
	/// </summary>
	protected int ReadFramesWithSkip( ArchivePos link, int offset, int objectsNum, bool forward, bool isCanSkip, double speed, bool isOnlyI, out RawFrameWrapper[] frames, out FrameLink[] positions )
	{
		try
		{
			frames = null;
			positions = null;

			ArchivePos archPos = link;
			Guid currFileId = Guid.Empty;
			bool rForward = forward;

			if( offset < 0 )
			{
				offset = -offset;
				rForward = !rForward;
			}

			int i;
			for( i = 0; i < offset; i++ )
			{
				if( archPos == null )
				{
					return 0;
				}

				if( currFileId != archPos.FileId )
				{
					if( !DriveCollection.ContainsFile( ServerSourceId, archPos.FileId ) )
					{
						return 0;
					}
					currFileId = archPos.FileId;
				}

				ArchiveFrameHeader tmi_arch = GetFrameInfo( archPos );
				if( tmi_arch == null )
				{
					return 0;
				}

				archPos = rForward ? tmi_arch.Next : tmi_arch.Prev;
			}

			if( archPos == null )
			{
				return 0;
			}

			frames = new RawFrameWrapper[objectsNum];
			positions = new FrameLink[objectsNum];
			i = 0;

			while( i < objectsNum )
			{
				if( archPos == null )
				{
					RawFrameWrapper[] frames1 = new RawFrameWrapper[i];
					FrameLink[] positions1 = new FrameLink[i];

					if( forward )
					{
						Array.Copy( frames, 0, frames1, 0, i );
						Array.Copy( positions, 0, positions1, 0, i );
					}
					else
					{
						Array.Copy( frames, objectsNum - i, frames1, 0, i );
						Array.Copy( positions, objectsNum - i, positions1, 0, i );
					}

					frames = frames1;
					positions = positions1;

					return i;
				}

				if( currFileId != archPos.FileId )
				{
					if( !DriveCollection.ContainsFile( ServerSourceId, archPos.FileId ) )
					{
						RawFrameWrapper[] frames1 = new RawFrameWrapper[i];
						FrameLink[] positions1 = new FrameLink[i];

						if( forward )
						{
							Array.Copy( frames, 0, frames1, 0, i );
							Array.Copy( positions, 0, positions1, 0, i );
						}
						else
						{
							Array.Copy( frames, objectsNum - i, frames1, 0, i );
							Array.Copy( positions, objectsNum - i, positions1, 0, i );
						}

						frames = frames1;
						positions = positions1;

						return i;
					}

					currFileId = archPos.FileId;
				}

				// | binds tighter than &&, so this reads as isCanSkip && (speed > 1 | isOnlyI).
				if( isCanSkip && speed > 1 | isOnlyI )
				{
					ArchiveFrameHeader tmi = GetFrameInfo( archPos );
					// An unreadable header clears the position, so the next pass trims the arrays
					// and returns what was read.
					if( tmi == null )
					{
						archPos = null;
						continue;
					}

					if( tmi.FrameType == FrameTypes.Video )
					{
						// Parsed as (speed ≥ MinSpeedForSkip | isOnlyI) || the current frame is a
						// key frame.
						if( speed >= SkipSettings.MinSpeedForSkip | isOnlyI || FrameFormatHelper.IsKey( tmi.EncodingFormat ) )
						{
							DateTime startI = tmi.Time;
							// The candidate to read is the latest frame seen that has no
							// dependencies. It stays null while only dependent frames have been
							// met.
							ArchivePos prevArchPos = null;
							if( !FrameFormatHelper.HasDependencies( tmi.EncodingFormat ) )
							{
								prevArchPos = archPos;
							}

							int cnt = 0;
							// Scans at most 3000 headers in the read direction. Reaching the end
							// of the chain or that cap returns the frames collected so far.
							while( true )
							{
								cnt++;
								ArchivePos nextArchPos = forward ? tmi.Next : tmi.Prev;
								if( nextArchPos == null || cnt > 3000 )
								{
									RawFrameWrapper[] frames1 = new RawFrameWrapper[i];
									FrameLink[] positions1 = new FrameLink[i];

									if( forward )
									{
										Array.Copy( frames, 0, frames1, 0, i );
										Array.Copy( positions, 0, positions1, 0, i );
									}
									else
									{
										Array.Copy( frames, objectsNum - i, frames1, 0, i );
										Array.Copy( positions, objectsNum - i, positions1, 0, i );
									}

									frames = frames1;
									positions = positions1;

									return i;
								}

								if( currFileId != nextArchPos.FileId )
								{
									if( !DriveCollection.ContainsFile( ServerSourceId, nextArchPos.FileId ) )
									{
										RawFrameWrapper[] frames1 = new RawFrameWrapper[i];
										FrameLink[] positions1 = new FrameLink[i];

										if( forward )
										{
											Array.Copy( frames, 0, frames1, 0, i );
											Array.Copy( positions, 0, positions1, 0, i );
										}
										else
										{
											Array.Copy( frames, objectsNum - i, frames1, 0, i );
											Array.Copy( positions, objectsNum - i, positions1, 0, i );
										}

										frames = frames1;
										positions = positions1;

										return i;
									}

									currFileId = nextArchPos.FileId;
								}

								ArchiveFrameHeader tmiNext = GetFrameInfo( nextArchPos );
								if( tmiNext == null )
								{
									// An unreadable next header ends the scan at the last
									// candidate. With no candidate the position becomes null, and
									// the read below ends the call.
									archPos = prevArchPos;
									break;
								}
								// Elapsed time from the start frame, positive in the read
								// direction.
								double intarval = forward ? (tmiNext.Time - startI).TotalMilliseconds : (startI - tmiNext.Time).TotalMilliseconds;

								// Target spacing at the nominal 30 fps. For example, speed 4 gives
								// 1000 / 30 × 4 ≈ 133.3 ms between shown frames.
								double deltaTimeNeed = 1000.0 / _nominalFps * speed;
								if( prevArchPos != null && intarval > deltaTimeNeed )
								{
									// At speed 5 or more the scan may go on while the gap is under
									// three targets and fewer than speed × 0.75 headers were
									// checked. For example, speed 8 (target ≈ 266.7 ms) keeps
									// scanning past a frame 500 ms away at count 4, but stops at
									// one 900 ms away.
									if( !( speed >= 5 && intarval < 3 * deltaTimeNeed && cnt < speed * 0.75 ) )
									{
										// The scan stops on the last independent frame before the
										// gap grew too large. If the start frame itself qualified
										// and the next frame is already too far, nothing is
										// skipped.
										archPos = prevArchPos;
										break;
									}
								}

								tmi = tmiNext;
								if( !FrameFormatHelper.HasDependencies( tmi.EncodingFormat ) )
								{
									prevArchPos = nextArchPos;
								}
							}
						}
					}
				}

				// Reads the frame at archPos; after a scan this is the chosen independent frame,
				// and storing it continues from that frame's own Next or Prev link.
				ArchiveFrame frame = ReadFrameWrapper( archPos );
				if( frame == null || frame.Header == null )
				{
					RawFrameWrapper[] frames1 = new RawFrameWrapper[i];
					FrameLink[] positions1 = new FrameLink[i];

					if( forward )
					{
						Array.Copy( frames, 0, frames1, 0, i );
						Array.Copy( positions, 0, positions1, 0, i );
					}
					else
					{
						Array.Copy( frames, objectsNum - i, frames1, 0, i );
						Array.Copy( positions, objectsNum - i, positions1, 0, i );
					}

					frames = frames1;
					positions = positions1;

					return i;
				}

				if( archPos != null )
				{
					if( forward )
					{
						frames[i] = frame.frame;
						positions[i] = new FrameLink( frame.Header.SourceId, frame.frame.TimeStamp, archPos.ToByteArray() );
						archPos = frame.Header.Next;
					}
					else
					{
						frames[objectsNum - i - 1] = frame.frame;
						positions[objectsNum - i - 1] = new FrameLink( frame.Header.SourceId, frame.frame.TimeStamp, archPos.ToByteArray() );
						archPos = frame.Header.Prev;
					}
					++i;
				}
			}

			return objectsNum;
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "Ошибка при чтении блока кадров вперед." );
			frames = null;
			positions = null;
			return 0;
		}
	}

	/// <summary>
	/// Walks up to searchMaxItems headers, forward from arch_pos1 or backward from arch_pos2 when
	/// arch_pos1 is null, and returns the frame closest to dt_main. While approaching dt_main,
	/// found_tmi keeps the best frame so far and tmpArchPos2 its position. tmpArchPos holds the
	/// position of the header being examined. An exact time match or the end of the chain returns
	/// the current frame at once.
	/// </summary>
	protected FrameLink FindNearestFrameLink( ArchivePos arch_pos1, ArchivePos arch_pos2, DateTime dt_main, int searchMaxItems )
	{
		try
		{
			if( arch_pos1 == null && arch_pos2 == null )
			{
				return null;
			}

			ArchivePos currArchPos;
			bool forward;
			if( arch_pos1 != null )
			{
				currArchPos = arch_pos1;
				forward = true;
			}
			else
			{
				currArchPos = arch_pos2;
				forward = false;
			}
			ArchivePos tmpArchPos = currArchPos;
			ArchivePos tmpArchPos2 = null;
			// Starting at MinDate means the first header is never farther than the previous best,
			// so the distance test cannot reject it.
			DateTime tmpTime = DateTimeUtils.MinDate;
			ArchiveFrameHeader found_tmi = null;

			Guid currFileId = Guid.Empty;
			for( int cnt = 0; cnt < searchMaxItems; cnt++ )
			{
				if( currFileId != currArchPos.FileId )
				{
					if( !DriveCollection.ContainsFile( ServerSourceId, currArchPos.FileId ) )
					{
						if( found_tmi == null )
						{
							return null;
						}

						return new FrameLink( found_tmi.SourceId, found_tmi.Time, tmpArchPos2.ToByteArray() );
					}
					currFileId = currArchPos.FileId;
				}

				ArchiveFrameHeader tmi_arch0 = GetFrameInfo( currArchPos );
				if( tmi_arch0 == null || tmi_arch0.SourceId == Guid.Empty )
				{
					return found_tmi == null ? null : new FrameLink( found_tmi.SourceId, found_tmi.Time, tmpArchPos2.ToByteArray() );
				}

				currArchPos = forward ? tmi_arch0.Next : tmi_arch0.Prev;

				if( currArchPos == null )
				{
					return new FrameLink( tmi_arch0.SourceId, tmi_arch0.Time, tmpArchPos.ToByteArray() );
				}

				if( tmi_arch0.Time == dt_main )
				{
					return new FrameLink( tmi_arch0.SourceId, tmi_arch0.Time, tmpArchPos.ToByteArray() );
				}

				// Once a frame passes dt_main, the closer of it and the last frame before it is
				// returned. For example, target .500 with frames .000, .400, .700 read forward
				// returns .400, because 200 ms exceeds 100 ms.
				if( forward && tmi_arch0.Time > dt_main || !forward && tmi_arch0.Time < dt_main )
				{
					if( Math.Abs( (tmi_arch0.Time - dt_main).Ticks ) > Math.Abs( (tmpTime - dt_main).Ticks ) )
					{
						if( found_tmi == null )
						{
							return new FrameLink( tmi_arch0.SourceId, tmi_arch0.Time, tmpArchPos.ToByteArray() );
						}

						return new FrameLink( found_tmi.SourceId, found_tmi.Time, tmpArchPos2.ToByteArray() );
					}

					return new FrameLink( tmi_arch0.SourceId, tmi_arch0.Time, tmpArchPos.ToByteArray() );
				}

				// A frame still before dt_main but farther than the previous one means the times
				// moved away. The best frame so far, or null, is returned.
				if( Math.Abs( (tmi_arch0.Time - dt_main).Ticks ) > Math.Abs( (tmpTime - dt_main).Ticks ) )
				{
					if( found_tmi == null )
					{
						return null;
					}

					return new FrameLink( found_tmi.SourceId, found_tmi.Time, tmpArchPos2.ToByteArray() );
				}

				found_tmi = tmi_arch0;
				tmpArchPos2 = tmpArchPos;
				tmpArchPos = currArchPos;
				tmpTime = tmi_arch0.Time;
			}

			if( found_tmi == null )
			{
				return null;
			}

			return new FrameLink( found_tmi.SourceId, found_tmi.Time, tmpArchPos2.ToByteArray() );
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "Ошибка при чтении блока кадров вперед." );
			return null;
		}
	}

	/// <summary>
	/// Finds a frame to show, within 401 headers; with isLoadOnlyI that frame must be a key or
	/// picture frame. It is returned with the frames it depends on and up to objectsNum − 1
	/// neighbours in the read direction, and pos receives its index in the result. Forward, the
	/// layout is [dependencies][chosen][later frames]. Any shortfall while reading dependencies
	/// returns 0.
	/// </summary>
	protected int ReadFramesWithDepends( ArchivePos link, int offset, int objectsNum, bool forward,
		RawFrameWrapper[] prevFrames, FrameLink[] prevLinks, bool isLoadOnlyI,
		out int pos, out RawFrameWrapper[] frames, out FrameLink[] positions )
	{
		try
		{
			frames = null;
			positions = null;
			pos = 0;

			ArchivePos archPos = link;
			Guid currFileId = Guid.Empty;
			bool rForward = forward;

			if( offset < 0 )
			{
				offset = -offset;
				rForward = !rForward;
			}

			int i;
			for( i = 0; i < offset; i++ )
			{
				if( archPos == null )
				{
					return 0;
				}

				if( currFileId != archPos.FileId )
				{
					if( !DriveCollection.ContainsFile( ServerSourceId, archPos.FileId ) )
					{
						return 0;
					}
					currFileId = archPos.FileId;
				}

				ArchiveFrameHeader tmi_arch = GetFrameInfo( archPos );
				if( tmi_arch == null )
				{
					return 0;
				}

				archPos = rForward ? tmi_arch.Next : tmi_arch.Prev;
			}

			if( archPos == null )
			{
				return 0;
			}

			ArchiveFrame frame2Load = null;
			bool isFrameFound = false;
			// Checks at most 401 frames (0 through 400); if none qualifies the method returns 0.
			for( i = 0; i <= 400; i++ )
			{
				if( archPos == null )
				{
					return 0;
				}

				if( currFileId != archPos.FileId )
				{
					if( !DriveCollection.ContainsFile( ServerSourceId, archPos.FileId ) )
					{
						return 0;
					}
					currFileId = archPos.FileId;
				}

				frame2Load = ReadFrameWrapper( archPos );
				if( frame2Load == null || frame2Load.Header == null )
				{
					return 0;
				}

				FrameEncodingFormats fef = frame2Load.Header.EncodingFormat;
				if( !isLoadOnlyI || FrameFormatHelper.IsKey( fef ) || FrameFormatHelper.IsPictureFormat( fef ) )
				{
					isFrameFound = true;
					break;
				}

				archPos = rForward ? frame2Load.Header.Next : frame2Load.Header.Prev;
			}

			if( !isFrameFound )
			{
				return 0;
			}

			int framesBeforeCnt = 0;
			RawFrameWrapper[] framesBefore = null;
			FrameLink[] linksBefore = null;
			int framesAfterCnt = 0;
			RawFrameWrapper[] framesAfter = null;
			FrameLink[] linksAfter = null;

			if( forward )
			{
				if( frame2Load.frame.PrevFrameId != null )
				{
					if( frame2Load.Header.Prev == null )
					{
						return 0;
					}

					// Reuses the caller's previous dependency set when it has exactly
					// DependenciesCount frames and its last frame is the one this frame refers to.
					// This saves a backward read.
					if( prevFrames != null && prevLinks != null && prevFrames.Length == frame2Load.frame.DependenciesCount && prevFrames.Last() != null && prevFrames.Last().Id == frame2Load.frame.PrevFrameId.Value )
					{
						framesBefore = prevFrames;
						linksBefore = prevLinks;
						framesBeforeCnt = framesBefore.Length;
						pos = framesBeforeCnt;
					}
					else
					{
						// A backward ReadFrames from Prev returns the dependencies in forward
						// order, ending just before the chosen frame.
						framesBeforeCnt = ReadFrames( frame2Load.Header.Prev, 0, frame2Load.frame.DependenciesCount, false, out framesBefore, out linksBefore );
						if( framesBeforeCnt != frame2Load.frame.DependenciesCount )
						{
							return 0;
						}
						pos = framesBeforeCnt;
					}
				}

				// Example: 2 dependencies and objectsNum 4 give 3 later frames, a result of 6
				// frames with pos 2.
				if( objectsNum > 1 && frame2Load.Header.Next != null )
				{
					framesAfterCnt = ReadFrames( frame2Load.Header.Next, 0, objectsNum - 1, true, out framesAfter, out linksAfter );
				}
			}
			else
			{
				if( objectsNum > 1 && frame2Load.Header.Prev != null )
				{
					framesAfterCnt = ReadFrames( frame2Load.Header.Prev, 0, objectsNum - 1, false, out framesAfter, out linksAfter );
				}

				if( framesAfterCnt > 0 && framesAfter != null )
				{
					if( framesAfter[0].PrevFrameId != null )
					{
						// Offset 1 with forward false steps back past the earliest frame read,
						// then reads that frame's dependencies backward.
						framesBeforeCnt = ReadFrames( new ArchivePos( linksAfter[0].physicLink ), 1, framesAfter[0].DependenciesCount, false, out framesBefore, out linksBefore );
						if( framesBeforeCnt != framesAfter[0].DependenciesCount )
						{
							return 0;
						}
					}
				}
				// Backward layout is [dependencies][earlier frames][chosen frame], so pos counts
				// both groups before the chosen frame. The later Array.Copy of framesAfter then
				// starts right after the dependencies.
				pos = framesAfterCnt + framesBeforeCnt;
			}

			frames = new RawFrameWrapper[framesBeforeCnt + 1 + framesAfterCnt];
			positions = new FrameLink[framesBeforeCnt + 1 + framesAfterCnt];

			if( framesBeforeCnt > 0 )
			{
				Array.Copy( framesBefore, 0, frames, 0, framesBeforeCnt );
				Array.Copy( linksBefore, 0, positions, 0, framesBeforeCnt );
			}

			frames[pos] = frame2Load.frame;
			positions[pos] = new FrameLink( frame2Load.Header.SourceId, frame2Load.frame.TimeStamp, archPos.ToByteArray() );

			if( framesAfterCnt > 0 )
			{
				// Example backward: 2 dependencies and 3 earlier frames give [d,d,e,e,e,chosen]
				// with pos 5, so the earlier frames are copied in at index 2.
				Array.Copy( framesAfter, 0, frames, forward ? pos + 1 : framesBeforeCnt, framesAfterCnt );
				Array.Copy( linksAfter, 0, positions, forward ? pos + 1 : framesBeforeCnt, framesAfterCnt );
			}

			return frames.Length;
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "Ошибка при чтении блока кадров вперед." );
			frames = null;
			positions = null;
			pos = 0;
			return 0;
		}
	}

	/// <summary>
	/// Nominal frame rate used only for the skip spacing in ReadFramesWithSkip.
	/// </summary>
	static double _nominalFps = 30;

	/// <summary>
	/// Resolves the file by id in DriveCollection and decodes the frame at FilePos. A null
	/// position, an unknown file or any exception gives null, which the frame readers treat as the
	/// end of data.
	/// </summary>
	public ArchiveFrame ReadFrameWrapper( ArchivePos pos )
	{
		try
		{
			if( pos == null )
			{
				return null;
			}

			ArchiveFileBase archFile = DriveCollection.FindFileById( pos.FileId );

			return archFile == null ? null : archFile.ReadFrame( _frameDecodingService, pos.FilePos );
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
			return null;
		}
	}

	/// <summary>
	/// Header-only counterpart of ReadFrameWrapper, used for walking links without decoding frames.
	/// It follows the same null rules.
	/// </summary>
	public ArchiveFrameHeader GetFrameInfo( ArchivePos pos )
	{
		try
		{
			if( pos == null )
			{
				return null;
			}

			ArchiveFileBase archFile = DriveCollection.FindFileById( pos.FileId );

			return archFile == null ? null : archFile.ReadFrameHeader( pos.FilePos );
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
			return null;
		}
	}

	/// <summary>
	/// Returns true unless the archive is read-only. In read-only mode it takes the earliest first
	/// time over the Video, Host, Sound and Preview descriptions, and returns true only when dt is
	/// before it. With no first time at all it returns false.
	/// </summary>
	public bool IsTimeBeyondArchive( Guid chanelId, DateTime dt )
	{
		var dbAccessor = GetArchiveInfo();
		DateTime? firstTimeVideo = dbAccessor.GetState( chanelId, ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video );
		DateTime? firstTimeVideoHost = dbAccessor.GetState( chanelId, ArchiveTypes.Host, Gardalor.NewArchive.MediaTypes.Video );
		DateTime? firstTimeSound = dbAccessor.GetState( chanelId, ArchiveTypes.Sound, Gardalor.NewArchive.MediaTypes.Video );
		DateTime? firstTimeVideoPrev = dbAccessor.GetState( chanelId, ArchiveTypes.Preview, Gardalor.NewArchive.MediaTypes.Video );

		DateTime? resFirst = DateTimeUtils.Min( firstTimeVideo, firstTimeVideoHost );
		resFirst = DateTimeUtils.Min( resFirst, firstTimeSound );
		resFirst = DateTimeUtils.Min( resFirst, firstTimeVideoPrev );

		if( IsArchiveReadonly )
		{
			if( resFirst.HasValue )
			{
				return !( resFirst.Value <= dt );
			}
			return false;
		}

		return true;
	}

	public IArchiveSynchronizer CreateArchiveSynchronizer( Guid chanelId, ArchiveFramesWriter archiveFramesWriterStream )
	{
		return new UptimeArchive( chanelId, archiveFramesWriterStream );
	}

	public IArchiveSynchronizer CreateExternalReplicationArchiveSynchronizer( Guid chanelId, ArchiveFramesWriter archiveFramesWriterStream, ArchiveTypes archiveType, ReplicationSheduler replicationSheduler )
	{
		return new ReplicationArchive( chanelId, archiveFramesWriterStream, archiveType, replicationSheduler );
	}

	/// <summary>
	/// Reads the cleaner once into a local so a concurrent assignment cannot change it between the
	/// null check and the use. Before InitializeNewArchive creates the cleaner, this reports true.
	/// </summary>
	public bool IsArchiveReadonly
	{
		get
		{
			DriveSpaceCleaner cleaner = _spaceCleaner;
			if( cleaner == null )
			{
				return true;
			}
			return cleaner.IsSpaceFreeable;
		}
	}

	/// <summary>
	/// Before the cleaner exists this reports the current UTC time; afterwards it reports the
	/// cleaner's creation time.
	/// </summary>
	public DateTime ArchiveStartTime
	{
		get
		{
			DriveSpaceCleaner cleaner = _spaceCleaner;
			if( cleaner == null )
			{
				return DateTime.UtcNow;
			}
			return cleaner.CreatedUtc;
		}
	}

	/// <summary>
	/// Returns an empty info object before InitializeNewArchive has built the archive set, so
	/// callers never get null.
	/// </summary>
	public ArchiveInfo GetArchiveInfo()
	{
		ArchiveSet archiveSet = _archiveSet;
		if( archiveSet == null )
		{
			return new ArchiveInfo( new List<ArchiveDescriptionInfo>() );
		}
		return archiveSet.GetArchiveInfo();
	}

	/// <summary>
	/// Reads and writes lock on this instance. The setter applies true at any time, but false or
	/// null only when the last accepted change was at least 30 s ago. For example, an error set at
	/// t = 0 is not cleared by a success run at t = 10 s, but is cleared at t = 31 s. Each accepted
	/// change restarts the 30 s window.
	/// </summary>
	public bool? FramesSaveError
	{
		get
		{
			lock( this )
			{
				return _framesSaveError;
			}
		}
		private set
		{
			lock( this )
			{
				if( !ShouldChangeFramesSaveError( value ) )
				{
					return;
				}

				_framesSaveError = value;
				_framesSaveErrorTick = Environment.TickCount;
			}
		}
	}

	/// <summary>
	/// The setter may replace the flag with any true value, or with anything once 30,000 ms have
	/// passed since _framesSaveErrorTick.
	/// </summary>
	bool ShouldChangeFramesSaveError( bool? value )
	{
		bool isError = value.HasValue && value == true;
		bool isTimeExpired = TimeoutChecks.IsTimedOut( _framesSaveErrorTick, 30000 );
		return isError | isTimeExpired;
	}

	/// <summary>
	/// 3650 days is about ten years.
	/// </summary>
	public volatile int ArchiveRetentionDays = 3650;

	/// <summary>
	/// Fixed source id under which this server's files, DB lookups and channel archive are keyed
	/// throughout this class.
	/// </summary>
	public static Guid ServerSourceId = new Guid( "56D63197-2F88-4ce0-8CB3-C18310A11BCB" );

	public static int DebugCounter = 0;


	bool? _dbSaveError;
	/// <summary>
	/// Tri-state DB error: the worker refreshes it from the query service's unsaved-changes flag
	/// and resets it to null at shutdown.
	/// </summary>
	public bool? DbSaveError
	{
		get
		{
			lock( this )
			{
				return _dbSaveError;
			}
		}
		set
		{
			lock( this )
			{
				_dbSaveError = value;
			}
		}
	}

	bool? _allDrivesCorruptedError;
	/// <summary>
	/// Raised by the worker when no loaded drive matches an archive-enabled drive, and reset to
	/// null at shutdown.
	/// </summary>
	public bool? AllDrivesCorruptedError
	{
		get
		{
			lock( this )
			{
				return _allDrivesCorruptedError;
			}
		}
		set
		{
			lock( this )
			{
				_allDrivesCorruptedError = value;
			}
		}
	}

	/// <summary>
	/// For each logic drive, finds the ready system drive with the same root and sets DataSize from
	/// the space the archive could still use. That space is available space plus space already
	/// used, minus the start position, the size limit and the reserved size, capped at
	/// MaxArchiveSize. Drives not ready within 60,000 ms are skipped, and errors are logged.
	/// </summary>
	public void UpdateDrivesFragmentSize()
	{
		try
		{
			foreach( ArchiveFileOptions archDrive in DriveCollection.GetLogicDriveEntries() )
			{
				string archPath = archDrive.Config.ArchiveBaseDirectory;
				System.Collections.Generic.IEnumerable<DriveInfo> drivesFree = _drivesService.GetDrives();
				DirectoryInfo testDirInfo = new DirectoryInfo( archPath );
				foreach( DriveInfo driveInfo in drivesFree )
				{
					if( DriveChecker.IsDriveReady( driveInfo, 60000 ) )
					{
						// Roots are compared in upper case so drive letters match regardless of
						// case.
						if( driveInfo.RootDirectory.ToString().ToUpper() == _drivesService.GetDriveInfo( testDirInfo.FullName ).RootDirectory.ToString().ToUpper() )
						{
							long needdAlarms = (archDrive.StartPosition + archDrive.SizeLimit);
							long needEnd = (archDrive.MaxArchiveSize);
							long freeWithCurr = driveInfo.AvailableFreeSpace + archDrive.UsedSize;
							long freeWithoutNeed = freeWithCurr - needdAlarms - archDrive.GetReservedSize();
							long freeWithOther = Math.Min( freeWithoutNeed, needEnd );
							// Integer division truncates, so 7.9 GB counts as 7 and lands in the 1
							// GiB tier.
							long freeWithOtherGb = freeWithOther / 1024 / 1024 / 1024;

							// Tiers: 4096 GB or more gives 16 GiB, 2048 gives 8 GiB, 1024 gives 4
							// GiB, 8 gives 2 GiB, 4 gives 1 GiB, 2 gives 512 MiB, and anything
							// lower or negative gives 256 MiB. For example, 500 GB free gives 2
							// GiB.
							long rez = 2147483648;

							if( freeWithOtherGb >= 4096 )
							{
								rez = 17179869184;
							}
							else if( freeWithOtherGb >= 2048 )
							{
								rez = 8589934592;
							}
							else if( freeWithOtherGb >= 1024 )
							{
								rez = 4294967296;
							}
							else if( freeWithOtherGb >= 8 )
							{
								rez = 2147483648;
							}
							else if( freeWithOtherGb >= 4 )
							{
								rez = 1073741824;
							}
							else if( freeWithOtherGb >= 2 )
							{
								rez = 536870912;
							}
							else
							{
								rez = 268435456;
							}

							archDrive.DataSize = rez;
						}
					}
				}
			}
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
		}
	}

	/// <summary>
	/// Set only by the worker at start. SaveFrameIfEnabled drops frames while it is false,
	/// including the time before the worker runs.
	/// </summary>
	bool _isFramesWriteEnabled;
	/// <summary>
	/// Set by the worker at start; it gates event saving both in the loop and in the shutdown
	/// drain.
	/// </summary>
	bool _isDatabaseEnabled;
	/// <summary>
	/// Recomputed by InitializeNewArchive: true when any accepted drive is a duplicate drive.
	/// </summary>
	bool _hasDuplicateDrive;

	public ArchiveReaderBase ArchiveInfoProvider
	{
		get { return _archiveReader; }
	}
	/// <summary>
	/// Builds the new archive storage: the space cleaner, the description registry, one
	/// DriveArchiveStore per usable drive, and a StorageContainer that shares the registry, caches
	/// and callbacks. All of it is wrapped in the ArchiveSet, which is then loaded. It must run
	/// before channels are registered or frames are read, since those use _descriptionRegistry and
	/// _archiveSet. An exception is logged, and fields assigned before it keep their new values.
	/// </summary>
	public void InitializeNewArchive( Gardalor.Archiving.ArchiveConfig archiveConfig, List<ArchiveDriveSettings> drivesSettings, IDeepnessCalculator archiveDeepnessMaxHoleResolver, long oneFileLengthInBytes, bool readonlyMode = false, bool forceHasOldArchive = false )
	{
		try
		{
			// A configured size of 0 falls back to oneFileLengthInBytes. The value is then clamped
			// to 1 MiB–2 GiB; for example, 4096 MB becomes 2 GiB and 500,000 bytes becomes 1 MiB.
			long globalArchiveFragmentLength = archiveConfig.ArchiveFileSizeInMb == 0 ? oneFileLengthInBytes : (long)archiveConfig.ArchiveFileSizeInMb * 1024 * 1024;
			globalArchiveFragmentLength = Math.Max( 1048576L, Math.Min( 2147483648L, globalArchiveFragmentLength ) );

			// Zero means the default of 10.
			int combinatorMaxItems = archiveConfig.SequentialWriteFramesCount == 0 ? 10 : archiveConfig.SequentialWriteFramesCount;

			_spaceCleaner = new DriveSpaceCleaner( archiveConfig.NewArchiveStartTime ?? DateTime.UtcNow, DriveCollection, readonlyMode, forceHasOldArchive );
			_spaceCleaner.RefreshCanFreeSpace();

			_descriptionRegistry = new MediaDescriptionStore();

			List<IArchiveSource> dbs = new List<IArchiveSource>();
			List<DriveArchiveStore> drives = new List<DriveArchiveStore>();

			_hasDuplicateDrive = false;

			int fileWriteBuffer = archiveConfig.ArchiveWriteBufferInBytes;
			ArchiveLogs.InfoLogger.LogInfo( string.Format( "Archive files write buffer size on drives {0} in bytes", fileWriteBuffer ) );

			WriteBufferSizer driveQueues = new WriteBufferSizer( fileWriteBuffer );
			foreach( ArchiveDriveSettings drive in drivesSettings )
			{
				// Only drives that are enabled for archiving, alive and have a non-empty id get a
				// store; the others are ignored here.
				if( drive.EnableArchiveOnDrive && drive.DriveStatus == ArchiveDriveStatus.Alive && drive.DriveId != Guid.Empty )
				{
					int minFreeSpaceMB = drive.MinFreeSpace;
					if( minFreeSpaceMB < 1000 )// меньше 1 GB
					{
						minFreeSpaceMB = 1000;
					}

					int maxArchiveSize = drive.MaxArchiveSize;
					if( maxArchiveSize < 1000 ) // меньше 1 GB
					{
						maxArchiveSize = 1000;
					}

					ExternalArchiveOccupiedSpace asyncGardalorStreamFactory = new ExternalArchiveOccupiedSpace( drive.DriveId, DriveCollection );

					// Free space and maximum size are converted from MB with 1,048,576. The media
					// folder sits under the drive name and the configured path.
					StorageDriveInfo driveInfo = new StorageDriveInfo( drive.DriveId, Path.Combine( drive.DriveName, drive.Path, ArchiveManager.MediaFolderName ), 1048576L * minFreeSpaceMB, 1048576L * maxArchiveSize, globalArchiveFragmentLength, drive.EmergencyDrive, drive.DuplicateDrive, combinatorMaxItems );

					// The buffer size is chosen per drive name by the sizer built from the
					// configured write buffer.
					int driveNameNum = driveQueues.GetOptimalBufferSize( drive.DriveName );
					drives.Add( new DriveArchiveStore( driveInfo, asyncGardalorStreamFactory, _drivesService, driveNameNum, readonlyMode ) );

					if( drive.DuplicateDrive )
					{
						_hasDuplicateDrive = true;
					}
				}
			}

			_transferMonitor.SetDrives( drives );

			// Taken from CurrentConfig, not from the archiveConfig argument.
			ArchiveTimer.DefaultThreshold = CurrentConfig.DelayLogTimeoutMs;

			// Создаем систему архивирования
			FileLinkCache log = new FileLinkCache();
			DriveAvailabilityTracker archiveWriter = new DriveAvailabilityTracker( drives, readonlyMode );
			FilesCache arhiveReader = new FilesCache( _descriptionRegistry, archiveWriter, log, archiveDeepnessMaxHoleResolver );

			// Создаем контейнер архива
			StorageDriveSelector archiveDrivesManager = new StorageDriveSelector( drives );

			// Создаем обработчик событий (когда блоки данных расходуются отчета поступает сюда)
			var writeArchiveCachesEventsHandler = new ArchiveCallbacks( () => OnFrameSaveFailed(), ( logicDriveId, mt, deltaX ) => OnFrameSaved( logicDriveId, mt, deltaX ) );

			IArchiveCleaner archiveCleaner = _spaceCleaner;

			var syncSettings = archiveConfig.SemaphoreOptions;
			// Example: a 1 GiB fragment with DeletePortionFilesCount 0 gives 1 GiB × 16 × 2 = 32
			// GiB per delete portion.
			long deletePortionSize = globalArchiveFragmentLength * 16L * ( archiveConfig.DeletePortionFilesCount == 0 ? 2 : archiveConfig.DeletePortionFilesCount );
			// A MaxReadCount of exactly 1000 is replaced by enabled options with 5 readers and a
			// 300,000 ms timeout.
			if( syncSettings.MaxReadCount == 1000 )
			{
				syncSettings = new SemaphoreOptions { Enable = true, MaxReadCount = 5, TimeOutMs = 300000 };
			}

			// A tail fragmentation of effectively zero (below 0.000001) means 30 minutes.
			var tailFragmentationInMinutesParam = Math.Abs( archiveConfig.TailFragmentationInMinutes ) < 0.000001 ? 30 : archiveConfig.TailFragmentationInMinutes;
			// Zero means one task per drive store; the floor of 1 covers a configuration with no
			// usable drives.
			var maxParallelTaskForLoadArchive = archiveConfig.MaxParallelTaskForLoadArchive == 0 ? drives.Count : (int)archiveConfig.MaxParallelTaskForLoadArchive;
			maxParallelTaskForLoadArchive = Math.Max( 1, maxParallelTaskForLoadArchive );
			// The storage reports write failures and saved frames through the callbacks built
			// above. Those callbacks drive FramesSaveError via OnFrameSaveFailed and OnFrameSaved.
			StorageContainer newDbarchiveTimeManager = new StorageContainer( archiveConfig.ArchiveId, deletePortionSize, tailFragmentationInMinutesParam, drives, archiveCleaner, _descriptionRegistry, arhiveReader, archiveWriter, archiveDrivesManager, _transferMonitor, log, _commonConfigReader, syncSettings, writeArchiveCachesEventsHandler, archiveConfig.FileLinksCacheSizeMb, maxParallelTaskForLoadArchive, readonlyMode );
			dbs.Add( newDbarchiveTimeManager );

			_archiveSet = new ArchiveSet( _descriptionRegistry, dbs );

			// Loading happens last, once every part the archive set depends on exists.
			_archiveSet.LoadArchive();
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
		}
	}

	private readonly object _serverInfoLock = new object();
	private ArchiveServerInfo _cachedServerInfo = null;
	/// <summary>
	/// Builds the archive time range, error flags, available archive types and per-channel first
	/// and last times under _serverInfoLock. The result is cached as a single value, so a later
	/// call without forceReload returns it even for a different channel type. Building failures
	/// return false with a null result and keep the old cache.
	/// </summary>
	public bool TryGetArchiveServerInfo( bool forceReload, ArchiveChannelType type, out ArchiveServerInfo result )
	{
		lock( _serverInfoLock )
		{
			result = null;
			try
			{
				if( !forceReload && _cachedServerInfo != null )
				{
					result = _cachedServerInfo;
				}
				else
				{
					// список с типами архивов
					List<ArchiveTypes> archs = new List<ArchiveTypes>();
					// Times are merged from the channel type's own archive plus Preview.
					archs.Add( ( type == ArchiveChannelType.Main ) ? ArchiveTypes.Video : ArchiveTypes.Sound );
					archs.Add( ArchiveTypes.Preview );

					// Получаем доступ к БД архива
					ArchiveInfo framesAccessor = GetArchiveInfo();

					// Получаем список типов медиаданных
					List<ArchiveTypes> arch_TypesFound = new List<ArchiveTypes>();

					foreach( ArchiveDescriptionInfo dbInfo in framesAccessor.GetAllEntries() )
					{
						ArchiveTypes archType = dbInfo.ArchiveKey.ArchiveType;

						// Collects each archive type present once, in order of first appearance.
						if( !arch_TypesFound.Contains( archType ) )
						{
							arch_TypesFound.Add( archType );
						}
					}

					// создаем результирующий список
					ArchiveServerInfo archiveServerInfo = new ArchiveServerInfo()
					{
						MinArchiveTime = DateTimeUtils.Min( DriveCollection.GetMinTime(), framesAccessor.GetFirstTime( DriveCollection.GetChannelIds() ) ),
						MaxArchiveTime = DateTimeUtils.Max( DriveCollection.GetMaxTime(), framesAccessor.GetLastTime() ),
						IsErrorInFramesSaving = FramesSaveError,
						IsErrorInDbSaving = DbSaveError,
						IsErrorInAllDrivesCorrupted = AllDrivesCorruptedError,
						AvailableArchiveTypes = arch_TypesFound
					};

					// формируем список каналов с фильтрованием по типу архива
					foreach( Guid chanelId in DriveCollection.GetChannelIds( type ) )
					{
						// File-based first and last times seed the values, which are then widened
						// with the database state of each archive type.
						DateTime? firstVideo = DriveCollection.GetFirstIndependentFrameTime( ServerSourceId, chanelId, FrameTypes.Video );
						DateTime? firstSound = DriveCollection.GetFirstIndependentFrameTime( ServerSourceId, chanelId, FrameTypes.Sound );
						DateTime? lastVideo = DriveCollection.GetLastFrameTime( chanelId, FrameTypes.Video );
						DateTime? lastSound = DriveCollection.GetLastFrameTime( chanelId, FrameTypes.Sound );


						foreach( ArchiveTypes arch in archs )
						{
							firstVideo = DateTimeUtils.Min( firstVideo, framesAccessor.GetState( chanelId, arch, Gardalor.NewArchive.MediaTypes.Video ) );
							firstSound = DateTimeUtils.Min( firstSound, framesAccessor.GetState( chanelId, arch, Gardalor.NewArchive.MediaTypes.Audio ) );
							lastVideo = DateTimeUtils.Max( lastVideo, framesAccessor.GetLastTime( chanelId, arch, Gardalor.NewArchive.MediaTypes.Video ) );
							lastSound = DateTimeUtils.Max( lastSound, framesAccessor.GetLastTime( chanelId, arch, Gardalor.NewArchive.MediaTypes.Audio ) );
						}

						ArchiveChannelInfo info = new ArchiveChannelInfo( chanelId )
						{
							FirstFrameTime = firstVideo,
							FirstSoundFrameTime = firstSound,
							LastFrameTime = lastVideo,
							LastSoundFrameTime = lastSound
						};
						archiveServerInfo.ChannelsInfo.Add( info );
					}

					result = archiveServerInfo;
					// Only a fully built result replaces the cache.
					_cachedServerInfo = archiveServerInfo;
				}

				return true;
			}
			catch( Exception exc )
			{
				LoggerFactory.LogException( exc, "" );
				return false;
			}
		}
	}

	public ArchiveTypes GetWriteArchiveType()
	{
		return _transferMonitor.GetArchiveType();
	}

	/// <summary>
	/// Drops the chunk while the worker has frame writes disabled. SaveFrame handles its own
	/// failures.
	/// </summary>
	internal void SaveFrameIfEnabled( MediaChunk chunk )
	{
		if( _isFramesWriteEnabled )
		{
			SaveFrame( new FrameSaveRequest( chunk ) );
		}
	}

	/// <summary>
	/// Does nothing before InitializeNewArchive.
	/// </summary>
	public void Flush()
	{
		if( _archiveSet != null )
		{
			_archiveSet.Refresh();
		}
	}

	/// <summary>
	/// Requires _archiveSet, which InitializeNewArchive builds.
	/// </summary>
	public IMediaReader<MediaRequest> CreateMediaReader( MediaRequest request )
	{
		return _archiveSet.OpenMediaReader( request, true );
	}

	internal IArchiveFrameReader CreateFrameReader( IArchiveReaderSource archiveIndexContainer, MediaRequest request )
	{
		return new RawFramesStream( _frameDecodingService, archiveIndexContainer, request );
	}

	/// <summary>
	/// Returns 0 with null arrays for a null link. Otherwise it turns the link's physical bytes
	/// into a position and reads with ReadFramesWithSkip.
	/// </summary>
	public int LoadFrames( FrameLink link, int offset, int objectsNum, bool forward, bool isCanSkip, double speed, bool isOnlyI, out RawFrameWrapper[] frames, out FrameLink[] links )
	{
		frames = null;
		links = null;
		try
		{
			if( link != null )
			{
				ArchivePos archPos = new ArchivePos( link.physicLink );
				RawFrameWrapper[] frames0;
				FrameLink[] links0;
				int res = ReadFramesWithSkip( archPos, offset, objectsNum, forward, isCanSkip, speed, isOnlyI, out frames0, out links0 );
				frames = frames0;
				links = links0;
				return res;
			}

			return 0;
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "Ошибка при загрузке кадров из архива." );
			return 0;
		}
	}

	/// <summary>
	/// A null link throws on member access, which is logged. The count returned is the length of
	/// the frames array, with null counting as 0.
	/// </summary>
	public int LoadFramesWithDepends( FrameLink link, int offset, int objectsNum, bool forward,
		RawFrameWrapper[] prevFrames, FrameLink[] prevLinks, bool isLoadOnlyI, out int pos, out RawFrameWrapper[] frames, out FrameLink[] links )
	{
		pos = 0;
		try
		{
			ReadFramesWithDepends( new ArchivePos( link.physicLink ), offset, objectsNum, forward, prevFrames, prevLinks, isLoadOnlyI, out pos, out frames, out links );
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
			frames = null;
			links = null;
		}
		return frames == null ? 0 : frames.Length;
	}

	/// <summary>
	/// Searches the DB files of every logic drive part, in list order forward or reversed backward,
	/// for the first frame at or past dt in the search direction. When dt falls inside a file, the
	/// database link decides, and a miss moves on to the next file. When a file lies wholly past
	/// dt, its first independent frame (forward) or last frame (backward) is returned. arch_pos may
	/// stay set after a failed attempt, so callers must test the returned header.
	/// </summary>
	private ArchiveFrameHeader FindFrameHeader( Guid orgId, DateTime dt, bool forward, FrameTypes frType, out ArchivePos arch_pos )
	{
		arch_pos = null;

		try
		{
			List<ArchiveLogicDrivePart> loCurIds = DriveCollection.GetLogicDriveParts();
			if( loCurIds != null )
			{
				if( !forward )
				{
					loCurIds.Reverse();
				}

				foreach( ArchiveLogicDrivePart logic in loCurIds )
				{
					try
					{
						List<ArchiveFileBase> list_arch = DriveCollection.GetDbFiles( logic.Id );
						if( list_arch != null )
						{
							if( !forward )
							{
								list_arch.Reverse();
							}

							foreach( ArchiveFileBase arch_file in list_arch )
							{
								if( forward )
								{
									try
									{
										DateTime? firstTime = arch_file.Header.GetFirstIndependentFrameDateTime( orgId, frType );
										DateTime? lastTime = arch_file.Header.GetLastFrameDateTime( orgId, frType );

										// Skipped when the channel has no frames of this type in
										// the file, or the file ends before dt.
										if( firstTime == null || lastTime == null || lastTime < dt )
										{
											continue;
										}

										if( firstTime <= dt )
										{
											try
											{
												DbLink foundLink = null;
												if( _queryService.TryFindLink( ServerSourceId, orgId, dt, true, frType, out foundLink ) && foundLink != null )
												{
													arch_pos = new ArchivePos( foundLink.FileId, foundLink.FilePos );
													ArchiveFrameHeader found_tmi = GetFrameInfo( arch_pos );
													if( found_tmi != null )
														return found_tmi;
												}

												continue;
											}
											catch( Exception exc )
											{
												LoggerFactory.LogException( exc, "" );
												continue;
											}
										}

										long? firstFramePosition = arch_file.Header.GetFirstIndependentFramePosition( orgId, frType );
										if( firstFramePosition != null )
										{
											arch_pos = new ArchivePos( arch_file.Id, firstFramePosition.Value );
											ArchiveFrameHeader found_tmi = GetFrameInfo( arch_pos );
											if( found_tmi != null )
												return found_tmi;
										}
									}
									catch( Exception exception )
									{
										LoggerFactory.LogException( exception, "" );
									}
								}
								else
								{
									try
									{
										// As named here, lastTime holds the file's first
										// independent frame time and firstTime its last frame
										// time.
										DateTime? lastTime = arch_file.Header.GetFirstIndependentFrameDateTime( orgId, frType );
										DateTime? firstTime = arch_file.Header.GetLastFrameDateTime( orgId, frType );

										// Skipped when the file has no such frames or starts after
										// dt.
										if( lastTime == null || firstTime == null || lastTime > dt )
										{
											continue;
										}

										// dt lies within the file's range, so the database link
										// decides.
										if( firstTime >= dt )
										{
											try
											{
												DbLink foundLink = null;
												if( _queryService.TryFindLink( ServerSourceId, orgId, dt, false, frType, out foundLink ) && foundLink != null )
												{
													arch_pos = new ArchivePos( foundLink.FileId, foundLink.FilePos );
													ArchiveFrameHeader found_tmi = GetFrameInfo( arch_pos );
													if( found_tmi != null )
														return found_tmi;
												}

												continue;
											}
											catch( Exception exc )
											{
												LoggerFactory.LogException( exc, "" );
												continue;
											}
										}

										// The file ends before dt, so its last frame is the
										// nearest one backward.
										long? lastFramePosition = arch_file.Header.GetLastFramePosition( orgId, frType );
										if( lastFramePosition != null )
										{
											arch_pos = new ArchivePos( arch_file.Id, lastFramePosition.Value );
											ArchiveFrameHeader found_tmi = GetFrameInfo( arch_pos );
											if( found_tmi != null )
												return found_tmi;
										}
									}
									catch( Exception exception )
									{
										LoggerFactory.LogException( exception, "" );
									}
								}
							}
						}
					}
					catch( Exception exception )
					{
						LoggerFactory.LogException( exception, "" );
					}
				}
			}
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "" );
		}

		return null;
	}

	/// <summary>
	/// Wraps FindFrameHeader's result as a FrameLink. Returns null when nothing is found or on an
	/// exception.
	/// </summary>
	public FrameLink GetNextFrameLink( Guid chanelId, DateTime time, bool forward, FrameTypes type )
	{
		try
		{
			ArchivePos arch_pos;
			ArchiveFrameHeader found_tmi = FindFrameHeader( chanelId, time, forward, type, out arch_pos );
			return found_tmi == null ? null : new FrameLink( found_tmi.SourceId, found_tmi.Time, arch_pos.ToByteArray() );
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "Ошибка при получении следующей ссылки." );
		}

		return null;
	}

	/// <summary>
	/// Returns the neighbour of a frame in the given direction. If the stored position no longer
	/// reads, the frame is found again by source and time. When the Next or Prev link is missing or
	/// unreadable, a time search starting one tick (100 ns) beyond the frame avoids finding the
	/// same frame again.
	/// </summary>
	public FrameLink GetAdjacentFrameLink( FrameLink input_link, FrameTypes frameType, bool forward, bool strictFrameType )
	{
		try
		{
			if( input_link == null )
			{
				return null;
			}

			ArchivePos logPos = new ArchivePos( input_link.physicLink );

			ArchiveFrameHeader tmi_start = GetFrameInfo( logPos );
			if( tmi_start == null )
			{
				ArchivePos logPos2;
				tmi_start = FindFrameHeader( input_link.srcid, input_link.timestmp, forward, frameType, out logPos2 );

				if( tmi_start == null )
				{
					return null;
				}
			}

			ArchiveFrameHeader res_tmi = null;
			ArchivePos res_logPos = forward ? tmi_start.Next : tmi_start.Prev;

			if( res_logPos != null )
			{
				res_tmi = GetFrameInfo( res_logPos );
			}

			if( res_tmi == null )
			{
				res_tmi = FindFrameHeader( input_link.srcid, forward ? tmi_start.Time.AddTicks( 1 ) : tmi_start.Time.AddTicks( -1 ), forward, frameType, out res_logPos );
			}

			if( res_tmi != null && res_logPos != null )
			{
				return new FrameLink( res_tmi.SourceId, res_tmi.Time, res_logPos.ToByteArray() );
			}
		}
		catch( Exception exception )
		{
			LoggerFactory.LogException( exception, "Ошибка при получении следующей ссылки." );
		}

		return null;
	}

	/// <summary>
	/// Returns null when the source has no last frame position. Accurate mode (null) with the
	/// database looks up a link and walks up to 1000 headers for the closest frame. Its fallbacks
	/// are a backward walk, then the next forward link. Without the database it walks forward from
	/// the first independent frame of the file holding the time, up to 1,000,000 headers. Rough
	/// mode returns the database link in the given direction directly.
	/// </summary>
	public FrameLink FindLinkNearestToTime( Guid srcId, DateTime time, bool? searchOnlyForwOrBack, FrameTypes frameType )
	{
		LoggerFactory.GetLogger( "ArchiveServerSelects" ).LogInfo( string.Format( "la FindLinkNearestToTime start: srcId={0}, time={1}, searchType={2}, frameType={3}", srcId, time.ToString( ArchiveTimeFormats.SqlTimePattern ), searchOnlyForwOrBack == null ? "accurate" : ( searchOnlyForwOrBack == true ? "rough only forward" : "rough only backward" ), frameType.ToString() ) );

		if( DriveCollection.GetLastFramePos( srcId, frameType ) != null )
		{
			if( searchOnlyForwOrBack == null )
			{
				if( _isUseDatabase )
				{
					DbLink link_backw;
					// The first query passes true and stores its link in link_backw. The query
					// passing false runs only when that one found nothing.
					bool find_bw = _queryService.TryFindLink( ServerSourceId, srcId, time, true, frameType, out link_backw );

					DbLink link_forw = null;
					bool find_fw = false;
					if( !find_bw || link_backw == null )
					{
						find_fw = _queryService.TryFindLink( ServerSourceId, srcId, time, false, frameType, out link_forw );
					}

					if( !find_bw && !find_fw || link_backw == null && link_forw == null )
					{
						return null;
					}

					if( link_forw != null && link_backw != null && link_forw.Equals( link_backw ) )
					{
						LoggerFactory.GetLogger( "ArchiveServerSelects" ).LogInfo( string.Format( "la FindLinkNearestToTime found (forwLink=backLink), time={4}: srcId={0}, time={1}, searchType={2}, frameType={3}", srcId, time.ToString( ArchiveTimeFormats.SqlTimePattern ), "accurate", frameType.ToString(), link_forw.timestmp.ToString( ArchiveTimeFormats.SqlTimePattern ) ) );

						return new FrameLink( link_forw.srcid, link_forw.timestmp, ArchivePos.GetBytesFromPos( link_forw.FileId, link_forw.FilePos ) );
					}

					// With one of the two links null, this walks forward from link_forw or
					// backward from link_backw.
					FrameLink found_link = FindNearestFrameLink( link_forw, link_backw, time, 1000 );

					if( found_link == null )
					{
						LoggerFactory.GetLogger( "ArchiveServerSelects" ).LogInfo( string.Format( "la FindLinkNearestToTime ReadFrameLinkByTime: srcId={0}, time={1}, searchType={2}, frameType={3}", srcId, time.ToString( ArchiveTimeFormats.SqlTimePattern ), "accurate", frameType.ToString() ) );

						// Second attempt: a backward walk from link_backw only.
						found_link = FindNearestFrameLink( null, link_backw, time, 1000 );

						if( found_link == null )
						{
							LoggerFactory.GetLogger( "ArchiveServerSelects" ).LogInfo( string.Format( "la FindLinkNearestToTime TryGetNextFrameLink: srcId={0}, time={1}, searchType={2}, frameType={3}", srcId, time.ToString( ArchiveTimeFormats.SqlTimePattern ), "accurate", frameType.ToString() ) );
							found_link = GetNextFrameLink( srcId, time, true, frameType );
						}
					}

					LoggerFactory.GetLogger( "ArchiveServerSelects" ).LogInfo( found_link != null ? string.Format( "la FindLinkNearestToTime found, time={4}: srcId={0}, time={1}, searchType={2}, frameType={3}", srcId, time.ToString( ArchiveTimeFormats.SqlTimePattern ), "accurate", frameType.ToString(), found_link.timestmp.ToString( ArchiveTimeFormats.SqlTimePattern ) ) : string.Format( "la FindLinkNearestToTime not found: srcId={0}, time={1}, searchType={2}, frameType={3}", srcId, time.ToString( ArchiveTimeFormats.SqlTimePattern ), "accurate", frameType ) );

					return found_link;
				}

				ArchiveFileBase archFile = DriveCollection.FindFrameFile( ServerSourceId, srcId, time, true, frameType );
				if( archFile != null && archFile.Header != null )
				{
					if( archFile.Header.MinDateTime != null )
					{
						long? pos = archFile.Header.GetFirstIndependentFramePosition( srcId, frameType );
						if( pos != null )
						{
							return FindNearestFrameLink( new ArchivePos( archFile.Id, pos.Value ), null, time, 1000000 );
						}
					}
				}


				return null;
			}

			if( _isUseDatabase )
			{
				DbLink link;
				if( !_queryService.TryFindLink( ServerSourceId, srcId, time, searchOnlyForwOrBack.Value, frameType, out link ) || link == null )
				{
					return null;
				}

				return new FrameLink( link.srcid, link.timestmp, ArchivePos.GetBytesFromPos( link.FileId, link.FilePos ) );
			}

			ArchiveFileBase archFile2 = DriveCollection.FindFrameFile( ServerSourceId, srcId, time, true, frameType );
			if( archFile2 != null && archFile2.Header != null )
			{
				if( archFile2.Header.MinDateTime != null )
				{
					long? pos = archFile2.Header.GetFirstIndependentFramePosition( srcId, frameType );
					if( pos != null )
					{
						return FindNearestFrameLink( new ArchivePos( archFile2.Id, pos.Value ), null, time, 1000000 );
					}
				}
			}


			return null;
		}

		LoggerFactory.GetLogger( "ArchiveServerSelects" ).LogInfo( string.Format( "lo FindLinkNearestToTime no any link: srcId={0}, time={1}, searchType={2}, frameType={3}", srcId, time.ToString( ArchiveTimeFormats.SqlTimePattern ), searchOnlyForwOrBack == null ? "accurate" : ( searchOnlyForwOrBack == true ? "rough only forward" : "rough only backward" ), frameType.ToString() ) );

		return null;
	}

	/// <summary>
	/// Returns null, not an empty list, when the database is off or the query finds no links.
	/// </summary>
	public List<FrameLink> FindFrameLinksInRange( Guid chanelId, DateTime dt, bool forward, int count, FrameTypes type )
	{
		List<DbLink> list;
		if( _isUseDatabase && _queryService.FindLinks( ServerSourceId, chanelId, dt, forward, count, type, out list ) > 0 && list != null )
		{
			List<FrameLink> res_links = new List<FrameLink>();
			foreach( DbLink link in list )
			{
				res_links.Add( new FrameLink( link.srcid, link.timestmp, link.ToByteArray() ) );
			}
			return res_links;
		}
		return null;
	}

	/// <summary>
	/// Needs the query service; without it the method returns 0 with a null list.
	/// </summary>
	public int SearchInteractiveFrameParts( List<Guid> chanelIds, InteractiveSearchParams filter, ArchiveTypes archType, out List<FramePartLink> resLinks )
	{
		if( _queryService != null )
		{
			return _queryService.FindFaceDetections( ServerSourceId, chanelIds, filter, archType, out resLinks );
		}
		resLinks = null;
		return 0;
	}

	/// <summary>
	/// Checks only the database flag, so it needs StartArchiveWriter to have created the query
	/// service.
	/// </summary>
	public int GetVideoFragments( Guid chanelId, DateTime dt1, DateTime dt2, int splitCount, out VideoFragment[] res )
	{
		if( _isUseDatabase )
		{
			return _queryService.FindVideoFragments( ServerSourceId, chanelId, dt1, dt2, splitCount, out res );
		}

		res = null;
		return 0;
	}

	/// <summary>
	/// These two search methods have no null check and need StartArchiveWriter to have run first.
	/// </summary>
	public int FindUnifiedLogEvents( FindUnifiedLogEventsOptions options, out List<IArchiveEventWithInitiator> events )
	{
		return _queryService.FindUnifiedLogEvents( options, out events );
	}

	public int FindSpecialEvents( FindSpecialEventsOptions options, out List<IArchiveEvent> events )
	{
		return _queryService.FindSpecialEvents( options, out events );
	}

	public int SearchInteractiveFramePartsByTime( List<System.Guid> chanelIds, InteractiveSearchParams filter, ArchiveTypes archType, out List<FramePartLink> resLinks )
	{
		if( _queryService != null )
		{
			return _queryService.FindTrackedElements( ServerSourceId, chanelIds, filter, archType, out resLinks );
		}
		resLinks = null;
		return 0;
	}

	public int FindFramePart( System.Guid chanelId, System.Guid initiatorId, System.DateTime dateTime, bool timeOrientedType, bool forwardDir, ArchiveTypes archType, out FramePartLink resLink )
	{
		if( _queryService != null )
		{
			return _queryService.FindFirstFacePartDevelopment( ServerSourceId, chanelId, initiatorId, dateTime, timeOrientedType, forwardDir, archType, out resLink );
		}
		resLink = null;
		return 0;
	}

	/// <summary>
	/// Despite the name, returns the earliest time: the minimum of the file-based minimum and the
	/// database first time for the current channels.
	/// </summary>
	public DateTime? GetLastArchiveTime()
	{
		DateTime? minTime = DriveCollection.GetMinTime();
		List<Guid> channelIds = DriveCollection.GetChannelIds();
		DateTime? dbMinTime = GetArchiveInfo().GetFirstTime( channelIds );
		return DateTimeUtils.Min( minTime, dbMinTime );
	}

	/// <summary>
	/// Adds ReaderProxy's total drive size to the archive set's total size for the current
	/// channels, converted to MB with 1,048,576. The second part is skipped before
	/// InitializeNewArchive.
	/// </summary>
	public long GetArchiveSizeInMb()
	{
		long result = ReaderProxy.GetTotalDriveSizeMb();
		ArchiveSet archiveSet = _archiveSet;
		if( archiveSet != null )
		{
			result += archiveSet.GetArchiveInfo().GetTotalSize( DriveCollection.GetChannelIds() ) / 1048576L;
		}
		return result;
	}

	public ArchiveIoStats StorageSettings
	{
		get { return _storageSettings; }
	}

	/// <summary>
	/// Enqueues without filtering; SaveEvent applies the catalog and NeverSave checks when the
	/// worker dequeues the event.
	/// </summary>
	public void WriteEventAsync( CoreEvent coreEvent )
	{
		_eventsQueue.Enqueue( new QueuedCoreEvent( coreEvent ) );
	}

	/// <summary>
	/// Each call creates a new writer bound to this instance.
	/// </summary>
	public ArchiveFramesWriter CreateFramesWriterStream( ArchiveTypes archiveType, Guid chanelId )
	{
		return new RawFrameArchiveWriter( archiveType, chanelId, this, _frameDecodingService );
	}

	readonly ArchiveDriveStatusMap _driveStatusMap = new ArchiveDriveStatusMap();
	public ArchiveDriveStatusMap DriveStatusMap
	{
		get { return _driveStatusMap; }
	}

	public bool HasDuplicateDrive
	{
		get { return _hasDuplicateDrive; }
	}

	/// <summary>
	/// Estimates queue memory at 100 KiB (102,400 bytes) per event, in whole MB: 50 events give
	/// 5,120,000 / 1,048,576 ≈ 4.88, reported as 4. The product is int arithmetic, so the estimate
	/// holds only up to 20,971 events.
	/// </summary>
	public ArchiveIoStats GetQueueStatistics()
	{
		ArchiveSet cntr = _archiveSet;
		ArchiveQueueSettingsData result = new ArchiveQueueSettingsData( _eventsQueue.Count, (int)( _eventsQueue.Count * 102400 / 1024.0 / 1024.0 ) );

		if( cntr != null )
		{
			result.SetStorageStatus( cntr.GetState() );
		}
		return result;
	}

	/// <summary>
	/// Maps each description's unique media key to its label. Several entries share a channel, so
	/// the last one enumerated sets the name. The registry must already exist.
	/// </summary>
	public Dictionary<Guid, string> GetChannelNames()
	{
		Dictionary<Guid, string> result = new Dictionary<Guid, string>();
		foreach( KeyValuePair<ArchiveMediaDescriptionKey, StoredRecord> item in _descriptionRegistry.GetCurrentState().Pairs )
		{
			Guid id = item.Key.ArchiveKey.UniqueMediaKey;
			string name = item.Value.Label;
			result[id] = name;
		}
		return result;
	}
}
