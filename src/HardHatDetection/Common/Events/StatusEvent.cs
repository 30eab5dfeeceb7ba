/*
 * Common base for this plugin's status events, such as ModuleNotInstalled and
 * NnEngineNotInitialized. It adds nothing to RawEvent.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace HardHatDetection.Common.Events
{
    [Serializable]
    [Guid("09EF9CB3-A656-4C94-ABCB-64F2460878D4")]
    [GardalorSerializable]
    [DistributeEventOnArchiveServer(true, false)]
    public class StatusEvent : RawEvent
    {
    }
}
