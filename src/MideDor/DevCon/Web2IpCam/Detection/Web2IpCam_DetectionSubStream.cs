using System.Threading;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Web2IpCam.IO;

namespace MideDor.DevCon.Web2IpCam.Detection
{
    /// <summary>
    /// The virtual camera's motion detection: its state (true while motion) asked each second over JSON-RPC; a change is
    /// reported as motion detected (whole frame) or ended.
    /// </summary>
    public class Web2IpCam_DetectionSubStream : CameraStreamBase
    {
        private bool motion;

        public Web2IpCam_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(CancellationToken token)
        {
            return true;
        }

        protected override void ClearSources()
        {
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                bool now = (bool)Web2IpCam_JsonRpcClient.Call(conParams, "getMotionDetection");
                if (now != motion)
                {
                    if (now)
                        OnMotionDetected(new[] { new Rect(0, 0, 1, 1) });
                    else
                        OnNoMotionDetected();
                    motion = now;
                }
                token.WaitHandle.WaitOne(1000);
            }
        }
    }
}
