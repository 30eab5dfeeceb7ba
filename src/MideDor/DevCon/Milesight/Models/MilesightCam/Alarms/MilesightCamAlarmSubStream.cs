using System;
using System.Threading;
using System.Windows;
using Basic.Device.Alarm;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Milesight.Models.MilesightCam.Alarms
{
    /// <summary>
    /// The Milesight camera's alarm stream: polls the camera's alarm status page (the one its analysts read) and reports
    /// its motion alarm, "motion_alarm_status=1" (named as the page's tamper_alarm_status and audio_alarm_status).
    /// </summary>
    internal class MilesightCamAlarmSubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        public MilesightCamAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            MdHelper = new AlarmStatusDetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
        }

        protected override AlarmType GetAlarmDataType(string alarmData)
        {
            return AlarmType.MotionDetection;
        }

        protected override string RecieveData(CancellationToken cancellationToken)
        {
            return HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams,
                "/cgi-bin/operator/operator.cgi?action=get.all.alarmstatus&format=inf");
        }

        private class AlarmStatusDetectionHelper : DetectionBaseHelper<string, IAlarmArea>
        {
            public AlarmStatusDetectionHelper(ConnectionParameters conParams, Action<Rect[]> onMotion, Action onNoMotion)
                : base(conParams, onMotion, onNoMotion, false)
            {
            }

            protected override bool? _ProcessDetectionData(IAlarmArea area, string message)
            {
                if (String.IsNullOrEmpty(message))
                    return null;
                return message.Contains("motion_alarm_status=1");
            }
        }
    }
}
