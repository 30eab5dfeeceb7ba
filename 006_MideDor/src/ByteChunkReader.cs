/*
 * Turns the base reader's buffer reads into ByteDataChunk notifications. Each OnDataRead fills one
 * reused chunk with the buffer, offset and count, and hands it to DataReceived.
 */
using System;
using Gardalor;
using Gardalor.Frames.Audio;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.Surveon.Models.CAM_1320_3351_4311.Video;
using MideDor.DevCon.Surveon.Models.CAM_1320_3351_4311.Video.Core;

public class ByteChunkReader : ByteBufferReaderBase
{
	public Action<ByteDataChunk> DataReceived;
	/// <summary>
	/// The same instance is overwritten on every read, so a subscriber that keeps it will see the
	/// values of later reads.
	/// </summary>
	private readonly ByteDataChunk chunk = new ByteDataChunk();

	public ByteChunkReader(IBytesMemoryManager memoryManager) :
		base(memoryManager)
	{
	}

	protected override void OnDataRead(byte[] buffer, int offset, int count)
	{
		chunk.Buffer = buffer;
		chunk.BeginOffset = offset;
		chunk.Length = count;

		if (DataReceived != null)
			DataReceived(chunk);
	}
}
