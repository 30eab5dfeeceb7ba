/*
 * Event type with no fields of its own, registered with the host by the plugin's Initialize
 * alongside the other external events.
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
    [Guid("D4268A04-60BF-4A63-9531-00171BA8B818")]
    public sealed class NnEngineNotInitializedEvent : RawEvent
    {
        public NnEngineNotInitializedEvent() { }
    }
}
