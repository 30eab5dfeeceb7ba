/*
 * Declares a disposable byte-writing stream whose position can be moved and whose length can be
 * changed.
 */
using System;

internal interface IFileStream : IDisposable
{
	Int64 Position { get; set; }
	Int64 Length { get; }
	void Write(Byte[] buffer, Int32 offset, Int32 count);
    void SetLength(Int64 length);
}
