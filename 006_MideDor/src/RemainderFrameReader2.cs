/*
 * Returns each chunk read from the stream as one frame, from the buffer start up to WritePosition,
 * then empties the buffer. A read of zero bytes returns null.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.IO;
using MacroscopSDK;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;

public class RemainderFrameReader2 : RtpFrameBuffer2
{
	public RemainderFrameReader2(Stream input)
	: base(input)
	{
	}
	
	public override byte[] GetFrameBytes()
	{
		if(ReadChunk(ReadChunkSize) == 0) {
			return null;
		}
		
		byte[] result = new byte[WritePosition];
		Buffer.BlockCopy(buffer, ReadPosition, result, 0, WritePosition);
		// The reset means every call starts with an empty buffer, so frames never overlap.
		ReadPosition = 0;
		WritePosition = 0;
		BytesAvailable = WritePosition - ReadPosition;
		return result;
	}
}
