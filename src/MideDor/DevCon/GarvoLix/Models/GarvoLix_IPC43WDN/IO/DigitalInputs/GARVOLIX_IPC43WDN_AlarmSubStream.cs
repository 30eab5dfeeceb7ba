using System;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.GarvoLix.Models.GarvoLix_IPC43WDN.IO.DigitalInputs
{
    /// <summary>
    /// The IPC43WDN's inputs stream: polls the camera's alarm info on its web port ("/cgi-bin/alarm.cgi?action=getAlarmInfo",
    /// in the family's "/cgi-bin/x.cgi?action=..." form of its talk-back "audio.cgi?action=postAudio"; the request is given
    /// nowhere) and hands the answer to GARVOLIX_IPC43WDN_IOHelper, which reads its "alarmFlag=... alarmType=alarmIO
    /// sourceID=N" entries ("Not Find AlarmInfo": every input raised before falls).
    /// </summary>
    internal class GARVOLIX_IPC43WDN_AlarmSubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        public GARVOLIX_IPC43WDN_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new GARVOLIX_IPC43WDN_IOHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(string alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override string RecieveData(CancellationToken cancellationToken)
        {
            var respText = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams, "/cgi-bin/alarm.cgi?action=getAlarmInfo");
            if (String.IsNullOrEmpty(respText))
                throw new ConnectionException("The camera's reply holds no alarm info");
            return respText;
        }
    }
}
