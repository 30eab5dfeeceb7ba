using System;
using System.Collections.Generic;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Aviosys.Models.AvioSys_9212.IpPowerDeluxe.DigitalInputs
{
    /// <summary>
    /// 006 AviosysDevicePlugin registers it for the IP Power 9212's alarm and video streams. The switch's inputs on the built
    /// alarm stream base, as SeeCom's SNP AF alarm stream: polls the inputs page through IpPowerClient (the password cookie,
    /// the model read once from its set-name page, as the outputs controller does) and hands the ports to IpPowerIoHelper,
    /// which raises the changed ones as the server's inputs.
    /// </summary>
    internal class IpPowerAlarmSubStream : AlarmSubStreamBase<List<DigitalPort>, IAlarmArea>
    {
        private readonly IpPowerClient _client;
        private readonly Lazy<IpPowerClient.IpPowerDevType> _deviceType;

        public IpPowerAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            _client = new IpPowerClient(conParams, new CgiWebClient());
            _deviceType = new Lazy<IpPowerClient.IpPowerDevType>(_client.GetDeviceType);
            IOHelper = new IpPowerIoHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(List<DigitalPort> alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override List<DigitalPort> RecieveData(CancellationToken cancellationToken)
        {
            var page = _client.GetPortUrl(_deviceType.Value, IpPowerClient.PortType.DigitalInput);
            if (page == null)
                throw new ConnectionException("The switch gave no inputs page");

            return IpPowerClient.ParseDigitalPorts(page);
        }
    }
}
