using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Basic.Protocols.Modbus;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Dynacolor.IO
{
    /// <summary>
    /// DynacolorPlugin.cs maps it to the camera's event stream. The camera's inputs on the built alarm stream base, polled at
    /// the IO status CGI its outputs controller (DynacolorIoController) reads,
    /// "/cgi-bin/admin/eventdata.cgi?action=get&amp;group=IO", through Dynacolor_IO_Helper; raised through the built
    /// ModbusIOHelper.
    /// </summary>
    internal class Dynacolor_IO_SubStream : AlarmSubStreamBase<List<DigitalPort>, IAlarmArea>
    {
        public Dynacolor_IO_SubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new ModbusIOHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(List<DigitalPort> alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override List<DigitalPort> RecieveData(CancellationToken cancellationToken)
        {
            var response = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams, "/cgi-bin/admin/eventdata.cgi?action=get&group=IO");
            if (String.IsNullOrEmpty(response))
                throw new ConnectionException("The camera's reply holds no input state");
            return Dynacolor_IO_Helper.GetDigitalInputPorts(response).ToList();
        }
    }
}
