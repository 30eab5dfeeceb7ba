/*
 * Contract for a disposable frame reader: ReadFrames returns a FrameCursor, and paired getters and
 * setters expose the read status and the current batch.
 */
using System;
using Gardalor.NewArchive;

public interface ArchiveFrameReader2 : IDisposable
{

	FrameCursor ReadFrames
		( ReaderSource source
		, bool firstFlag, double rate, bool secondFlag, bool thirdFlag, int count
		);

	Gardalor.Archiving.ArchiveReadFramesStatus GetStatus();
	void SetStatus(Gardalor.Archiving.ArchiveReadFramesStatus value);
	FrameCursor GetBatch();
	void SetBatch(FrameCursor value);
	Gardalor.FrameTypes GetFrameType();
	bool GetIsActive();
}
