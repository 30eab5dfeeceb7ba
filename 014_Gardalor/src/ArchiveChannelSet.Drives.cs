using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Archiving;
using Gardalor.Config;

/// <summary>
/// The archive's logic drives as the drive loader (ArchiveDriveLoader.LoadLogicDrivesFromDisks) hands them over: each
/// drive loaded adds its archive folder, and the archive then counts what its drives hold.
/// </summary>
public partial class ArchiveChannelSet
{
	/// <summary>The common configuration the archive was made with (the channels' archive depth is read from it).</summary>
	public ICommonConfigReader CommonConfigReader
	{
		get { return _commonConfigReader; }
	}

	/// <summary>Takes the logic drive's archive folder into the archive; a config with no logic drive id is left out.</summary>
	public void LoadArchiveInfoFromDrive(ArchiveLogicDriveConfig logicDriveInfo, long startPos, long endPos, bool isCanReadFromSelfDb, bool isCanWriteFromSelfDb, bool isCanCorrectBadFrames)
	{
		if (logicDriveInfo.ArchiveLogicDriveId == Guid.Empty)
			return;
		LoggerFactory.GetLogger("ArchiveActions").LogInfo(string.Format("Начинаем загрузку инфы об архиве на диске {0} (driveId = {1}, archiveId = {2})", logicDriveInfo.ArchiveBaseDirectory, logicDriveInfo.ArchiveLogicDriveId, logicDriveInfo.ArchiveId));
		AddArchivePath(logicDriveInfo.ArchiveBaseDirectory);
	}

	/// <summary>Opens the archive over the drives loaded so far: the bytes they hold are counted at once.</summary>
	public void InitializeNewArchive(ArchiveConfig archiveConfig, List<ArchiveDriveSettings> drivesSettings, IDeepnessCalculator archiveDeepnessMaxHoleResolver, long oneFileLengthInBytes, bool readonlyMode = false, bool forceHasOldArchive = false)
	{
		Interlocked.Exchange(ref _totalBytes, CountStoredBytes());
	}
}
