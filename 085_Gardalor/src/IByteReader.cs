/*
 * Declares a disposable positioned reader that returns a requested number of bytes as an array.
 */
using System;

internal interface IByteReader : IDisposable
{
	long Position { get; set; }

	long Length { get; }

	byte[] ReadBytes(int count);
}
