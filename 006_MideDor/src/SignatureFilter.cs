/*
 * Removes every occurrence of an int pattern from the bytes read through ReadSource, in place.
 * Pattern entries of 65535 are wildcards. Up to pattern-length-minus-one trailing bytes are held
 * back after each read and put in front of the next read, so a pattern split across reads is still
 * removed.
 */
using System;

public class SignatureFilter
{
	private int _pendingLength;
	private byte[] _pendingBuffer;
	private int[] _signature;
	public readonly Func<byte[], int, int, int, int> ReadSource;
	public SignatureFilter(int[] signature, Func<byte[], int, int, int, int> readSource)
	{
		_signature = signature;
		ReadSource = readSource;
		// Sized to the most bytes RemoveSignatures can leave unscanned.
		_pendingBuffer = new byte[signature.Length - 1];
	}

	private int RemoveSignatures(byte[] buffer, int offset, int length)
	{
		int scanned = 0;
		int position = offset;
		while (scanned + _signature.Length <= length)
		{
			bool matches = true;
			int zeroWildcards = 0;
			for (int i = 0; i < _signature.Length; i++)
			{
				if (_signature[i] == 65535)
				{
					// A wildcard matches any byte, but a second zero byte among the wildcard
					// positions fails the match.
					if (buffer[position + i] != 0 || ++zeroWildcards != 2)
					{
						continue;
					}
					matches = false;
					break;
				}
				if (buffer[position + i] != _signature[i])
				{
					matches = false;
					break;
				}
			}
			if (matches)
			{
				length -= _signature.Length;
				// Shifts the bytes after the match left without advancing position, so an adjacent
				// pattern is checked next. Example: 20 bytes with a match at relative 5 and an
				// 8-byte pattern moves 7 bytes.
				Array.Copy(buffer, position + _signature.Length, buffer, position, length - (position - offset));
			}
			else
			{
				position++;
				scanned++;
			}
		}
		// Example: 20 bytes with no match and an 8-byte pattern stop the scan at 13, hold back 7
		// bytes and return 13.
		_pendingLength = length - scanned;
		if (_pendingLength != 0)
		{
			Array.Copy(buffer, position, _pendingBuffer, 0, _pendingLength);
		}
		return length - _pendingLength;
	}

	public int ReadFiltered(byte[] buffer, int offset, int count)
	{
		if (_signature.Length > count)
		{
			throw new Exception("Размер для закачки меньше размера сигнатуры!");
		}
		if (_pendingLength == 0)
		{
			// The pattern length is passed as the last ReadSource argument; a read of zero bytes
			// is reported as -1.
			int readCount = ReadSource(buffer, offset, count, _signature.Length);
			if (readCount == 0)
			{
				return -1;
			}
			return RemoveSignatures(buffer, offset, readCount);
		}
		Array.Copy(_pendingBuffer, 0, buffer, offset, _pendingLength);
		int free = count - _pendingLength;
		int received = ReadSource(buffer, offset + _pendingLength, free, 1);
		// If nothing more arrives, the held-back bytes are returned unfiltered and cleared.
		if (received == 0)
		{
			int tail = _pendingLength;
			_pendingLength = 0;
			return tail;
		}
		return RemoveSignatures(buffer, offset, _pendingLength + received);
	}
}
