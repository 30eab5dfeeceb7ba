/*
 * Contract storing a long offset per channel id, with a reset of all offsets.
 */
using System;

interface IChannelOffsetStore
{
	long GetChannelOffset(Guid channelId);
	void SetChannelOffset(Guid channelId, long offset);
	void ResetOffsets();
}
