/*
 * Pairs a callback that takes a ByteDataChunk with one byte marker.
 */
using System;
using Basic.Data;

public class ChunkHandler
{
	public Action<ByteDataChunk> Handler;

	public byte Marker;

	public ChunkHandler(Action<ByteDataChunk> handler, byte marker)
	{
		Handler = handler;
		Marker = marker;
	}
}
