using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>The event type stays on the server whose analyst raises it (an analyst's internal event, as 038's
    /// FaceRecognizedEvent); nothing here reads it yet.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class EventLocalOnlyAttribute : Attribute
    {
    }
}
