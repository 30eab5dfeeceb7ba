using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Archiving;
using Gardalor.Config;

/// <summary>
/// The archive's logic drives as the drive loader (ArchiveDriveLoader.LoadLogicDrivesFromDisks) hands them over: each
/// drive loaded adds its archive folder, and the archive then counts what its drives hold.
/// </summary>
public partial class ArchiveManager2
{
	/// <summary>The common configuration the archive was made with (the channels' archive depth is read from it).</summary>
	public ICommonConfigReader CommonConfigReader
	{
		get { return _commonConfigReader; }
	}

	/// <summary>
	/// Takes the logic drive into the archive: the drive is registered with its ring's archive, its archive files go
	/// into the drive collection and its archive folder is read and counted; a config with no logic drive id is left out.
	/// </summary>
	public void LoadArchiveInfoFromDrive(ArchiveLogicDriveConfig logicDriveInfo, long startPos, long endPos, bool isCanReadFromSelfDb, bool isCanWriteFromSelfDb, bool isCanCorrectBadFrames)
	{
		if (logicDriveInfo.ArchiveLogicDriveId == Guid.Empty)
			return;
		LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Начинаем загрузку инфы об архиве на диске {0} (driveId = {1}, archiveId = {2})", logicDriveInfo.ArchiveBaseDirectory, logicDriveInfo.ArchiveLogicDriveId, logicDriveInfo.ArchiveId));
		if (LoadDriveArchive(logicDriveInfo, startPos, endPos, false, isCanWriteFromSelfDb, isCanCorrectBadFrames))
			LoadDriveFiles(logicDriveInfo, logicDriveInfo.RingId);
		AddArchivePath(logicDriveInfo.ArchiveBaseDirectory);
	}

	/// <summary>
	/// Opens the archive over the drives loaded so far: the bytes they hold are counted at once, and the space cleaner
	/// is made over the drive collection (from the new archive's start time).
	/// </summary>
	public void InitializeNewArchive(ArchiveConfig archiveConfig, List<ArchiveDriveSettings> drivesSettings, IDeepnessCalculator archiveDeepnessMaxHoleResolver, long oneFileLengthInBytes, bool readonlyMode = false, bool forceHasOldArchive = false)
	{
		Interlocked.Exchange(ref _totalBytes, CountStoredBytes());
		try
		{
			var cleaner = new DriveSpaceCleaner(archiveConfig.NewArchiveStartTime ?? DateTime.UtcNow, DriveCollection, readonlyMode, forceHasOldArchive);
			cleaner.RefreshCanFreeSpace();
			_spaceCleaner = cleaner;
		}
		catch (Exception ex)
		{
			LoggerFactory.LogException(ex, "InitializeNewArchive");
		}
	}
}
