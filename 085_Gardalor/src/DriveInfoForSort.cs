using System;

/// <summary>
/// A drive with the figures ArchiveDriveHelper.SortDrives ranks it by when StorageContainer picks the drive for a new
/// file: drives whose writer still works before those whose writer has finished, drives not overused before
/// overused ones, then the least filled first. The position store SortDrives reads holds the bytes of the files made
/// on each drive (the writer base adds each new file's size to it), so the least filled drive is the one whose share
/// of those bytes is smallest against its share of the size limit.
/// </summary>
internal class DriveInfoForSort : IComparable<DriveInfoForSort>
{
	public DriveArchiveStore Drive { get; private set; }

	private readonly bool _isFinished;
	private readonly double _relativeSizeLimit;
	private readonly double _relativeFilled;
	private readonly bool _isOverused;

	public DriveInfoForSort(DriveArchiveStore drive, bool isFinished, double relativeSizeLimit, double relativeFilled, bool isOverused)
	{
		Drive = drive;
		_isFinished = isFinished;
		_relativeSizeLimit = relativeSizeLimit;
		_relativeFilled = relativeFilled;
		_isOverused = isOverused;
	}

	public int CompareTo(DriveInfoForSort other)
	{
		if (_isFinished != other._isFinished)
			return _isFinished ? 1 : -1;
		if (_isOverused != other._isOverused)
			return _isOverused ? 1 : -1;
		return (_relativeFilled - _relativeSizeLimit).CompareTo(other._relativeFilled - other._relativeSizeLimit);
	}
}
