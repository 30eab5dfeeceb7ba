/*
 * Routes access events to one ArchiveTracker per drive id taken from the record header, and
 * answers earliest-time queries for a drive through that drive's tracker.
 */
using System;
using System.Collections.Generic;

internal class ArchiveTrackerRegistry
{
	private readonly Dictionary<Guid, ArchiveTracker> _trackers = new Dictionary<Guid, ArchiveTracker>();

	public void Add(FileAccessEvent a)
	{
		Guid driveId = a.Record.GetHeader().GetDriveId();

		GetTracker(driveId).Add(a);
	}

	public void Remove(FileAccessEvent a)
	{
		Guid driveId = a.Record.GetHeader().GetDriveId();

		GetTracker(driveId).Remove(a);
	}

	public bool TryGetMinArchiveTime(Guid a, out DateTime b)
	{
		return GetTracker(a).TryGetMinTime(out b);
	}

	/// <summary>
	/// Creates trackers on first use, so querying an unseen drive adds an empty tracker and returns
	/// false.
	/// </summary>
	private ArchiveTracker GetTracker(Guid Guid)
	{
		ArchiveTracker oldArchiveOperativeInfo;

		if (!_trackers.TryGetValue(Guid, out oldArchiveOperativeInfo))
		{
			oldArchiveOperativeInfo = new ArchiveTracker();
			_trackers.Add(Guid, oldArchiveOperativeInfo);
		}

		return oldArchiveOperativeInfo;
	}
}
