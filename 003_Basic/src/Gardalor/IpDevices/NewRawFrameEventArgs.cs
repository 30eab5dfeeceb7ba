using System;
using Gardalor.Frames;

namespace Gardalor.IpDevices
{
    /// <summary>
    /// A frame a camera service or one of its streams received, with the stream it belongs to.
    /// </summary>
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

    public delegate void NewRawFrameEventHandler(object sender, NewRawFrameEventArgs e);
}
