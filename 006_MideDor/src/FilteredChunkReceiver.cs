/*
 * Works like ChunkReceiver but is built on Delimiters: every block the base writes is set into one
 * reused chunk and handed to ChunkReceived.
 */
using System;
using Gardalor;
using Basic.Data;

public class FilteredChunkReceiver :
    Delimiters
{
    public Action<ByteDataChunk>
        ChunkReceived;

    private readonly ByteDataChunk
        chunk =
            new ByteDataChunk();

    public FilteredChunkReceiver(
        IBytesMemoryManager memoryManager)
        : base(memoryManager, null)
    {
    }

    protected override void Write(
        byte[] buffer, int offset, int length)
    {
        chunk.Buffer = buffer;
        chunk.BeginOffset = offset;
        chunk.Length = length;

        // With no handler attached, the block is dropped.
        if (ChunkReceived != null)
        {
            ChunkReceived(
                this.chunk);
        }
    }
}
