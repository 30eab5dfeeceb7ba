/*
 * Frame provider for Vivotek cameras. It asks the camera over its CGI interface for the RTSP port
 * and stream access name, and passes metadata chunks to a motion detection helper. The overrides
 * supply RtspFrameProvider with the port and the media path. The helper is created on the first
 * qualifying metadata chunk and released in ClearSources; after that, a later chunk creates a new
 * one.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeVideo;
using Basic.Data;
using Basic.Device.Ip.Cameras.Common.Rtp;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
// The camera's detection helper (created on the metadata with the motion and no-motion callbacks, Initialize /
// ProcessDetectionData / FreeResources) is 003's OnvifDetectionHelper, as Tantos_DetectionHelper.
using Vivotek_7xxx_8xxx_DetectionHelper = Basic.Device.Alarm.Detection.OnvifDetectionHelper;
using System.Windows;

namespace Gardalor.IpDevices.Cameras
{
    public class VivotekRtpFramePlayer : RtspFrameProvider
    {
        readonly global::MideDor.CameraStreamInfo streamInfo;
        Vivotek_7xxx_8xxx_DetectionHelper detectionHelper;

        public VivotekRtpFramePlayer(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            streamInfo = new global::MideDor.CameraStreamInfo(conParams);
            DynacolorStreamConfig.SelectPlayer("RTPExPlayer");
        }

        protected override int GetTcpPort()
        {
            int port = streamInfo.GetRtspPort("/cgi-bin/admin/getparam.cgi?network_rtsp_port");
            return port;
        }

        protected override string GetMediaPath()
        {
            string line = string.Empty;

            // Main maps to access name s0 and Extra maps to s1, each prefixed with '/'. Any other
            // stream type gives an empty path.
            if (subParams.StreamType == Gardalor.StreamTypes.Main)
            {
                line = "/" + streamInfo.GetAccessName(string.Format("/cgi-bin/admin/getparam.cgi?network_rtsp_s0_accessname"));
            }
            else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
            {
                line = "/" + streamInfo.GetAccessName(string.Format("/cgi-bin/admin/getparam.cgi?network_rtsp_s1_accessname"));
            }

            return line;
        }

        protected override void OnMetadataData(ByteDataChunk chunk, bool aa, double doubla)
        {
            // A chunk is ignored unless motion detection is enabled for the camera and the byte at
            // index 3 is not 8.
            if (conParams.IsCamMDEnabled && ((DataChunk<byte>)chunk)[3] != 8)
            {
                if (detectionHelper == null)
                {
                    detectionHelper = new Vivotek_7xxx_8xxx_DetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
                    detectionHelper.Initialize();
                }
                detectionHelper.ProcessDetectionData(chunk);
            }
        }

        protected override void ClearSources()
        {
            // The helper is set to null after freeing, so the next qualifying metadata chunk
            // builds and initializes a new one. Base cleanup runs in every case.
            if (conParams.IsCamMDEnabled && detectionHelper != null)
            {
                detectionHelper.FreeResources();
                detectionHelper = null;
            }
            base.ClearSources();
        }


    }
}
