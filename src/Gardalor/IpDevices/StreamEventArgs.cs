using System;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.IpDevices
{
    /// <summary>A frame a camera stream received, with the kind of stream it came on.</summary>
    public class NewRawFrameEventArgs : EventArgs
    {
        public NewRawFrameEventArgs(ChannelStreamTypes streamType, RawFrame frame)
        {
            StreamType = streamType;
            Frame = frame;
        }

        public ChannelStreamTypes StreamType { get; }

        public RawFrame Frame { get; }
    }

    /// <summary>An event a camera stream raised (a device event or a camera's built-in analyst event).</summary>
    public class NewEventEventArgs : EventArgs
    {
        public NewEventEventArgs(RawEvent deviceEvent)
        {
            Event = deviceEvent;
        }

        public RawEvent Event { get; }
    }

    public delegate void NewRawFrameEventHandler(object sender, NewRawFrameEventArgs e);

    public delegate void NewRawEventHandler(object sender, NewEventEventArgs e);
}
