/*
 * Switches the relay by a GET to /setio?relay1=state, ignores index, and logs a fixed error id on
 * an empty response.
 */
using Gardalor.RealTimeFrameProviding;

internal class HttpRelayController : DigitalOutputsControllerBase
{
    public HttpRelayController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override void SetOutput(int index, int state)
    {
        var url = string.Format("http://{0}/setio?relay1={1}", Address, state);
        var response = HttpDeviceHelper.GetTextWithOptions(Credential, url, false, true, null, "\r\n", false, 15000);
        if (string.IsNullOrEmpty(response))
        {
            ErrorLogger.LogError("42E5F8E1-D86A-443C-9589-6AD5A56B27AC");
        }
    }
}
