/*
 * Abstract serializable base for the barrier command events, adding nothing to RawEvent.
 */
using System;
using Gardalor.RealTimeFrameProviding;

namespace AutoVPRSPlugin
{
    [Serializable]
	[GardalorSerializable]
    public abstract class CmdBarrierEvent : RawEvent
    {}
}
