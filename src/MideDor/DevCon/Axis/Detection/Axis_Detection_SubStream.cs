using System;
using System.IO;
using System.Net;
using System.Threading;
using Basic.Device.Alarm;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Axis.Detection
{
    /// <summary>
    /// The Axis cameras' motion detection (AxisDevicePlugin's detector stream): reads the camera's motion data stream
    /// ("/axis-cgi/motion/motiondata.cgi", the path the Axis motion sub-stream of CameraStreaming gives) line by line,
    /// every line motion data, which Axis_VAPIX2_DetectionHelper reads ("group=N;level=L;threshold=T") while the
    /// channel's camera detection is on. The stream is quiet while nothing moves, so no receive timeout.
    /// </summary>
    internal class Axis_Detection_SubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        private StreamReader _motionData;

        public Axis_Detection_SubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IsUsingRecieveTimeout = false;
            if (conParams.IsCamMDEnabled)
                MdHelper = new Axis_VAPIX2_DetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            var settings = new RequestSettings(conParams, "/axis-cgi/motion/motiondata.cgi");
            var request = (HttpWebRequest)WebRequest.Create(settings.Address);
            request.Credentials = settings.Credentials;
            _motionData = new StreamReader(request.GetResponse().GetResponseStream());
            return base.OpenStream(cancellationToken);
        }

        protected override void ClearSources()
        {
            _motionData?.Dispose();
            base.ClearSources();
        }

        protected override AlarmType GetAlarmDataType(string alarmData)
        {
            return AlarmType.MotionDetection;
        }

        protected override string RecieveData(CancellationToken cancellationToken)
        {
            var line = _motionData.ReadLine();
            if (line == null)
                throw new Basic.Exceptions.ConnectionException("The camera closed its motion data stream");
            return line;
        }
    }
}
