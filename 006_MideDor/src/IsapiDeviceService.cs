/*
 * Device service whose ISAPI root is the fixed path "/ISAPI".
 */
using Gardalor.RealTimeFrameProviding;

internal class IsapiDeviceService : IsapiBase
{
    public IsapiDeviceService(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override string IsapiRoot
    {
        get { return "/ISAPI"; }
    }
}
