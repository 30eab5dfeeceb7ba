/*
 * Declares getting a sequence entry for a repository position and setting or resetting per-stream
 * sequences.
 */
using System;

internal interface ISequenceTracker
{
	SequenceEntry GetSequence(IArchiveRepository repository, long position);

	void SetSequence(Guid streamId, long sequence);

	void ResetSequence(Guid streamId, long sequence);
}
