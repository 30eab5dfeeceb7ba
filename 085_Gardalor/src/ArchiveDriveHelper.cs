/*
 * Ranks archive drives for placement and merges two optional times into a minimum archive time.
 * SortDrives first sums every drive's byte limit, stored position and flag-set record count. It
 * then turns each drive's values into shares of those totals and passes them, with the flag set's
 * finished state, to DriveInfoForSort, whose comparison sets the final order. GetMinArchiveTime
 * treats DateTime.MinValue as "no time".
 */
using Gardalor.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using ArchiveDrive = DriveArchiveStore; // the drives StorageContainer sorts; its Settings the drive's StorageDrive

internal class ArchiveDriveHelper
{
	/// <summary>
	/// Negative positions are never usable, and zero counts only when allowZero is set.
	/// </summary>
	public static bool IsUsable(FlaggedValue value, bool allowZero = false)
	{
		return value.Enabled && (allowZero || value.Position > 0);
	}

	public static List<ArchiveDrive> SortDrives(List<ArchiveDrive> drives, List<IIndexedFlagSet> flagSets, IPositionStore positionStore)
	{
		double totalSizeLimit = 0.0;
		double totalFreeSpace = 0.0;
		double totalCount = 0.0;
		Dictionary<Guid, int> countsByDrive = new Dictionary<Guid, int>();
		foreach (ArchiveDrive drive in drives)
		{
			totalSizeLimit += (double)drive.StorageDrive.MaxStorageBytes;
			totalFreeSpace += positionStore.GetPosition(drive.StorageDrive.DriveId);
			// First throws if no flag set has this drive's id, and the Add below throws if two
			// drives share an id.
			int count = flagSets.First((IIndexedFlagSet v) => v.DriveId == drive.StorageDrive.DriveId).GetCount();
			totalCount += (double)count;
			countsByDrive.Add(drive.StorageDrive.DriveId, count);
		}
		List<DriveInfoForSort> driveInfos = new List<DriveInfoForSort>();
		foreach (ArchiveDrive drive in drives)
		{
			Guid driveId = drive.StorageDrive.DriveId;
			double driveRelativeSizeLimit = SafeDivide(drive.StorageDrive.MaxStorageBytes, totalSizeLimit);
			double driveRelativeFreeSpace = SafeDivide(positionStore.GetPosition(driveId), totalFreeSpace);
			int driveCount = countsByDrive[driveId];
			// The right side reduces to 1 / drive count, so a drive is flagged when its share of
			// records beats an even share and more than 1000 records exist; counts 600, 300 and
			// 300 give shares 0.5, 0.25 and 0.25 against 0.333, so only the first is flagged.
			bool isDriveOverusageArchive = SafeDivide(driveCount, totalCount) > SafeDivide(totalCount / (double)drives.Count, totalCount) && totalCount > 1000.0;
			IIndexedFlagSet flagSet = flagSets.First((IIndexedFlagSet v) => v.DriveId == drive.StorageDrive.DriveId);
			driveInfos.Add(new DriveInfoForSort(drive, flagSet.IsFinished, driveRelativeSizeLimit, driveRelativeFreeSpace, isDriveOverusageArchive));
		}
		driveInfos.Sort();
		return (from driveInfoForSort in driveInfos
			select driveInfoForSort.Drive).ToList();
	}

	private static double SafeDivide(double numerator, double denominator)
	{
		// Zero totals yield shares of 0 instead of NaN or infinity.
		if (Math.Abs(denominator) < 1E-09)
		{
			return 0.0;
		}
		return numerator / denominator;
	}

	public static DateTime GetMinArchiveTime(Guid id, IArchiveFileIndex fileIndex, IArchiveCleaner cleaner)
	{
		if (!cleaner.TryGetMinArchiveTime(id, out var cleanerTime))
		{
			cleanerTime = DateTime.MinValue;
		}
		if (!fileIndex.TryGetLastTime(id, out var indexTime))
		{
			indexTime = DateTime.MinValue;
		}
		if (cleanerTime == DateTime.MinValue)
		{
			return indexTime;
		}
		if (indexTime == DateTime.MinValue)
		{
			return cleanerTime;
		}
		// Reached only when both times are present, so the earlier one wins.
		return DateTimeUtils.Min(cleanerTime, indexTime) ?? DateTime.MinValue;
	}
}
