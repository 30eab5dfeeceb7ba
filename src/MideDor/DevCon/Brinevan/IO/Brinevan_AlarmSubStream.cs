using System.Threading;
using Basic.Device.Alarm;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Brinevan.IO
{
    /// <summary>
    /// The Brinevan cameras' inputs stream (ITechPlugin's IP-x type): polls the camera's GPIO page (BrinevanCgiClient.
    /// GetGpio, "/GetGPIO.cgi", the page its outputs controller DigitalOutputController5 reads) and raises each
    /// "Input&lt;n&gt;Trig=&lt;v&gt;" line as an input's level through Brinevan_IOHelper.
    /// </summary>
    internal class Brinevan_AlarmSubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        private readonly BrinevanCgiClient _cgiClient;

        public Brinevan_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            _cgiClient = new BrinevanCgiClient(conParams);
            IOHelper = new Brinevan_IOHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(string alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override string RecieveData(CancellationToken cancellationToken)
        {
            return _cgiClient.GetGpio();
        }
    }
}
