/*
 * Contract for archive storage that adds media, checks frames per channel, opens directional
 * readers, prepares, closes, lists entries, compacts and reports status.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.NewArchive;

interface IArchiveStorage
{
	void AddMedia(DriveListener listener);
	bool HasFrame(Guid channelId, int frameId);
	IMediaReader<ArchivePart> OpenReader(ArchivePart part, bool forward);
	void PrepareArchive();
	void CloseArchive();
	IEnumerable<FileEntry> GetMediaEntries();
	void Compact();
	ArchiveStatus GetStatus();
}
