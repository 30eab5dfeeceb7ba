/*
 * Subclasses OnvifStreamConnection so that motion detection is always reported as enabled and
 * keep-alive is turned on for every instance, passing all constructor arguments to the base
 * unchanged.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.Frames.Factions;
using Gardalor.Frames.Video;
using Basic.Data;

using Gardalor.Frames;
using Gardalor.Extensions;

internal class AlternativeStreamProvider : OnvifStreamConnection
{
    protected override bool IsMotionDetectionEnabled
    {
        get
        {
            return true;
        }
    }

    public AlternativeStreamProvider(ConnectionParameters conParams,SubStreamParameters[] subParams,bool isAlternative):base(conParams,subParams,isAlternative)
    {
        StreamOptions4.UseKeepAlive = true;
    }
}
