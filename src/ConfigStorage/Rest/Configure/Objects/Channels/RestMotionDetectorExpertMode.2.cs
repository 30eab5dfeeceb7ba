/*
 * Lists REST motion detector modes: optimized rate, optimized rate on I-frames only, or a custom
 * detection frame rate.
 */
using System;

namespace ConfigStorage.Rest.Configure.Objects.Channels
{
  [Serializable]
  [GardalorSerializable]
  internal enum RestMotionDetectorExpertMode
  {
    DetectWithOptimizedRate = 0,
    DetectWithOptimizedRateAndOnlyIFrames = 1,
    DetectWithCustomDetectionFrameRate = 2,
  }
}
