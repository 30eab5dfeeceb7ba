/*
 * Polls a device's input and output state over HTTP as an alarm sub-stream. OpenStream makes no
 * network request; it only fixes the server and port and installs the IO helper, which reports
 * level changes through OnInputSignalLevelChanged. Each RecieveData call downloads the config.cgi
 * list for Input.I0.Active and Output.O0.Active using Digest authentication.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils.TimeSpans;
using Basic.Device.Alarm;
using Basic.Utils.Cgi;

namespace CameraStreaming
{
  internal class DigitalInputStatusSubStream : AlarmSubStreamBase<String, IAlarmArea>
  {
    public DigitalInputStatusSubStream(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
    {
    }

    protected override AlarmType GetAlarmDataType(string data)
    {
      // Every reply is classed as a digital-input alarm, whatever its content.
      return AlarmType.DigitalInput;
    }

    protected override string RecieveData(CancellationToken token)
    {
      var request = new RequestSettings(conParams,
                                                       "/asp/config.cgi?action=list&group=Input.I0.Active,Output.O0.Active");
      request.AuthenticationType = WebRequestAuthenticationType.Digest;

      var webRequest = WebRequestFactory.CreateGetRequest(request);

      return CgiCommandExecutor.DownloadString(webRequest, null);
    }

    protected override bool OpenStream(CancellationToken token)
    {
      SetServerAndPort(80);

      IOHelper = new MideDor.DevCon.QBOR.Models.IO.QBOR_OD2025HD_IOHelper(OnInputSignalLevelChanged, 1);

      return true;
    }
  }
}
