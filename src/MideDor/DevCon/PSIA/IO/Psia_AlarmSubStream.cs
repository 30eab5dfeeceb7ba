using System.Threading;
using Basic.Device.Alarm;
using CameraStreaming;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.PSIA.IO
{
    /// <summary>
    /// The PSIA cameras' inputs stream: polls the camera's port states ("/System/IO/status" under ProtocolPrefix, the
    /// IOPortStatus list the PSIA outputs controller reads too) and raises each input's level through
    /// PsiaDigitalInputsHelper.
    /// </summary>
    internal class Psia_AlarmSubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        public Psia_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            IOHelper = new PsiaDigitalInputsHelper(OnInputSignalLevelChanged);
        }

        /// <summary>The root of the camera's API paths (the ISAPI version gives "/ISAPI").</summary>
        public virtual string ProtocolPrefix
        {
            get { return "/PSIA"; }
        }

        protected override AlarmType GetAlarmDataType(string alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override string RecieveData(CancellationToken cancellationToken)
        {
            return HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams, ProtocolPrefix + "/System/IO/status");
        }
    }
}
