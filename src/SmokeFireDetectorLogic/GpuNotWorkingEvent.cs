/*
 * Status event with no members of its own; only its type and GUID set it apart.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace SmokeFireDetectorLogic
{
    [Serializable]
    [GuidAttribute("D32D7394-1CC6-4BEB-8ED4-7800C249CC40")]
    [DistributeEventOnArchiveServer(true, false)]
    [GardalorSerializable]
    public class GpuNotWorkingEvent : StatusEvent
    {
    }
}
