/*
 * Event reporting a frame rate and a flag for whether it is critical, both set once in the
 * constructor.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace PeopleCounting.Common
{
  [Serializable]
  [DistributeEventOnArchiveServer(true, false)]
  [GardalorSerializable]
  [Guid("84B48717-936F-4EC3-9CE0-04BCBDB255BC")]
  public class PeopleCountingCriticalFpsEvent : RawEvent
  {
    public PeopleCountingCriticalFpsEvent(bool isFpsCritical, double fps)
    {
      Fps = fps;
      IsFpsCritical = isFpsCritical;
    }

    public bool IsFpsCritical { get; }

    public double Fps { get; }
  }
}
