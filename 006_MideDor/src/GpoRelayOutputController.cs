/*
 * Turns a device's general-purpose output on or off. It sends an HTTP request to the device's
 * vb.htm page with setgpo=1 or setgpo=0 and logs a warning when the reply text is null or empty.
 */
using System;

class GpoRelayOutputController : DigitalOutputsControllerBase {
    public GpoRelayOutputController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams) { }

    public override void SetOutput(int gpioPort, int val) {
        String url;

        String dUrl = String.Format("http://{0}/vb.htm?", Address);
        // Any value other than 1, for example 2 or -1, takes the else branch and sends setgpo=0.
        if (val == 1) {
            url = HttpDeviceHelper.GetTextWithOptions(Credential, dUrl + "setgpo=1", false, true, null, "\r\n", false, 15000);
        }
        else {
            url = HttpDeviceHelper.GetTextWithOptions(Credential, dUrl + "setgpo=0", false, true, null, "\r\n", false, 15000);
        }

        if (String.IsNullOrEmpty(url)) {
            Logger.Warn("9F5B7665-F5BD-44FC-907D-5BDA99486B78");
        }
    }
}
