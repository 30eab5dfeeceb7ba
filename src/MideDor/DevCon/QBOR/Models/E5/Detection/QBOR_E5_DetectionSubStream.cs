using System;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.QBOR.Models.E5.Detection
{
    /// <summary>
    /// The E5 cameras' motion detection (the channel's camera detector stream). No file holds a detection protocol of
    /// theirs, so, as Caldabex_6xxx_DetectionSubStream does it, it is the metadata track of the camera's RTSP stream,
    /// asked for as the E5's H.264 stream (H264StreamProvider3) asks for the video, which the RTSP base hands to the ONVIF
    /// detection helper while the channel's camera detection is on. Its video is left to the channel's video streams.
    /// </summary>
    internal class QBOR_E5_DetectionSubStream : H264StreamProvider3
    {
        public QBOR_E5_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }
    }
}
