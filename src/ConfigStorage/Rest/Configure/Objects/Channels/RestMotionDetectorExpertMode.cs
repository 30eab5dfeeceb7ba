/*
 * Lists three REST motion-detector expert modes, marked serializable; the values are implicit, 0
 * through 2, so declaration order matters.
 */
using System;

namespace ConfigStorage.Rest.Configure.Objects.Channels
{
    [Serializable]
    [GardalorSerializable]
    internal enum RestMotionDetectorExpertMode
    {
        DetectWithOptimizedRate,
        DetectWithOptimizedRateAndOnlyIFrames ,
        DetectWithCustomDetectionFrameRate 
    }
}
