/*
 * Event type with no data beyond RawEvent; the plugin's Initialize registers it with the host as
 * an external event.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;
using Localization;

namespace QueueCounter.Common.Events
{
    [Serializable]
    [GardalorSerializable]
    [DistributeEventOnArchiveServer]
    [Guid("736322F8-A7FF-44F7-BAE1-21292FA3321E")]
    public sealed class ModuleNotInstalledEvent : RawEvent
    {
        public ModuleNotInstalledEvent() { }
    }
}
