/*
 * Shared base of GpuNotWorkingEvent, ModuleNotInstalledEvent and NnEngineNotInitializedEvent; it
 * adds only a GUID and archive distribution to RawEvent.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace SmokeFireDetectorLogic
{
    [Serializable]
    [GuidAttribute("F8DDD9FC-5480-4337-A0DA-BC8C5A4CA4CA")]
    [DistributeEventOnArchiveServer(true, false)]
    [GardalorSerializable]
    public class StatusEvent : RawEvent
    {
    }
}
