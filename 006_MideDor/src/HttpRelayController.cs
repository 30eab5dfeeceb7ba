using Gardalor.RealTimeFrameProviding;

internal class HttpRelayController : DigitalOutputsBase
{
    public HttpRelayController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override void SetRelay(int index, int state)
    {
        // The index is ignored, so the state is always applied to relay1.
        var url = string.Format("http://{0}/setio?relay1={1}", _address, state);
        var response = HttpHelper.ReadResponseText(_credentials, url, false, true, null, "\r\n", false, 15000);
        if (string.IsNullOrEmpty(response))
        {
            Logger.LogError("42E5F8E1-D86A-443C-9589-6AD5A56B27AC");
        }
    }
}
