using System;
using Gardalor.RealTimeFrameProviding;

namespace AutoVPRSPlugin
{
    /// <summary>The channel's barrier signalled that it has closed (PlateInfoVisualizer shows "closed").</summary>
    [Serializable]
    [GardalorSerializable]
    public class SignBarrierClosedEvent : RawEvent
    {
    }

    /// <summary>The channel's barrier signalled that it has opened (PlateInfoVisualizer shows "opened").</summary>
    [Serializable]
    [GardalorSerializable]
    public class SignBarrierOpenedEvent : RawEvent
    {
    }
}
