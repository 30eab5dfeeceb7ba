/*
 * Event carrying in and out counts, a cluster size and a frame time, all set once in the
 * constructor. EventTime is assigned here but not declared in this class, so it comes from
 * RawEvent.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor.Analysis.TrackerNS;
using Gardalor.RealTimeFrameProviding;

namespace PeopleCounting.Common
{
  [DistributeEventOnArchiveServer(false, true)]
  [Serializable]
  [Guid("E9626FFD-CEAA-472A-B5F0-15CFEE2F9B4A")]
  [GardalorSerializable]
  public class PeopleCountedNotifyEvent : RawEvent
  {
    public PeopleCountedNotifyEvent(long inCount, long outCount, Size clusterSize, DateTime frameTimeStamp, DateTime eventTime)
    {
      InCount = inCount;
      OutCount = outCount;
      ClusterSize = clusterSize;
      FrameTimeStamp = frameTimeStamp;
      EventTime = eventTime;
    }

    public long InCount { get; }

    public long OutCount { get; }

    public Size ClusterSize { get; }

    public DateTime FrameTimeStamp { get; }
  }
}
