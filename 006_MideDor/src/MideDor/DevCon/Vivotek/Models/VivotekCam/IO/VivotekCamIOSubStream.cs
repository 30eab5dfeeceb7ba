using System;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Vivotek.Models.VivotekCam.IO
{
    /// <summary>
    /// The Vivotek camera's inputs stream: polls the camera's inputs on its web port ("/cgi-bin/dido/getdi.cgi", the
    /// inputs' sibling of the outputs controller's getdo.cgi) and hands the answer's "diN=V" lines to VivotekCamIOHelper.
    /// </summary>
    internal class VivotekCamIOSubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        public VivotekCamIOSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new VivotekCamIOHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(string alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override string RecieveData(CancellationToken cancellationToken)
        {
            var respText = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams, "/cgi-bin/dido/getdi.cgi");
            if (String.IsNullOrEmpty(respText))
                throw new ConnectionException("The camera's reply holds no input state");
            return respText;
        }
    }
}
