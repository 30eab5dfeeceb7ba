/*
 * Wraps each read reported by the base reader in one reused ByteDataChunk and passes it to the
 * DataReceived handler, if one is set.
 */
using System;
using Gardalor;
using Gardalor.Frames.Audio;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

public class SecondaryByteChunkReader : ByteBufferReaderBaseSecondary
{
	public Action<ByteDataChunk> DataReceived;
	private readonly ByteDataChunk chunk = new ByteDataChunk();

	public SecondaryByteChunkReader(IBytesMemoryManager memoryManager) :
		base(memoryManager)
	{
	}

	protected override void OnDataRead(byte[] buffer, int offset, int count)
	{
		// The same chunk object is overwritten on every read, so a handler that keeps a reference
		// sees its fields change on the next read.
		chunk.Buffer = buffer;
		chunk.BeginOffset = offset;
		chunk.Length = count;

		if (DataReceived != null)
			DataReceived(chunk);
	}
}
