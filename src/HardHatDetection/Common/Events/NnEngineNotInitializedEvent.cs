/*
 * Status event that the plugin registers with the host at initialization. It carries no data
 * beyond its type.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace HardHatDetection.Common.Events
{
    [Serializable]
    [GardalorSerializable]
    [DistributeEventOnArchiveServer(true, false)]
    [Guid("FACEBE6B-4556-4FFC-81ED-1D4B3AFCFD24")]
    public sealed class NnEngineNotInitializedEvent : StatusEvent
    {
    }
}
