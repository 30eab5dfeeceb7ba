/*
 * Sealed, memberless status event; receivers tell it apart by its type and GUID.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace SmokeFireDetectorLogic
{
    [Serializable]
    [GuidAttribute("E3482406-6B0B-4553-B555-DD7EAFC632A7")]
    [DistributeEventOnArchiveServer(true, false)]
    [GardalorSerializable]
    public sealed class NnEngineNotInitializedEvent : StatusEvent
    {
    }
}
