using System;
using System.Threading;
using System.Text.RegularExpressions;
using Basic.Device.Alarm;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Exceptions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Samsung.Cameras.WiseNet.IO
{
    /// <summary>
    /// The Samsung WiseNet cameras' alarm (IO) stream: polls the inputs' states on the camera's stw-cgi interface (the
    /// one its outputs controller AlarmOutputsController sets the outputs on), asking
    /// "/stw-cgi/eventstatus.cgi?msubmenu=eventstatus&amp;action=check", and raises each "AlarmInput.n=True|False" line
    /// as input n's level.
    /// </summary>
    internal class Samsung_WiseNet_AlarmSubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        public Samsung_WiseNet_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new Samsung_WiseNet_InputsHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(string alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override string RecieveData(CancellationToken cancellationToken)
        {
            var respText = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams, "/stw-cgi/eventstatus.cgi?msubmenu=eventstatus&action=check");
            if (String.IsNullOrEmpty(respText))
                throw new ConnectionException("The camera's reply holds no input state");
            return respText;
        }
    }

    /// <summary>Reads the "AlarmInput.n=True|False" lines of the camera's event status (inputs numbered from 1) with
    /// DigitalPortParser, which reads the outputs' "AlarmOutput.n" lines of the same page.</summary>
    public class Samsung_WiseNet_InputsHelper : DigitalInputsHelperBase<string>
    {
        public Samsung_WiseNet_InputsHelper(Action<int, int> processDigitalInputsSignal) : base(processDigitalInputsSignal)
        {
        }

        protected override void _ProcessDigitalInputsData(string digitalInputsData)
        {
            foreach (DigitalPort input in DigitalPortParser.ParseDigitalInputs(digitalInputsData))
                AddCurrentDigitalInput(input);
        }
    }
}
