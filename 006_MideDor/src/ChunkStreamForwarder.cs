/*
 * Wraps each block that the base reader passes to OnData in a ByteDataChunk. It sends the chunk to
 * ChunkReceived first, then to ChunkForwarded, and skips any handler that is unset.
 */
using Gardalor;
using Basic.Data;
using System;

public class ChunkStreamForwarder : ByteBufferReaderBaseSecondary
{
    public Action<ByteDataChunk> ChunkReceived;

    public Action<ByteDataChunk> ChunkForwarded;

    /// <summary>
    /// Every call reuses this one instance, and it points into the caller's buffer, so handlers
    /// must not keep it after they return.
    /// </summary>
    private readonly ByteDataChunk chunk = new ByteDataChunk();

    public ChunkStreamForwarder(IBytesMemoryManager memoryManager) : base(memoryManager)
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
