using System;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Hanwha.Models.WiseNet.Detection
{
    /// <summary>
    /// The Hanwha WiseNet cameras' motion detection (the channel's camera detector stream), as AK_DetectionSubStream
    /// does it for AK: the metadata track of the camera's RTSP stream, asked for as WiseNetStreamSource asks for the
    /// video (port and profile path from the camera), which the RTSP base hands to the ONVIF detection helper while the
    /// channel's camera detection is on. Its video is left to the channel's video streams.
    /// </summary>
    internal class Hanwha_WiseNet_DetectionSubStream : WiseNetStreamSource
    {
        public Hanwha_WiseNet_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }
    }
}
