/*
 * Disposable contract for writing byte ranges to a seekable, resizable stream.
 */
using System;

interface IArchiveStreamWriter : IDisposable
{
	long Position { get; set; }
	long Length { get; }

	void WriteBytes(byte[] buffer, int offset, int count);
	void SetLength(long length);
}
