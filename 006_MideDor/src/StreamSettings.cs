/*
 * Bundles the per-stream options RtpReceiver reads. These are the expected payload type, an
 * optional header prefix and whether it goes only on a frame's first packet. The last is the
 * FrameReceived callback, which takes the payload bytes (null on a sequence gap) and the marker
 * flag.
 */
using System;

public class StreamSettings
{
	public ushort SequenceOffset;
	public int ChannelId;
	public int ReceiveBufferSize;
	public int ExpectedPayloadType;
	public byte[] HeaderPrefix;
	public bool PrependHeaderOnFirst;
	public Action<byte[], bool> FrameReceived;
	public Action<byte[]> RawDataReceived;
	public bool IsEnabled = true;

	public StreamSettings(int channelId, int receiveBufferSize, int expectedPayloadType, byte[] headerPrefix, bool prependHeaderOnFirst, Action<byte[], bool> frameReceived, Action<byte[]> rawDataReceived)
	{
		ChannelId = channelId;
		ReceiveBufferSize = receiveBufferSize;
		ExpectedPayloadType = expectedPayloadType;
		HeaderPrefix = headerPrefix;
		PrependHeaderOnFirst = prependHeaderOnFirst;
		FrameReceived = frameReceived;
		RawDataReceived = rawDataReceived;
	}
}
