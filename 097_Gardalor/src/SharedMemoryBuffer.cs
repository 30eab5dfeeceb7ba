/*
 * Stores one byte payload in a named shared memory region. The region holds a marker int at offset
 * 0, a length int at offset 4, then the bytes from offset 8. It is opened lazily on the first read
 * or write and sized to the maximum payload plus the 8-byte header.
 */
using System;
using System.IO;

using QuabeTec.DecodingServer.ClientSide.Dxva;
using Gardalor.Util;

internal class SharedMemoryBuffer
{
	private readonly string _fileName;
	private readonly int _maxPayloadSize;
	private const int PayloadMarker = 789;
	private SharedMemoryFileHandle _sharedFile;

	public SharedMemoryBuffer(string fileName, int maxPayloadSize)
	{
		_fileName = fileName;
		_maxPayloadSize = maxPayloadSize;
	}

	public byte[] ReadPayload()
	{
		EnsureOpened();
		// Without the marker, the region counts as never written, so null is returned.
		if (MarshalUtil.ReadInt32(_sharedFile.Pointer) != PayloadMarker)
		{
			return null;
		}

		var length = MarshalUtil.ReadInt32(_sharedFile.Pointer + 4);
		// A length outside 1 to the maximum is treated as no payload.
		if (length <= 0 || length > _maxPayloadSize)
		{
			return null;
		}

		var payload = new byte[length];
		MarshalUtil.ReadBytes(_sharedFile.Pointer + 8, payload, 0, length);
		return payload;
	}

	public void WritePayload(byte[] payload)
	{
		// Empty or oversized payloads are refused, since ReadPayload would reject those lengths.
		if (payload.Length == 0 || payload.Length > _maxPayloadSize)
		{
			throw new Exception("empty byte array");
		}

		EnsureOpened();
		MarshalUtil.WriteInt32(PayloadMarker, _sharedFile.Pointer);
		MarshalUtil.WriteInt32(payload.Length, _sharedFile.Pointer + 4);
		MarshalUtil.WriteBytes(payload, _sharedFile.Pointer + 8);
	}

	private void EnsureOpened()
	{
		try
		{
			if (_sharedFile != null)
			{
				return;
			}

			// Opening an existing region is tried first. Any exception makes it create the region
			// instead.
			_sharedFile = new SharedMemoryFileHandle(_fileName, QuabeTec.DecodingServer.Common.SharedMemory.SharedMemoryFileMode.OpenExisting, _maxPayloadSize + 8, false);
		}
		catch (Exception)
		{
			_sharedFile = new SharedMemoryFileHandle(_fileName, QuabeTec.DecodingServer.Common.SharedMemory.SharedMemoryFileMode.Create, _maxPayloadSize + 8, false);
		}
	}
}
