/*
 * Finds, adds and removes index positions for drive stores and ids.
 */
using System;

internal interface IIndexStore
{
	FlaggedValue FindIndex(DriveArchiveStore key, long position);

	void AddIndex(Guid id, long position);

	void RemoveIndex(Guid id, long position);
}
