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
    [Guid("7B85CEA5-E91D-4294-89C5-0D60F3A44740")]
    [GardalorSerializable]
    [DistributeEventOnArchiveServer(true, false)]
    public sealed class ModuleNotInstalledEvent : StatusEvent
    {
    }
}
