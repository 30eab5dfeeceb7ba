/*
 * Disposable contract for reading byte counts from a seekable stream of known length.
 */
using System;

interface IArchiveStreamReader : IDisposable
{
	long Position { get; set; }
	long Length { get; }

	byte[] ReadBytes(int count);
}
