/*
 * Points the base PSIA channel client at the ISAPI tree by setting the root path to "/ISAPI" and
 * placing per-channel motion detection settings under it.
 */
using Basic;
using Basic.Code;
using Basic.ComponentModel;
using Basic.Data;
using Basic.Device.Analysts;
using Basic.Diagnostics;
using Basic.IO;
using Basic.StateManaging;
using Basic.Utility;
using Basic.Device.Environment;
using Gardalor.RealTimeFrameProviding;



internal class MotionDetectionCgiCommand:PsiaChannelClient
{
    public MotionDetectionCgiCommand(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,CgiCommandExecutor cgiCommandExecutor = null):base(conParams,cgiCommandExecutor)
    {
    }

    public override string ApiRootPath
    {
        get
        {
            return "/ISAPI";
        }
    }

    protected override string BuildMotionDetectionPath(int channelNumber)
    {
        // For channel 1 this yields "/ISAPI/System/Video/inputs/channels/1/motionDetection", and
        // the number is inserted with no range check.
        return string.Format("{0}/System/Video/inputs/channels/{1}/motionDetection",ApiRootPath,channelNumber);
    }
}
