using System;
using System.Collections.Generic;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Tantos.Models.TSiC211F.IO
{
    /// <summary>
    /// The TSiC211F's alarm stream: polls the camera's inputs on its web port ("/cgi-bin/gpio.cgi?action=get", the
    /// get of the outputs controller's "action=set&amp;do1...") and hands the answer's "name=value" lines to
    /// Tantos_TSiC211F_IOBaseHelper, which reads the "diN.status" ones.
    /// </summary>
    internal class Tantos_TSiC211F_AlarmSubStream : AlarmSubStreamBase<Dictionary<string, string>, IAlarmArea>
    {
        public Tantos_TSiC211F_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new Tantos_TSiC211F_IOBaseHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(Dictionary<string, string> alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override Dictionary<string, string> RecieveData(CancellationToken cancellationToken)
        {
            var respText = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams, "/cgi-bin/gpio.cgi?action=get");
            if (String.IsNullOrEmpty(respText))
                throw new ConnectionException("The camera's reply holds no input state");

            var values = new Dictionary<string, string>();
            foreach (var line in respText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return values;
        }
    }
}
