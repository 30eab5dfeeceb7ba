/*
 * Data-free event whose type alone is the signal; unlike the other events, it has no
 * archive-distribution attribute.
 */
namespace MaskDetection.Common
{
    using System;
    using System.Runtime.InteropServices;
    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [Guid("7B85CEA5-E91D-4294-89C5-0D60F3A44740")]
    [GardalorSerializable]
    public sealed class ModuleNotInstalled : RawEvent
    {
    }
}
