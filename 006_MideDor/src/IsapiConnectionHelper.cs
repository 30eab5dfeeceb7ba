/*
 * Connection helper that fixes the ISAPI root at "/ISAPI" and builds motion-detection URLs from
 * it.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

internal class IsapiConnectionHelper : PSIA_ISAPI_IpDeviceConnectionHelper
{
    public IsapiConnectionHelper(ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor = null)
        : base(conParams, cgiCommandExecutor)
    {
    }

    public override string IsapiRoot
    {
        get { return "/ISAPI"; }
    }

    protected override string GetMotionDetectionUrl(int channelNumber)
    {
        // For channel 1 this gives "/ISAPI/System/Video/inputs/channels/1/motionDetection".
        return string.Format("{0}/System/Video/inputs/channels/{1}/motionDetection", IsapiRoot, channelNumber);
    }
}
