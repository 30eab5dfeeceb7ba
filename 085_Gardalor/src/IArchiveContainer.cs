/*
 * Declares an archive container: its id and descriptor store, per-file readers, descriptor
 * registration, frame lookup, loading, flushing and status.
 */
using System;

internal interface IArchiveContainer
{
	Guid ArchiveId { get; }

	IArchiveStore Descriptor { get; }

	IArchiveSearcher CreateFileReader(ArchiveFile file);

	void RegisterDescriptor(ArchiveWriteItem item);

	bool HasFrame(Guid streamId, int frameType);

	void LoadAchive();

	void Flush();

	void UpdateDescriptionsFiles();

	ArchiveStatus GetStatus();
}
