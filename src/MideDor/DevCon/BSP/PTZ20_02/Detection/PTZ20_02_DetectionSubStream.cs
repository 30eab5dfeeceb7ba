using System;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.BSP.PTZ20_02.Detection
{
    /// <summary>
    /// The PTZ20-02 cameras' motion detection (the detection stream of MacroscopPlugin20's CO-L PTZ), as
    /// Caldabex_6xxx_DetectionSubStream does it: the metadata track of the camera's RTSP stream, asked for as
    /// VideoSubStreamSource asks for the video, which the RTSP base hands to the ONVIF detection helper while the
    /// channel's camera detection is on. Its video is left to the channel's video streams.
    /// </summary>
    internal class PTZ20_02_DetectionSubStream : VideoSubStreamSource
    {
        public PTZ20_02_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }
    }
}
