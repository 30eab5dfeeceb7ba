using System;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.IO
{
    /// <summary>
    /// The Axis M/P/Q cameras' inputs (AxisDevicePlugin's inputs stream): polls the state of the camera's first four
    /// ports on its web port and hands the answer's "portN=V" lines to Axis_MPQ_IO_Helper.
    /// </summary>
    internal class Axis_MPQ_IOSubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        protected virtual string InputsStatePath => "/axis-cgi/io/port.cgi?check=1,2,3,4";

        public Axis_MPQ_IOSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = CreateIOHelper();
        }

        protected virtual Axis_MPQ_IO_Helper CreateIOHelper()
        {
            return new Axis_MPQ_IO_Helper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(string alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override string RecieveData(CancellationToken cancellationToken)
        {
            var respText = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams, InputsStatePath);
            if (String.IsNullOrEmpty(respText))
                throw new ConnectionException("The camera's reply holds no input state");
            return respText;
        }
    }
}
