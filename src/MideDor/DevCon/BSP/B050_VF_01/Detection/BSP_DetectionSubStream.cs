using System;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.BSP.B050_VF_01.Detection
{
    /// <summary>
    /// The BSP VF/NV cameras' motion detection (MacroscopPlugin16's detection slot of that type), as
    /// PTZ20_02_DetectionSubStream does it: the metadata track of the camera's RTSP stream, asked for as
    /// PsiaMpeg4Stream2 asks for the video, on the detection port the type registers (BspDetectionPortDescriptor,
    /// 8091, or the port the user set for it). Its video is left to the channel's video streams.
    /// </summary>
    internal class BSP_DetectionSubStream : PsiaMpeg4Stream2
    {
        public BSP_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override int GetTcpPort()
        {
            return conParams.ExternalNetworkPortStorage[MacroscopPlugin16.BspDetectionPortDescriptor.PortKey].PortValue;
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }
    }
}
