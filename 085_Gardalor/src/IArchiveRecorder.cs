/*
 * Disposable contract that writes one frame record per call.
 */
using System;

interface IArchiveRecorder : IDisposable
{
	void WriteRecord(FrameRecord record);
}
