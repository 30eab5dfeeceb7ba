/*
 * Splits packet payloads into NAL chunks. Two methods split length-prefixed aggregates; the third
 * reassembles fragmented units across calls, using a byte buffer and a wait-for-start flag that
 * ResetFragmentState clears. Every method clears and returns the same list, so callers must
 * consume it before the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Basic.Data;

internal class NalChunkSplitter
{
	private readonly List<ByteDataChunk> _chunks = new List<ByteDataChunk>();
	private readonly ByteStreamBuffer _fragmentBuffer = new ByteStreamBuffer(10);
	private readonly ByteDataChunk _singleChunk = new ByteDataChunk();
	private bool _waitingForStart = true;

	public List<ByteDataChunk> SplitLengthPrefixed(byte[] nalu, int index, int len, int size)
	{
		_chunks.Clear();
		int end = index + len;
		index += 1 + size;
		while (index + 2 <= end)
		{
			// Big-endian 16-bit length: bytes 0x01 0x2C give 300. A length running past the end
			// stops the split, dropping the rest.
			int offset = nalu[index + 1] | (nalu[index] << 8);
			index += 2;
			if (offset > end - index)
			{
				break;
			}
			_chunks.Add(new ByteDataChunk(nalu, index, offset));
			index += offset;
		}
		return _chunks;
	}

	public List<ByteDataChunk> SplitLengthPrefixedWithSkip(byte[] nalu, int index, int len, int size)
	{
		_chunks.Clear();
		int end = index + len;
		index += 3;
		while (index + 3 + size <= end)
		{
			int offset = nalu[index + 1] | (nalu[index] << 8);

			// Steps over the two length bytes, one more byte and size extra bytes to reach the
			// payload.
			index += (3 + size);

			if (offset > end - index)
			{
				break;
			}

			_chunks.Add(new ByteDataChunk(nalu, index, offset));
			index += offset;
		}
		return _chunks;
	}

	public List<ByteDataChunk> SplitFragmentedNalUnit(byte[] nalu, int index, int len, int size)
	{
		_chunks.Clear();
		if (len < size + 2)
		{
			return _chunks;
		}
		byte fu_header = nalu[index + 1];
		bool start = (fu_header & 0x80) != 0; //H264RTP Parser
		bool end = (fu_header & 0x40) != 0;


		if (start)
		{
			_waitingForStart = false;
			_fragmentBuffer.Clear();
			// Rebuilds the NAL header in place from the first byte's top three bits and the
			// fragment header's type bits, overwriting the caller's buffer.
			nalu[index + size + 1] = (byte)(((nalu[index] & 0xE0)) + (nalu[index + 1] & 0x1F));
			if (!end)
			{
				_fragmentBuffer.Append(nalu, index + size + 1, len - size - 1);
			}
			else
			{
				// A fragment with both start and end set is returned as a reused chunk pointing
				// into the input, without copying.
				_singleChunk.Buffer = nalu;
				_singleChunk.BeginOffset = index + size + 1;
				_singleChunk.Length = len - size - 1;
				_chunks.Add(_singleChunk);
			}
			return _chunks;
		}
		else if (_waitingForStart)
		{
			// Continuation fragments that arrive before any start fragment are dropped.
			return _chunks;
		}

		// Continuation fragments skip both header bytes, since only the start fragment carries the
		// rebuilt NAL header.
		_fragmentBuffer.Append(nalu, index + size + 2, len - size - 2);
		if (end) 
		{
			_chunks.Add(_fragmentBuffer.GetChunk());
			_waitingForStart = true;
		}
		return _chunks;
	}

	public void ResetFragmentState ()
	{
		_waitingForStart = true;
		_fragmentBuffer.Clear();
	}
}
