/*
 * Declares reading and writing a long sequence number per stream id, and clearing all of them.
 */
using System;

internal interface ISequenceStore
{
	long ReadSequence(Guid streamId);

	void WriteSequence(Guid streamId, long sequence);

	void ClearSequences();
}
