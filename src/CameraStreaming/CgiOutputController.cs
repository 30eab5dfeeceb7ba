/*
 * Drives a device relay output through a config.cgi update request. SetOutput turns the requested
 * state into an Output.O0.Active value and sends it with the stored credential. It logs an error
 * with a fixed identifier when the reply text is null or empty.
 */
using Basic.Remote.WebRequests.CgiCommandExecutor;
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
  internal class CgiOutputController : DigitalOutputsControllerBase
  {
    public CgiOutputController(ConnectionParameters connectionParameters): base(connectionParameters)
    {
    }

    public override void SetOutput(int outputIndex, int state)
    {
      string response;
      var urlPrefix = $"http://{Address}/asp/config.cgi?action=update&Output.O0.Active=";
      // State 1 maps to closed; 0 and every other value map to open.
      if (state == 1)
      {
        response = HttpDeviceHelper.GetTextWithOptions(Credential, (urlPrefix + "closed"), false);
      }
      else
      {
        response = HttpDeviceHelper.GetTextWithOptions(Credential, (urlPrefix + "open"), false);
      }
      if (string.IsNullOrEmpty(response))
      {
        ErrorLogger.LogError("2F25C8EF-414A-42B1-B29D-99DB72720818");
      }
    }
  }
}
