using System;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.SeeCom.Models.SNP.Alarm.DigitalInputs;

namespace MideDor.DevCon.SeeCom.Models.SNP.Alarm
{
    /// <summary>
    /// The SNP AF series' alarm stream: polls the camera's input state on its web port ("/vb.htm?paratest=dicurstatus",
    /// answered as "OK dicurstatus=digit", as the outputs controller's docurstatus) and raises it as input 0 through
    /// SeeComSnpAfDigitalInputsHelper.
    /// </summary>
    internal class SeeComSnpAfAlarmSubStream : AlarmSubStreamBase<int, IAlarmArea>
    {
        private static readonly Regex InputStateRegex = new Regex(@"OK\s+dicurstatus=(?<state>\d)", RegexOptions.IgnoreCase);

        public SeeComSnpAfAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new SeeComSnpAfDigitalInputsHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(int alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override int RecieveData(CancellationToken cancellationToken)
        {
            var respText = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams, "/vb.htm?paratest=dicurstatus");

            var match = InputStateRegex.Match(respText ?? String.Empty);
            if (!match.Success)
                throw new ConnectionException("The camera's reply holds no input state");

            return Int32.Parse(match.Groups["state"].Value);
        }
    }
}
