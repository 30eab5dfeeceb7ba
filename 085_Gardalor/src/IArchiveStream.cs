/*
 * Declares a seekable, disposable block source with position, length and reads into caller
 * buffers.
 */
using System;

internal interface IArchiveStream : IDisposable
{
	long Position { get; set; }

	long Length { get; }

	void ReadBlock(byte[] buffer, int offset, int count);

	void SeekTo(long position);
}
