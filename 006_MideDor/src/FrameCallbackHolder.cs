/*
 * Pairs a callback taking a byte array and a byte with a channel byte.
 */
using System;

public class FrameCallbackHolder
{
	public Action<byte[], byte> FrameCallback;
	public byte ChannelId;

	public FrameCallbackHolder(Action<byte[], byte> frameCallback, byte channelId)
	{
		FrameCallback = frameCallback;
		ChannelId = channelId;
	}
}
