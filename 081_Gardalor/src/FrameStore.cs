using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Makes the frames a response stream carries (their coding, time and bytes) into frames of the server, holding
/// each frame's bytes as they came.
/// </summary>
public class FrameStore
{
    public RawFrameWrapper CreateFrame(FrameEncodingFormats format, DateTime timeStamp, byte[] data)
    {
        var frame = RawFrameSerializer.CreateRawFrameFromFrameFormat(format);
        frame.UndecodedRefData = new ByteArrayReference(data);
        frame.TimeStamp = timeStamp;
        return RawFrameWrapper.CreateFromRawFrame(frame);
    }
}
