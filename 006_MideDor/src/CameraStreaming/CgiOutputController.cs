using Basic.Remote.WebRequests.CgiCommandExecutor;
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
  internal class CgiOutputController : StreamHelpers.OutputControllerBase
  {
    public CgiOutputController(ConnectionParameters connectionParameters): base(connectionParameters)
    {
    }

    /// <summary>
    /// outputIndex is ignored; only output O0 is switched. State 1 sends "closed", any other value
    /// sends "open".
    /// </summary>
    public override void SetOutputState(int outputIndex, int state)
    {
      string response;
      var urlPrefix = $"http://{DeviceAddress}/asp/config.cgi?action=update&Output.O0.Active=";
      if (state == 1)
      {
        response = StreamHelpers.HttpHelper.SendRequest(Credentials, (urlPrefix + "closed"), false);
      }
      else
      {
        response = StreamHelpers.HttpHelper.SendRequest(Credentials, (urlPrefix + "open"), false);
      }
      // An empty or null response is only logged; no exception is thrown.
      if (string.IsNullOrEmpty(response))
      {
        StreamHelpers.Logger.Warning("2F25C8EF-414A-42B1-B29D-99DB72720818");
      }
    }
  }
}
