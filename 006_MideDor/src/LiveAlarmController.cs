/*
 * Switches the live alarm output of one recorder channel by sending an HTTP CGI request, with
 * impulse mode reported as unsupported.
 */
using System;
using System.Text;
using Gardalor.RealTimeFrameProviding;

public class LiveAlarmController : DigitalOutputsControllerBase
{
    int _channelIndex;

    public LiveAlarmController(ConnectionParameters conParams)
        : base(conParams)
    {
        // The request uses a zero-based channel, so channel 1 is sent as 0.
        _channelIndex = conParams.ChannelNum - 1;
    }


    public override void Reinitialization()
    {
        Capabilities.ImpulseModeSupports = false;
    }

    public override void SetOutput(int deviceId, int mediaChannelId)
    {
        try
        {
            // The on= value is taken from mediaChannelId.
            string msgset = string.Format("/cgi-bin/webra_fcgi.fcgi?api=set_live.live.alarm&channel={0}&on={1}", _channelIndex, mediaChannelId);
            string urlset = string.Format("http://{0}{1}", Address, msgset);

            // Request failures are logged and not rethrown.
            HttpDeviceHelper.GetTextWithOptions(Credential, urlset, false, true, (Encoding)null, "\r\n", false, 15000);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "1FDD6FE6-1CAD-4638-93AA-CEDCFA171674");
        }
    }
}
