using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace PeopleCounting.Common
{
    /// <summary>
    /// An event type of the people counting plug-ins (they register it; nothing in the source raises or reads it, so it
    /// carries nothing but its type).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [Guid("A5C4E3B1-6D0F-4F0B-9E37-2C1B8D7A9E51")]
    public class PcSelectionResultEvent : RawEvent
    {
    }
}
