using System.Threading;
using Basic.Device.Alarm;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Bosch.RemoteControlProtocol;
using MideDor.DevCon.MicroDigital.Detection;

namespace MideDor.DevCon.Bosch.Alarm.Detection
{
    /// <summary>
    /// The Bosch camera's motion stream: polls the motion detector's state over RCP (CONF_MOTION_ALARM_STATE, a flag,
    /// read as the outputs' and inputs' states are, through RcpCommandHelper); a state other than 0 is motion (the
    /// built MicroDigital_DetectionHelper's rule).
    /// </summary>
    internal class Bosch_DetectionSubStream : AlarmSubStreamBase<int, IAlarmArea>
    {
        public Bosch_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            MdHelper = new MicroDigital_DetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
        }

        protected override AlarmType GetAlarmDataType(int alarmData)
        {
            return AlarmType.MotionDetection;
        }

        protected override int RecieveData(CancellationToken cancellationToken)
        {
            string cgiCommand = RcpCommandHelper.CreateRcpString(Bosch_RCP_Commands.CONF_MOTION_ALARM_STATE, Bosch_RCP_PayloadType.F_FLAG, Bosch_RCP_Direction.READ);
            var request = WebRequestFactory.CreateGetRequest(new RequestSettings(conParams, cgiCommand));
            return RcpCommandHelper.ParseRcpScValue(RcpCommandHelper.ParseXElementFromSring(CgiCommandExecutor.DownloadString(request, null, null, null)));
        }
    }
}
