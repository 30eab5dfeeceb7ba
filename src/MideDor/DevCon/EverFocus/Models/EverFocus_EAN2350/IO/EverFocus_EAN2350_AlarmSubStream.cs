using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm;
using Basic.Utils.Cgi;

namespace MideDor.DevCon.EverFocus.Models.EverFocus_EAN2350.IO
{
    /// <summary>
    /// EverFocusPlugin.cs maps the EAN 23xx cameras' alarm slot to it. The camera's input on the built alarm stream base,
    /// polled at the event CGI of the same camera's motion stream (EverFocusMotionStream: "/cgi-bin/admin/eventdata.cgi",
    /// there with action=monitor and group=Motion), here the inputs' group read with action=get; the "InputN=S" text goes to
    /// the built EverFocus_EAN2350_IOBaseHelper, which raises the input's level. One input, as no file gives the camera's
    /// count.
    /// </summary>
    internal class EverFocus_EAN2350_AlarmSubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        public EverFocus_EAN2350_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override AlarmType GetAlarmDataType(string alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override string RecieveData(CancellationToken token)
        {
            var request = new RequestSettings(conParams, "/cgi-bin/admin/eventdata.cgi?action=get&group=IO");
            return CgiCommandExecutor.DownloadString(WebRequestFactory.CreateGetRequest(request), null);
        }

        protected override bool OpenStream(CancellationToken token)
        {
            SetServerAndPort(80);
            IOHelper = new EverFocus_EAN2350_IOBaseHelper(OnInputSignalLevelChanged, 1);
            return true;
        }
    }
}
