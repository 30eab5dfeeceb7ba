/*
 * Declares a disposable writer that accepts frame buffers one at a time.
 */
using System;

internal interface IFrameWriter : IDisposable
{
	void WriteFrame(FrameBuffer frame);
}
