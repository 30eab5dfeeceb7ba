/*
 * Reuses the PSIA I/O port control with its root path set to /ISAPI.
 */
using Gardalor.RealTimeFrameProviding;

internal class IsapiCameraService : IoPortControl
{
    public IsapiCameraService(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override string PsiaRootPath
    {
        get { return "/ISAPI"; }
    }
}
