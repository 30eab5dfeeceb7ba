using System;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Zavio.Models.Detection
{
    /// <summary>
    /// The Zavio cameras' motion detection (the channel's camera detector stream of MacroscopPlugin23), as
    /// Caldabex_6xxx_DetectionSubStream does it: the metadata track of the camera's RTSP stream, asked for as the
    /// plug-in's RtspFrameProvider3 asks for the video (port and path from the camera's RTSP parameters), which the RTSP
    /// base hands to the ONVIF detection helper while the channel's camera detection is on. Its video is left to the
    /// channel's video streams.
    /// </summary>
    internal class Zavio_DetectionSubStream : RtspFrameProvider3
    {
        public Zavio_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }
    }
}
