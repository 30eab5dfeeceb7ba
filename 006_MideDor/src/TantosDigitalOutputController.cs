/*
 * Switches a digital output by sending an HTTP POST to the device's gpio CGI endpoint. The form
 * body is chosen by state. State 1 sends trigger type 2, and any other state sends trigger type 3,
 * both with trigger time 5. Only a null or empty reply is treated as failure.
 */
using Gardalor.RealTimeFrameProviding;
using System.Net;
using System.Text;

internal class TantosDigitalOutputController : DigitalOutputsControllerBase
{
    public TantosDigitalOutputController(ConnectionParameters conParams):base(conParams)
    {
    }

    public override void SetOutput(int portNumber, int state)
    {
        string requestStr = "/cgi-bin/gpio.cgi?";
        RequestSettings requestHelper = new RequestSettings(ConParams, requestStr);
        string responseString;

        WebRequestData postData;
        // Only the exact value 1 picks the first body. Values such as 0, 2 or -1 all send the
        // second one.
        if (state == 1)
            postData = new WebRequestData("action=set&do1.triggerType=2&do1.triggerTime=5", Encoding.ASCII);
        else
            postData = new WebRequestData("action=set&do1.triggerType=3&do1.triggerTime=5", Encoding.ASCII);

        WebRequest request = WebRequestFactory.CreatePostRequest(requestHelper);
        responseString = CommandExecutor.DownloadString(request, postData, null, null);
        // A non-empty reply counts as success without its content being checked. An empty reply is
        // logged, and the method returns without throwing.
        if (string.IsNullOrEmpty(responseString))
        {
            ErrorLogger.LogError("Ошибка при задании состояния порта Tantos");
            return;
        }
    }
}
