/*
 * Wraps each block that OnData receives in a ByteDataChunk and passes it unchanged to
 * ChunkReceived, then to ChunkForwarded, skipping any handler that is unset.
 */
using Gardalor;
using Basic.Data;
using System;

public class PassThroughChunkStream : ByteBufferReaderBase
{
    public Action<ByteDataChunk> ChunkReceived;

    public Action<ByteDataChunk> ChunkForwarded;

    /// <summary>
    /// One instance is reused for every call and refers to the caller's buffer, so subscribers must
    /// not hold it after they return.
    /// </summary>
    private readonly ByteDataChunk chunk = new ByteDataChunk();

    public PassThroughChunkStream(IBytesMemoryManager memoryManager) : base(memoryManager)
    {
    }

    protected override void OnData(byte[] buffer, int offset, int length)
    {
        chunk.Buffer = buffer;
        chunk.BeginOffset = offset;
        chunk.Length = length;
        if (ChunkReceived != null)
        {
            ChunkReceived(chunk);
        }
        if (ChunkForwarded != null)
        {
            ChunkForwarded(chunk);
        }
    }
}
