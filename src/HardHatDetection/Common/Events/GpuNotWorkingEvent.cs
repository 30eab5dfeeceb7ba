/*
 * Status event with no members of its own. It is distinguished from other events only by its type,
 * GUID and attributes.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace HardHatDetection.Common.Events
{
    [Serializable]
    [GardalorSerializable]
    [Guid("FF95CFA2-6E75-4127-AD15-B00CF5435339")]
    [DistributeEventOnArchiveServer(true, false)]
    public class GpuNotWorkingEvent : StatusEvent
    {
    }
}
