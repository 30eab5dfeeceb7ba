/*
 * Two predicates used while walking cache entries; each logs through the erase log whenever it
 * rejects a file.
 */
using System.Linq;

internal static class ArchiveFileChecks
{
	internal static bool IsFileBusy(FileAccessEvent file)
	{
		// Any status other than Reading counts as busy.
		if (ArchiveRecord.FromNative(file.Pointer).Status != Gardalor.NewArchive.FileStatuses.Reading)
		{
			ArchiveEraseLog.LogFileStatus(file, "file writing or waiting deletion");
			return true;
		}

		return false;
	}

	internal static bool HasStorageDriveFor(FileAccessEvent file, System.Collections.Generic.List<IArchiveStorage> drives)
	{
		// An empty drive list always gives false.
		var result = drives.Any(a => file.Record.GetHeader().DriveId == a.StorageDrive.DriveId);
		if (!result)
		{
			ArchiveEraseLog.LogFileStatus(file, "no storage drive for file");
		}

		return result;
	}
}
