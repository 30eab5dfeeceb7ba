using System.Linq;

internal static class ArchiveFileChecks
{
	/// <summary>
	/// Any status other than Reading counts as busy, whether the file is being written or waiting
	/// for deletion.
	/// </summary>
	internal static bool IsFileBusy(FileAccessEvent file)
	{
		if (ArchiveRecord.FromNative(file._Kp8eYCF9lsKF9rBVWJ7ONz6kbed)._DJVbGfamabDWIFidUY9d0MfXydTA != Gardalor.NewArchive.FileStatuses.Reading)
		{
			ArchiveEraseLog.LogFileStatus(file, "file writing or waiting deletion");
			return true;
		}

		return false;
	}

	internal static bool HasStorageDriveFor(FileAccessEvent file, System.Collections.Generic.List<_ZrCBAe2nVP0y7BF6nCASD24AFgZ> drives)
	{
		// Match on drive id; an empty drive list always gives false.
		var result = drives.Any(a => file.Record._ixLlbK7FJU7TGgmo3YLHm6D6Dol._nKY57EX8XyslC6Fk1mqSbENXRvM == a._x0pPnKhuyoardsCBpbksGdrPsAq.DriveId);
		if (!result)
		{
			ArchiveEraseLog.LogFileStatus(file, "no storage drive for file");
		}

		return result;
	}
}
