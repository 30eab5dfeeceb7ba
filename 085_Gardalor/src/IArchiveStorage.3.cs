/*
 * Declares an archive storage: descriptor registration and listing, frame lookup by stream and
 * type, direction-aware readers over file handles, flush, refresh, close and status.
 */
using System;
using System.Collections.Generic;
using Gardalor.NewArchive;

internal interface IArchiveStorage
{
	void RegisterDescriptor(ArchiveWriteItem item);

	bool HasFrame(Guid streamId, int frameType);

	IMediaReader<ArchiveFileHandle> OpenReader(ArchiveFileHandle handle, bool forward);

	void Close();

	void Flush();

	IEnumerable<ArchiveCatalogEntry> GetDescriptors();

	void Refresh();

	ArchiveStatus GetStatus();
}
