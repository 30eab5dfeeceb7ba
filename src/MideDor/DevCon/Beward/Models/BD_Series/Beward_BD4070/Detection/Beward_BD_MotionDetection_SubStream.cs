using System;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Beward.Models.BD_Series.Beward_BD4070.Detection
{
    /// <summary>
    /// The Beward BD cameras' motion detection (the channel's camera detector stream, LogipixPlugin's), as
    /// Caldabex_6xxx_DetectionSubStream does it on its type's RTSP driver: the metadata track of the camera's RTSP
    /// stream, asked for as RtspSubStream2 asks for the video (path from param.cgi), which the RTSP base hands to the
    /// ONVIF detection helper while the channel's camera detection is on. Its video is left to the channel's video
    /// streams. (The plug-in lists the 5656 detection port beside it; no source holds the messages of that port.)
    /// </summary>
    internal class Beward_BD_MotionDetection_SubStream : RtspSubStream2
    {
        public Beward_BD_MotionDetection_SubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }
    }
}
