using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeVideo;
using Basic.Data;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using MideDor.DevCon.Vivotek.Models.Vivotek_7xxx_8xxxCam.Detection;
using System.Windows;

namespace Gardalor.IpDevices.Cameras
{
    public class VivotekRtpFramePlayer : CameraStreamBase
    {
        readonly CameraStreamInfo streamInfo;
        Vivotek_7xxx_8xxx_DetectionHelper detectionHelper;

        public VivotekRtpFramePlayer(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            streamInfo = new CameraStreamInfo(conParams);
            DynacolorStreamConfig.SelectPlayer("RTPExPlayer");
        }

        protected override int GetRtspPort()
        {
            int port = streamInfo.GetRtspPort("/cgi-bin/admin/getparam.cgi?network_rtsp_port");
            return port;
        }

        protected override string GetStreamPath()
        {
            string line = string.Empty;

            if (subParams.StreamType == StreamTypes.Main)
            {
                line = "/" + streamInfo.GetAccessName(string.Format("/cgi-bin/admin/getparam.cgi?network_rtsp_s0_accessname"));
            }
            else if (subParams.StreamType == StreamTypes.Secondary)
            {
                line = "/" + streamInfo.GetAccessName(string.Format("/cgi-bin/admin/getparam.cgi?network_rtsp_s1_accessname"));
            }

            return line;
        }

        protected override void ProcessMotionData(ByteDataChunk chunk)
        {
            if (conParams.IsCamMDEnabled && ((DataChunk<byte>)chunk)[3] != 8)
            {
                if (detectionHelper == null)
                {
                    detectionHelper = new Vivotek_7xxx_8xxx_DetectionHelper(conParams, OnMotionDetected, OnMotionEnded);
                    detectionHelper.Initialize();
                }
                detectionHelper.ProcessDetectionData(chunk);
            }
        }

        protected override void ReleaseResources()
        {
            if (conParams.IsCamMDEnabled && detectionHelper != null)
            {
                detectionHelper.FreeResources();
                detectionHelper = null;
            }
            base.ReleaseResources();
        }


    }
}
