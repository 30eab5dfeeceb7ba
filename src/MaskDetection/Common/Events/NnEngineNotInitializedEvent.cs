/*
 * Event with no data of its own; raising an instance is the whole signal. The plugin's Initialize
 * registers it.
 */
namespace MaskDetection.Common.Events
{
    using System;
    using System.Runtime.InteropServices;
    using Gardalor;
    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [GardalorSerializable]
    [Guid("987043D5-398C-4869-8A2C-728905D10777")]
    [DistributeEventOnArchiveServer(true, false)]
    public sealed class NnEngineNotInitializedEvent : RawEvent
    {
    }
}
