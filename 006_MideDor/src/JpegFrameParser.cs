/*
 * When a frame ends, cuts the bytes at the end of the read buffer into a chunk and passes it to
 * ChunkReceived, then to ChunkForwarded. It then rewinds readPosition to the start of that chunk.
 */
using Gardalor;
using Basic.Data;
using System;

internal class JpegFrameParser : MjpegFrameAssembler
{
    private int frameStart;

    public Action<ByteDataChunk> ChunkReceived;

    public Action<ByteDataChunk> ChunkForwarded;

    private readonly ByteDataChunk chunk = new ByteDataChunk();

    public JpegFrameParser(IBytesMemoryManager memoryManager) : base(memoryManager)
    {
    }

    protected override void OnFrameEnd()
    {
        // For example, readPosition 1000 gives frameStart 919, and the bytes at 917 and 918 are
        // checked. If they don't match, the start moves to two bytes past the EndMarker match
        // found from index 0.
        frameStart = readPosition - 81;
        if (readBuffer[frameStart - 2] != byte.MaxValue || readBuffer[frameStart - 1] != 217)
        {
            frameStart = ByteSearch.IndexOf2(readBuffer, EndMarker, 0, readPosition) + 2;
        }
        chunk.Buffer = readBuffer;
        chunk.BeginOffset = frameStart;
        chunk.Length = readPosition - frameStart;
        // The chunk refers to readBuffer itself, and rewinding lets later data overwrite those
        // bytes, so handlers must use the chunk before returning.
        readPosition = frameStart;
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
