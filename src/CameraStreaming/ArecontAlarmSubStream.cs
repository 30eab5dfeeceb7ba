/*
 * Polls the camera for motion-detection results: each RecieveData call sends an HTTP GET to the
 * path fixed in the constructor and returns the response body as text, and every item is classed
 * as a motion-detection alarm. The constructor installs a motion-detection helper wired to the
 * base class's motion and no-motion callbacks.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm;
using StreamHelpers;

namespace CameraStreaming
{
    internal class ArecontAlarmSubStream : AlarmSubStreamBase<String, IAlarmArea>
    {
        private readonly String requestPath = null;

        public ArecontAlarmSubStream(ConnectionParameters Settings, SubStreamParameters StreamOptions)
            : base(Settings, StreamOptions)
        {
            this.MdHelper = new ArecontMotionDetectionHelper(Settings, OnMotionDetected, OnNoMotionDetected);

            // With panoramic area 2 the path is "/get2?mdresult", otherwise "/get?mdresult"; a
            // PanoramicMode that is not a PanoramicModeAreaNumber makes the cast throw
            // InvalidCastException.
            requestPath = (Settings.PanoramicMode != null) ? ("/get" + ((PanoramicModeAreaNumber)Settings.PanoramicMode).AreaNumber.ToString() + "?mdresult") : ("/get?mdresult");
        }

        #region AlarmSubStreamBase<...> implementation

        protected override AlarmType GetAlarmDataType(String AlarmDataItem) => AlarmType.MotionDetection;

        protected override String RecieveData(CancellationToken CloseConnectionSignal)
        {
            var Req = WebRequestFactory.CreateGetRequest(new RequestSettings(conParams, requestPath));

            return CgiCommandExecutor.DownloadString(Req, null, null, null);
        }

        #endregion AlarmSubStreamBase<...> implementation
    }
}
