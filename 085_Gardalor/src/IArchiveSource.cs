/*
 * One archive source with an Id and a drive file index; it opens file readers, applies media
 * chunks, loads, reports status and releases resources.
 */
using System;
using Gardalor.NewArchive;

internal partial interface IArchiveSource
{
	Guid Id
	{
		get;
	}

	IArchiveFileIndex Drive
	{
		get;
	}

	IArchiveSearcher CreateFileReader(FileAccessEvent file);

	void ApplyChange(MediaChunk chunk);

	bool CheckDriveState(Guid driveId, int state);

	void LoadAchive();

	void ReleaseResources();

	void UpdateDescriptionsFiles();

	ArchiveIoStats GetStatus();
}
