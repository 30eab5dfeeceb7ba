/*
 * Returns the server settings to clients allowed to configure it, after first giving each
 * configured archive drive a status. _ValidateRequestSafe controls access, and
 * _PrepareDataForSending runs UpdateDriveStatus before queuing GetServerSettings. UpdateStatus
 * decides each drive entry in list order, passing it to ProcessFoundDrive when its
 * ArchiveLogicDrive.xml belongs to this archive and to ProcessNotFoundDrive otherwise. Lists of
 * processed ids and names, filled only by ProcessFoundDrive, carry state from one entry to the
 * next so that later duplicates are flagged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using CommonTools.DataQueue;
using FileHelper = Gardalor.Util.ArchiveFileHelper;

//-----------------------------------------------------------------------------


namespace Gardalor.ClientServer
{
	[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
	internal class ServerSettingsRequestProcessor :
		StreamedRequestProcessor<ServerSettingsRequest, ServerSettings>
	{
		private readonly ArchiveDrivesService _archiveDrivesService;
		private readonly IAuthorizator _authorizator;
		private readonly VideoServerProvider _videoServerProvider;
		private DataQueue<ServerSettings> _queue;
		private bool _workDone;

		public ServerSettingsRequestProcessor(
			IAuthorizator authorizator,
			VideoServerProvider videoServerProvider,
			PlatformServicesProvider platformServicesProvider)
		{
			_queue = new DataQueue<ServerSettings>(1);
			_authorizator = authorizator;
			_videoServerProvider = videoServerProvider;
			_archiveDrivesService = platformServicesProvider.GetArchiveDrivesService();
			base.queueReader = _queue;
			MaxSentObjects = 1;
		}   // ServerSettingsRequestProcessor

		protected override bool _WorkDone
		{
			get { return _workDone; }
		}

		public override string ToString()
		{
			return "ServerSettingsRequestProcessor";
		}

		protected override void _Initialize(ServerSettingsRequest request)
		{
		}	// _Initialize

		protected override void _PrepareDataForSending(ServerSettingsRequest request)
		{
			UpdateDriveStatus();
			_queue.Enqueue(_videoServerProvider.GetServerSettings());
			_workDone = true;
		}	// PrepareDataForSending

		protected override void _Release()
		{
			_queue = null;
		}	// Release

		protected override Exception _ValidateRequestSafe(ServerSettingsRequest request)
		{
			// Configure rights or super-user credentials admit the request; any other caller goes
			// through the anti-flood check and then gets ServerAccessDeniedException named after
			// this class.
			if (_authorizator.CanConfigure(request.AuthInfo) ||
				_authorizator.AuthenticateSuperUser(request.AuthInfo))
			{
				return null;
			}
			CheckAntiFloodWhenIncorrectLoginOrPassword();
			return new ServerAccessDeniedException(GetType().Name);
		}

        /// <summary>
        /// Marks a drive Correct and records it for the duplicate checks; an empty DriveId is not
        /// recorded, so drives without an id are compared by name only.
        /// </summary>
        private static void ProcessFoundDrive(
			ArchiveDriveSettings archiveDriveSettings,
			List<Guid> processedDriveIds, List<string> processedDriveNames)
        {
            archiveDriveSettings.DriveStatus = ArchiveDriveStatus.Correct;
			if (archiveDriveSettings.DriveId != Guid.Empty)
			{
				processedDriveIds.Add(archiveDriveSettings.DriveId);
			}
			processedDriveNames.Add(archiveDriveSettings.DriveName);
        }	// ProcessFoundDrive()

		private void UpdateDriveStatus()
		{
			var archiveConfigPath = AppPaths.GetArchiveConfigPath();

			// Without the archive config file no status is changed.
			if (!FileHelper.FileExists(archiveConfigPath))
			{
				return;
			}
			var archiveConfig = ArchiveConfig.Deserialize(archiveConfigPath, archiveConfigPath);
			// Statuses are written onto the drive entries of the settings object fetched here.
			var serverSettings = _videoServerProvider.GetServerSettings();

			var processedDriveIds = new List<Guid>();
			var processedDriveNames = new List<string>();
			foreach (var archiveDriveSettings in serverSettings.archiveDrivesList)
			{
				UpdateStatus(archiveDriveSettings, archiveConfig, processedDriveNames, processedDriveIds);
			}
		}

		private void UpdateStatus(
			ArchiveDriveSettings archiveDriveSettings,
			ArchiveConfig archiveConfig,
			List<string> processedDriveNames,
			List<Guid> processedDriveIds)
		{
			// Duplicates are judged only against earlier entries already found correct. For two
			// entries with the same DriveId that both match the archive, the first becomes Correct
			// and the second ErrorArchiveDriveDublicateId.
			if (processedDriveIds.Contains(archiveDriveSettings.DriveId))
			{
				archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveDublicateId;
				return;
			}

			if (processedDriveNames.Contains(archiveDriveSettings.DriveName))
			{
				archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveNameDublicate;
				return;
			}

			try
			{
				var found = false;
				// Any failure while reading the logic drive file is swallowed and leaves found
				// false, so the drive takes the not-found path.
				try
				{
                    var logicDrivePath = Path.Combine(archiveDriveSettings.DriveName, archiveDriveSettings.Path, "ArchiveLogicDrive.xml");
					if (FileHelper.FileExists(logicDrivePath))
					{
						var logicDrive = ArchiveLogicDriveConfig.Deserialize(logicDrivePath, logicDrivePath);
						if (logicDrive != null && logicDrive.ArchiveLogicDriveId != Guid.Empty)
						{
							if (processedDriveIds.Contains(logicDrive.ArchiveLogicDriveId))
							{
								archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveDublicateId;
								return;
							}

							// A drive belongs here when its file names this archive, or when the
							// entry has no id and the file marks a temporal archive.
							if (logicDrive.ArchiveId == archiveConfig.ArchiveId ||
								(archiveDriveSettings.DriveId == Guid.Empty && logicDrive.IsTemporalArchive))
							{
								found = true;
							}
						}
					}
				}
				catch
				{
				}

				if (found)
				{
					ProcessFoundDrive(archiveDriveSettings, processedDriveIds, processedDriveNames);
				}
				else
				{
					ProcessNotFoundDrive(archiveDriveSettings, archiveConfig, processedDriveNames);
				}
			}
			catch
			{
				// Exceptions from either process method, such as a failing Deserialize in
				// ProcessNotFoundDrive, end here and mark the drive as blocked or corrupted.
				archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesBlockedOrCorrupted;
			}
		}	// UpdateStatus()

		/// <summary>
		/// Separates a drive that is missing from one whose files disagree. remote becomes true
		/// only when some drive from the service is ready and has the same root as the entry's
		/// path, compared case-insensitively; any error leaves it false, which gives
		/// ErrorArchiveDriveNotFound.
		/// </summary>
		private void ProcessNotFoundDrive(
			ArchiveDriveSettings archiveDriveSettings,
			ArchiveConfig archiveConfig,
			ICollection<string> processedDriveNames)
        {
			var remote = false;
			try
			{
				var drives = _archiveDrivesService.GetDrives();
				var drivePath = new DirectoryInfo(Path.Combine(archiveDriveSettings.DriveName, archiveDriveSettings.Path));

				foreach (var drive in drives)
				{
					var st1 = drive.RootDirectory.ToString();
					var st2 = _archiveDrivesService.GetDriveInfo(drivePath.FullName).RootDirectory.ToString();

					remote = DriveChecker.IsDriveReady(drive, 60000) &&
						string.Equals(st1, st2, StringComparison.CurrentCultureIgnoreCase);

					if (remote) break;
				}
			}
			catch
			{
			}

			if (!remote)
			{
				archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveNotFound;
				return;
			}

			if (processedDriveNames.Contains(archiveDriveSettings.DriveName))
			{
				archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveNameDublicate;
				return;
			}

			// On a reachable drive the logic drive file decides the status. A missing file gives
			// ConfigFilesNotExists, a null parse gives BlockedOrCorrupted, and a different drive
			// id or a different archive gives ConfigFilesNotMatch. The same id with the same
			// archive leaves the status unchanged.
			var logicDrivePath = Path.Combine(archiveDriveSettings.DriveName, archiveDriveSettings.Path, "ArchiveLogicDrive.xml");
			if (FileHelper.FileExists(logicDrivePath))
			{
				var logicDrive = ArchiveLogicDriveConfig.Deserialize(logicDrivePath, logicDrivePath);
				if (logicDrive != null)
				{
					if (archiveDriveSettings.DriveId == logicDrive.ArchiveLogicDriveId)
					{
						if (logicDrive.ArchiveId != archiveConfig.ArchiveId)
						{
							archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotMatch;
							return;
						}
					}
					else
					{
						archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotMatch;
						return;
					}
				}
				else
				{
					archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesBlockedOrCorrupted;
					return;
				}
			}
			else
			{
				archiveDriveSettings.DriveStatus = ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotExists;
			}
        }	// ProcessNotFoundDrive()
	}	// ServerSettingsRequestProcessor
}
