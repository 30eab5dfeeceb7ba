/*
 * Event carrying a cluster size: it keeps width and height as two doubles and builds a new Size
 * from them on each read.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor.RealTimeFrameProviding;

namespace PeopleCounting.Common
{
  [Serializable]
  [GardalorSerializable]
  [Guid("3464A5CD-42B7-4992-B214-5B9121F8CDF6")]
  public class PeopleCountingClusterSizeEvent : RawEvent
  {
    private readonly double _width;

    private readonly double _height;

    public PeopleCountingClusterSizeEvent(Size clusterSize)
    {
      _width = clusterSize.Width;
      _height = clusterSize.Height;
    }

    public Size ClusterSize => new Size(_width, _height);
  }
}
