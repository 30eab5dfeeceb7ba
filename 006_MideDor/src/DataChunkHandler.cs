/*
 * Holds a callback for ByteDataChunk data together with an IsRtp byte flag, both set by the
 * constructor.
 */
using System;
using Basic.Data;
using Basic.Web;
using Gardalor;

public class DataChunkHandler
{
    public Action<ByteDataChunk> ChunkCallback;
    public byte IsRtp;

    public DataChunkHandler(Action<ByteDataChunk> handler, byte isRTP)
    {
        ChunkCallback = handler;
        IsRtp = isRTP;
    }
}
