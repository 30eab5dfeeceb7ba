/*
 * Raw event carrying two line endpoints as WPF Points, the same Point type that
 * ChannelSpecificSettings uses for LinePoint1 and LinePoint2.
 */
namespace PeopleCounting3D.Common.Events
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [Guid("239D230B-DDF7-4417-AADB-AA44BDB18D12")]
    [EventNotUseInScenarios]
    [GardalorSerializable]
    public class LineCoordinatesChangedEvent : RawEvent
    {
        public LineCoordinatesChangedEvent(Point p1, Point p2)
        {
            P1 = p1;
            P2 = p2;
        }

        public Point P1 { get; }

        public Point P2 { get; }
    }
}
