using System;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.IO
{
    /// <summary>
    /// ACTi's alarm (IO) stream: polls the camera's inputs on its web port through the encoder CGI the outputs are set
    /// with (DigitalOutputController4's "SET_DO"), asking "GET_DI", and hands the answer's "DI=n;level=d" pairs to
    /// ACTi_InputsHelper.
    /// </summary>
    internal class ACTi_AlarmSubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        public ACTi_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new ACTi_InputsHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(string alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override string RecieveData(CancellationToken cancellationToken)
        {
            var query = String.Format("/cgi-bin/encoder?USER={0}&PWD={1}&GET_DI", Uri.EscapeDataString(conParams.Login ?? String.Empty), Uri.EscapeDataString(conParams.Password ?? String.Empty));
            var respText = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams, query);
            if (String.IsNullOrEmpty(respText))
                throw new ConnectionException("The camera's reply holds no input state");
            return respText;
        }
    }
}
