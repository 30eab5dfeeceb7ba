using System;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection
{
    /// <summary>
    /// The Caldabex 6xxx cameras' motion detection (the channel's camera detector stream), as AK_DetectionSubStream
    /// does it for AK: the metadata track of the camera's RTSP stream, asked for as DefaultSubStream asks for the
    /// video, which the RTSP base hands to the ONVIF detection helper while the channel's camera detection is on. Its
    /// video is left to the channel's video streams. (The plug-ins list the 34567 detection port beside it; no source
    /// holds the alarm messages of that port, only MacroscopProtocol's login hash and reply code.)
    /// </summary>
    internal class Caldabex_6xxx_DetectionSubStream : DefaultSubStream
    {
        public Caldabex_6xxx_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }
    }
}
