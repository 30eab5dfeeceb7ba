/*
 * Status event with no data of its own, identified by its type and fixed Guid, and marked as
 * serializable and for distribution on the archive server.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;


namespace InteractiveSearch.Common.Events.StatusEvents
{
    [Guid("78DE71F3-4865-4213-8596-0D6BD2940721")]
    [DistributeEventOnArchiveServer(true, false)]
    [Serializable]
    [GardalorSerializable]
    public class GpuNotWorkingEvent : StatusEvent
    {
        public GpuNotWorkingEvent()
        {
        }
    }
}
