using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// Who raised an event (the system, a user's scenario, a plug-in); the kinds derive from this.
    /// </summary>
    [Serializable]
    public abstract class EventInitiator
    {
    }
}
