using System;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.AK.Detection
{
    /// <summary>
    /// The AK cameras' motion detection (the channel's camera detector stream): the metadata track of the camera's RTSP
    /// stream, asked for as AkSubStream asks for the video, which the RTSP base hands to the ONVIF detection helper while
    /// the channel's camera detection is on. Its video is left to the channel's video streams.
    /// </summary>
    internal class AK_DetectionSubStream : AkSubStream
    {
        public AK_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }
    }
}
