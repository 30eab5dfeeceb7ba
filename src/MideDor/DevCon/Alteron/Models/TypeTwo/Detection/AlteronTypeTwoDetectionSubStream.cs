using System;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Alteron.Models.TypeTwo.Detection
{
    /// <summary>
    /// The Alteron type two cameras' motion detection (the channel's camera detector stream), as AK_DetectionSubStream
    /// does it for AK: the metadata track of the camera's RTSP stream, asked for as AlteronProfileStream asks for the
    /// video, which the RTSP base hands to the ONVIF detection helper while the channel's camera detection is on. Its
    /// video is left to the channel's video streams.
    /// </summary>
    internal class AlteronTypeTwoDetectionSubStream : AlteronProfileStream
    {
        public AlteronTypeTwoDetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }
    }
}
