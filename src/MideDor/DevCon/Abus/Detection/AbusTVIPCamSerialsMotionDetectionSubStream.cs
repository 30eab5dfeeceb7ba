using System;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Abus.Detection
{
    /// <summary>
    /// The ABUS TVIP cameras' motion detection (the camera detector stream of AbusTvipPlugin), as
    /// Zavio_DetectionSubStream does it: the metadata track of the camera's RTSP stream, asked for on the port and path
    /// the plug-in's MacroscopStreamSource asks the video on, which the RTSP base hands to the ONVIF detection helper
    /// while the channel's camera detection is on. Its video is left to the channel's video streams.
    /// </summary>
    internal class AbusTVIPCamSerialsMotionDetectionSubStream : MacroscopStreamSource
    {
        public AbusTVIPCamSerialsMotionDetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }
    }
}
