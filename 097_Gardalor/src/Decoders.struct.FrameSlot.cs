/*
 * Pairs a frame's id with its decodable buffer in one value-type slot.
 */
using System;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal struct FrameSlot
{
	public FrameId frameId;

	public DecodableFrame Buffer;
}
