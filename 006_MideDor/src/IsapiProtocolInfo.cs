/*
 * Reuses PsiaIoPortControl for ISAPI devices by overriding only RootPath to "/ISAPI".
 */
using Gardalor.RealTimeFrameProviding;

internal class IsapiProtocolInfo : PsiaIoPortControl
{
    public IsapiProtocolInfo(ConnectionParameters conParams) 
        : base(conParams)
    {
    }

    public override string RootPath { get { return "/ISAPI"; } }
}
