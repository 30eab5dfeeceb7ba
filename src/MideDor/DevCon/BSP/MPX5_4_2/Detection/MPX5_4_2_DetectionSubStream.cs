using System;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.BSP.MPX5_4_2.Detection
{
    /// <summary>
    /// The BSP MPX5_4_2 cameras' motion detection (MacroscopPlugin16's detection slot of that type), as
    /// PTZ20_02_DetectionSubStream does it: the metadata track of the camera's RTSP stream, asked for as
    /// AvStreamSource asks for the video. Its video is left to the channel's video streams.
    /// </summary>
    internal class MPX5_4_2_DetectionSubStream : AvStreamSource
    {
        public MPX5_4_2_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }
    }
}
