using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.MicroDigital.IO;

namespace MideDor.DevCon.Mobotix.Models.MobotixCam.Alarm
{
    /// <summary>
    /// The Mobotix camera's alarm stream (the plug-in maps it to both its alarm inputs and outputs slots): polls the
    /// camera's signal inputs on its web port through the remote-control CGI its outputs are set with
    /// (MobotixRelayControl's "/control/rcontrol?action=sigouthigh&amp;outmask=0x.."), asking "action=getinput", and
    /// reads the answer's hex mask as that command's outmask is written: input i is bit i (MicroDigital_IOHelper).
    /// </summary>
    internal class MobotixAlarmSubStream : AlarmSubStreamBase<int, IAlarmArea>
    {
        private static readonly Regex MaskRegex = new Regex(@"0x(?<mask>[0-9A-Fa-f]+)");

        private const string InputsQuery = "/control/rcontrol?action=getinput";

        public MobotixAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            // A one-byte mask: the camera's inputs 0 to 7.
            IOHelper = new MicroDigital_IOHelper(OnInputSignalLevelChanged, 8);
        }

        protected override AlarmType GetAlarmDataType(int alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override int RecieveData(CancellationToken cancellationToken)
        {
            var respText = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, conParams, InputsQuery);
            var match = MaskRegex.Match(respText ?? String.Empty);
            if (!match.Success)
                throw new ConnectionException("The camera's reply holds no input mask");
            return int.Parse(match.Groups["mask"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }
}
