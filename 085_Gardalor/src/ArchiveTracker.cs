/*
 * Holds added events' pointers in insertion order; TryGetMinTime reads the creation time of the
 * record behind the earliest pointer still present.
 */
using System.Collections.Generic;
using System.Linq;

internal partial class ArchiveTracker
{
	private readonly List<nint> _pointers = new List<nint>();

	public void Add(FileAccessEvent a)
	{
		nint pointer = a.Pointer;

		_pointers.Add(pointer);
	}

	public void Remove(FileAccessEvent a)
	{
		nint pointer = a.Pointer;

		// Removes only the first matching pointer, so a pointer added twice needs two removals.
		_pointers.Remove(pointer);
	}

	public bool TryGetMinTime(out System.DateTime maxEndTime)
	{
		maxEndTime = System.DateTime.MaxValue;

		if (_pointers.Any())
		{
			ArchiveRecord localFileStorageInfo = ArchiveRecord.FromNative(_pointers[0]);

			maxEndTime = localFileStorageInfo.GetVersion().Created.Time;

			return true;
		}

		return false;
	}
}
