/*
 * A disposable stream with settable position and length, written from byte buffers.
 */
using System;

internal interface IDataStream : IDisposable
{
	long Position
	{
		get;
		set;
	}

	long Length
	{
		get;
	}

	void Write(byte[] buffer, int offset, int count);

	void SetLength(long length);
}
