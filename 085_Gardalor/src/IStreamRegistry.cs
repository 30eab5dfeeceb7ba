/*
 * Declares registering a stream id together with its archive write item.
 */
using System;

internal interface IStreamRegistry
{
	void RegisterStream(Guid streamId, ArchiveWriteItem item);
}
