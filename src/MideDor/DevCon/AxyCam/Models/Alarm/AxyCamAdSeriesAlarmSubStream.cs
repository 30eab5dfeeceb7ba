using System.Collections.Generic;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Protocols.Modbus;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.AxyCam.Models.Alarm
{
    /// <summary>
    /// 006 BergerPlugin.cs registers it for the BG-IP4X's alarm stream. The camera's inputs on the built alarm stream base,
    /// through the Melnonex alarm CGI of the built DynacolorAlarmClient (the type is a Melnonex clone): the inputs' count once
    /// ("getInSlots"), then their states as a mask ("getInStates", bit i = input i, as the outputs'
    /// "getOutSlots"/"getOutStates"), raised through the built ModbusIOHelper.
    /// </summary>
    internal class AxyCamAdSeriesAlarmSubStream : AlarmSubStreamBase<List<DigitalPort>, IAlarmArea>
    {
        private readonly DynacolorAlarmClient _alarmClient;
        private int _inputsCount = -1;

        public AxyCamAdSeriesAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            _alarmClient = new DynacolorAlarmClient(conParams);
            IOHelper = new ModbusIOHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(List<DigitalPort> alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override List<DigitalPort> RecieveData(CancellationToken cancellationToken)
        {
            if (_inputsCount < 0)
                _inputsCount = _alarmClient.RequestValue("getInSlots");

            int states = _alarmClient.RequestValue("getInStates");
            var inputs = new List<DigitalPort>();
            for (int i = 0; i < _inputsCount; i++)
                inputs.Add(new DigitalPort(i, (states >> i) & 1));
            return inputs;
        }
    }
}
