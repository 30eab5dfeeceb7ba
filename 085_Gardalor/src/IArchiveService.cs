/*
 * Public contract for the archive as a whole: readiness, drive sizes and start times, deleting by
 * age in days, refreshing, creating drives of an ArchiveTypes kind, listing logical drive parts,
 * per-drive config and a nullable last archive time.
 */
using Gardalor.Archiving;
using Gardalor.NewArchive;
using System;
using System.Collections.Generic;

public interface IArchiveService
{
	bool IsReady();

	bool TryGetDriveSize(Guid driveId, out long size);

	void DeleteOlderThan(double days);

	void Refresh();

	Guid CreateArchiveDrive(DateTime time, bool isNew, ArchiveTypes archiveType);

	void SetArchiveStart(DateTime time);

	bool TryGetArchiveStart(Guid driveId, out DateTime time);

	List<ArchiveLogicDrivePart> GetLogicDriveParts();

	List<ArchiveLogicDrivePart> GetLogicDriveParts(ArchiveTypes archiveType);

	ArchiveLogicDriveConfig GetDriveConfig(Guid driveId);

	DateTime? GetLastArchiveTime(Guid driveId);
}
